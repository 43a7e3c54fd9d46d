/*
 * Tests for enemy, boss and player-mech behaviour. Each builds a walled room with Room or Level
 * inside Load, spawns the subject, steps Frames or Seconds, and asserts on positions, animator
 * flags, health, played sound names, tile walls and spawned copies. Prefab names an object
 * "Prefabs/..." and registers it, and Clone finds its instantiated copies by the "(Clone)" suffix
 * Unity adds, so tests can watch what the code under test spawns. Timing is checked by sampling a
 * value every frame in a loop and accepting a small range of frame counts. Mech assembles the
 * player mech, with its children, health bar, camera and attack prefabs, for the last three tests.
 */
using System.Collections.Generic;
using System.Linq;
using Tiled2Unity;
using UnityEngine;
using Xunit;

public class EnemyTests : Scene
{
    /// <summary>
    /// Takes its input from the move and jump fields on each update and records deactivation in
    /// idle, so the first test can drive the base class and see when it deactivates the enemy.
    /// </summary>
    class Walker : EnemyBase
    {
        public Vector2 move;
        public bool jump, idle;
        protected override void OnUpdate(ref Vector2 input, ref bool jumping) { input = move; jumping = jump; }
        public override void OnDeactivate() { idle = true; }
    }

    // A room w by h: a floor row and a wall at each end.
    static TiledMap Room(int w, int h)
    {
        // Room(5, 3) gives "#   #" twice, then "#####"; a width under 2 throws, since the gap
        // length w - 2 would be negative.
        return Map(Enumerable.Repeat("#" + new string(' ', w - 2) + "#", h - 1).Append(new string('#', w)).ToArray());
    }

    // A room with the player on its floor at x 4; the player is not hurt by touching enemies.
    static Player Level(int w, int h = 12)
    {
        Room(w, h);
        var p = SpawnPlayer(4, 1.8f);
        p.layerMask = 0;
        // A MaxHealth of 100 lets tests read damage as CurrentHealth below 100 without the player
        // dying.
        p.GetComponent<Health>().MaxHealth = 100;
        return p;
    }

    static GameObject Prefab(string path, params System.Type[] types)
    {
        // The object is named "Prefabs/" plus the path and registered under that name, so Clone
        // can find its instances.
        var go = Obj("Prefabs/" + path, 0, 0, types);
        Engine.RegisterPrefab(go.name, go);
        return go;
    }

    /// <summary>
    /// Instantiated copies take the source name plus "(Clone)"; the result is null when none
    /// exists, which the tests use as false.
    /// </summary>
    static GameObject Clone(string name) { return GameObject.Find("Prefabs/" + name + "(Clone)"); }
    static T Of<T>(Component c) { return c.GetComponent<T>(); }
    static float X(Component c) { return c.transform.position.x; }
    static bool Anim(Component c, string name) { return c.GetComponent<Animator>().GetBool(name); }
    /// <summary>
    /// source defaults to null; the knockback tests pass the attacker.
    /// </summary>
    static void Hit(Component c, int damage = 1, GameObject source = null) { c.GetComponent<Health>().TakeDamage(damage, source); }

    [Fact]
    public void AnEnemyWakesNearTheViewMovesByItsBaseAndIdlesOutsideTheBand()
    {
        Enemy e = null, f = null;
        GameObject view = null;
        Load(() =>
        {
            Room(80, 10);
            view = Obj("Target", 10, 2);
            view.tag = "Player";
            MainCamera(view);
            e = SpawnEnemy<Walker>("E", 25, 4);
            f = SpawnEnemy<Walker>("F", 12, 1.5f);
        });
        var w = Of<Walker>(e);
        e.HurtEvent = "event:/Hurt";
        e.DeathEvent = "event:/Death";
        Frames(10);
        // With the view 15 away, the enemy at (25, 4) stays inactive and does not fall.
        Assert.True(!e.active && e.transform.position == new Vector3(25, 4));

        // At 5 away it wakes, drops to the floor at 1.5 and walks, its sprite unflipped moving
        // right and flipped moving left.
        view.transform.position = new Vector3(20, 2);
        w.move = Vector2.right;
        Frames(40);
        Assert.True(e.active && e.transform.position.y == 1.5f && Anim(e, "Moving") && !Of<SpriteRenderer>(e).flipX);
        w.move = Vector2.left;
        w.jump = true;
        Frames(2);
        Assert.True(Of<SpriteRenderer>(e).flipX && Anim(e, "Jumping"));
        w.move = Vector2.zero;
        w.jump = false;
        Frames(60);
        Assert.False(Anim(e, "Jumping") || Anim(e, "Moving"));

        // Out of the wake band but inside the outer band, then out of both.
        view.transform.position = new Vector3(40, 2);
        // At 40 the view is again 15 away, yet the awake enemy stays active, so waking needs less
        // distance than staying awake; at 50, 25 away, OnDeactivate runs.
        Frames(10);
        Assert.True(e.active && !w.idle);
        view.transform.position = new Vector3(50, 2);
        Frames(2);
        Assert.True(w.idle && !e.active);

        // One hit plays the hurt event and sets the material's _FlashAmount; two more bring the
        // death event and an EnemyExplosion copy.
        Hit(e);
        Frames(1);
        Assert.True(Played.Contains("event:/Hurt") && Of<SpriteRenderer>(e).material.GetFloat("_FlashAmount") > 0);
        Hit(e, 2);
        Assert.True(Played.Contains("event:/Death") && GameObject.Find("EnemyExplosion(Clone)"));
        // Sending DestroyEvent removes F, and E is gone after its death; == null uses Unity's
        // equality for destroyed objects.
        f.gameObject.SendMessage("DestroyEvent");
        Frames(1);
        Assert.True(e == null && f == null);
    }

    [Fact]
    public void ChainedSlimeWandersLungesAlongItsChainAndWalksHome()
    {
        Enemy e = null;
        Player p = null;
        Load(() => { p = Level(30); Prefab("NommerEnemyGround"); Prefab("NommerEnemyBody"); e = SpawnEnemy<ChainedSlime>("Slime", 12, 1.5f); });
        var s = Of<ChainedSlime>(e);
        // With the player 8 away at x 4, the slime wanders left of 11.1 but does not launch.
        Frames(270);
        Assert.True(X(e) < 11.1f && !s.launching);

        // At x 9 the player is in reach: the slime lunges, plays Attack and passes left of 7.5.
        p.transform.position = new Vector3(9, 1.8f);
        Frames(115);
        Assert.True(s.launching && Anim(e, "Attack") && X(e) < 7.5f);
        // a is the slime's chain point, offset by (0.4, -0.45); chain runs from a to the anchor
        // copy lowered by 0.45, and the body copy must sit a quarter of the way along, within
        // 0.01.
        Vector3 a = e.transform.position + new Vector3(0.4f, -0.45f);
        Vector3 chain = Clone("NommerEnemyGround").transform.position - new Vector3(0, 0.45f) - a;
        Assert.True((a + chain / 4 - Clone("NommerEnemyBody").transform.position).magnitude < 0.01f);

        p.transform.position = new Vector3(25, 1.8f);
        bool home = false, wandered = false;
        // Each frame notes whether the slime is home, within 0.15 of x 12 and not launching, and
        // whether it has since wandered left of 11.1; both must happen within 500 frames.
        for (int i = 0; i < 500; i++, Frames(1))
        {
            home |= !s.launching && Mathf.Abs(X(e) - 12) < 0.15f;
            wandered |= home && X(e) < 11.1f;
        }
        Assert.True(wandered && !Anim(e, "Attack"));
        // Killing it removes the anchor and body copies too.
        Hit(e, 3);
        Frames(1);
        Assert.True(Clone("NommerEnemyGround") == null && Clone("NommerEnemyBody") == null);
    }

    [Fact]
    public void FloaterHangsAndTurnsRedOnceThePlayerIsNearAndNotFarBelow()
    {
        Enemy e = null;
        Load(() => { Level(30); e = SpawnEnemy<Floater>("Floater", 4, 5); });
        Frames(30);
        // At (4, 5), 3.2 above the player at (4, 1.8), it keeps its height and a dim red of 0.2;
        // moved to (8, 2.5), 4 to the side and 0.7 above, it turns full red within a frame.
        Assert.True(e.transform.position.y == 5 && Of<SpriteRenderer>(e).color == new Color(0.2f, 0, 0));
        e.transform.position = new Vector3(8, 2.5f);
        Frames(1);
        Assert.Equal(new Color(1, 0, 0), Of<SpriteRenderer>(e).color);
    }

    [Fact]
    public void LungerHopsAtANearPlayerEveryLandTimeAndAHitWakesIt()
    {
        Enemy e = null, far = null;
        Load(() => { Level(40); e = SpawnEnemy<Lunger>("Lunger", 7, 1.5f); far = SpawnEnemy<Lunger>("Far", 22, 1.5f); });
        var hops = new List<int>();
        int landed = 0;
        bool near = false;
        for (int i = 1; i <= 150; i++)
        {
            bool air = Anim(e, "Jumping");
            Frames(1);
            if (air != Anim(e, "Jumping") && air) landed = i;
            else if (air != Anim(e, "Jumping")) hops.Add(i - landed);
            near |= Mathf.Abs(X(e) - 4) < 0.3f;
        }
        // near means it came within 0.3 of the player's x of 4.
        Assert.True(near && hops.Count >= 2 && hops.All(n => n >= 30 && n <= 33));

        // Far, 18 from the player, sleeps until the hit wakes it, then moves left of 21 within 30
        // frames.
        Assert.False(far.active);
        Hit(far);
        Frames(30);
        Assert.True(Of<Lunger>(far).active && X(far) < 21);
        // With the player gone the woken lungers wait instead of failing every frame.
        Object.Destroy(GameObject.Find("Player"));
        Frames(2);
    }

    [Fact]
    public void MechTurretChargesAndFiresAChargeShotAlongItsFacingEveryCooldown()
    {
        Enemy e = null;
        Load(() => { Level(40); Prefab("ChargeBall", typeof(Animator)); BulletPrefab("Prefabs/ChargeShot", "Player"); e = SpawnEnemy<MechTurret>("Turret", 12, 1.5f); });
        Of<MechTurret>(e).launchDirection = Vector2.right;
        Frames(2);
        // The charge ball is parented to the turret within two frames.
        Assert.Equal(e.transform, Clone("ChargeBall").transform.parent);
        Seconds(2.3f);
        // At 2.3 seconds the ball has grown to scale 2.5 with nothing fired; by 2.5 seconds it is
        // gone and a ChargeShot moves at (-6, 0).
        Assert.True(Mathf.Abs(Clone("ChargeBall").transform.localScale.x - 2.5f) < 0.05f && Clone("ChargeShot") == null);
        Seconds(0.2f);
        Assert.True(Clone("ChargeBall") == null && Clone("ChargeShot").GetComponent<Bullet>().velocity == new Vector2(-6, 0));
        // For 3.8 seconds after that there is neither shot nor ball, and a new ball appears within
        // the next 0.2 seconds.
        Seconds(3.8f);
        Assert.True(Clone("ChargeBall") == null && Clone("ChargeShot") == null);
        Seconds(0.2f);
        Assert.NotNull(Clone("ChargeBall"));
    }

    [Fact]
    public void PunchingMechWalksUpPunchesOnceASecondAndIsKnockedBack()
    {
        Enemy e = null;
        Player p = null;
        Load(() =>
        {
            p = Level(40);
            var pow = BulletPrefab("Prefabs/POWPunch");
            // With a 0.2-second life each punch is gone before the next, so every punch shows up
            // as a fresh copy.
            pow.lifeTime = 0.2f;
            pow.gameObject.AddComponent<ReflectChargeShot>();
            e = SpawnEnemy<PunchingMech>("Mech", 12, 2.5f);
            e.GetComponent<BoxCollider2D>().size = new Vector2(1, 3);
            e.GetComponent<PunchingMech>().bulletMask = LayerMask.GetMask("Player");
            Obj("Arm", 12, 2.5f, typeof(Animator)).transform.SetParent(e.transform);
        });
        var at = new List<int>();
        // was records whether a punch existed the frame before; a frame where one appears after
        // none adds its index to at, and consecutive punches must be 60 to 62 frames apart.
        for (int i = 0, was = 0; i < 240; i++, was = Clone("POWPunch") ? 1 : 0, Frames(1))
            if (Clone("POWPunch") && was == 0) at.Add(i);
        Assert.True(at.Count >= 2 && at.Zip(at.Skip(1), (a, b) => b - a).All(d => d >= 60 && d <= 62));
        // By then the mech has walked within 1.6 of the player and hurt it.
        Assert.True(Mathf.Abs(X(e) - X(p)) < 1.6f && Of<Health>(p).CurrentHealth < 100);

        float x = X(e);
        // A hit from the player pushes it more than 0.5 to the right within five frames.
        Hit(e, 1, p.gameObject);
        Frames(5);
        Assert.True(X(e) > x + 0.5f);
    }

    static void Shoot(Vector3 at, float vx)
    {
        // Instantiates PlayerBullet from Resources at the given point and sets it moving along x.
        var b = (GameObject)Object.Instantiate(Resources.Load("Prefabs/PlayerBullet"), at, Quaternion.identity);
        b.GetComponent<Bullet>().velocity = new Vector2(vx, 0);
    }

    [Fact]
    public void ShieldGuyPatrolsEatsShotsAtItsShieldAndIsHurtFromBehind()
    {
        Enemy e = null;
        Load(() =>
        {
            // A floor with a gap at columns 10 to 14 and a one-tile block at column 3 on the row
            // above; the guy patrols between them.
            Map("#                  #", "#                  #", "#                  #", "#  #               #", "##########     #####");
            SpawnPlayer(17, 1.8f);
            e = SpawnEnemy<ShieldGuy>("Guy", 6, 1.5f);
            e.GetComponent<BoxCollider2D>().size = new Vector2(0.8f, 1);
        });
        Of<ShieldGuy>(e).BulletDeflectEvent = "event:/Deflect";
        float min = 99, max = 0;
        int stops = 0;
        for (int i = 0; i < 600; i++, Frames(1))
        {
            min = Mathf.Min(min, X(e));
            max = Mathf.Max(max, X(e));
            stops += Anim(e, "Moving") ? 0 : 1;
        }
        // Over 600 frames it ranges from between 4 and 4.6 to between 9.3 and 10.5, stands still
        // on more than 60 frames and never drops into the gap.
        Assert.True(min > 4 && min < 4.6f && max > 9.3f && max < 10.5f && stops > 60 && e.transform.position.y > 1);

        // side is -1 when the sprite is flipped. The first shot starts 0.6 on that side moving
        // back at it and is eaten without damage; the second comes from the other side and costs
        // one health.
        float side = Of<SpriteRenderer>(e).flipX ? -1 : 1, x = X(e);
        Shoot(e.transform.position + new Vector3(side * 0.6f, 0), -side * 8);
        Frames(3);
        Assert.True(Anim(e, "Eat") && Played.Contains("event:/Deflect") && Of<Health>(e).CurrentHealth == 3);
        Shoot(e.transform.position - new Vector3(side * 0.6f, 0), side * 8);
        Frames(3);
        // It holds still while eating, then moves on within two seconds.
        Assert.True(Of<Health>(e).CurrentHealth == 2 && Mathf.Abs(X(e) - x) < 0.05f);
        Seconds(2);
        Assert.True(!Anim(e, "Eat") && Mathf.Abs(X(e) - x) > 0.3f);
        // One tile wide, it turns flush against a wall on either side.
        Load(() => { Map("#     #", "#######"); SpawnPlayer(9, 1.8f); e = SpawnEnemy<ShieldGuy>("Guy", 3.5f, 1.5f); });
        int turns = 0;
        for (int i = 0; i < 600; i++, Frames(1))
            turns += (turns % 2 == 0 ? X(e) < 1.51f : X(e) > 5.49f) ? 1 : 0;
        Assert.True(turns > 2);
    }

    [Fact]
    public void ShooterShootsEveryCooldownWhileThePlayerIsWithin18()
    {
        Enemy e = null;
        Load(() => { Level(40); e = SpawnEnemy<Shooter>("Shooter", 24, 1.5f); });
        Hit(e);
        // Counts frames with Shooting set over 250 frames; after the hit wakes it, the shooter
        // fires on none of them 20 from the player and on 3 at 11.
        System.Func<int> shots = () => Enumerable.Range(0, 250).Count(i => { Frames(1); return Anim(e, "Shooting"); });
        Assert.Equal(0, shots());
        e.transform.position = new Vector3(15, 1.5f);
        Assert.Equal(3, shots());
    }

    [Fact]
    public void Boss01AttacksWithoutRepeatsShrugsOffBodyHitsAndDiesIntoItsEndDialogue()
    {
        Boss_01 boss = null;
        Player p = null;
        var end = Dialogue(Line("Done."));
        Load(() =>
        {
            p = Level(30);
            HudBar("Boss_Health");
            TextBox();
            Prefab("ChargeBall", typeof(Animator));
            Prefab("EnemyLaser", typeof(Knockback));
            Prefab("GenadeExplode");
            BulletPrefab("Prefabs/BossShockwave", "Player").lifeTime = 5;
            var go = Obj("Boss", 20, 3.5f, typeof(SpriteRenderer), typeof(Animator), typeof(Health), typeof(BoxCollider2D), typeof(TileController));
            go.GetComponent<BoxCollider2D>().size = new Vector2(2, 5);
            foreach (var name in new[] { "Mech", "Boss1_Slug", "WalkSystem", "LaserSystem", "GroundSystem" })
                Obj(name, 20, 3.5f, typeof(Animator), typeof(ParticleSystem), typeof(SpriteRenderer), typeof(Health)).transform.SetParent(go.transform);
            // Child 0, Mech, gets a MaxHealth of 10, and the boss bar follows it.
            go.transform.GetChild(0).GetComponent<Health>().MaxHealth = 10;
            boss = go.AddComponent<Boss_01>();
            boss.endDialogue = end;
            boss.deathRotateSpeed = 360;
            boss.BulletDeflectEvent = "event:/Deflect";
            boss.LaserChargeSound = "event:/Charge";
        });
        var seq = new List<string>();
        string was = null;
        GameObject wave = null;
        Vector3 at = default;
        float tall = 0, side = 0;
        // Runs until 60 seconds pass or the attacks before the latest one include all three kinds.
        while (Time.time < 60 && !(seq.Count > 1 && seq.Take(seq.Count - 1).Distinct().Count() == 3))
        {
            Frames(1);
            // Lasor wins over JumpStance, which wins over Moving; a new entry is added only when
            // the kind changes.
            string attack = Anim(boss, "Lasor") ? "laser" : Anim(boss, "JumpStance") ? "leap" : Anim(boss, "Moving") ? "slam" : null;
            if (attack != null && attack != was) seq.Add(attack);
            was = attack;
            // The first shockwave's position is kept; tall is the largest laser height seen, and
            // side is positive when the laser's knockback x points the same way the laser lies
            // from the boss.
            if (!wave && (wave = Clone("BossShockwave"))) at = wave.transform.position;
            var laser = Clone("EnemyLaser");
            tall = laser ? Mathf.Max(tall, laser.transform.localScale.y) : tall;
            side = laser ? laser.GetComponent<Knockback>().knockback.x * (X(laser.transform) - X(boss)) : side;
        }
        // The first attack is never a laser and no attack follows itself.
        Assert.True(seq[0] != "laser" && seq.Zip(seq.Skip(1), (a, b) => a != b).All(d => d), string.Join(",", seq));
        // A shockwave starts on the floor a tile from the wall hit and runs along it into the player.
        Assert.True(at.y == 1.5f && (at.x == 1.5f || at.x == 28.5f) && Of<Health>(p).CurrentHealth < 100);
        // The laser grew past 9.7, pushed away from the boss and is gone.
        Assert.True(tall > 9.7f && side > 0 && Clone("EnemyLaser") == null);
        int dust = boss.transform.Find("GroundSystem").GetComponent<ParticleSystem>().particleCount;
        // Dust comes in bursts of 90 particles.
        Assert.True(dust > 0 && dust % 90 == 0);

        var mech = boss.transform.GetChild(0);
        var box = GameObject.Find("TextBox").GetComponent<DialogueBox>();
        // The body hit leaves the boss Health at 5 and plays the deflect event, while the bar
        // shows the mech's 10 - 4 = 6.
        Hit(boss);
        Hit(mech, 4);
        Frames(1);
        Assert.True(Of<Health>(boss).CurrentHealth == 5 && Played.Contains("event:/Deflect") && Of<Bar>(GameObject.Find("Boss_Health").transform).barsActive == 6);
        // Killed while it charges a laser, its charge sound stops.
        for (int i = 0; i < 1200 && !Clone("ChargeBall"); i++) Frames(1);
        // The last 6 damage take the mech from 6 to 0 while a ChargeBall exists.
        Hit(mech, 6);
        Seconds(1.5f);
        Assert.True(Clone("GenadeExplode") && mech.eulerAngles.z != 0 && boss.dead && !FMODUnity.RuntimeManager.Playing.Contains("event:/Charge"));
        Seconds(1);
        // A second later the mech is destroyed, the player is held and the box is off; one more
        // second and the end dialogue shows with ExitCutscene set to 1.
        Assert.True(mech == null && !p.canMove && !box.enabled);
        Seconds(1);
        Assert.True(box.enabled && box.dialogue == end && Singleton<SessionData>.Instance.GetInt("ExitCutscene", 0) == 1);
    }

    [Fact]
    public void Boss02ShootsPatternsSwoopsUntilHitAndEndsTheLevelAtZero()
    {
        Boss_02 boss = null;
        Load(() =>
        {
            // Narrow, so that a ring's bullets meet the walls while it spreads.
            Level(14, 16);
            BulletPrefab("Prefabs/BossBullet", "Player");
            BulletPrefab("Prefabs/BossBulletRound", "Player");
            boss = Obj("Boss", 12, 12, typeof(SpriteRenderer), typeof(Health)).AddComponent<Boss_02>();
            boss.GetComponent<Health>().MaxHealth = 2;
        });
        // The scene to load when the boss reaches zero, built empty.
        Engine.RegisterScene("FirstPlayable", () => { });
        // until(true) waits, at most 1800 frames, for the boss to drop below y 6; until(false)
        // waits for it to rise back.
        System.Action<bool> until = down => { for (int i = 0; i < 1800 && (boss.transform.position.y < 6) != down; i++) Frames(1); };
        Seconds(1);
        // This hit lands while the boss shoots its patterns, and health stays 2 until it swoops.
        Hit(boss);
        until(true);
        // Each pattern leaves a muzzle flash on the boss for each bullet: 7, 30 or 100.
        var sizes = new[] { 7, 30, 100 };
        // Every sum of three sizes, repeats allowed, such as 7 + 30 + 100 = 137 or 30 + 30 + 7 =
        // 67.
        Assert.Contains(boss.transform.childCount, from a in sizes from b in sizes from c in sizes select a + b + c);
        Assert.Equal(2, Of<Health>(boss).CurrentHealth);
        Seconds(1);
        // Two hits during the swoop cost one health, and the boss returns to y 12.
        Hit(boss);
        Hit(boss);
        until(false);
        Seconds(0.5f);
        Assert.True(Of<Health>(boss).CurrentHealth == 1 && Mathf.Abs(boss.transform.position.y - 12) < 0.1f);
        until(true);
        Seconds(0.5f);
        // One hit during the next swoop takes it to zero, and FirstPlayable is active within two
        // frames.
        Hit(boss);
        Frames(2);
        Assert.Equal("FirstPlayable", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
    }

    // The player's mech, 1.6 by 3, with a sprite (child 0) and its DestroyWall (child 1) 3.2 wide
    // from 0.5 above its feet to its middle; the health bar, the camera and the prefabs it spawns.
    static PlayerMech Mech(float x, float y)
    {
        var go = Obj("Mech", x, y, typeof(Health), typeof(Animator), typeof(SpriteRenderer), typeof(BoxCollider2D));
        // The Player tag and layer let player lookups and masks find the mech.
        go.tag = "Player";
        go.layer = LayerMask.NameToLayer("Player");
        go.GetComponent<BoxCollider2D>().size = new Vector2(1.6f, 3);
        Obj("Sprite", x, y).transform.SetParent(go.transform);
        var wall = Obj("DestroyWall", x, y - 0.5f, typeof(BoxCollider2D));
        wall.GetComponent<BoxCollider2D>().size = new Vector2(3.2f, 1);
        wall.AddComponent<DestroyWall>().enabled = false;
        wall.transform.SetParent(go.transform);
        go.AddComponent<TileController>();
        var mech = go.AddComponent<PlayerMech>();
        mech.moveSpeed = 6;
        mech.accelerationTimeGround = 0.1f;
        mech.accelerationTimeAir = 0.2f;
        // The tests check fallMinimum as the fastest fall, -20, during a ground pound.
        mech.gravity = 40;
        mech.jumpVelocity = 15;
        mech.fallMinimum = -20;
        mech.LandEvent = "event:/Land";
        mech.WalkSound = "event:/Walk";
        // It also needs a Health_Bar, a camera on it, punches with a 0.3-second life that play
        // event:/Pow, a charge ball and a laser prefab.
        HudBar("Health_Bar");
        MainCamera(go, x, y);
        var pow = BulletPrefab("Prefabs/POWPunch");
        pow.lifeTime = 0.3f;
        pow.HitEvent = "event:/Pow";
        pow.gameObject.AddComponent<ReflectChargeShot>();
        Prefab("PlayerChargeBall", typeof(Animator));
        Prefab("PlayerLaser", typeof(Knockback), typeof(BoxCollider2D)).GetComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.1f);
        return mech;
    }

    static bool Wall(TiledMap map, float x, float y) { return map.GetTileFromPoint(x, y).isWall; }

    [Fact]
    public void PlayerMechRunsJumpsGroundPoundsAndRestartsAfterItsDeathSpin()
    {
        PlayerMech m = null;
        TiledMap map = null;
        Load(() =>
        {
            map = Room(30, 12);
            // In this 30-wide room tiles[y * 30 + x] turns columns 10 and 11 of rows 1 and 2 into
            // a block.
            for (int y = 1; y < 3; y++) map.tiles[y * 30 + 10] = map.tiles[y * 30 + 11] = 1;
            m = Mech(8.6f, 2.5f);
        });
        // A jump, then holding down for a ground pound.
        Engine.SetButton("Jump", true);
        Frames(10);
        Engine.SetAxis("Vertical", -1);
        float fall = 0;
        for (int i = 0; i < 40; i++, Frames(1)) fall = Mathf.Min(fall, m.velocity.y);
        // The fall is clamped at -20; on landing, DestroyWall, centred at x 8.6 and 3.2 wide,
        // spans 7.0 to 10.2, so column 10 of the block is cleared while column 11 and the floor
        // stay.
        Assert.True(fall == -20 && m.OnGround && m.transform.position.y == 2.5f && !m.transform.GetChild(1).GetComponent<DestroyWall>().enabled);
        Assert.True(!Wall(map, 10.5f, 1.5f) && !Wall(map, 10.5f, 2.5f) && Wall(map, 9.5f, 0.5f) && Wall(map, 11.5f, 2.5f));
        Engine.SetAxis("Vertical", 0);
        Engine.SetButton("Jump", false);
        Frames(10);

        Engine.SetAxis("Horizontal", 1);
        Frames(60);
        Engine.SetAxis("Horizontal", 0);
        // Walking right stops at 10.2, the mech's half width of 0.8 short of the block at x 11.
        Assert.True(Anim(m, "Moving") && !Of<SpriteRenderer>(m).flipX && Mathf.Abs(X(m) - 10.2f) < 1e-3f);
        System.Func<int, float> jump = hold =>
        {
            float y0 = m.transform.position.y, top = 0;
            Engine.SetButton("Jump", true);
            for (int i = 0; i < 90; i++, Frames(1))
            {
                Engine.SetButton("Jump", i < hold);
                top = Mathf.Max(top, m.transform.position.y - y0);
            }
            return top;
        };
        Assert.True(jump(40) > 2.5f && jump(3) < 1);
        // Three landings so far, the pound and two jumps, each with a 0.1 rumble; a walk step sets
        // 0.05.
        Assert.True(Played.Count(e => e == "event:/Land") == 3 && GamepadVibrate.rumbleTime == 0.1f);
        m.gameObject.SendMessage("WalkEvent");
        Assert.True(Played.Contains("event:/Walk") && GamepadVibrate.rumbleTime == 0.05f);
        // Walked off the block, it can still jump a few frames later.
        m.transform.position = new Vector3(11, 4.5f);
        Engine.SetAxis("Horizontal", 1);
        // Walks right until it leaves the ground, then jumps two frames later.
        for (int i = 0; i < 60 && (m.OnGround || m.velocity.y == 0); i++) Frames(1);
        Frames(2);
        Engine.SetButton("Jump", true);
        Frames(1);
        Assert.True(m.velocity.y > 0);
        Engine.SetButton("Jump", false);
        Engine.SetAxis("Horizontal", 0);

        // A hit with the map as source sets its velocity to (10, 5).
        Hit(m, 1, map.gameObject);
        Assert.Equal(new Vector2(10, 5), m.velocity);
        Hit(m);
        Assert.Equal(4, Of<Health>(m).CurrentHealth);
        // After 1.1 seconds a hit of 4 kills it: the camera stops following and the mech spins.
        Seconds(1.1f);
        Hit(m, 4);
        Frames(20);
        Assert.True(!GameObject.Find("Main Camera").GetComponent<CameraController>().enabled && m.transform.eulerAngles.z > 0);
        var dead = m;
        // dead is the destroyed mech; m can be read again because the restart runs the Load action
        // anew and assigns the new mech, at x 8.6.
        Seconds(1.5f);
        Assert.True(dead == null && m.transform.position.x == 8.6f);
    }

    [Fact]
    public void PlayerMechPunchesAndChargesALaserOnFireThatBreaksTheTilesInItsPath()
    {
        TiledMap map = null;
        PlayerMech m = null;
        Load(() =>
        {
            map = Room(40, 12);
            // A block of columns 12 to 16 and rows 1 to 4 in the 40-wide room.
            for (int x = 12; x < 17; x++) for (int y = 1; y < 5; y++) map.tiles[y * 40 + x] = 1;
            m = Mech(5, 2.5f);
        });
        Frames(2);
        // Fire throws a punch at (6, 1.6) moving at (1.5, 0) and starts a charge ball on the mech.
        Engine.SetButton("Fire", true);
        Frames(1);
        var pow = Clone("POWPunch");
        Assert.Equal(new Vector3(6, 1.6f), pow.transform.position);
        Frames(1);
        Assert.True(pow.GetComponent<Bullet>().velocity == new Vector2(1.5f, 0) && Clone("PlayerChargeBall").transform.parent == m.transform);
        // Holding Fire for 120 frames in all charges the laser; after release it grows taller than
        // 7, then the laser and the ball are gone.
        Frames(118);
        Engine.SetButton("Fire", false);
        GameObject laser = null;
        float tall = 0;
        for (int i = 0; i < 100; i++, Frames(1))
        {
            laser = Clone("PlayerLaser") ?? laser;
            tall = laser ? Mathf.Max(tall, laser.transform.localScale.y) : tall;
        }
        Assert.True(tall > 7 && laser == null && !Anim(m, "Lasor") && Clone("PlayerChargeBall") == null);
        // Only row 2 of the block is cleared, across columns 12 to 16; rows 1 and 3 stay.
        Assert.True(Enumerable.Range(12, 5).All(x => !Wall(map, x, 2.5f) && Wall(map, x, 1.5f) && Wall(map, x, 3.5f)));
        // event:/Pow, the punch's HitEvent, has played 18 times.
        Assert.Equal(18, Played.Count(e => e == "event:/Pow"));
        Engine.SetAxis("Horizontal", -1);
        Frames(10);
        // Control returns after the laser, and the mech walks left past 4.5.
        Assert.True(X(m) < 4.5f);
    }

    [Fact]
    public void APunchSendsATurretsChargeShotBackToHurtTheTurret()
    {
        PlayerMech m = null;
        Enemy t = null;
        Load(() =>
        {
            Room(30, 12);
            m = Mech(5, 2.5f);
            Prefab("ChargeBall", typeof(Animator));
            BulletPrefab("Prefabs/ChargeShot", "Player").lifeTime = 5;
            t = SpawnEnemy<MechTurret>("Turret", 12, 1.5f);
        });
        Of<MechTurret>(t).launchDirection = Vector2.right;
        GameObject shot = null;
        // Waits, at most 300 frames, for the charge shot to come left of x 8, within reach of a
        // punch from the mech at 5.
        for (int i = 0; i < 300 && !(shot && X(shot.transform) < 8); i++, Frames(1)) shot = Clone("ChargeShot");
        Engine.SetButton("Fire", true);
        Frames(20);
        var b = shot.GetComponent<Bullet>();
        // The punched shot now moves right at 6 and hits only the Enemy layer; it brings the
        // turret to 2 while the mech keeps 5.
        Assert.True(b.velocity == new Vector2(6, 0) && b.layerMask == LayerMask.GetMask("Enemy"));
        Frames(60);
        Assert.True(shot == null && Of<Health>(t).CurrentHealth == 2 && Of<Health>(m).CurrentHealth == 5);
    }
}
