/*
 * Exercises the title and pause menus, the camera controller, parallax layers and several small
 * scene components by building each scene in code inside a Load callback, stepping frames or
 * seconds, and asserting on the objects afterwards. Menu<T> gives a menu component a canvas, an
 * event system and panels of named buttons, so the menu tests can check the selection by name. The
 * FMOD bus and GamePad helpers read back the music level, sound pause and rumble that the menus
 * change. Shared static state such as Time.timeScale, Cursor.visible, the GamepadVibrate settings,
 * MainMenuManager.active and Player.lastCheckpoint is set directly, just before the step it
 * affects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using XInputDotNetPure;
using Xunit;

public class MenuTests : Scene
{
    /// <summary>
    /// Builds high rows of wide dots each; EmptyMap(40, 20) gives the 40 by 20 area whose edges the
    /// camera tests expect the view to stop at.
    /// </summary>
    static void EmptyMap(int wide, int high) { Map(Enumerable.Repeat(new string('.', wide), high).ToArray()); }

    // The menu with its canvas and panels, the event system and the pad's GamepadVibrate.
    static T Menu<T>() where T : MonoBehaviour
    {
        // The canvas is parented under the menu so the tests can reach it with
        // GetComponentInChildren<Canvas>; the event system keeps the name EventSystem because
        // Selected finds it by that name.
        var menu = Add<T>("Menu");
        var canvas = Obj("Canvas", 0, 0, typeof(Canvas)).transform;
        canvas.SetParent(menu.transform);
        var events = Obj("EventSystem", 0, 0, typeof(EventSystem));
        Add<GamepadVibrate>("Rumble");
        // Each panel is a child of the canvas and each button a child of its panel, so
        // panel.transform.Find(name) reaches a button by name.
        GameObject Panel(string name, params string[] buttons)
        {
            var panel = Obj(name);
            panel.transform.SetParent(canvas);
            foreach (var button in buttons) Obj(button).transform.SetParent(panel.transform);
            return panel;
        }
        // The title menu gets only a confirm panel, whose first child NoButton is the selection
        // expected when the title menu opens.
        if (menu is MainMenuManager title)
        {
            title.eventSystem = events;
            title.confirmPanel = Panel("ConfirmPanel", "NoButton", "YesButton");
        }
        // ResumeButton is listed first because it is the selection expected when the pause menu
        // opens; the other pause buttons are where the selection must return when their sub-panels
        // close.
        if (menu is PauseManager pause)
        {
            pause.eventSystem = events;
            pause.pausePanel = Panel("PausePanel", "ResumeButton", "QuitButton", "OptionsButton", "HowToPlayButton", "CreditsButton");
            pause.confirmPanel = Panel("ConfirmPanel", "NoButton");
            pause.optionsMenu = Panel("Options", "MusicToggle");
            pause.howToPlayMenu = Panel("HowToPlay", "DoneButton");
            pause.creditsMenu = Panel("Credits", "DoneButton");
        }
        return menu;
    }

    /// <summary>
    /// Returns null when nothing is selected, which is what the tests expect after a menu closes.
    /// </summary>
    static GameObject Selected() { return GameObject.Find("EventSystem").GetComponent<EventSystem>().currentSelectedGameObject; }

    /// <summary>
    /// The FMOD result codes are ignored; Music and SoundPaused read back the fader level and
    /// paused flag that opening and closing a menu change.
    /// </summary>
    static FMOD.Studio.Bus Bus(string path) { FMODUnity.RuntimeManager.StudioSystem.getBus(path, out var bus); return bus; }
    static float Music() { Bus("bus:/Music").getFaderLevel(out float level); return level; }
    static bool SoundPaused() { Bus("bus:/Sound").getPaused(out bool paused); return paused; }
    /// <summary>
    /// Reads the left motor value of the last vibration sent to the first pad.
    /// </summary>
    static float Rumble() { return GamePad.LastVibration(PlayerIndex.One).left; }
    /// <summary>
    /// Passes when actual lies within 0.001 of (x, y, z) by straight-line distance, and shows
    /// actual on failure.
    /// </summary>
    static void Near(float x, float y, float z, Vector3 actual) { Assert.True((new Vector3(x, y, z) - actual).magnitude < 1e-3f, actual.ToString()); }

    // Every object named name, each renamed as found so that Find reaches the next.
    static List<GameObject> Take(string name)
    {
        var found = new List<GameObject>();
        // The count is appended after the object is added, so the first Stars(Clone) becomes
        // Stars(Clone)0 and the second Stars(Clone)1; the loop ends when no object still has the
        // plain name.
        for (GameObject go; (go = GameObject.Find(name)) != null; go.name += found.Count) found.Add(go);
        return found;
    }

    /// <summary>
    /// Runs once with the title menu and once with the pause menu; the values set before the first
    /// press are the ones that closing the menu must bring back.
    /// </summary>
    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void MenuPausesAndResumesTimeSoundCursorAndRumble(bool title)
    {
        MonoBehaviour menu = null;
        Load(() => menu = title ? Menu<MainMenuManager>() : (MonoBehaviour)Menu<PauseManager>());
        Frames(1);
        var canvas = menu.GetComponentInChildren<Canvas>();
        // Music starts at 0.8 so the halved level 0.4 while the menu is open can be told apart
        // from both the start level and silence.
        Bus("bus:/Music").setFaderLevel(0.8f);
        Cursor.visible = false;
        GamepadVibrate.rumbleTime = 2;
        GamepadVibrate.rumbleAmount = 0.6f;

        Press("PauseMenu");
        Assert.True(canvas.enabled);
        Assert.Equal(0, Time.timeScale);
        Assert.Equal(title ? "NoButton" : "ResumeButton", Selected().name);
        Assert.True(Cursor.visible);
        // Compared to five decimal places, since the fader level is a float.
        Assert.Equal(0.4f, Music(), 5);
        Assert.True(SoundPaused());
        Assert.Equal(0, Rumble());

        Press("PauseMenu");
        Assert.False(canvas.enabled);
        Assert.Equal(1, Time.timeScale);
        Assert.Null(Selected());
        Assert.False(Cursor.visible);
        Assert.Equal(0.8f, Music(), 5);
        Assert.False(SoundPaused());
        // rumbleTime is still positive when the menu closes, so the pad resumes at the stored 0.6.
        Assert.Equal(0.6f, Rumble());
    }

    [Fact]
    public void PauseMenuPanelsSwapWithThePausePanelAndMoveTheSelection()
    {
        PauseManager pause = null;
        Load(() => pause = Menu<PauseManager>());
        Frames(1);
        // Each sub-panel must take the pause panel's place and select its first control, and
        // closing it must restore the pause panel and select the button that opened it.
        void Swap(Action open, Action close, GameObject panel, string first, string back)
        {
            open();
            Assert.True(panel.activeSelf && !pause.pausePanel.activeSelf);
            Assert.Same(panel.transform.Find(first).gameObject, Selected());
            close();
            Assert.True(!panel.activeSelf && pause.pausePanel.activeSelf);
            Assert.Same(pause.pausePanel.transform.Find(back).gameObject, Selected());
        }
        Swap(pause.QuitGame, pause.QuitGameNo, pause.confirmPanel, "NoButton", "QuitButton");
        Swap(pause.OpenOptions, pause.CloseOptions, pause.optionsMenu, "MusicToggle", "OptionsButton");
        Swap(pause.OpenHowToPlay, pause.CloseHowToPlay, pause.howToPlayMenu, "DoneButton", "HowToPlayButton");
        Swap(pause.OpenCredits, pause.CloseCredits, pause.creditsMenu, "DoneButton", "CreditsButton");

        // The screen starts windowed, so the first toggle turns fullscreen on and the second turns
        // it off; declining the confirm panel must not request a quit, only QuitGameYes does.
        pause.ToggleFullscreen();
        Assert.True(Screen.fullScreen);
        pause.ToggleFullscreen();
        Assert.False(Screen.fullScreen);
        Assert.False(Engine.QuitRequested);
        pause.QuitGameYes();
        Assert.True(Engine.QuitRequested);
    }

    [Fact]
    public void RestartLevelDropsTheCheckpointUnpausesAndReloads()
    {
        // Counts runs of the Level builder: one at the first load, two once RestartLevel has
        // reloaded the scene.
        int builds = 0;
        Load(() =>
        {
            builds++;
            EmptyMap(40, 20);
            // The player's own update is disabled so it stays where it spawned, and its position
            // after the reload shows where the new scene placed it.
            SpawnPlayer(12, 8).enabled = false;
            Menu<PauseManager>();
        }, "Level");
        Frames(1);
        Press("PauseMenu");
        // The checkpoint is set after the load, so a reload that kept it would put the player at
        // (30, 15) and not at its spawn point (12, 8).
        Player.lastCheckpoint = new Vector2(30, 15);

        GameObject.Find("Menu").GetComponent<PauseManager>().RestartLevel();
        // The pause left timeScale at 0, and RestartLevel must set it back to 1 before the reload
        // frame runs.
        Assert.Equal(1, Time.timeScale);
        Frames(1);
        Assert.Equal(2, builds);
        Near(12, 8, 0, GameObject.Find("Player").transform.position);
    }

    [Fact]
    public void SubmitStartsTheFirstLevelButNotWithThePressThatClosedTheTitleMenu()
    {
        MainMenuManager menu = null;
        // Level_02 is registered with a builder that only adds a Marker object, so StartGame can
        // load it by name.
        Engine.RegisterScene("Level_02", () => Obj("Marker"));
        Load(() =>
        {
            menu = Menu<MainMenuManager>();
            Obj("FullscreenWipe", 0, 0, typeof(RectTransform), typeof(Image));
            Add<StartGame>("StartGame").firstLevel = "Level_02";
        }, "MainMenu");
        Frames(1);
        var canvas = menu.GetComponentInChildren<Canvas>();
        // With MainMenuManager.active cleared, the PauseMenu press leaves the title menu closed;
        // setting it again lets the next press open it.
        MainMenuManager.active = false;
        Press("PauseMenu");
        Assert.False(canvas.enabled);
        MainMenuManager.active = true;
        Press("PauseMenu");
        Assert.True(canvas.enabled);

        // The event system hands this Submit press to the selected NoButton.
        Engine.SetButton("Submit", true);
        // Submit stays held through the frame after QuitGameNo closes the menu; that held press
        // must not start the level, so a second later the scene is still MainMenu and
        // StartGame.dont is false.
        menu.QuitGameNo();
        Frames(1);
        Engine.SetButton("Submit", false);
        Seconds(1);
        Assert.False(canvas.enabled);
        Assert.False(StartGame.dont);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        menu.QuitGameYes();
        Assert.True(Engine.QuitRequested);

        // A fresh Submit starts the first level after a delay: the scene is still MainMenu 0.4
        // seconds after the press and Level_02 by 0.6 seconds.
        Press("Submit");
        Seconds(0.4f);
        Assert.Equal("MainMenu", SceneManager.GetActiveScene().name);
        Seconds(0.2f);
        Assert.Equal("Level_02", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void CameraFollowsAPlainFocusInsideTheMapUnlessHeldStill()
    {
        GameObject focus = null;
        CameraController cam = null;
        Load(() =>
        {
            EmptyMap(40, 20);
            focus = Obj("Target", 20, 10);
            // The camera follows focus and goes to (12, 8) once focus is null, as the last step
            // checks.
            cam = MainCamera(focus, 12, 8);
        });
        void MoveTo(float x, float y, int frames) { focus.transform.position = new Vector3(x, y, 0); Frames(frames); }
        void At(float x, float y) { Near(x, y, -10, cam.transform.position); }
        Frames(1);
        At(20, 10);
        // With timeScale 0 the camera stays put for three frames although the focus has moved to
        // (25, 12).
        Time.timeScale = 0;
        MoveTo(25, 12, 3);
        At(20, 10);
        Time.timeScale = 1;
        // canMove false also holds the camera at normal time; once it is set back, one frame is
        // enough to reach the focus.
        cam.canMove = false;
        Frames(3);
        At(20, 10);
        cam.canMove = true;
        Frames(1);
        At(25, 12);
        // The view is 10 high and 16/9 of that wide.
        MoveTo(1, 39, 1);
        At(80 / 9f, 15);
        MoveTo(39, -3, 1);
        At(40 - 80 / 9f, 5);
        // With no focus the camera goes to the (12, 8) passed to MainCamera.
        cam.focus = null;
        Frames(1);
        At(12, 8);
    }

    [Fact]
    public void ShakeCameraShakesTheViewAndRumblesThePadForItsTime()
    {
        CameraController cam = null;
        Load(() =>
        {
            EmptyMap(40, 20);
            cam = MainCamera(Obj("Target", 20, 10), 20, 10);
            Add<GamepadVibrate>("Rumble");
        });
        Frames(1);
        // The checks below bound each offset by 0.3 in x and 0.6 in y and expect the view and pad
        // to be still once 0.5 seconds have passed.
        Global.ShakeCamera(0.3f, 0.6f, 0.5f);
        var offsets = Enumerable.Range(0, 25).Select(i => { Frames(1); return cam.transform.position - new Vector3(20, 10, -10); }).ToList();
        Assert.All(offsets, o => Assert.True(Mathf.Abs(o.x) <= 0.3f && Mathf.Abs(o.y) <= 0.6f));
        // More than 10 distinct y offsets over 25 frames shows that the offset changes from frame
        // to frame and is not a single fixed jolt.
        Assert.True(offsets.Select(o => o.y).Distinct().Count() > 10);
        // Both pad motors are driven at 0.6 while the shake lasts.
        Assert.Equal((0.6f, 0.6f), GamePad.LastVibration(PlayerIndex.One));
        Seconds(0.5f);
        Near(20, 10, -10, cam.transform.position);
        Assert.Equal(0, Rumble());
    }

    // The player's Update (and so its tile collision) is off: the camera only reads it.
    [Fact]
    public void CameraHoldsInThePlayersDeadZoneAndLeadsItsFacing()
    {
        Player player = null;
        CameraController cam = null;
        Load(() =>
        {
            EmptyMap(60, 30);
            player = SpawnPlayer(30, 12);
            player.enabled = false;
            cam = GameObject.Find("Main Camera").GetComponent<CameraController>();
            // The camera starts one unit left of the player at (30, 12).
            cam.transform.position = new Vector3(29, 12, 0);
            cam.DeadZoneWidth = 10;
        });
        // With a dead zone 10 wide, the one-unit gap stays inside it, so x holds at 29 while y
        // settles 2.5 above the player.
        Seconds(2);
        Assert.Equal(29, cam.transform.position.x);
        Assert.Equal(2.5, cam.transform.position.y - 12, 3);

        // Inside the narrower zone both inner edges pull, to 0.8 and 1 of 40% of the half width.
        cam.DeadZoneWidth = 5;
        // With the width at 5 the camera settles 3.2 ahead of the player on the side it faces, and
        // moves to -3.2 when rightFacing becomes -1.
        Seconds(5);
        Assert.Equal(3.2, cam.transform.position.x - 30, 1);
        player.rightFacing = -1;
        Seconds(5);
        Assert.Equal(-3.2, cam.transform.position.x - 30, 1);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ParallaxLayerFollowsTheCameraAtItsSpeedAndItsCopiesWrapToFillTheView(bool alongX)
    {
        // along is the axis the layer loops on and across is the other one, so one body of checks
        // covers both loopX and loopY.
        Vector2 along = alongX ? Vector2.right : Vector2.up, across = alongX ? Vector2.up : Vector2.right;
        GameObject focus = null;
        ParallaxScrolling layer = null;
        Load(() =>
        {
            EmptyMap(60, 60);
            focus = Obj("Target", 20, 20);
            var camera = MainCamera(focus, 20, 20).GetComponent<Camera>();
            layer = Obj("Stars", 12, 12, typeof(SpriteRenderer)).AddComponent<ParallaxScrolling>();
            layer.GetComponent<SpriteRenderer>().sprite = new Sprite();
            layer.camera = camera;
            layer.transform.localScale = new Vector3(4, 4, 1);
            // Moves at half the camera's speed along the loop axis and a quarter of it across.
            layer.speed = along * 0.5f + across * 0.25f;
            layer.loopX = alongX;
            layer.loopY = !alongX;
        });
        Frames(2);
        // Two frames let the layer make its copies before they are gathered.
        var copies = Take("Stars(Clone)");
        // Two more than the 4-unit sprites that fit in half the view: 8.9 / 2 across, 5 / 2 up.
        Assert.Equal(alongX ? 6 : 4, copies.Count);
        // The color is changed only on the original after the copies exist; the last check expects
        // every copy to follow it.
        layer.GetComponent<SpriteRenderer>().color = Color.red;
        Vector2 before = layer.transform.position;
        // Moving the focus 4 across at a speed of 0.25 must move the layer 4 × 0.25 = 1 unit
        // across.
        focus.transform.position = new Vector2(20, 20) + across * 4;
        Frames(1);
        Near(before.x + across.x, before.y + across.y, 0, layer.transform.position);

        // Half the view along the loop axis: 80 / 9 wide or 5 high.
        float half = alongX ? 80 / 9f : 5;
        // For each focus position every point of the visible span, sampled each 0.25, must lie
        // within 2 of some sprite centre (half of a 4-unit sprite), so no gap shows.
        foreach (float to in new[] { 20f, 35f, 50f, 30f, 12f })
        {
            focus.transform.position = along * to + across * 24;
            Frames(1);
            var at = copies.Append(layer.gameObject).Select(c => Vector2.Dot(c.transform.position, along)).ToList();
            for (float p = to - half; p <= to + half; p += 0.25f)
                Assert.Contains(at, a => Mathf.Abs(a - p) <= 2);
            // Rounded centres must all differ, so no two copies sit at the same place.
            Assert.Equal(at.Count, at.Select(Mathf.RoundToInt).Distinct().Count());
        }
        Assert.All(copies, c => Assert.Equal(Color.red, c.GetComponent<SpriteRenderer>().color));
    }

    [Fact]
    public void SpriteFollowParentMirrorsItsOffsetAndFlipWithTheParent()
    {
        SpriteRenderer body = null, arm = null;
        Load(() =>
        {
            body = Obj("Body", 5, 5, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            body.flipX = true;
            arm = Obj("Arm", 4, 5.5f, typeof(SpriteRenderer)).GetComponent<SpriteRenderer>();
            arm.transform.SetParent(body.transform);
            arm.flipX = true;
            arm.gameObject.AddComponent<Sprite_FollowParent>();
        });
        Frames(1);
        // The arm was placed at (4, 5.5) under the body at (5, 5), so with both flipped on x the
        // offset stays (-1, 0.5).
        Assert.Equal(new Vector3(-1, 0.5f, 0), arm.transform.localPosition);

        // Unflipping x and flipping y on the body must mirror the offset on both axes to (1, -0.5)
        // and copy both flags to the arm.
        body.flipX = false;
        body.flipY = true;
        Frames(1);
        Assert.Equal(new Vector3(1, -0.5f, 0), arm.transform.localPosition);
        Assert.False(arm.flipX);
        Assert.True(arm.flipY);
    }

    [Fact]
    public void RandomStartPicksSpriteScaleAndRotationInItsRanges()
    {
        var sprites = new List<Sprite> { new Sprite(), new Sprite(), new Sprite() };
        var rocks = new List<RandomStart>();
        Load(() =>
        {
            for (int i = 0; i < 20; i++)
                rocks.Add(Obj("Rock", i, 0, typeof(SpriteRenderer)).AddComponent<RandomStart>());
            rocks.ForEach(r => { r.possibleSprites = sprites; r.MinRotation = 10; r.MaxRotation = 80; });
        });
        Frames(1);
        foreach (var rock in rocks)
        {
            Vector3 scale = rock.transform.localScale;
            // The scale is uniform on x and y, between 1 and 2, with z left at 1.
            Assert.InRange(scale.x, 1, 2);
            Assert.Equal(new Vector3(scale.x, scale.x, 1), scale);
            // The 0.01 margins allow for float error in eulerAngles around the 10 to 80 range.
            Assert.InRange(rock.transform.eulerAngles.z, 9.99f, 80.01f);
        }
        // With 20 rocks all three sprites are expected to appear.
        Assert.Equal(3, rocks.Select(r => r.GetComponent<SpriteRenderer>().sprite).Distinct().Count());
    }

    [Fact]
    public void GenerateGunsScattersGunModelsInItsCollider()
    {
        Load(() =>
        {
            Engine.RegisterPrefab("Prefabs/GunModel", Obj("GunModel", 0, 0, typeof(SpriteRenderer)));
            // A 6 by 2 box at (10, 5) has half extents 3 and 1, the bounds checked for every gun.
            var pile = Obj("GunPile", 10, 5, typeof(BoxCollider2D));
            pile.GetComponent<BoxCollider2D>().size = new Vector2(6, 2);
            pile.AddComponent<GenerateGuns>().NumberOfGuns = 30;
        });
        Frames(1);
        var guns = Take("GunModel(Clone)");
        Assert.Equal(30, guns.Count);
        Assert.All(guns, g => Assert.True(Mathf.Abs(g.transform.position.x - 10) <= 3 && Mathf.Abs(g.transform.position.y - 5) <= 1));
        // -35..34 degrees facing right, 180 more facing left.
        var turns = guns.Select(g => (g.transform.eulerAngles.z + 35) % 360).ToList();
        // Adding 35 turns the two facings into 0..69 and 180..249, so t % 180 falls in 0..69 for
        // both, and t >= 180 tells them apart; both facings must appear among the 30 guns.
        Assert.All(turns, t => Assert.InRange(t % 180, 0, 69.01f));
        Assert.Equal(2, turns.Select(t => t >= 180).Distinct().Count());
    }

    [Fact]
    public void DestroyEventRemovesItsObjectAndTileTestMovesRight()
    {
        Load(() =>
        {
            Add<DestroyAnimationEvent>("Explosion");
            Add<TileTest>("Mover", 1, 2);
        });
        var explosion = GameObject.Find("Explosion");
        // Unity's == reports a destroyed object as null, which is how the next check sees the
        // removal.
        explosion.SendMessage("DestroyEvent");
        Seconds(0.5f);
        Assert.True(explosion == null);
        // Half a second after the load, the mover is five units right of where it started.
        Near(6, 2, 0, GameObject.Find("Mover").transform.position);
    }
}
