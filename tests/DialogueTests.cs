/*
 * Tests for the dialogue box and the scripted cutscenes of each level. Each test builds a scene
 * inside Load, drives it with Seconds, Frames and Press, and checks the shown text, the box's
 * slide position, animator flags, played sound names, session values and the active scene. Level,
 * Opening, Arena and Title build the scenes and fill the shared box, player, walker, tutorial and
 * title fields, which the test reads after Load. Say and Timed make dialogue whose event lines
 * show their event's name, so the shown text tells which step is current. Session values outlast a
 * second Load, and three tests use this to check that a cutscene already played is skipped.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class DialogueTests : Scene
{
    /// <summary>
    /// Logs each event name it receives, then holds for one second; the first test reads log to see
    /// when an event fired and times the next line against that hold.
    /// </summary>
    class Recorder : DialogueTrigger
    {
        public List<string> log = new List<string>();

        public override IEnumerator RecieveEvent(string eventName)
        {
            log.Add(eventName);
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// An enemy with no overrides, so the opening's walker and tutorial enemies change only through
    /// what the cutscene does to them.
    /// </summary>
    class Idle : EnemyBase { }

    DialogueBox box;
    Player player;
    Enemy walker, tutorial;
    GameObject title;

    /// <summary>
    /// Each lookup runs by name on every call, so after a reload it finds the new scene's object;
    /// when the name is missing Find gives null and Get then throws.
    /// </summary>
    static GameObject Find(string name) { return GameObject.Find(name); }
    static T Get<T>(string name) { return Find(name).GetComponent<T>(); }
    static string Said { get { return Get<Text>("TextBoxText").text; } }
    static CameraController Cam { get { return Get<CameraController>("Main Camera"); } }
    static string Active { get { return SceneManager.GetActiveScene().name; } }
    static SessionData Session { get { return SessionData.Instance; } }
    /// <summary>
    /// Reads the enabled flag of the DialogueBox component on TextBox, not whether its Image is
    /// drawn.
    /// </summary>
    static bool Shown { get { return Get<DialogueBox>("TextBox").enabled; } }
    /// <summary>
    /// Needs both the Weapon's canShoot flag and the PlayerGun child's sprite to be on.
    /// </summary>
    static bool Armed(Player p) { return p.GetComponent<Weapon>().canShoot && p.transform.Find("PlayerGun").GetComponent<SpriteRenderer>().enabled; }
    // Bodies here are moved by the scripts alone, whatever tile collision does.
    static void Still(Component body) { body.GetComponent<TileController>().disabled = true; }

    static void Near(float x, float y, Vector3 actual)
    {
        // The cast to Vector2 drops z, so only x and y are compared, within 0.05 units.
        Assert.True(((Vector2)actual - new Vector2(x, y)).magnitude < 0.05f);
    }

    // Lets the line finish typing, then presses Submit to go on.
    static void Next()
    {
        Seconds(1.5f);
        Press("Submit");
    }

    static DialogueEventAsset Timed(string text, string eventName)
    {
        // The line fires eventName on the object named Events; with buttonAdvance off and a
        // waitTime of 1 it is the kind the tests let run on without a press.
        var line = Line(text, "Events", eventName);
        line.buttonAdvance = false;
        line.waitTime = 1;
        return line;
    }

    // A line per event, named after it; a name starting with '-' is a plain line.
    static DialogueAsset Say(params string[] events)
    {
        // For example Say("Wave", "-Hi") gives a line "Wave." that fires Wave on Events, then a
        // line whose text is "-Hi" with the dash kept. An empty name throws, since e[0] is read.
        return Dialogue(events.Select(e => e[0] == '-' ? Line(e) : Line(e + ".", "Events", e)).ToArray());
    }

    void Level(DialogueAsset d)
    {
        // The map is fifteen rows of forty '.' characters.
        Map(Enumerable.Repeat(new string('.', 40), 15).ToArray());
        box = TextBox();
        // With tile collision off and gravity 0 the player stays wherever a test sets its
        // position, which is how tests step onto triggers.
        Still(player = SpawnPlayer(2, 3));
        player.gravity = 0;
        // Naming the camera's music event lets tests look for "Music" in Played.
        Get<StudioEventEmitter>("Main Camera").Event = "Music";
        // Opening passes null, so its level has no trigger at (6, 3).
        if (d != null)
            Obj("Trigger", 6, 3, typeof(BoxCollider2D)).AddComponent<TriggerOnce>().dialogue = d;
    }

    [Fact]
    public void BoxTypesWaitsRunsEventsAndSlidesOut()
    {
        var first = Line("Hello there", "Events", "Wave");
        first.speakingCharacter = ScriptableObject.CreateInstance<CharacterAsset>();
        first.speakingCharacter.characterName = "Ann";
        first.speed = 0.5f;
        first.UsingTalkingAnimation = true;
        first.TalkingObject = "Talker";
        first.TalkingAnimation = "Talking";
        Recorder events = null;
        Load(() =>
        {
            box = TextBox();
            box.speakerName = Add<Text>("Name");
            events = Add<Recorder>("Events");
            Obj("Talker", 0, 0, typeof(Animator));
        });
        box.dialogue = Dialogue(first, Timed("Bye", null));
        box.enabled = true;
        // The box starts 100 below its resting place and has slid up to 0 within 0.7 seconds, with
        // 4 to 7 of the 11 characters of "Hello there" typed at speed 0.5.
        Assert.Equal(-100, box.transform.localPosition.y);
        Seconds(0.7f);
        Assert.Equal(0, box.transform.localPosition.y);
        Assert.InRange(Said.Length, 4, 7);
        Assert.True(box.speakerName.text == "Ann" && Get<Animator>("Talker").GetBool("Talking"));
        string typed = Said;
        // With timeScale at 0 a Submit press changes nothing on screen.
        Time.timeScale = 0;
        Press("Submit");
        Assert.Equal(typed, Said);
        Time.timeScale = 1;
        // Back at normal speed, this press and a second's wait leave the full line shown but no
        // event fired; Wave fires only on the next press, which leaves the line.
        Press("Submit");
        Seconds(1);
        Assert.True(Said == "Hello there" && events.log.Count == 0);
        Press("Submit");
        // Within 0.9 seconds Wave has fired but the line is still shown; by 1.2 seconds the timed
        // "Bye" has replaced it, matching the Recorder's one-second hold.
        Seconds(0.9f);
        Assert.True(Said == "Hello there" && events.log.Single() == "Wave");
        Seconds(0.3f);
        Assert.Equal("Bye", Said);
        // The timed line's wait plus the slide-out leave the box disabled and back at -100 within
        // 1.4 seconds.
        Seconds(1.4f);
        Assert.False(box.enabled);
        Assert.Equal(-100, box.transform.localPosition.y);
    }

    [Fact]
    public void TriggerOnceStartsItsDialogueOnceAndReportsARetry()
    {
        int calls = 0;
        var d = Say("-Hi");
        var next = Say("-Bye");
        // NoCollider has no collider; the second trigger at (8, 3) holds the follow-up dialogue.
        Load(() => { Level(d); Add<TriggerOnce>("NoCollider"); Obj("Next", 8, 3, typeof(BoxCollider2D)).AddComponent<TriggerOnce>().dialogue = next; });
        Get<TriggerOnce>("Trigger").OnAlreadyTriggered += () => calls++;
        Frames(5);
        Assert.False(box.enabled);
        Assert.Single(Session.sessionData);
        // Stepping onto the first trigger opens its dialogue on the next frame without raising
        // OnAlreadyTriggered.
        player.transform.position = new Vector3(6, 3);
        Frames(1);
        Assert.True(box.enabled && box.s.dialogue == d && calls == 0);
        // The player moves onto the second trigger while the first dialogue is still open; once
        // that is dismissed, the box shows the second dialogue.
        player.transform.position = new Vector3(8, 3);
        Next();
        Seconds(0.5f);
        Assert.True(box.enabled && box.s.dialogue == next);

        // After the reload the first trigger counts as already used: its new handler raises calls
        // to 1 and no box opens.
        Load(() => Level(d));
        Get<TriggerOnce>("Trigger").OnAlreadyTriggered += () => calls++;
        player.transform.position = new Vector3(6, 3);
        Frames(5);
        Assert.True(calls == 1 && !box.enabled);
    }

    void Opening(DialogueAsset d)
    {
        Level(null);
        // The player and camera start off; the cutscene's activateList and its events bring them
        // back.
        player.gameObject.SetActive(false);
        Cam.enabled = false;
        var man = Obj("SpaceMan", -5, 10, typeof(Animator), typeof(TriggerOnce));
        var spin = man.AddComponent<SpinAround>();
        // After one second this velocity puts the man at (-5 + 8, 10 - 4) = (3, 6), the position
        // the test checks.
        spin.velocity = new Vector2(8, -4);
        spin.Rotation = 90;
        var cutscene = man.AddComponent<Cutscene_Level_01>();
        cutscene.dialogue = d;
        cutscene.PlayerSlamSound = "Slam";
        cutscene.activateList = new List<GameObject> { player.gameObject };
        var events = Add<StartDialogue>("Events");
        events.dialogueTrigger = man;
        events.enemyMask = LayerMask.GetMask("Enemy");
        // Objects the cutscene finds by name: the slam particles, the gun on the ground and the
        // trigger beside it.
        Obj("SlamParticles", 6, 3, typeof(ParticleSystem));
        Obj("GunOnGround", 10, 3);
        Obj("DialogueTriggerGun", 10, 3, typeof(BoxCollider2D), typeof(TriggerOnce));
        Still(walker = SpawnEnemy<Idle>("Walker", 30, 3));
        Still(tutorial = SpawnEnemy<Idle>("EnemyJumperTutorial", 12, 3));
        // Kept disabled so that the EnableEnemy event has something to turn on.
        tutorial.enabled = false;
    }

    [Fact]
    public void OpeningFliesInCrashesTalksWalksOutAndIsSkippedOnARetry()
    {
        Load(() => Opening(Say("StartMusic", "StopEnemies", "PickupGun", "EnableEnemy", "-Take it.", "ThrowGun", "WalkOut")));
        var man = Find("SpaceMan").transform;
        var anim = man.GetComponent<Animator>();
        Seconds(1);
        Near(3, 6, man.position);
        // The z angle is compared to one decimal place.
        Assert.Equal(270, man.eulerAngles.z, 1);
        Seconds(0.5f);
        Near(6.5f, 3, man.position);
        // The landing plays Slam, sets a 0.4 rumble and emits 1000 particles.
        Assert.True(Played.Contains("Slam") && GamepadVibrate.rumbleTime == 0.4f && Get<ParticleSystem>("SlamParticles").particleCount == 1000);
        Seconds(5);
        Assert.True(anim.GetBool("PullOut") && anim.GetBool("LayDown") && anim.GetBool("GetUp") && Shown);

        Next();
        // anim == null uses Unity's equality for destroyed objects, which is true once the
        // Animator has been destroyed.
        Assert.True(player.gameObject.activeSelf && Cam.enabled && anim == null && Played.Contains("Music"));
        Frames(1);
        Assert.Equal(4, player.velocity.y);
        Next();
        Assert.False(walker.enabled || walker.GetComponent<Animator>().enabled);
        Next();
        // PickupGun arms the player, clears the animator's layer 1 weight, removes GunOnGround and
        // stores PlayerGun as 1 in the session.
        Assert.True(player.GetComponent<Animator>().GetLayerWeight(1) == 0 && Armed(player) && Find("GunOnGround") == null);
        Assert.True(Session.GetInt("PlayerGun", 0) == 1);
        Next();
        Assert.True(tutorial.enabled);
        Next();
        Next();
        Seconds(1.5f);
        Assert.Equal("Guess I won't be needing this anymore...", Said);
        Next();
        Next();
        Seconds(0.5f);
        Assert.Equal("WalkOut.", Said);
        // The map and camera are captured before the scene switch, because after it the lookups by
        // name would reach the next scene's objects.
        var map = Get<Tiled2Unity.TiledMap>("Map");
        var cam = Cam;
        Next();
        Assert.True(map.disableBoundCollision && !cam.enabled);
        // WalkOut ends by loading the Boss_01 scene.
        Assert.Equal("Boss_01", Active);

        // On the second load, after one frame, the player and camera are on, the man and both gun
        // objects are gone and the new tutorial enemy is enabled.
        Load(() => Opening(Say("-Ow.")));
        Frames(1);
        Assert.True(player.gameObject.activeSelf && Cam.enabled && Find("SpaceMan") == null);
        Assert.True(Find("GunOnGround") == null && Find("DialogueTriggerGun") == null && tutorial.enabled);
    }

    void Arena(DialogueAsset d)
    {
        Level(d);
        // The camera starts fixed and unfocused; FightReady later expects canMove back on and the
        // camera at CamPos (20, 7).
        Cam.canMove = false;
        Cam.focus = null;
        var events = Add<BossDialogue>("Events");
        events.dialogueTrigger = Find("Trigger");
        events.StompSound = "Stomp";
        events.FillSound = "Fill";
        Obj("CamPos", 20, 7);
        Obj("PlayerPos", 16, 3);
        Obj("MakeWall", 12, 4, typeof(BoxCollider2D));
        Obj("Boulder", 12, 12);
        Obj("FullscreenWipe", 0, 0, typeof(RectTransform), typeof(Image));
        // Boss1's Boss_01 script starts disabled until the fight begins; Mech, the slug and
        // GroundSystem are made its children below.
        var boss = Obj("Boss1", 25, 5.6f, typeof(Animator), typeof(SpriteRenderer), typeof(Health), typeof(TileController));
        Still(boss.AddComponent<Boss_01>());
        boss.GetComponent<Boss_01>().enabled = false;
        var slug = Obj("Boss1_Slug", 25, 7, typeof(Animator), typeof(SpriteRenderer));
        slug.AddComponent<Sprite_FollowParent>().enabled = false;
        foreach (var part in new[] { Obj("Mech", 25, 5.6f, typeof(Health)), slug, Obj("GroundSystem", 25, 5, typeof(ParticleSystem)) })
            part.transform.SetParent(boss.transform);
        // The bars get 20 and 3 and start disabled; the test later expects at least 19, then
        // exactly 2, of them active.
        HudBar("Boss_Health", 20).enabled = false;
        HudBar("Boss_HealthExtra", 3).enabled = false;
    }

    void FightReady()
    {
        // Checks the end state shared by the full intro and the skipped one, then gives one frame
        // of right input and Fire to show the player moves and shoots, and releases both so later
        // steps start idle.
        Near(20, 7, Find("Main Camera").transform.position);
        // MakeWall's point at (12, 4) has become a wall tile.
        Assert.True(Cam.canMove && Get<Tiled2Unity.TiledMap>("Map").GetTileFromPoint(12, 4).isWall);
        Assert.True(Armed(player) && Get<Boss_01>("Boss1").enabled && Played.Contains("Music"));
        Engine.SetAxis("Horizontal", 1);
        Engine.SetButton("Fire", true);
        Frames(1);
        Assert.True(player.velocity.x > 0 && Played.Contains("event:/WeaponBase"));
        Engine.SetAxis("Horizontal", 0);
        Engine.SetButton("Fire", false);
    }

    [Fact]
    public void BossIntroPlaysThroughAndIsSkippedOnARetry()
    {
        Load(() => Arena(Say("StartCutscene", "PanOver", "DropTheSlug", "DropTheBoulder", "StartHealth",
            "MoreHealth", "PickupGun", "BeginFight", "SwitchScene")));
        Frames(1);
        // Before the trigger the player cannot move, is unarmed and is pushed right by forceInput.
        Assert.False(player.canMove || Armed(player));
        Assert.Equal(new Vector2(1, 0), player.forceInput);
        player.transform.position = new Vector3(6, 3);
        Frames(1);
        Assert.True(Shown);

        Next();
        // Leaving the StartCutscene line releases forceInput.
        Assert.Equal(Vector2.zero, player.forceInput);
        Next();
        Seconds(2);
        Next();
        Assert.True(Get<Animator>("Boss1_Slug").GetBool("Rise") && Get<Sprite_FollowParent>("Boss1_Slug").enabled);
        Next();
        Seconds(1.6f);
        // The boss stands at 5.6, Stomp plays and the boulder has fallen from 12 to 4.
        Assert.True(Find("Boss1").transform.position.y == 5.6f && Played.Contains("Stomp"));
        Assert.Equal(4, Find("Boulder").transform.position.y);
        Next();
        Frames(25);
        Assert.True(Get<Bar>("Boss_Health").enabled && Get<Bar>("Boss_Health").barsActive >= 19);
        Next();
        Seconds(1);
        Assert.True(Get<Bar>("Boss_HealthExtra").barsActive == 2 && Played.Contains("Fill"));
        Next();
        Next();
        FightReady();
        Next();
        Seconds(0.3f);
        // Leaving SwitchScene hides the box without sliding it out, and CutsceneLevel is active
        // within 0.6 seconds.
        Assert.True(!Shown && box.transform.localPosition.y == 0);
        Seconds(0.3f);
        Assert.Equal("CutsceneLevel", Active);

        // Cleared so the retry's checks see only sounds played after the reload.
        Played.Clear();
        Load(() => Arena(Say("-Huh?")));
        Frames(1);
        FightReady();
        // On the retry the player is placed at PlayerPos (16, 3) with control back, the slug
        // starts at once, the boulder is already down, Fill never plays and the trigger is gone.
        Near(16, 3, player.transform.position);
        Assert.True(player.forceInput == Vector2.zero && player.canMove && Get<Animator>("Boss1_Slug").GetBool("StartImmediatly"));
        Assert.Equal(4, Find("Boulder").transform.position.y);
        Assert.True(!Played.Contains("Fill") && Find("Trigger") == null && !Shown);
    }

    [Fact]
    public void SpaceHidesTheBoxThenTheAsteroidCutsInHitsAndEndsTheLevel()
    {
        Image wipe = null;
        Load(() =>
        {
            TextBox();
            Add<SpaceTrigger>("Events").HitSound = "Hit";
            var ship = Obj("Spaceship", 0, 0, typeof(SpriteRenderer));
            var man = Obj("SpaceMan", 1, 0, typeof(SpriteRenderer), typeof(Sprite_FollowParent));
            man.transform.SetParent(ship.transform);
            ship.AddComponent<SpinAround>().enabled = man.AddComponent<SpinAround>().enabled = false;
            Add<SpinAround>("BigAsteroid", 100, 0);
            wipe = Obj("FullscreenWipe", 0, 0, typeof(RectTransform)).AddComponent<Image>();
            Add<TriggerOnce>("Start").dialogue = Dialogue(Timed("Nice.", "HideBox"), Line("What is that noise coming closer", "Events", "Hit"), Line("Never"));
        }, "CutsceneLevel");
        // The test starts the engine loop itself; by the end it must have stopped.
        var engine = Global.PlayLoopingSound("Engine");
        // HideBox, fired by the timed first line, hides the box image and text within two seconds;
        // about three seconds later the box is back.
        Seconds(2);
        Assert.False(Get<Image>("TextBox").enabled || Get<Text>("TextBoxText").enabled);
        Seconds(3);
        Assert.True(Get<Image>("TextBox").enabled);
        Seconds(1.5f);
        // The Hit event leaves the text empty, detaches the man from the ship, sets both spinning,
        // sends the asteroid at (-150, 5) and slows time to 0.1.
        Assert.True(Said == "" && Played.Contains("Hit"));
        var man = Find("SpaceMan");
        Assert.True(man.transform.parent == null && !man.GetComponent<Sprite_FollowParent>().enabled && man.GetComponent<SpinAround>().enabled);
        Assert.True(Get<SpinAround>("Spaceship").enabled && Time.timeScale == 0.1f);
        Assert.Equal(new Vector2(-150, 5), Get<SpinAround>("BigAsteroid").velocity);
        Seconds(2);
        // Time returns to normal with the box off, then the wipe fades in, the engine stops and
        // FinalLevel loads.
        Assert.True(Time.timeScale == 1 && !Shown);
        Seconds(1.8f);
        engine.getPlaybackState(out var state);
        Assert.True(wipe.color.a > 0.9f && state == FMOD.Studio.PLAYBACK_STATE.STOPPED);
        Assert.Equal("FinalLevel", Active);
    }

    [Fact]
    public void EndingFliesOffToTheTitleWhichRollsTheCredits()
    {
        Transform ship = null;
        // A switch to MainMenu during this test builds that scene with Title, so the ending leads
        // to a full title scene.
        Engine.RegisterScene("MainMenu", Title);
        Load(() =>
        {
            TextBox();
            Add<FlyDialogue>("Events").SpaceshipSound = "Launch";
            Obj("SpaceMan", 5, 1, typeof(Animator));
            ship = Obj("Spaceship_Idle", 0, 0).transform;
            Obj("SpaceManShip", 0, 0.5f).transform.SetParent(ship);
            Add<TriggerOnce>("Start").dialogue = Dialogue(Timed("Ready.", "Start"), Line("Go!", "Events", "Fly"));
        }, "FinalLevel");
        // BeatGame starts at 1; after the ending it reads 2.
        Session.SetInt("BeatGame", 1);
        Seconds(2);
        var anim = Get<Animator>("SpaceMan");
        // After the timed Start line the man's animator has layer 0 at weight 0 and layer 1 at
        // weight 1.
        Assert.True(anim.GetLayerWeight(0) == 0 && anim.GetLayerWeight(1) == 1);
        // Fly makes the man walk left, then removes him; the passenger rises past 0.7 in the ship,
        // which climbs above 18.
        Next();
        Seconds(0.5f);
        Assert.True(anim.GetBool("Moving") && Find("SpaceMan").transform.position.x < 4);
        Seconds(1);
        Assert.True(Find("SpaceMan") == null && Find("SpaceManShip").transform.localPosition.y > 0.7f);
        Seconds(3.2f);
        Assert.True(ship.position.y > 18 && Played.Contains("Launch") && Active == "MainMenu");

        // ExitCutscene, set by the flight, makes the title roll the credits.
        Assert.Equal("Credits", Played.Last());
        // A KeyValuePair prints as "[key, value]", so BeatGame, now 2, is the session's only
        // entry.
        Assert.Equal("[BeatGame, 2]", Session.sessionData.Single().ToString());
        var stars = Get<SpriteRenderer>("Stars");
        // While the credits roll, the title canvas is hidden, the ship does not bob and the stars
        // are fully transparent.
        Assert.False(title.activeSelf || Get<SlowBob>("Spaceship").enabled || stars.color.a > 0);
        Seconds(16);
        // Sixteen seconds in, the hills are below -24.8, the launched ship has stopped, the
        // credits have risen past 500 and the title is still hidden.
        Assert.True(Find("CloseHills").transform.position.y < -24.8f && Get<SpinAround>("LaunchSpaceship").velocity.y == 0);
        Assert.True(Find("CreditsContainer").transform.position.y > 500 && !title.activeSelf);
        Seconds(22);
        // Twenty-two seconds later the stars show, the title is back, the ship bobs, Title music
        // is the last played and the camera is at CameraLoc (10, 5).
        Assert.True(stars.color.a > 0.95f && title.activeSelf && Get<SlowBob>("Spaceship").enabled && Played.Last() == "Title");
        Near(10, 5, Find("Main Camera").transform.position);
    }

    /// <summary>
    /// Builds the main menu for the title test and as the MainMenu scene the ending switches to; it
    /// also stores the title canvas in the title field.
    /// </summary>
    void Title()
    {
        var cam = Obj("Main Camera", 0, 0, typeof(Camera), typeof(StudioEventEmitter));
        cam.GetComponent<StudioEventEmitter>().Event = "Title";
        Obj("CameraLoc", 10, 5);
        title = Obj("TitleCanvas");
        var layer = Obj("Stars", 0, 0, typeof(SpriteRenderer));
        // Stars sits under Parallax_Start with its scrolling off.
        layer.AddComponent<ParallaxScrolling>().enabled = false;
        layer.transform.SetParent(Obj("Parallax_Start").transform);
        foreach (var name in new[] { "Parallax_Exit", "FarAwayHills", "CloseHills" })
            Obj(name);
        Obj("CreditsContainer", 0, -100);
        Add<SpinAround>("LaunchSpaceship").velocity = new Vector2(0, 2);
        Add<SlowBob>("Spaceship", 0, 2);
        Obj("BackgroundPlanetImage", 0, 0, typeof(RectTransform), typeof(Image));
        Add<ExitCutscene>("Exit").CreditsMusic = "Credits";
    }

    [Fact]
    public void TitleStartsAtTheTitleAndBobsTheShip()
    {
        Load(Title, "MainMenu");
        Frames(1);
        Near(10, 5, Find("Main Camera").transform.position);
        // Without ExitCutscene set, the credits objects and the launch ship are gone after the
        // first frame and only the Title music has played.
        Assert.True(Find("Parallax_Exit") == null && Find("CreditsContainer") == null && Find("LaunchSpaceship") == null);
        Assert.Equal(new[] { "Title" }, Played);
        // SlowBob, starting at y 2, gives 2.1, 2 and 1.9 at half-second steps, compared to one
        // decimal place.
        foreach (float y in new[] { 2.1f, 2, 1.9f })
        {
            Seconds(0.5f);
            Assert.Equal(y, Find("Spaceship").transform.position.y, 1);
        }
    }
}
