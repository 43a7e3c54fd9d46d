// Stand-in for the DebugExtension debug-drawing asset: it draws nothing.
using UnityEngine;

public static class DebugExtension
{
    public static void DrawPoint(Vector3 position, float scale = 1) { }
    public static void DrawPoint(Vector3 position, Color color, float scale = 1) { }
}
