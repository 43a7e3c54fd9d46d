using System;
using System.Collections;
using UnityEngine;

public static class Util
{
    /// <summary>
    /// Calls action once a frame with the fraction of duration that has passed, from 0 while it
    /// stays under 1; the last call may stop short of 1.
    /// </summary>
    public static IEnumerator OverTime(float duration, Action<float> action)
    {
        return OverTime(duration, (p, elapsed) => action(p));
    }

    public static IEnumerator OverTime(float duration, Action<float, float> action)
    {
        float elapsed = 0;
        while (elapsed < duration)
        {
            action(elapsed / duration, elapsed);
            yield return null;
            elapsed += Time.deltaTime;
        }
    }

    /// <summary>
    /// Runs a coroutine, and every IEnumerator it yields, to its end at once; other yields are
    /// skipped.
    /// </summary>
    public static void RunCoroutineInstant(IEnumerator routine)
    {
        while (routine.MoveNext())
        {
            IEnumerator nested = routine.Current as IEnumerator;
            if (nested != null)
                RunCoroutineInstant(nested);
        }
    }
}
