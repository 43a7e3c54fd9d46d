/*
 * Dialogue trigger for a launch cutscene. "Start" weights SpaceMan's animator to layer 1. "Fly"
 * walks him 3 units left in 1 s, destroys him, raises the SpaceManShip figure, shakes the idle
 * ship, plays the launch sound and lifts the ship 20 units with quadratic ease-in. It then sets
 * SessionData "ExitCutscene" to 1 and loads MainMenu, where that value selects the ending. Because
 * Fly yields throughout, the dialogue waits for the whole sequence.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;

public class FlyDialogue : DialogueTrigger
{

    [FMODUnity.EventRef]
    public string SpaceshipSound;

    public override IEnumerator RecieveEvent(string eventName)
    {
        GameObject guy = GameObject.Find("SpaceMan");
        Animator anim = guy.GetComponent<Animator>();

        if (eventName == "Start")
        {
            anim.SetLayerWeight(0, 0f);
            anim.SetLayerWeight(1, 1f);
        }

        if (eventName == "Fly")
        {
            anim.SetBool("Moving", true);
            Vector2 start = guy.transform.position;
            yield return Util.OverTime(1f, p =>
            {
                guy.transform.position = start + new Vector2(-3f, 0f) * p;
            });
            GameObject.Destroy(guy);

            GameObject guy2 = GameObject.Find("SpaceManShip");
            start = guy2.transform.localPosition;
            yield return Util.OverTime(.4f, p =>
            {
                guy2.transform.localPosition = start + new Vector2(0f, .22f) * p;
            });

            yield return new WaitForSeconds(.3f);

            GameObject ship = GameObject.Find("Spaceship_Idle");
            Vector2 ship_pos = ship.transform.position;
            yield return Util.OverTime(.3f, p =>
            {
                // Sine wobble of ±0.05 units; p running 0 to 1 covers 20 radians, about 3.2 shakes
                // in 0.3 s.
                ship.transform.position = ship_pos + new Vector2(Mathf.Sin(p*20f) * .05f, 0f);
            });

            var sound = FMODUnity.RuntimeManager.CreateInstance(SpaceshipSound);
            sound.start();
            sound.release();

            ship_pos = ship.transform.position;
            yield return Util.OverTime(2f, p =>
            {
                p = Easings.inQuad(p, 0f, 1f, 1f);
                ship.transform.position = ship_pos + new Vector2(0f, 20f) * p;
            });
            // Written before the load so the menu scene reads 1 when it starts.
            Singleton<SessionData>.Instance.SetInt("ExitCutscene", 1);

            yield return Global.LoadLevel("MainMenu");
        }
    }

}
