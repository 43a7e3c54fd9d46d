/*
 * Counts the shared static rumbleTime down by the frame time. While it stays positive, both motors
 * of controller one run at rumbleAmount; otherwise they stop, so setting the two statics starts a
 * timed rumble.
 */
using UnityEngine;

public class GamepadVibrate : MonoBehaviour
{
    public static float rumbleTime = 0;
    public static float rumbleAmount;

    void Update()
    {
        rumbleTime -= Time.deltaTime;
        if (rumbleTime > 0)
            XInputDotNetPure.GamePad.SetVibration(XInputDotNetPure.PlayerIndex.One, rumbleAmount, rumbleAmount);
        else
            XInputDotNetPure.GamePad.SetVibration(XInputDotNetPure.PlayerIndex.One, 0f, 0f);
    }

}
