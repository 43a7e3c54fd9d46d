// The start: does the engine's part for one level. It builds the level scene as a Unity scene would
// hold it, from the game's own classes, then runs one frame for each line of standard input and
// prints what happened.
//
// Input, one line a frame: the axes and buttons held, e.g. "Horizontal=1 Jump Fire"; a number first
// repeats the line that many frames ("30 Horizontal=1"). Anything not named is released. A line
// starting with '#' is a comment.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Tiled2Unity;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Main registers BuildLevel and loads the scene so the engine runs it. It then turns each input
/// line into axis and button state and steps the engine, and Report reads what BuildLevel left in
/// the static fields.
/// </summary>
static class Program
{
    // Rows drawn top first: '#' wall, '/' and '\' slopes, '=' a one-way platform passed from below.
    static readonly string[] Level =
    {
        "                                        ",
        "                                        ",
        "                                        ",
        "                                        ",
        "                                        ",
        "                                        ",
        "                                        ",
        "                                    #   ",
        "              =====                 #   ",
        "                                    #   ",
        "        /####\\                      #   ",
        "###########################   ##########",
    };

    /// <summary>
    /// Set by BuildLevel and read by Report after every step, so the scene must be loaded before
    /// the first frame.
    /// </summary>
    static Player player;
    /// <summary>
    /// Cleared at the start of BuildLevel so a rebuild does not keep an earlier build's enemies;
    /// Report counts only the entries that are not null.
    /// </summary>
    static List<Enemy> enemies = new List<Enemy>();

    static void Main()
    {
        // The builder is registered under the same name that LoadScene is then given.
        Engine.RegisterScene("Level", BuildLevel);
        Engine.LoadScene("Level");

        // Every axis and button name seen so far; the sets only grow, so each line can release all
        // of them before applying its own.
        var axes = new HashSet<string>();
        var buttons = new HashSet<string>();
        int frame = 0;
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.StartsWith("#")) continue;
            // A blank line yields no words, so it releases everything and steps one frame.
            var words = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            int count = 1;
            // A leading number becomes the repeat count; 0 or a negative number sets the inputs
            // but steps no frames.
            if (words.Count > 0 && int.TryParse(words[0], out int n))
            {
                count = n;
                words.RemoveAt(0);
            }

            // Releasing first is what makes unnamed inputs count as released: "Jump" held on one
            // line is off on the next unless it is named again.
            foreach (var axis in axes) Engine.SetAxis(axis, 0);
            foreach (var button in buttons) Engine.SetButton(button, false);
            foreach (var word in words)
            {
                // A word without '=' is a held button. Otherwise the text before '=' is the axis
                // and the rest is its value, e.g. "Horizontal=-0.5" sets Horizontal to -0.5.
                int eq = word.IndexOf('=');
                if (eq < 0)
                {
                    buttons.Add(word);
                    Engine.SetButton(word, true);
                }
                else
                {
                    axes.Add(word.Substring(0, eq));
                    // Invariant culture keeps '.' as the decimal point whatever the machine's
                    // locale; a value that cannot be parsed throws and ends the run.
                    Engine.SetAxis(word.Substring(0, eq), float.Parse(word.Substring(eq + 1), CultureInfo.InvariantCulture));
                }
            }

            for (int i = 0; i < count; i++)
            {
                // Sounds started before this step are skipped, so each report lists only this
                // frame's: with 12 started before and 14 after, the last 2 are printed.
                int heard = FMODUnity.RuntimeManager.Started.Count;
                Engine.Step();
                frame++;
                Report(frame, FMODUnity.RuntimeManager.Started.Skip(heard));
            }
        }
    }

    static void Report(int frame, IEnumerable<string> sounds)
    {
        var p = player.transform.position;
        // Ammo is the XP_Bar's barPercent as a rounded whole percent, e.g. 0.7 prints 70, and it
        // depends on the bar object keeping that name.
        string ammo = (GameObject.Find("XP_Bar").GetComponent<Bar>().barPercent * 100).ToString("0", CultureInfo.InvariantCulture);
        Console.WriteLine(string.Format(CultureInfo.InvariantCulture,
            "{0,4}  x={1,6:0.00} y={2,6:0.00}  {3,-6}  health={4}  ammo={5}%  enemies={6}  {7}",
            frame, p.x, p.y, player.OnGround ? "ground" : "air", player.GetComponent<Health>().CurrentHealth,
            ammo, enemies.Count(e => e != null), string.Join(" ", sounds)));
    }

    static void BuildLevel()
    {
        enemies.Clear();
        var map = Obj("Map", 0, 0).AddComponent<TiledMap>();
        map.tag = "Map";
        // List position must equal id, since tile ids index this list; type 2 rises from 0 to 1
        // across its cell like '/', and type 3 falls like '\'.
        map.types = new List<TileType>
        {
            new TileType(),
            new TileType { id = 1, isWall = true },
            new TileType { id = 2, isSlope = true, slope_start = 0, slope_end = 1 },
            new TileType { id = 3, isSlope = true, slope_start = 1, slope_end = 0 },
            new TileType { id = 4, OneWay = "Top" },
        };
        map.NumTilesWide = Level[0].Length;
        map.NumTilesHigh = Level.Length;
        map.tiles = new int[map.NumTilesWide * map.NumTilesHigh];
        // Level is written top row first, but tiles run from the bottom row up, so row y reads
        // Level[NumTilesHigh - 1 - y]. IndexOf + 1 maps '#', '/', '\' and '=' to ids 1 to 4 and
        // any other character to 0; row 0 reads the last string, whose spaces at columns 27 to 29
        // leave a pit.
        for (int y = 0; y < map.NumTilesHigh; y++)
            for (int x = 0; x < map.NumTilesWide; x++)
                map.tiles[y * map.NumTilesWide + x] = "#/\\=".IndexOf(Level[map.NumTilesHigh - 1 - y][x]) + 1;

        // At y = 1.8 the 1.6-high collider's bottom sits at 1.0, exactly on top of the floor row.
        player = BuildPlayer(2, 1.8f);

        // The object must keep the name "Main Camera", since Global.ShakeCamera finds it by that
        // name.
        var cam = Obj("Main Camera", 2, 1.8f, typeof(Camera), typeof(FMODUnity.StudioEventEmitter));
        cam.tag = "MainCamera";
        var controller = cam.AddComponent<CameraController>();
        controller.focus = player.gameObject;
        controller.enemyLayerMask = LayerMask.GetMask("Enemy");

        HudBar("Health_Bar");
        HudBar("XP_Bar");
        Obj("Weapon Icon", 0, 0, typeof(RectTransform), typeof(Image));

        enemies.Add(BuildEnemy<Floater>("Floater", 26, 4.8f));
        enemies.Add(BuildEnemy<ShieldGuy>("ShieldGuy", 32, 1.5f));
        // Index 1 is the ShieldGuy only because of the order of these adds.
        enemies[1].GetComponent<ShieldGuy>().BulletDeflectEvent = "event:/Deflect";
        enemies.Add(BuildEnemy<Shooter>("Shooter", 38, 1.5f));

        var bullet = Obj("PlayerBullet", 0, 0, typeof(CircleCollider2D), typeof(SpriteRenderer));
        bullet.layer = LayerMask.NameToLayer("Bullet");
        bullet.GetComponent<CircleCollider2D>().radius = 0.25f;
        var b = bullet.AddComponent<Bullet>();
        b.layerMask = LayerMask.GetMask("Enemy");
        b.lifeTime = 1;
        b.HitEvent = "event:/BulletHit";
        Engine.RegisterPrefab("Prefabs/PlayerBullet", bullet);
        Engine.RegisterPrefab("Prefabs/MuzzleFlash", Obj("MuzzleFlash", 0, 0, typeof(SpriteRenderer)));
        Engine.RegisterPrefab("Prefabs/DashFX", Obj("DashFX", 0, 0, typeof(SpriteRenderer)));
        Engine.RegisterPrefab("Prefabs/EnemyExplosion", Obj("EnemyExplosion", 0, 0, typeof(SpriteRenderer)));
    }

    static Player BuildPlayer(float x, float y)
    {
        var go = Obj("Player", x, y, typeof(Health), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 1.6f);
        go.GetComponent<Health>().MaxHealth = 5;
        // The children are placed in world space first and parented keeping those positions, so
        // the gun stays 0.5 to the player's right.
        Obj("PlayerGun", x + 0.5f, y, typeof(SpriteRenderer)).transform.SetParent(go.transform, true);
        Obj("WallSlide", x, y, typeof(ParticleSystem)).transform.SetParent(go.transform, true);

        var resource = ScriptableObject.CreateInstance<WeaponResource>();
        resource.Name = "WeaponBase";
        resource.ShootEvent = "event:/Shoot";
        resource.Icon = new Sprite { name = "BlasterIcon" };
        resource.Gun = new Sprite { name = "Blaster" };
        var weapon = go.AddComponent<Weapon>();
        weapon.Assets = ScriptableObject.CreateInstance<WeaponAssetRef>();
        weapon.Assets.Resources.Add(resource);
        weapon.baseWeapon = ScriptableObject.CreateInstance<WeaponBase>();
        weapon.baseWeapon.name = "WeaponBase";

        var p = go.AddComponent<Player>();
        p.gravity = 40;
        p.jumpVelocity = 15;
        p.fallMinimum = -20;
        p.floorJumpTime = 0.1f;
        p.wallJumpTime = 0.1f;
        p.dashVelocity = 12;
        p.layerMask = LayerMask.GetMask("Enemy", "Death");
        p.WalkEvent = "event:/Walk";
        p.JumpEvent = "event:/Jump";
        p.DashEvent = "event:/Dash";
        p.LandEvent = "event:/Land";
        p.HurtEvent = "event:/Hurt";
        p.WallSlideEvent = "event:/WallSlide";
        p.DeathEvent = "event:/Death";
        return p;
    }

    static Enemy BuildEnemy<T>(string name, float x, float y) where T : EnemyBase
    {
        var go = Obj(name, x, y, typeof(Health), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        // Putting the body on the Enemy layer is what lets the bullet, camera and player masks
        // above select it.
        go.layer = LayerMask.NameToLayer("Enemy");
        go.GetComponent<Health>().MaxHealth = 3;
        go.AddComponent<T>();
        var enemy = go.AddComponent<Enemy>();
        enemy.HurtEvent = "event:/EnemyHurt";
        enemy.DeathEvent = "event:/EnemyDeath";
        return enemy;
    }

    static void HudBar(string name)
    {
        var segment = Obj(name + "Segment", 0, 0, typeof(RectTransform), typeof(Image));
        // The segment is registered as a prefab under "UI/" plus its name, e.g.
        // "UI/XP_BarSegment", and is also handed to the bar directly.
        Engine.RegisterPrefab("UI/" + name + "Segment", segment);
        var bar = Obj(name, 0, 0, typeof(RectTransform), typeof(Image)).AddComponent<Bar>();
        bar.barPrefab = segment;
        bar.NumberOfBars = 10;
    }

    static GameObject Obj(string name, float x, float y, params Type[] components)
    {
        var go = new GameObject(name, components);
        go.transform.position = new Vector3(x, y, 0);
        return go;
    }
}
