using System;
using System.Collections.Generic;
using Tiled2Unity;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The host's part for the tests: builds the scene pieces that a level scene holds and runs frames.
/// Each test class derives from it, so every test starts from a clean engine and session.
/// </summary>
public abstract class Scene
{
    protected Scene()
    {
        Engine.Reset();
        Global.StopAllLoopingSounds();
        Singleton<SessionData>.Instance.sessionData.Clear();
        Player.lastCheckpoint = Vector2.zero;
        StartGame.dont = false;
        MainMenuManager.active = true;
        GamepadVibrate.rumbleTime = 0;
        GamepadVibrate.rumbleAmount = 0;
    }

    /// <summary>Registers build as the scene "Test" and loads it.</summary>
    public static void Load(Action build, string name = "Test")
    {
        Engine.RegisterScene(name, build);
        Engine.LoadScene(name);
    }

    public static void Frames(int count, float dt = 1f / 60f)
    {
        for (int i = 0; i < count; i++) Engine.Step(dt);
    }

    public static void Seconds(float seconds) { Frames(Mathf.RoundToInt(seconds * 60)); }

    public static GameObject Obj(string name, float x = 0, float y = 0, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }

    public static T Add<T>(string name, float x = 0, float y = 0) where T : Component
    {
        return Obj(name, x, y).AddComponent<T>();
    }

    /// <summary>
    /// A map tagged "Map" from rows drawn top row first: '#' wall, '/' and '\' slopes rising to the
    /// right and to the left, 'v' an inverted slope, '=' a one-way "Top" tile, '-' a one-way
    /// "Bottom" tile, anything else empty.
    /// </summary>
    public static TiledMap Map(params string[] rows)
    {
        var map = Add<TiledMap>("Map");
        map.tag = "Map";
        map.types = new List<TileType>
        {
            new TileType(),
            new TileType { id = 1, isWall = true },
            new TileType { id = 2, isSlope = true, slope_start = 0, slope_end = 1 },
            new TileType { id = 3, isSlope = true, slope_start = 1, slope_end = 0 },
            new TileType { id = 4, isInvSlope = true, slope_start = 0, slope_end = 1 },
            new TileType { id = 5, OneWay = "Top" },
            new TileType { id = 6, OneWay = "Bottom" },
        };
        map.NumTilesWide = rows[0].Length;
        map.NumTilesHigh = rows.Length;
        map.tiles = new int[map.NumTilesWide * map.NumTilesHigh];
        for (int y = 0; y < rows.Length; y++)
            for (int x = 0; x < rows[0].Length; x++)
                map.tiles[y * map.NumTilesWide + x] = "#/\\v=-".IndexOf(rows[rows.Length - 1 - y][x]) + 1;
        return map;
    }

    /// <summary>The "Main Camera", tagged MainCamera, following focus.</summary>
    public static CameraController MainCamera(GameObject focus = null, float x = 0, float y = 0)
    {
        var cam = Obj("Main Camera", x, y, typeof(Camera), typeof(FMODUnity.StudioEventEmitter));
        cam.tag = "MainCamera";
        var controller = cam.AddComponent<CameraController>();
        controller.focus = focus;
        controller.enemyLayerMask = LayerMask.GetMask("Enemy");
        return controller;
    }

    public static Bar HudBar(string name, int bars = 10)
    {
        var segment = Obj(name + "Segment", 0, 0, typeof(RectTransform), typeof(Image));
        var bar = Obj(name, 0, 0, typeof(RectTransform), typeof(Image)).AddComponent<Bar>();
        bar.barPrefab = segment;
        bar.NumberOfBars = bars;
        return bar;
    }

    /// <summary>The HUD that the player's scripts look for: Health_Bar, XP_Bar and Weapon Icon.</summary>
    public static void Hud()
    {
        HudBar("Health_Bar");
        HudBar("XP_Bar");
        Obj("Weapon Icon", 0, 0, typeof(RectTransform), typeof(Image));
    }

    public static WeaponResource Resource(string name)
    {
        var r = ScriptableObject.CreateInstance<WeaponResource>();
        r.Name = name;
        r.ShootEvent = "event:/" + name;
        r.Icon = new Sprite { name = name + "Icon" };
        r.Gun = new Sprite { name = name + "Gun" };
        r.ThrownGun = new Sprite { name = name + "Thrown" };
        return r;
    }

    /// <summary>
    /// A prefab registered for Resources.Load: a bullet of radius 0.25 on the Bullet layer that hurts
    /// the layers in mask.
    /// </summary>
    public static Bullet BulletPrefab(string path, string mask = "Enemy")
    {
        var go = Obj(path, 0, 0, typeof(CircleCollider2D), typeof(SpriteRenderer));
        go.layer = LayerMask.NameToLayer("Bullet");
        go.GetComponent<CircleCollider2D>().radius = 0.25f;
        var bullet = go.AddComponent<Bullet>();
        bullet.layerMask = LayerMask.GetMask(mask);
        bullet.lifeTime = 2;
        Engine.RegisterPrefab(path, go);
        return bullet;
    }

    /// <summary>
    /// The player as a level holds it, tagged "Player" on the Player layer, with its gun (child 0,
    /// "PlayerGun"), its wall-slide particles (child 1), health, weapon and the HUD; the "Main
    /// Camera" follows it and the bullet and effect prefabs that it spawns are registered.
    /// </summary>
    public static Player SpawnPlayer(float x, float y)
    {
        var go = Obj("Player", x, y, typeof(Health), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.6f);
        go.GetComponent<Health>().MaxHealth = 5;
        var gun = Obj("PlayerGun", x + 0.5f, y, typeof(SpriteRenderer));
        gun.transform.SetParent(go.transform, true);
        Obj("WallSlide", x, y, typeof(ParticleSystem)).transform.SetParent(go.transform, true);

        var weapon = go.AddComponent<Weapon>();
        weapon.Assets = ScriptableObject.CreateInstance<WeaponAssetRef>();
        weapon.Assets.Resources.Add(Resource("WeaponBase"));
        weapon.baseWeapon = ScriptableObject.CreateInstance<WeaponBase>();
        weapon.baseWeapon.name = "WeaponBase";

        var player = go.AddComponent<Player>();
        player.gravity = 40;
        player.jumpVelocity = 15;
        player.fallMinimum = -20;
        player.floorJumpTime = 0.1f;
        player.wallJumpTime = 0.1f;
        player.layerMask = LayerMask.GetMask("Enemy", "Death");
        Hud();
        MainCamera(go, x, y);
        BulletPrefab("Prefabs/PlayerBullet");
        Engine.RegisterPrefab("Prefabs/MuzzleFlash", Obj("MuzzleFlash", 0, 0, typeof(SpriteRenderer)));
        Engine.RegisterPrefab("Prefabs/DashFX", Obj("DashFX", 0, 0, typeof(SpriteRenderer)));
        return player;
    }

    /// <summary>An enemy on the Enemy layer: Enemy with its EnemyBase T, Health and an Animator.</summary>
    public static Enemy SpawnEnemy<T>(string name, float x, float y, int health = 3) where T : EnemyBase
    {
        var go = Obj(name, x, y, typeof(Health), typeof(Animator), typeof(BoxCollider2D));
        go.layer = LayerMask.NameToLayer("Enemy");
        go.GetComponent<Health>().MaxHealth = health;
        go.AddComponent<T>();
        Engine.RegisterPrefab("Prefabs/EnemyExplosion", Obj("EnemyExplosion"));
        return go.AddComponent<Enemy>();
    }

    public static DialogueEventAsset Line(string text, string triggerObject = null, string eventName = null)
    {
        var entry = ScriptableObject.CreateInstance<DialogueEventAsset>();
        entry.text = text;
        entry.triggerEvent = eventName != null;
        entry.triggerObject = triggerObject;
        entry.triggerEventName = eventName;
        return entry;
    }

    public static DialogueAsset Dialogue(params DialogueEventAsset[] entries)
    {
        var dialogue = ScriptableObject.CreateInstance<DialogueAsset>();
        dialogue.events.AddRange(entries);
        return dialogue;
    }

    /// <summary>The "TextBox" with its disabled DialogueBox and its "TextBoxText".</summary>
    public static DialogueBox TextBox()
    {
        var box = Obj("TextBox", 0, 0, typeof(RectTransform), typeof(Image));
        box.GetComponent<RectTransform>().sizeDelta = new Vector2(600, 100);
        Obj("TextBoxText", 0, 0, typeof(RectTransform), typeof(Text)).transform.SetParent(box.transform, false);
        var dialogueBox = box.AddComponent<DialogueBox>();
        dialogueBox.enabled = false;
        return dialogueBox;
    }

    public static void Press(string button)
    {
        Engine.SetButton(button, true);
        Engine.Step();
        Engine.SetButton(button, false);
        Engine.Step();
    }

    public static List<string> Played { get { return FMODUnity.RuntimeManager.Started; } }
}
