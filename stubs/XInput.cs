// Stand-in for the XInputDotNetPure gamepad library: it keeps the last vibration sent to each pad.
using System.Collections.Generic;

namespace XInputDotNetPure
{
    public enum PlayerIndex { One }

    public static class GamePad
    {
        static Dictionary<PlayerIndex, (float left, float right)> vibration = new Dictionary<PlayerIndex, (float, float)>();

        public static void SetVibration(PlayerIndex playerIndex, float leftMotor, float rightMotor)
        {
            vibration[playerIndex] = (leftMotor, rightMotor);
        }

        /// <summary>The last vibration sent to the pad, for the host to read.</summary>
        public static (float left, float right) LastVibration(PlayerIndex playerIndex)
        {
            return vibration.TryGetValue(playerIndex, out var v) ? v : (0, 0);
        }

        internal static void Reset() { vibration.Clear(); }
    }
}
