using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Global
{
    static List<FMOD.Studio.EventInstance> loopingSounds = new List<FMOD.Studio.EventInstance>();

    /// <summary>
    /// Shakes the Main Camera and rumbles the pad for the same time.
    /// </summary>
    public static void ShakeCamera(float x, float y, float time)
    {
        GameObject.Find("Main Camera").GetComponent<CameraController>().ShakeCamera(x, y, time);
        GamepadVibrate.rumbleTime = time;
        GamepadVibrate.rumbleAmount = Mathf.Clamp01(Mathf.Max(x, y));
    }

    /// <summary>
    /// Loads another level; it starts without a checkpoint.
    /// </summary>
    public static IEnumerator LoadLevel(string scene)
    {
        StopAllLoopingSounds();
        Player.lastCheckpoint = new Vector2(0, 0);
        SceneManager.LoadScene(scene);
        yield break;
    }

    /// <summary>
    /// Fades the scene's FullscreenWipe, where it has one, to black before loading the level.
    /// </summary>
    public static IEnumerator OnLevelEnd(string scene)
    {
        GameObject wipeObject = GameObject.Find("FullscreenWipe");
        if (wipeObject != null)
        {
            Image wipe = wipeObject.GetComponent<Image>();
            wipe.fillAmount = 1;
            yield return Util.OverTime(0.5f, p =>
            {
                wipe.color = new Color(0f, 0f, 0f, p);
            });
            wipe.color = new Color(0f, 0f, 0f, 1f);
        }
        yield return LoadLevel(scene);
    }

    /// <summary>
    /// Reloads the active scene; Player.lastCheckpoint is kept.
    /// </summary>
    public static IEnumerator RestartLevel()
    {
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        yield break;
    }

    public static FMOD.Studio.EventInstance PlayLoopingSound(string path)
    {
        var sound = FMODUnity.RuntimeManager.CreateInstance(path);
        sound.start();
        loopingSounds.Add(sound);
        return sound;
    }

    public static void StopAllLoopingSounds()
    {
        foreach (var sound in loopingSounds)
        {
            sound.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            sound.release();
        }
        loopingSounds.Clear();
    }

    /// <summary>
    /// Hides the text box's images and texts; its dialogue keeps running.
    /// </summary>
    public static void DisableTextBox()
    {
        SetTextBoxVisible(false);
    }

    public static void EnableTextBox()
    {
        SetTextBoxVisible(true);
    }

    static void SetTextBoxVisible(bool visible)
    {
        foreach (Graphic graphic in GameObject.Find("TextBox").GetComponentsInChildren<Graphic>())
            graphic.enabled = visible;
    }
}
