/*
 * Finds the closest point on a segment by projecting onto it. For a polygon it tries every edge,
 * joining the last vertex back to the first, and keeps the candidate with the smallest squared
 * distance.
 */
using UnityEngine;

public static class MathUtility
{
    public static Vector2 GetClosestPointOnLineSegment(Vector2 a, Vector2 b, Vector2 point)
    {
        Vector2 ab = b - a;
        float lengthSquared = ab.sqrMagnitude;
        if (lengthSquared == 0)
            return a;
        // t is the projection's fraction along ab, clamped so points past an end snap to it:
        // a=(0,0), b=(2,0), point=(3,1) gives 1.5, clamped to 1, returning b.
        float t = Mathf.Clamp01(Vector2.Dot(point - a, ab) / lengthSquared);
        return a + ab * t;
    }

    /// <summary>
    /// The closest point to point on the edges of the closed polygon path.
    /// </summary>
    public static Vector2 FindClosestPointOnPolygon(Vector2[] path, Vector2 point)
    {
        Vector2 closest = path[0];
        float best = float.MaxValue;
        for (int i = 0; i < path.Length; i++)
        {
            Vector2 candidate = GetClosestPointOnLineSegment(path[i], path[(i + 1) % path.Length], point);
            float distance = (candidate - point).sqrMagnitude;
            if (distance < best)
            {
                best = distance;
                closest = candidate;
            }
        }
        return closest;
    }
}
