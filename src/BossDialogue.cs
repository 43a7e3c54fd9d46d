/*
 * Runs a boss-fight intro as a dialogue trigger. Awake takes the player's gun and controls away,
 * and Start gives the player a constant forced input. RecieveEvent then reacts to named dialogue
 * events: camera pan, slug rise, boulder drop, health fill, gun pickup, fight start and scene
 * switch. When the linked TriggerOnce reports it had already fired, the handler skips the
 * cutscene: it restores control and snaps camera, player and boulder to the end positions the
 * events would reach. It then runs the health fill and fight start through StartBossFightFast,
 * whose fastStart flag mutes the fill sounds in the shared health code.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class BossDialogue : DialogueTrigger
{
	public GameObject dialogueTrigger;
    [FMODUnity.EventRef]
    public string StompSound;
    bool fastStart;
    [FMODUnity.EventRef]
    public string LaserSound;
    [FMODUnity.EventRef]
    public string FillSound;

	void Awake ()
	{
		GameObject player = GameObject.Find("Player");
		// Weights layer 1 fully and layer 0 not at all. Layer 0 holds the "Gun Layer" states
		// checked in PickupGun, so the player starts unarmed and frozen until that event reverses
		// this.
		player.GetComponent<Animator>().SetLayerWeight(1,1f);
		player.GetComponent<Animator>().SetLayerWeight(0,0f);
		player.transform.FindChild("PlayerGun").GetComponent<SpriteRenderer>().enabled = false;
		player.GetComponent<Player>().canMove = false;
		player.GetComponent<Weapon>().canShoot = false;

		// Registers the skip path: the handler below replaces the whole cutscene when the trigger
		// reports an earlier firing.
		dialogueTrigger.GetComponent<TriggerOnce>().OnAlreadyTriggered += BossDialogue_OnAlreadyTriggered;
	}

	void Start ()
	{
		Player player = GameObject.Find("Player").GetComponent<Player>();				
		// Input of (1,0) keeps being applied until the "StartCutscene" event sets it back to zero.
		player.forceInput = new Vector2(1f,0f);
	}

	void BossDialogue_OnAlreadyTriggered ()
	{
		StartCoroutine(StartBossFightFast());
        // Turns the trigger object off so the dialogue does not start on top of the skipped state.
        dialogueTrigger.SetActive(false);

		GameObject player = GameObject.Find("Player");
		player.GetComponent<Animator>().SetLayerWeight(0,1f);
		player.GetComponent<Animator>().SetLayerWeight(1,0f);
		player.transform.Find("PlayerGun").GetComponent<SpriteRenderer>().enabled = true;
		player.GetComponent<Weapon>().canShoot = true;
		player.GetComponent<Player>().canMove = true;
		player.GetComponent<Player>().forceInput = new Vector2(0f,0f);
		
		// CamPos is also the end point of the PanOver easing, so both paths leave the camera in
		// the same place.
		GameObject.Find("Main Camera").transform.position = GameObject.Find("CamPos").transform.position;
		
		player.transform.position = GameObject.Find("PlayerPos").transform.position;

        Bounds wall_bounds = GameObject.Find("MakeWall").GetComponent<BoxCollider2D>().bounds;
        // Marks the MakeWall collider bounds as wall on the tiled map, just as PanOver does after
        // its pan.
        GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>().MarkAsWall(wall_bounds);

        GameObject boulder = GameObject.Find("Boulder");
        // Puts the boulder at MakeWall's height, the end point DropBoulder animates it to.
        boulder.transform.position = new Vector3(boulder.transform.position.x, GameObject.Find("MakeWall").transform.position.y);

		GameObject.Find("Main Camera").GetComponent<CameraController>().canMove = true;
		// start_position is read after the camera has moved, the same order PanOver uses.
		GameObject.Find("Main Camera").GetComponent<CameraController>().start_position = GameObject.Find("Main Camera").transform.position;
	}

	IEnumerator StartBossFightFast ()
	{
        // Set before the health events run so StartHealth and ExtraHealth skip their fill sounds.
        fastStart = true;
        Util.RunCoroutineInstant(RecieveEvent("StartHealth"));
        Util.RunCoroutineInstant(RecieveEvent("DropTheSlug"));

        GameObject slug = GameObject.Find("Boss1_Slug");
        Animator slugAnim = slug.GetComponent<Animator>();
        slugAnim.SetTrigger("StartImmediatly");

        // Yields to BeginFight, which enables the boss behaviour and starts the camera's event
        // emitter.
        yield return RecieveEvent("BeginFight");
	}

    /// <summary>
    /// Started by "MoreHealth". Each pass of the outer loop lights one more bar on the extra meter
    /// and refills the main meter from empty. Each later pass fills one step faster because
    /// barsPerCycle grows. The extra meter ends at NumberOfBars - 1 bars.
    /// </summary>
    IEnumerator ExtraHealth()
    {
        GameObject bossHealth = GameObject.Find("Boss_Health");
        Bar bossHealthBar = bossHealth.GetComponent<Bar>();
        bossHealthBar.enabled = true;

        GameObject bossHealthExtra = GameObject.Find("Boss_HealthExtra");
        Bar bossHealthBarExtra = bossHealthExtra.GetComponent<Bar>();
        bossHealthBarExtra.enabled = true;

        int barsPerCycle = 5;

        for (int numBars = 1; numBars < bossHealthBarExtra.NumberOfBars; numBars++)
        {
            bossHealthBarExtra.barsActive = numBars;
            bossHealthBar.barPercent = 0f;
            for (int i = 0; i < bossHealthBar.NumberOfBars; i++)
            {
                if (!fastStart)
                {
                    var fillSound = FMODUnity.RuntimeManager.CreateInstance(FillSound);
                    fillSound.start();
                    fillSound.release();
                }
                // Each step advances i by barsPerCycle, and the for loop then adds one more. With
                // barsPerCycle 5, barsActive goes 5, 11, 17 and so on, one step per 0.01 s wait.
                // On the next pass the step is 7.
                for (int b = 0; b < barsPerCycle; b++)
                {
                    i++;
                    bossHealthBar.barsActive = i;
                }
                yield return new WaitForSeconds(0.01f);
            }
            if (!fastStart)
            {
                var fillSound = FMODUnity.RuntimeManager.CreateInstance(FillSound);
                fillSound.start();
                fillSound.release();
            }
            barsPerCycle++;
        }
    }
    /// <summary>
    /// Drains the meters in reverse. The extra meter counts down from its current value to 0, and
    /// on each count the main meter is set full and then emptied. The first step of each drain
    /// removes barsPerCycle; every later step removes barsPerCycle + 1. Starting from N, the first
    /// pass (barsPerCycle 50) gives N-50 and then N-101.
    /// </summary>
    IEnumerator RemoveHealth()
    {
        GameObject bossHealth = GameObject.Find("Boss_Health");
        Bar bossHealthBar = bossHealth.GetComponent<Bar>();

        GameObject bossHealthExtra = GameObject.Find("Boss_HealthExtra");
        Bar bossHealthBarExtra = bossHealthExtra.GetComponent<Bar>();
        bossHealthBarExtra.enabled = true;

        int barsPerCycle = 50;

        for (int numBars = bossHealthBarExtra.barsActive; numBars >= 0; numBars--)
        {
            bossHealthBarExtra.barsActive = numBars;
            bossHealthBar.barsActive = bossHealthBar.NumberOfBars;
            for (int i = bossHealthBar.barsActive; i >= 0; i -= 1)
            {
                for (int b = 0; b < barsPerCycle; b++)
                {
                    i -= 1;
                    bossHealthBar.barsActive = i;
                }
                yield return new WaitForSeconds(0.01f);
            }
            barsPerCycle++;
        }
    }
    
    IEnumerator DropBoulder()
    {
        yield return new WaitForSeconds(0.3f);
        GameObject bossObj = GameObject.Find("Boss1");
        Boss_01 boss = bossObj.GetComponent<Boss_01>();
        Animator mechAnim = bossObj.GetComponent<Animator>();
        mechAnim.SetBool("JumpStance", true);

        yield return new WaitForSeconds(0.2f);
        
        // The boss rises with velocity 15 that falls by 40 per second. Over the 0.2 s jump it
        // climbs about 15*0.2 - 0.5*40*0.04 = 2.2 units and is still moving up when the fall
        // begins.
        float vel_up = 15f;  
        float grav = 40f;  
   
        float wait = 0.2f;
        float start_y = 5.6f;
        
        mechAnim.SetBool("Jump", true);

        yield return Util.OverTime(wait, p => 
        {
            boss.transform.position += new Vector3(0, vel_up) * Time.deltaTime;
            vel_up -= grav * Time.deltaTime;
        });

        mechAnim.SetBool("Jump", false);
        mechAnim.SetBool("Fall", true);

        Vector2 start = boss.transform.position;

        yield return Util.OverTime(0.4f, p =>
        {
            // The back easing first dips below zero; clamping turns that dip into a short hang
            // before the drop.
            float mag = Easings.inBack(p, 0f, 1f, 1f, 1.70158f);
            mag = Mathf.Clamp(mag, 0f, 1f);
            // At mag 1 the y offset equals start.y - start_y, so the boss lands at start_y. For
            // example, start.y 7.8 with mag 0.5 gives y 6.7.
            boss.transform.position = start - new Vector2(0f, start.y - start_y) * mag;
        });

        // Pins the landing height so it does not depend on the last eased frame.
        boss.transform.position = new Vector3(boss.transform.position.x, start_y, 0f);

        var sound = FMODUnity.RuntimeManager.CreateInstance(StompSound);
        sound.start();
        sound.release();

        Global.ShakeCamera(.2f, 0.2f, 0.35f);
        mechAnim.SetBool("Fall", false);
        mechAnim.SetBool("JumpStance", false);

        GameObject boulder = GameObject.Find("Boulder");
        Vector2 b_start = boulder.transform.position;
        // The boulder falls straight down to MakeWall's height with quadratic ease-in, ending
        // where the skip handler places it.
        Vector2 b_end = new Vector2(boulder.transform.position.x, GameObject.Find("MakeWall").transform.position.y);

        yield return Util.OverTime(.35f, p =>
        {
            float mag = Easings.inQuad(p, 0f, 1f, 1f);
            boulder.transform.position = b_start + (b_end - b_start) * mag;
        });
        boulder.transform.position = b_end;
    }

    /// <summary>
    /// Each event name is checked against its own if, and the matching branch either yields inline
    /// so the dialogue waits, or starts a coroutine and returns at once. DropTheBoulder, MoreHealth
    /// and SwitchScene return at once. PanOver waits 2 s, DropTheSlug 0.8 s, StartHealth one frame
    /// per bar, and PickupGun until the grab animation ends.
    /// </summary>
    public override IEnumerator RecieveEvent(string eventName)
	{
		if (eventName == "StartCutscene")
		{
			Player player = GameObject.Find("Player").GetComponent<Player>();
			player.forceInput = new Vector2(0f,0f);
		}

		if (eventName == "PanOver")
		{
			GameObject camera = GameObject.Find("Main Camera");
			Vector3 start = camera.transform.position;
			Vector3 end = GameObject.Find("CamPos").transform.position;
            yield return Util.OverTime(2f, p =>
            {
                float mag = Easings.inSine(p,0f,1f,1f);
                mag = Mathf.Clamp(mag,0f,1f);
                camera.transform.position = start + (end - start)*mag;
            });
            // Camera following is enabled only after the pan finishes, and its start position is
            // taken from the final camera spot.
            camera.GetComponent<CameraController>().canMove = true;
            camera.GetComponent<CameraController>().start_position = camera.transform.position;

            Bounds wall_bounds = GameObject.Find("MakeWall").GetComponent<BoxCollider2D>().bounds;
            GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>().MarkAsWall(wall_bounds);
		}
        if (eventName == "DropTheSlug")
        {
            GameObject slug = GameObject.Find("Boss1_Slug");
            Animator slugAnim = slug.GetComponent<Animator>();
            slugAnim.SetBool("Rise", true);
            slug.GetComponent<Sprite_FollowParent>().enabled = true;

            yield return new WaitForSeconds(0.8f);
        }
        
        if (eventName == "DropTheBoulder")
        {
            StartCoroutine(DropBoulder());
        }


        if (eventName == "StartHealth")
        {
            GameObject bossHealth = GameObject.Find("Boss_Health");
            Bar bossHealthBar = bossHealth.GetComponent<Bar>();
            bossHealthBar.enabled = true;

            bossHealthBar.barPercent = 0f;

            // Lights bars 1 to NumberOfBars one per frame. The while loop holds the fill while
            // Time.deltaTime is zero, as when the time scale is 0.
            for (int i = 0; i < bossHealthBar.NumberOfBars; i++)
            {
                bossHealthBar.barsActive = i + 1;
                if (!fastStart)
                {
                    var fillSound = FMODUnity.RuntimeManager.CreateInstance(FillSound);
                    fillSound.start();
                    fillSound.release();
                }
                while (Time.deltaTime == 0)
                    yield return null;
                yield return null;
            }
        }

        if (eventName == "MoreHealth")
        {
            StartCoroutine(ExtraHealth());
        }

        if (eventName == "PickupGun")
        {
            GameObject player = GameObject.Find("Player");
            player.GetComponent<Animator>().SetLayerWeight(0,1f);
            player.GetComponent<Animator>().SetLayerWeight(1,0f);

            // The bool is true for a single frame, so the animator sees it as a one-shot request.
            player.GetComponent<Animator>().SetBool("PickupGun", true);
            yield return new WaitForEndOfFrame();
            player.GetComponent<Animator>().SetBool("PickupGun", false);
            // Waits while layer 0 is still in the grab state, then gives back the gun, shooting
            // and movement.
            while (player.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0).fullPathHash == Animator.StringToHash("Gun Layer.SpaceManGrab"))
            {
                yield return new WaitForEndOfFrame();
            }
            player.transform.Find("PlayerGun").GetComponent<SpriteRenderer>().enabled = true;
            player.GetComponent<Weapon>().canShoot = true;
            player.GetComponent<Player>().canMove = true;
        }

		if (eventName == "BeginFight")
		{
			GameObject boss = GameObject.Find("Boss1");
			boss.GetComponent<Boss_01>().enabled = true;
            GameObject camera = GameObject.Find("Main Camera");
            camera.GetComponent<FMODUnity.StudioEventEmitter>().Play();
        }

		if (eventName == "SwitchScene")
		{
			GameObject textBox = GameObject.Find("TextBox");
			// forceNotMove is set on the text box before the level-end coroutine starts.
			textBox.GetComponent<DialogueBox>().s.forceNotMove = true;
			StartCoroutine(Global.OnLevelEnd("CutsceneLevel"));
		}

        yield break;
	}
}
