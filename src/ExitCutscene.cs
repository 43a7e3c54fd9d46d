/*
 * Picks one of two modes for this scene from the SessionData "ExitCutscene" value, which falls
 * back to -1 when missing. At 1 it plays the ending: the start parallax and title are hidden, the
 * hills sink, the credits scroll and the view then returns to the title screen. Any other value
 * shows the title view at once, with the exit parallax, credits and launch ship turned off. Awake
 * sets up the objects and starts the coroutine. In the ending mode Start plays the credits music,
 * adds one to "BeatGame" and clears every other session key, so a later load of the scene reads -1
 * and shows the plain menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ExitCutscene : MonoBehaviour {


    GameObject titleCanvas;
    ParallaxScrolling[] disabledParallax;
    [FMODUnity.EventRef]
    public string CreditsMusic;

	void Awake () {

        int exit_cutscene = Singleton<SessionData>.Instance.GetInt("ExitCutscene", -1);
        
        titleCanvas = GameObject.Find("TitleCanvas");

        if (exit_cutscene == 1)
        {
            GameObject off = GameObject.Find("Parallax_Start");
            // Kept in a field so Cutscene can fade these same sprites back in at its end.
            disabledParallax = off.transform.GetComponentsInChildren<ParallaxScrolling>();

            foreach (ParallaxScrolling p_scroll in disabledParallax)
            {
                // Alpha 0 hides the sprites without turning the objects off.
                p_scroll.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, 0);
            }

            titleCanvas.SetActive(false);
            GameObject.Find("Spaceship").GetComponent<SlowBob>().enabled = false;
            StartCoroutine(Cutscene());
        }
        else
        {
            GameObject camera = GameObject.Find("Main Camera");
            camera.transform.position = GameObject.Find("CameraLoc").transform.position;
            GameObject.Find("Parallax_Exit").SetActive(false);
            GameObject.Find("CreditsContainer").SetActive(false);
        }
	}

    void Start()
    {
        int exit_cutscene = Singleton<SessionData>.Instance.GetInt("ExitCutscene", -1);
        if (exit_cutscene == 1)
        {
            var credits_music = FMODUnity.RuntimeManager.CreateInstance(CreditsMusic);
            credits_music.start();
            credits_music.release();
            Singleton<SessionData>.Instance.SetInt("BeatGame", Singleton<SessionData>.Instance.GetInt("BeatGame", 0) + 1);

			// Keys are copied out first so no entry is removed while the key collection is being
			// enumerated.
			var removing = new List<string>();

			foreach (var k in Singleton<SessionData>.Instance.sessionData.Keys)
			{
				if (k != "BeatGame")
				{
					removing.Add(k);
				}
			}
			foreach (var k in removing)
			{
				Singleton<SessionData>.Instance.sessionData.Remove(k);
			}
        }
        else
        {
            GameObject camera = GameObject.Find("Main Camera");
            camera.GetComponent<FMODUnity.StudioEventEmitter>().Play();
            GameObject.Find("LaunchSpaceship").SetActive(false);
        }
    }

    IEnumerator Cutscene()
    {
        /*Move hills down*/
        float parallax_percent = 0.4f;
        GameObject fHills = GameObject.Find("FarAwayHills");
        GameObject cHills = GameObject.Find("CloseHills");
        yield return Util.OverTime(5f, p =>
        {
            float dist = 5f;
            // Close hills sink 5 units per second for 5 s, 25 units in all. Far hills move at 0.4
            // of that, 10 units, for a parallax effect.
            cHills.transform.position -= new Vector3(0f, dist) * Time.deltaTime;
            fHills.transform.position -= new Vector3(0f, dist * parallax_percent) * Time.deltaTime;
        });

        GameObject background = GameObject.Find("BackgroundPlanetImage");
        GameObject ship = GameObject.Find("LaunchSpaceship");
        // The vertical spin speed is cut to 90% for one second and then stopped.
        ship.GetComponent<SpinAround>().velocity.y *= 0.9f;
        yield return Util.OverTime(1f, p =>
        {
        });
        ship.GetComponent<SpinAround>().velocity.y = 0f;

        GameObject container = GameObject.Find("CreditsContainer");
        Vector2 start = container.transform.position;
        yield return Util.OverTime(30f, p =>
        {
            // The credits rise linearly by 2100 + Screen.height over 30 s while the planet image
            // fades out. At a 1080-pixel screen that is 3180 units, about 106 per second.
            container.transform.position = start + new Vector2(0f, 2100 + Screen.height) * p;
            background.GetComponent<UnityEngine.UI.Image>().color = new Color(1f, 1f, 1f, 1f - p);
        });

        yield return Util.OverTime(1.5f, p =>
        {
            // The ship turns from 90 to 0 degrees while the hidden parallax sprites fade back to
            // full alpha.
            ship.transform.rotation = Quaternion.Euler(0f, 0f, 90f - 90f * p);
            foreach (ParallaxScrolling p_scroll in disabledParallax)
            {
                p_scroll.GetComponent<SpriteRenderer>().color = new Color(1f, 1f, 1f, p);
            }
        });

        // Ends in the same state as the non-ending branch of Awake and Start: camera at CameraLoc,
        // bobbing ship, title shown and emitter playing.
        GameObject camera = GameObject.Find("Main Camera");
        camera.transform.position = GameObject.Find("CameraLoc").transform.position;
        GameObject.Find("Spaceship").GetComponent<SlowBob>().enabled = true;
        titleCanvas.SetActive(true);
        camera.GetComponent<FMODUnity.StudioEventEmitter>().Play();

        yield break;
    }

	void Update () {
        
	}
}
