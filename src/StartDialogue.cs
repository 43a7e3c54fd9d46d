/*
 * Runs the scripted steps of an opening scene in response to event names sent from dialogue. It
 * starts the music, freezes enemies, plays the gun pickup and throw animations, inserts extra
 * dialogue lines, and ends the level. If the linked trigger has already fired, Awake's handler
 * skips the dialogue and just starts the music.
 */
using UnityEngine;
using System.Collections;
using FMODUnity;

using FMOD.Studio;

public class StartDialogue : DialogueTrigger
{
    public GameObject dialogueTrigger;
    public LayerMask enemyMask;

    void Awake()
    {
        // Subscribed in Awake so the handler is in place before the TriggerOnce can report an
        // earlier trigger.
        dialogueTrigger.GetComponent<TriggerOnce>().OnAlreadyTriggered += StartDialogue_OnAlreadyTriggered;
    }

    void StartDialogue_OnAlreadyTriggered()
    {
        dialogueTrigger.SetActive(false);
        GameObject cam = GameObject.Find("Main Camera");
        cam.GetComponent<StudioEventEmitter>().Play();
    }

    

    public override IEnumerator RecieveEvent(string eventName)
    {
        if (eventName == "StartMusic")
        {
            GameObject.Find("SpaceMan").GetComponent<Cutscene_Level_01>().ActivateObjects();
            GameObject cam = GameObject.Find("Main Camera");
            cam.GetComponent<StudioEventEmitter>().Play();
            GameObject.Find("Player").GetComponent<Player>().ForceJump(new Vector2(0, 4));
            
        }

        if (eventName == "StopEnemies")
        {
            // A box centred at the origin with float.MaxValue size reaches about ±MaxValue/2,
            // covering every enemy on the mask.
            Bounds levelBounds = new Bounds(new Vector3(0, 0, 0), new Vector3(float.MaxValue, float.MaxValue, float.MaxValue));

            Collider2D[] colliders = Physics2D.OverlapAreaAll(levelBounds.max, levelBounds.min, enemyMask);
            foreach (Collider2D collider in colliders)
            {
                Enemy e = collider.gameObject.GetComponent<Enemy>();
                if (e != null)
                {
                    // Stopping coroutines and disabling both the Enemy and its Animator freezes
                    // enemies in their current pose.
                    e.StopAllCoroutines();
                    e.enabled = false;
                }

                Animator a = collider.gameObject.GetComponent<Animator>();
                if (a != null)
                {
                    a.enabled = false;
                }


            }
        }

        if (eventName == "PickupGun")
        {
            GameObject player = GameObject.Find("Player");
            player.GetComponent<Animator>().SetLayerWeight(0, 1);
            player.GetComponent<Animator>().SetLayerWeight(1, 0);

            // The bool is raised for one frame only, so the transition fires once and does not
            // retrigger.
            player.GetComponent<Animator>().SetBool("PickupGun", true);
            yield return new WaitForEndOfFrame();
            player.GetComponent<Animator>().SetBool("PickupGun", false);

            // Waits while layer 0 reports the grab state, then removes the ground gun and enables
            // the player's gun and shooting.
            while (player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Gun Layer.SpaceManGrab"))
            {
                yield return new WaitForEndOfFrame();
            }

            Destroy(GameObject.Find("GunOnGround"));
            SessionData.Instance.SetInt("PlayerGun", 1);
            player.transform.Find("PlayerGun").GetComponent<SpriteRenderer>().enabled = true;
            player.GetComponent<Weapon>().canShoot = true;
        }

        if (eventName == "EnableEnemy")
        {
            GameObject.Find("EnemyJumperTutorial").GetComponent<Enemy>().enabled = true;
        }

        if (eventName == "ThrowGun")
        {
            DialogueBox dialogue = GameObject.Find("TextBox").GetComponent<DialogueBox>();

            // Clones the previous and current events so the shared assets stay unchanged. The
            // first clone replays the prior speaker with new text; the second re-fires this step
            // as "ThrowGun2". This needs currentDialogueEvent to be at least 1.
            DialogueEventAsset GunDialogue = Instantiate<DialogueEventAsset>(dialogue.s.dialogue.events[dialogue.s.currentDialogueEvent - 1]);
            GunDialogue.text = "Guess I won't be needing this anymore...";
            
            DialogueEventAsset GunEvent = Instantiate<DialogueEventAsset>(dialogue.s.dialogue.events[dialogue.s.currentDialogueEvent]);
            GunEvent.triggerEventName = "ThrowGun2";

            yield return dialogue.InsertEventText(GunDialogue);
            yield return dialogue.InsertEventText(GunEvent);
        }

        if (eventName == "ThrowGun2")
        {
            GameObject player = GameObject.Find("Player");

            player.GetComponent<Animator>().SetBool("ThrowAwayGun", true);
            yield return new WaitForEndOfFrame();
            player.GetComponent<Animator>().SetBool("ThrowAwayGun", false);

            while (player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Gun Layer.ThrowAwayGun"))
            {
                yield return new WaitForEndOfFrame();
            }
        }

        if (eventName == "WalkOut")
        {
            Tiled2Unity.TiledMap map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
            // Lifts the map edge collision and stops the camera controller so the player can leave
            // the screen before the level ends.
            map.disableBoundCollision = true;
            GameObject.Find("Main Camera").GetComponent<CameraController>().enabled = false;
            yield return Global.OnLevelEnd("Boss_01");
        }

        yield break;
    }
}
