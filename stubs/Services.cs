// Stand-in for the Unity engine's services (UnityEngine, UnityEngine.SceneManagement): time, input,
// screen, cursor, application, debug output, resources and scene loading. The host sets time and
// input through Engine; the debug drawing draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        /// <summary>
        /// Equals deltaTime in this stub, while Unity smooths it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return deltaTime; } }
        public static float time { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;

        internal static void Reset() { deltaTime = 0; time = 0; timeScale = 1; fixedDeltaTime = 0.02f; }
    }

    public static class Input
    {
        internal static Dictionary<string, float> axes = new Dictionary<string, float>();
        internal static Dictionary<string, bool> held = new Dictionary<string, bool>();
        static HashSet<string> heldLastFrame = new HashSet<string>();

        internal static void Reset() { axes.Clear(); held.Clear(); heldLastFrame.Clear(); }

        internal static void EndFrame()
        {
            heldLastFrame.Clear();
            foreach (var kv in held) if (kv.Value) heldLastFrame.Add(kv.Key);
        }

        /// <summary>
        /// An axis or button that the host never set reads 0 or false here, where Unity throws for
        /// one not defined in its input settings.
        /// </summary>
        public static float GetAxis(string axisName) { return axes.TryGetValue(axisName, out float v) ? v : 0; }
        /// <summary>
        /// Same value as GetAxis here; Unity's GetAxis adds smoothing that GetAxisRaw skips.
        /// </summary>
        public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
        public static bool GetButton(string buttonName) { return held.TryGetValue(buttonName, out bool h) && h; }
        public static bool GetButtonDown(string buttonName) { return GetButton(buttonName) && !heldLastFrame.Contains(buttonName); }
        public static bool GetButtonUp(string buttonName) { return !GetButton(buttonName) && heldLastFrame.Contains(buttonName); }
    }

    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
        public static bool fullScreen { get; set; }

        internal static void Reset() { width = 1280; height = 720; fullScreen = false; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class Application
    {
        public static void Quit() { Engine.QuitRequested = true; }
    }

    public static class Debug
    {
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0) { }
    }

    public static class Resources
    {
        /// <summary>The prefab registered under path, or a blank object named after it (missing art).</summary>
        public static Object Load(string path) { return Engine.Prefab(path); }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        /// <summary>The current scene ends at the end of the frame and the named one is built.</summary>
        public static void LoadScene(string sceneName) { Engine.RequestScene(sceneName); }

        public static Scene GetActiveScene() { return new Scene { name = Engine.activeScene }; }
    }
}
