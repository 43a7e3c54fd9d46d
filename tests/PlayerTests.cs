/*
 * Drives the player controller, its health, weapon, bullets and grenades through scripted input,
 * then asserts on velocities, positions, health and the named sound events recorded in Played.
 * Level builds a tile scene, spawns the player and gives its events short names so Count can tally
 * them; Walk, Hold and Tap set the axis and buttons the player reads on later frames. Until steps
 * at most 300 frames, so a condition that never comes true leaves the next assertion to fail
 * instead of hanging. The recurring 40 / 60 is the vertical speed that one frame at 60 frames per
 * second removes.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A power-up gun that Weapon.SetPowerupWeapon creates by its class name.</summary>
public class Blaster : WeaponBase { public Blaster() { totalAmmo = 2; continuousFire = true; } }

public class PlayerTests : Scene
{
    /// <summary>
    /// The player from the latest Level call, replaced when a respawn spawns a new one.
    /// </summary>
    Player p;

    /// <summary>
    /// Eight rows 12 wide: seven rows with a wall at each end over a solid floor row.
    /// </summary>
    static readonly string[] Room = Enumerable.Repeat("#          #", 7).Concat(new[] { "############" }).ToArray();
    /// <summary>
    /// Replaces the sixth row so that columns 1 to 3 are solid; RunOffTheLedge puts the player on
    /// top of this shelf at (2.5, 3.8).
    /// </summary>
    static readonly string[] Ledge = Room.Select((r, i) => i == 5 ? "####       #" : r).ToArray();

    void Level(float x, float y, string[] rows, System.Action more = null)
    {
        Load(() =>
        {
            Map(rows);
            p = SpawnPlayer(x, y);
            // The short event names are what Count looks for in Played.
            p.LandEvent = "Land"; p.HurtEvent = "Hurt"; p.DeathEvent = "Death"; p.DashEvent = "Dash"; p.WallSlideEvent = "Slide";
            // Runs inside the same builder, so the extra objects belong to the loaded scene.
            if (more != null) more();
        });
    }

    Animator Anim { get { return p.GetComponent<Animator>(); } }
    Health Hp { get { return p.GetComponent<Health>(); } }
    /// <summary>
    /// Wall sliding is read from the particle system on the player's second child.
    /// </summary>
    bool Sliding { get { return p.transform.GetChild(1).GetComponent<ParticleSystem>().isPlaying; } }
    static int Count(string e) { return Played.Count(s => s == e); }
    /// <summary>
    /// The default tolerance of 0.05 allows for frame rounding in speeds.
    /// </summary>
    static void Near(float expected, float actual, float tolerance = 0.05f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }
    static float BarOf(string name) { return GameObject.Find(name).GetComponent<Bar>().barPercent; }
    static void Walk(float x) { Engine.SetAxis("Horizontal", x); }
    static void Hold(string button, bool held = true) { Engine.SetButton(button, held); }
    /// <summary>
    /// Button held for exactly one frame, then released for the frames that follow.
    /// </summary>
    static void Tap(string button) { Hold(button); Frames(1); Hold(button, false); }
    /// <summary>
    /// Stops at 300 frames even when done never returns true.
    /// </summary>
    static void Until(System.Func<bool> done) { for (int i = 0; i < 300 && !done(); i++) Frames(1); }

    /// <summary>
    /// A box on the Enemy layer with Health, the layer that Shot and Grenade aim at.
    /// </summary>
    static Health Target(float x, float y)
    {
        var go = Obj("Target", x, y, typeof(BoxCollider2D));
        go.layer = LayerMask.NameToLayer("Enemy");
        return go.AddComponent<Health>();
    }

    /// <summary>
    /// Three frames of walking right start the run, then Until waits for the frame the player
    /// leaves the shelf.
    /// </summary>
    void RunOffTheLedge()
    {
        p.transform.position = new Vector3(2.5f, 3.8f);
        Walk(1);
        Frames(3);
        Until(() => !p.OnGround);
    }

    [Fact]
    public void RunsAndJumpsFromTheGroundOrJustAfterLeavingIt()
    {
        Level(2.5f, 3.9f, Ledge);
        // Caps the fall speed at -8, which the lowest velocity seen during the drop must equal.
        p.fallMinimum = -8;
        Frames(10);
        Walk(-1);
        Frames(3);
        Assert.True(p.GetComponent<SpriteRenderer>().flipX && Anim.GetBool("Moving"));

        RunOffTheLedge();
        Assert.False(p.GetComponent<SpriteRenderer>().flipX);
        // Run speed is 6.
        Near(6, p.velocity.x);
        Frames(3);
        // Three frames after leaving the ledge a jump still starts: one frame later the speed is
        // 15 less one frame of gravity, 40 / 60.
        Hold("Jump");
        Frames(1);
        Near(15 - 40 / 60f, p.velocity.y);
        Frames(1);
        // Releasing Jump while rising cuts the upward speed, so a frame later only gravity's -40 /
        // 60 is left.
        Hold("Jump", false);
        Frames(1);
        Near(-40 / 60f, p.velocity.y);
        Played.Clear();
        float lowest = 0;
        Until(() => { lowest = Mathf.Min(lowest, p.velocity.y); return p.OnGround; });
        Assert.Equal(-8, lowest);
        Frames(30);
        Assert.Equal(1, Count("Land"));
        Walk(0);
        Frames(1);
        Assert.False(Anim.GetBool("Moving"));

        // Eight frames after leaving the ledge the jump is refused and the player keeps falling.
        RunOffTheLedge();
        Frames(8);
        Hold("Jump");
        Frames(1);
        Assert.True(p.velocity.y < 0);
    }

    [Fact]
    public void WithoutControlForceInputDrivesAndForceJumpLaunches()
    {
        Level(9.5f, 1.8f, Ledge);
        // With canMove false, held Jump and Dash are ignored and forceInput drives the walk at -6.
        p.canMove = false;
        p.forceInput = new Vector2(-1, 0);
        Hold("Jump");
        Hold("Dash");
        Frames(20);
        Near(-6, p.velocity.x, 0.3f);
        Assert.Equal(0, p.velocity.y);
        Assert.Equal(0, Count("Dash"));
        // ForceJump still launches without control: 10 less one frame of gravity.
        p.ForceJump(new Vector2(0, 10));
        Frames(1);
        Near(10 - 40 / 60f, p.velocity.y);
        // With timeScale 0 the position stays fixed across frames.
        Time.timeScale = 0;
        Vector3 at = p.transform.position;
        Frames(10);
        Assert.Equal(at, p.transform.position);
    }

    [Fact]
    public void SlidesDownAWallAndJumpsOffIt()
    {
        // Spawned next to the right wall so a short jump and walk reach it.
        Level(10.2f, 1.8f, Room);
        Frames(3);
        Hold("Jump");
        Frames(10);
        Hold("Jump", false);
        // An air dash, after which horizontal speed is 0 and the player falls.
        Tap("Dash");
        Frames(3);
        Assert.Equal(0, p.velocity.x);
        Assert.True(p.velocity.y < 0);
        // Walking into the wall starts one slide, with the fall held at -2.
        Walk(1);
        Frames(20);
        Assert.True(p.OnWall && Sliding && Count("Slide") == 1);
        Assert.Equal(-2, p.velocity.y);
        // The wall jump pushes away at -6 and up at 12 less one frame of gravity.
        Tap("Jump");
        Near(-6, p.velocity.x);
        Near(12 - 40 / 60f, p.velocity.y);
        Frames(10);
        Assert.False(Sliding);
        // The second Dash counted here shows the air dash is available again after the wall jump.
        Tap("Dash");
        Assert.Equal(2, Count("Dash"));
        Until(() => p.OnWall);
        Assert.Equal(2, Count("Slide"));
    }

    [Fact]
    public void DashesOnTheGroundAndOnceInTheAir()
    {
        Level(2.5f, 1.8f, Room);
        Frames(5);
        Tap("Dash");
        // The dash starts at 12.5 and drops to 7.36 the next frame.
        Near(12.5f, p.velocity.x);
        Assert.NotNull(GameObject.Find("DashFX(Clone)"));
        Frames(1);
        Near(7.36f, p.velocity.x);
        // A second tap right after the first starts no new dash.
        Tap("Dash");
        Frames(10);
        Assert.Equal(1, Count("Dash"));

        Hold("Jump");
        Frames(10);
        // The air dash holds the height steady for four frames; the later tap in the same jump is
        // not counted.
        Tap("Dash");
        float y = p.transform.position.y;
        Frames(4);
        Assert.Equal(y, p.transform.position.y);
        Frames(10);
        Tap("Dash");
        Assert.Equal(2, Count("Dash"));
    }

    [Fact]
    public void EnemiesAndBulletsHurtThroughHealthWithKnockbackAndInvincibility()
    {
        Bullet shot = null;
        Level(5.5f, 1.8f, Room, () =>
        {
            // The target overlaps the player at the start, so contact damage lands on the first
            // frame.
            Target(6.2f, 1.5f);
            shot = BulletPrefab("Prefabs/EnemyBullet", "Player");
        });
        Frames(1);
        Assert.Equal(4, Hp.CurrentHealth);
        // Health drops from 5 to 4, the bar shows 4 / 5 = 0.8, and the player is knocked back to
        // (-10, 5).
        Assert.Equal(new Vector2(-10, 5), p.velocity);
        Assert.Equal(1, Count("Hurt"));
        Frames(1);
        Assert.Equal(0.8f, BarOf("Health_Bar"));

        // Each shot starts 2 to the right of the player and flies left at 10.
        System.Action fire = () =>
        {
            var b = (GameObject)Object.Instantiate(shot.gameObject, p.transform.position + new Vector3(2, 0), Quaternion.identity);
            b.GetComponent<Bullet>().velocity = new Vector2(-10, 0);
        };
        fire();
        Frames(20);
        Assert.Null(GameObject.Find("Prefabs/EnemyBullet(Clone)"));
        Assert.Equal(4, Hp.CurrentHealth);
        Assert.Equal(1, Count("Hurt"));
        Seconds(1);
        // During invincibility the first shot vanished without harm; after a second, a shot
        // carrying a Knockback of (-1, 0) hits and leaves the player at (10, 5).
        shot.gameObject.AddComponent<Knockback>().knockback = new Vector2(-1, 0);
        fire();
        Until(() => Hp.CurrentHealth < 4);
        Assert.Equal(new Vector2(10, 5), p.velocity);
    }

    [Fact]
    public void FallingIntoAPitPutsThePlayerBackOnItsLastTile()
    {
        // A floor with a two-tile gap at columns 5 and 6.
        Level(2.5f, 1.8f, new[] { "#          #", "#          #", "#####  #####" });
        Frames(3);
        Walk(1);
        Until(() => !p.OnGround);
        Walk(0);
        Until(() => Hp.CurrentHealth < 5);
        Assert.Equal(4, Hp.CurrentHealth);
        // The player comes back at x 4.5, the centre of column 4, the last solid floor tile before
        // the gap, at a cost of one health.
        Assert.Equal(new Vector3(4.5f, 1.5f), p.transform.position);
    }

    [Fact]
    public void TheEmptyingHitKillsThePlayerAndRestartsTheLevelAtTheCheckpoint()
    {
        // Lava touching the player at the start deals the hit that empties its single health
        // point.
        Level(2.5f, 1.8f, Room, () => Obj("Lava", 3.2f, 1.5f, typeof(BoxCollider2D)).AddComponent<ColliderDamage>().layerMask = LayerMask.GetMask("Player"));
        Hp.CurrentHealth = 1;
        Player.lastCheckpoint = new Vector2(8.5f, 1.8f);
        Player dead = p;
        Frames(1);
        Assert.Equal(1, Count("Death"));
        Assert.True(Anim.GetBool("Dead"));
        Assert.False(GameObject.Find("Main Camera").GetComponent<CameraController>().canMove);
        // The dead player's bar reads 0 and its body is rotated while it stays in the scene.
        Frames(10);
        Assert.Equal(0f, BarOf("Health_Bar"));
        Assert.NotEqual(Quaternion.identity, p.transform.localRotation);
        // The dead player is destroyed and a new one is spawned at the checkpoint.
        Until(() => p != dead);
        Assert.True(dead == null);
        Assert.Equal(new Vector3(8.5f, 1.8f), p.transform.position);
    }

    static Sprite Sprite(string name) { return GameObject.Find(name).GetComponent<SpriteRenderer>().sprite; }

    [Fact]
    public void TheGunFiresOncePerPressAndAPowerUpUntilItsAmmoRunsOut()
    {
        Level(8.5f, 1.8f, Room, () =>
        {
            p.gameObject.AddComponent<PlayerLevelAnimationEvents>();
            // flipX makes the player face left, so shots fly at (-20, 0).
            p.GetComponent<SpriteRenderer>().flipX = true;
            Engine.RegisterPrefab("Prefabs/PlayerGunThrown", Obj("Thrown", 0, 0, typeof(SpriteRenderer)));
        });
        Weapon weapon = p.GetComponent<Weapon>();
        weapon.Assets.Resources.Add(Resource("Blaster"));
        Frames(3);
        Hold("Fire");
        Frames(10);
        Hold("Fire", false);
        Frames(1);
        var shot = GameObject.Find("Prefabs/PlayerBullet(Clone)").GetComponent<Bullet>();
        Assert.Equal(new Vector2(-20, 0), shot.velocity);
        Assert.Same(weapon.baseWeapon, shot.weaponBase);
        // Holding Fire for 10 frames fired once; FireAxis fires the second shot.
        Engine.SetAxis("FireAxis", 1);
        Frames(1);
        Engine.SetAxis("FireAxis", 0);
        Frames(1);
        Assert.Equal(2, Count("event:/WeaponBase"));

        // Taps are ignored when the player cannot move, when the weapon cannot shoot and when time
        // is stopped.
        p.canMove = false;
        Tap("Fire");
        p.canMove = true;
        weapon.canShoot = false;
        Tap("Fire");
        weapon.canShoot = true;
        Time.timeScale = 0;
        Tap("Fire");
        Time.timeScale = 1;
        Frames(1);
        Assert.Equal(2, Count("event:/WeaponBase"));

        // The power-up swaps the icon and gun sprites for the Blaster ones.
        weapon.SetPowerupWeapon("Blaster");
        Assert.Equal("BlasterIcon", GameObject.Find("Weapon Icon").GetComponent<UnityEngine.UI.Image>().sprite.name);
        Assert.Equal("BlasterGun", Sprite("PlayerGun").name);
        Hold("Fire");
        Frames(2);
        // After one of its two rounds the XP bar reads 1 / 2 = 0.5; once the second is spent the
        // power-up ends and the base gun sprite returns.
        Assert.Equal(0.5f, BarOf("XP_Bar"));
        Frames(20);
        Hold("Fire", false);
        Assert.Equal(2, Count("event:/Blaster"));
        Assert.False(weapon.HasPowerup());
        Assert.Equal("WeaponBaseGun", Sprite("PlayerGun").name);

        weapon.SetPowerupWeapon("Blaster");
        // Tossing drops the power-up, spawns a thrown copy with the Blaster sprite and hides the
        // held gun; the end event sets layer weights 0 and 1.
        p.gameObject.SendMessage("Animation_TossWeapon");
        Frames(1);
        Assert.False(weapon.HasPowerup());
        Assert.Equal("BlasterThrown", Sprite("Thrown(Clone)").name);
        Assert.False(p.transform.GetChild(0).GetComponent<SpriteRenderer>().enabled);
        p.gameObject.SendMessage("Animation_TossWeaponEnd");
        Assert.Equal(new[] { 0f, 1f }, new[] { Anim.GetLayerWeight(0), Anim.GetLayerWeight(1) });
    }

    static Bullet Shot(float x, float y, Vector2 velocity, float lifeTime = 2)
    {
        // A 0.25-radius bullet aimed at the Enemy layer that plays Hit.
        var b = Obj("Shot", x, y, typeof(CircleCollider2D)).AddComponent<Bullet>();
        b.GetComponent<CircleCollider2D>().radius = 0.25f;
        b.layerMask = LayerMask.GetMask("Enemy");
        b.velocity = velocity;
        b.lifeTime = lifeTime;
        b.HitEvent = "Hit";
        return b;
    }

    [Fact]
    public void BulletsHurtEachTargetOnceAndDieOnAHitAWallOrOfAge()
    {
        Bullet a = null, b = null, c = null;
        Health t1 = null, t2 = null;
        Load(() =>
        {
            Map(Room);
            Engine.RegisterPrefab("Prefabs/MuzzleFlash", Obj("Flash"));
            t1 = Target(4.5f, 1.5f);
            t2 = Target(4.5f, 3.5f);
            a = Shot(1.5f, 1.5f, new Vector2(10, 0));
            b = Shot(1.5f, 3.5f, new Vector2(10, 0));
            // b passes through what it hits and reports each collision, so it can hurt t2 and
            // still meet the wall.
            b.DisableDeathOnCollision = b.DisableCollisionResolution = true;
            c = Shot(8.5f, 2, new Vector2(0, 5), 0.5f);
        });
        var hits = new List<string>();
        a.OnBulletCollision += go => hits.Add("a " + go.name);
        b.OnBulletCollision += go => hits.Add("b " + go.name);
        Seconds(0.2f);
        // c rises at 5 per second from y 2, reaching about 3 after 0.2 seconds.
        Near(3, c.transform.position.y, 0.11f);
        Frames(10);
        Assert.True(a == null);
        Assert.Equal(4, t1.CurrentHealth);
        // a dies on its hit, with the flash at x 4, the left face of the unit box centred at 4.5.
        Assert.Equal(new Vector3(4, 1.5f), GameObject.Find("Flash(Clone)").transform.position);
        Assert.Equal(1, Count("Hit"));
        Frames(10);
        Assert.True(c == null);
        Assert.Equal(2, Count("Hit"));
        // By the end c has died of age after 0.5 seconds, playing Hit a second time, and b has hit
        // t2 once and then the map.
        Seconds(1);
        Assert.True(b == null);
        Assert.Equal(4, t2.CurrentHealth);
        Assert.Equal(new[] { "a Target", "b Target", "b Map" }, hits);
    }

    static Grenade Grenade(float x, float y, Vector2 velocity, float lifeTime)
    {
        var g = Obj("Grenade", x, y, typeof(CircleCollider2D), typeof(TileController)).AddComponent<Grenade>();
        g.GetComponent<CircleCollider2D>().radius = 0.25f;
        g.GetComponent<Bullet>().lifeTime = lifeTime;
        g.GetComponent<Bullet>().damage = 2;
        g.layerMask = LayerMask.GetMask("Enemy");
        g.velocity = velocity;
        // Blast radius 2; the Blast copy is expected to scale to 4, twice that.
        g.explodeRadius = 2;
        g.ExplodeEvent = "Boom"; g.WallHitEvent = "Bounce";
        return g;
    }

    [Fact]
    public void AGrenadeBouncesAndBlastsEnemiesInRangeUnlessAShieldFacesIt()
    {
        Grenade g = null, blocked = null;
        Health near = null, far = null, guard = null;
        Load(() =>
        {
            Map(Room);
            Engine.RegisterPrefab("Prefabs/GenadeExplode", Obj("Blast"));
            near = Target(3.5f, 1.5f);
            far = Target(8.5f, 1.5f);
            guard = SpawnEnemy<ShieldGuy>("Guard", 9.5f, 1.5f).GetComponent<Health>();
            // Dropped from y 4 at rest with 1.5 seconds to live, above the near target.
            g = Grenade(3.5f, 4, Vector2.zero, 1.5f);
            blocked = Grenade(10.5f, 1.5f, new Vector2(8, 0), 0.1f);
        });
        Frames(4);
        // Thrown toward the right wall, the blocked grenade turns back within four frames and is
        // gone four frames later, with far unhurt, the guard down to 3 and neither Bounce nor Boom
        // played.
        Assert.True(blocked.velocity.x < 0);
        Frames(4);
        Assert.True(blocked == null);
        Assert.Equal(new[] { 5, 3 }, new[] { far.CurrentHealth, guard.CurrentHealth });
        Assert.Equal(0, Count("Bounce") + Count("Boom"));
        float fall = 0;
        Until(() => { fall = g.velocity.y < 0 ? g.velocity.y : fall; return g.velocity.y > 0; });
        // The rebound is 0.9 times the last fall speed less 25 / 60; falling at -5 gives (0.4167 +
        // 5) × 0.9 ≈ 4.875.
        Near((25 / 60f - fall) * 0.9f, g.velocity.y, 0.001f);
        Assert.Equal(1, Count("Bounce"));
        Seconds(1.5f);
        Assert.True(g == null);
        Assert.Equal(new[] { 3, 5 }, new[] { near.CurrentHealth, far.CurrentHealth });
        Assert.Equal(1, Count("Boom"));
        // The blast costs near 2 health and leaves far, 5 units away, unhurt.
        Assert.Equal(new Vector3(4, 4, 4), GameObject.Find("Blast(Clone)").transform.localScale);
    }

    [Fact]
    public void VictoryWalksThePlayerToTheGoal()
    {
        // The goal sits six units to the right of the player.
        Level(2.5f, 1.8f, Room, () => Obj("Goal", 8.5f, 1.5f));
        Frames(3);
        p.playVictoryAnimation();
        Seconds(1);
        Assert.False(Anim.GetBool("Victory"));
        Seconds(2);
        // Three seconds in, the player has lost control, stands within 0.6 of the goal and plays
        // Victory, which was still off after one second.
        Assert.False(p.canMove);
        Near(8.5f, p.transform.position.x, 0.6f);
        Assert.True(Anim.GetBool("Victory"));
    }
}
