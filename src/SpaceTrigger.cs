/*
 * Dialogue trigger for an asteroid collision. "HideBox" hides the text box for 3 s, shows it again
 * and starts AsteroidHit, which eases BigAsteroid 95 units left and then makes the dialogue skip
 * with empty text. "Hit" plays the impact sound, detaches SpaceMan, sets ship, SpaceMan and
 * asteroid spinning, and starts LoadNextLevel. That coroutine slows time, ramps it back, waits,
 * fades to black, stops sounds and loads FinalLevel.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class SpaceTrigger : DialogueTrigger {

    
    void Start()
    {
    }

    [FMODUnity.EventRef]
    public string HitSound;

    IEnumerator LoadNextLevel()
    {
        Time.timeScale = .1f;
        // WaitForSeconds runs on scaled time, so at scale 0.1 this wait takes about one real
        // second.
        yield return new WaitForSeconds(.1f);

        // Time then ramps back up to normal.
        yield return Util.OverTime(.15f, p =>
        {
            // Ramps the time scale linearly from 0.1 at p 0 to 1 at p 1.
            Time.timeScale = .1f + p * (1 - .1f);
        });
        Time.timeScale = 1f;

        yield return new WaitForSeconds(2f);

        Image wipe = GameObject.Find("FullscreenWipe").GetComponent<Image>();
        // The wipe is made fully filled but transparent, and then only its alpha is faded from 0
        // to 1 over 0.5 s.
        wipe.color = new Color(0f, 0f, 0f, 0f);
        wipe.fillAmount = 1;

        yield return Util.OverTime(.5f, p =>
        {
            wipe.color = new Color(0f, 0f, 0f, p);
        });
        // Sounds are stopped, with fade-out on the "bus:/Sound" bus, before the scene load.
        Global.StopAllLoopingSounds();
        FMOD.Studio.Bus sound_bus;
        FMODUnity.RuntimeManager.StudioSystem.getBus("bus:/Sound", out sound_bus);
        sound_bus.stopAllEvents(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);

        SceneManager.LoadScene("FinalLevel");
    }

    IEnumerator AsteroidHit()
    {
        GameObject asteroid = GameObject.Find("BigAsteroid");
        Vector2 start = asteroid.transform.position;
        yield return Util.OverTime(1.8f, p =>
        {
            // Quintic ease-in, clamped so the asteroid ends exactly 95 units to the left.
            p = Easings.inQuint(p, 0f, 1f, 1f);
            p = Mathf.Clamp(p, 0f, 1f);

            asteroid.transform.position = start + new Vector2(-95f, 0f) * p;
        });

        GameObject textBox = GameObject.Find("TextBox");
        textBox.GetComponent<DialogueBox>().s.skipDialogue = true;
        textBox.transform.FindChild("TextBoxText").GetComponent<Text>().text = string.Empty;
    }

    public override IEnumerator RecieveEvent(string eventName)
    {

        if (eventName == "HideBox")
        {
            Global.DisableTextBox();
            yield return new WaitForSeconds(3f);
            Global.EnableTextBox();
            StartCoroutine(AsteroidHit());
        }

        if (eventName == "Hit")
        {
            var hit = FMODUnity.RuntimeManager.CreateInstance(HitSound);
            hit.start();
            hit.release();

            GameObject ship = GameObject.Find("Spaceship");
            ship.GetComponent<SpinAround>().enabled = true;
            GameObject spaceMan = GameObject.Find("SpaceMan");
            // Detached so the offset and spin act in world space rather than following the ship.
            spaceMan.transform.SetParent(null);
            spaceMan.transform.position += new Vector3(-1.5f, 1f);
            spaceMan.GetComponent<Sprite_FollowParent>().enabled = false;
            spaceMan.GetComponent<SpinAround>().enabled = true;
            StartCoroutine(LoadNextLevel());
            // The asteroid's spin velocity is set after LoadNextLevel has been started.
            GameObject.Find("BigAsteroid").GetComponent<SpinAround>().velocity.x = -150f;
            GameObject.Find("BigAsteroid").GetComponent<SpinAround>().velocity.y = 5f;
        }
        yield break;
    }
}
