/*
 * Each method divides t by d to get progress and shapes it with a curve. It then scales the result
 * by c from b, so t = 0 gives b and t = d gives b + c.
 */
using UnityEngine;

/// <summary>
/// Robert Penner's easing equations: t is the time, b the start value, c the change and d the
/// duration.
/// </summary>
public static class Easings
{
    public static float inQuad(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t + b;
    }

    public static float outQuad(float t, float b, float c, float d)
    {
        t /= d;
        return -c * t * (t - 2) + b;
    }

    public static float inCubic(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t + b;
    }

    public static float outCubic(float t, float b, float c, float d)
    {
        // Shifting t to run from -1 to 0 makes the cubic end flat at t = d.
        t = t / d - 1;
        return c * (t * t * t + 1) + b;
    }

    public static float inQuint(float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t * t * t + b;
    }

    public static float inSine(float t, float b, float c, float d)
    {
        return -c * Mathf.Cos(t / d * (Mathf.PI / 2)) + c + b;
    }

    public static float inExpo(float t, float b, float c, float d)
    {
        // Without the t == 0 case, 2^-10 would start c/1024 above b.
        return t == 0 ? b : c * Mathf.Pow(2, 10 * (t / d - 1)) + b;
    }

    public static float outExpo(float t, float b, float c, float d)
    {
        return t == d ? b + c : c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
    }

    public static float inBack(float t, float b, float c, float d, float s = 1.70158f)
    {
        t /= d;
        // With s = 1.70158 the value first dips below b: at t/d = 0.5 it is b - 0.0877c.
        return c * t * t * ((s + 1) * t - s) + b;
    }

    public static float outBack(float t, float b, float c, float d, float s = 1.70158f)
    {
        t = t / d - 1;
        return c * (t * t * ((s + 1) * t + s) + 1) + b;
    }
}
