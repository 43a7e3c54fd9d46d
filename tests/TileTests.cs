/*
 * Tests of tile and collider movement. Each test builds its scene through Load: a tile map from
 * Scene.Map, Walker enemies steered through their fields, bullets, or bare colliders. It then
 * steps frames and checks bounds, collision flags, normals and map cells. Tc, D and B read a
 * component's TileController, its collision data and its collider bounds, and Near compares floats
 * within a tolerance. The tile assertions assume one world unit per cell, with cell (x, y)
 * covering x..x+1 and y..y+1, where row 0 is the last string passed to Map.
 */
using System.Collections.Generic;
using Tiled2Unity;
using UnityEngine;
using Xunit;

public class TileTests : Scene
{
    /// <summary>
    /// An enemy driven by the test: each update hands move and jump to the enemy as its input. jump
    /// is cleared after it is read, so setting it true requests a jump for one update only.
    /// </summary>
    class Walker : EnemyBase
    {
        public Vector2 move;
        public bool jump;
        protected override void OnUpdate(ref Vector2 input, ref bool jumping) { input = move; jumping = jump; jump = false; }
    }

    /// <summary>
    /// Set by World, or by a direct Map call inside a build lambda, and later used for cell
    /// queries, rays, MarkAsWall and disableBoundCollision.
    /// </summary>
    TiledMap map;

    // The map, a camera that wakes the enemies and a "Player" for them to find.
    void World(params string[] rows)
    {
        map = Map(rows);
        MainCamera(null, 6, 4);
        Obj("Target").tag = "Player";
    }

    /// <summary>
    /// SpawnEnemy leaves the BoxCollider2D at its default size, so the size is set here. The
    /// default 0.8 square gives a half width of 0.4 that the wall assertions rely on.
    /// </summary>
    static Walker Body(float x, float y, float w = 0.8f, float h = 0.8f)
    {
        var e = SpawnEnemy<Walker>("Body", x, y);
        e.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
        return e.GetComponent<Walker>();
    }

    /// <summary>
    /// A bullet not registered as a prefab, moving right at 8 units a second. Its lifetime of 2
    /// seconds outlasts the 60-frame runs in these tests.
    /// </summary>
    static Bullet Shot(float x, float y)
    {
        var b = Obj("Shot", x, y, typeof(CircleCollider2D)).AddComponent<Bullet>();
        b.GetComponent<CircleCollider2D>().radius = 0.25f;
        b.velocity = new Vector2(8, 0);
        b.lifeTime = 2;
        return b;
    }

    static TileController Tc(Component c) { return c.GetComponent<TileController>(); }
    static CollisionData D(Component c) { return c.GetComponent<TileController>().collisionData; }
    static Bounds B(Component c) { return c.GetComponent<Collider2D>().bounds; }
    static void Near(float expected, float actual, float tolerance = 0.001f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

    /// <summary>
    /// Interior of the box map: x from 1 to 5 and y from 1 to 4.
    /// </summary>
    [Fact]
    public void WallsStopABodyFlushAndCeilingsStopItsRise()
    {
        Walker w = null;
        Grenade g = null;
        Load(() =>
        {
            World("######", "#    #", "#    #", "#    #", "######");
            w = Body(2.5f, 1.4f);
            g = Obj("Grenade", 4.5f, 2.5f, typeof(CircleCollider2D), typeof(TileController)).AddComponent<Grenade>();
        });
        g.GetComponent<CircleCollider2D>().radius = 0.25f;
        g.GetComponent<Bullet>().lifeTime = 9;
        g.velocity = new Vector2(0, 12);
        // Steps until the grenade stops rising, at most 20 frames. The next assertion needs a
        // downward speed above 5, so the ceiling 1.25 units above the grenade's top must turn its
        // rise around rather than only end it.
        for (int i = 0; i < 20 && g.velocity.y > 0; i++) Frames(1);
        Assert.True(g.velocity.y < -5);
        var normals = new List<Vector2>();
        // A normal points away from the surface that was hit: the right wall gives (-1, 0) and the
        // floor gives (0, 1).
        Tc(w).OnCollision += (n, t) => normals.Add(n);

        w.move = new Vector2(1, 0);
        Frames(60);
        Near(5, B(w).max.x);
        Assert.True(D(w).right);
        Assert.Contains(new Vector2(-1, 0), normals);

        w.move = new Vector2(-1, 0);
        Frames(60);
        Near(1, B(w).min.x);
        Assert.True(D(w).left);
        Assert.Contains(new Vector2(1, 0), normals);

        w.move = Vector2.zero;
        w.jump = true;
        // Frames are stepped one at a time so the check happens on the first frame the head
        // touches, before gravity pulls the body away again.
        for (int i = 0; i < 30 && !D(w).top; i++) Frames(1);
        Assert.True(D(w).top);
        Near(4, B(w).max.y);
        Assert.Contains(new Vector2(0, 1), normals);
        Assert.Contains(new Vector2(0, -1), normals);
    }

    [Fact]
    public void MapEdgesAreWallsUnlessDisabledAndBelowTheMapIsAPit()
    {
        Walker w = null, pit = null;
        // The floor has a gap at column 3. The pit body starts above the gap, and w starts at 5.5
        // with no wall tile to its right.
        Load(() => { World("       ", "       ", "### ###"); w = Body(5.5f, 1.4f); pit = Body(3.5f, 2); });
        w.move = new Vector2(1, 0);
        Frames(60);
        // No tile stands at x 7; the map's own edge stops the body.
        Near(7, B(w).max.x);
        Assert.True(D(w).right);
        Assert.True(pit.transform.position.y < 0);

        // With bound collision off, the same push carries the body past the edge.
        map.disableBoundCollision = true;
        Frames(30);
        Assert.True(B(w).min.x > 7);
    }

    [Fact]
    public void ABodyWalksUpAndDownSlopesAndOnOverFlatTiles()
    {
        Walker w = null;
        Load(() =>
        {
            World("#            #", "#            #", "#            #",
                  "#     /#\\    #", "#    /###\\   #", "##############");
            w = Body(2.5f, 1.8f, 0.8f, 1.6f);
        });
        // Height of the ground under x. For example, x 5.5 gives 1.5 on the '/' cell at column 5,
        // and x 9.5 gives 11 − 9.5 = 1.5 on the '\' at column 9. The plateau at columns 7 and 8 is
        // clamped to 3, and the flat floor to 1.
        System.Func<float, float> surface = x => Mathf.Clamp(Mathf.Min(x - 4, 11 - x), 1, 3);
        Frames(2);
        foreach (int dir in new[] { 1, -1 })
        {
            w.move = new Vector2(dir, 0);
            for (int i = 0; i < 150; i++)
            {
                Frames(1);
                float x = w.transform.position.x;
                Assert.True(D(w).bottom && D(w).onSlope);
                // The body rests on the higher of two points 0.24 either side of its centre. At x
                // 5, surface(4.76) = 1 and surface(5.24) = 1.24, so min.y is expected near 1.24.
                Near(Mathf.Max(surface(x - 0.24f), surface(x + 0.24f)), B(w).min.y, 0.101f);
            }
            Near(dir > 0 ? 13 : 1, dir > 0 ? B(w).max.x : B(w).min.x);
            Near(1, B(w).min.y);
        }
    }

    [Fact]
    public void AnInvertedSlopeIsACeiling()
    {
        Walker w = null;
        // Inverted slope cells at columns 2 to 4 of row 3. Their undersides are the ceiling above
        // a body on the floor.
        Load(() => { World("#     #", "# vvv #", "#     #", "#     #", "#######"); w = Body(3.5f, 1.4f); });
        Frames(2);
        Vector2 normal = Vector2.zero;
        Tc(w).OnCollision += (n, t) => normal = n;
        w.jump = true;
        for (int i = 0; i < 30 && !D(w).top; i++) Frames(1);
        Assert.True(D(w).top);
        // The underside rises from 3 to 4 across the cell; the head meets it above the top-left probe.
        Near(3.26f, B(w).max.y);
        // The underside rises one unit over one cell, so the normal is the 45° downward normal,
        // with y equal to −1/√2.
        Near(-0.7071f, normal.y);
    }

    [Fact]
    public void OneWayTilesArePassedFromOneSideOnly()
    {
        Walker up = null, under = null, drop = null, tall = null;
        Load(() =>
        {
            // Row 3 holds "Top" tiles at columns 2 and 3 and "Bottom" tiles at columns 4 and 5. up
            // sits below a Top tile, under below a Bottom tile, and drop above a Bottom tile.
            // tall, spanning y 1 to 3.6, overlaps the row while walking right.
            World("#      #", "#      #", "#      #", "# ==-- #", "#      #", "#      #", "########");
            up = Body(2.5f, 1.4f);
            under = Body(4.5f, 1.4f);
            drop = Body(5.5f, 5.5f);
            tall = Body(1.5f, 2.3f, 0.8f, 2.6f);
        });
        // Enough speed to carry the body up through the Top tile and land on it.
        up.GetComponent<Enemy>().jumpVelocity = 20;
        Frames(2);
        up.jump = under.jump = true;
        tall.move = new Vector2(1, 0);
        bool stopped = false;
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            // The tall body must never be lifted onto or stopped by the one-way row.
            Near(1, B(tall).min.y);
            if (!D(under).top) continue;
            stopped = true;
            // The Bottom tile stops a rise from below at its underside, y 3, whereas the drop body
            // falls through it from above.
            Near(3, B(under).max.y);
            Assert.False(D(under).bottom);
        }
        Assert.True(stopped && B(tall).max.x > 5);
        Assert.True(D(up).bottom);
        Near(4, B(up).min.y);
        Near(1, B(drop).min.y);

        // fallThrough drops a body standing on a Top tile down through it to the floor.
        Tc(up).fallThrough = true;
        Frames(40);
        Near(1, B(up).min.y);
    }

    [Fact]
    public void APlayerInTheAirBesideAWallCanJumpOffIt()
    {
        Player p = null;
        // The player box is 0.8 wide, so centre 4.6 puts its right side at 5, against the right
        // wall while still in the air.
        Load(() => { map = Map("#    #", "#    #", "#    #", "#    #", "#    #", "######"); p = SpawnPlayer(4.6f, 4); });
        Frames(10);
        Assert.True(D(p).rightWallJump && !D(p).leftWallJump);

        Engine.SetAxis("Horizontal", -1);
        Engine.SetButton("Jump", true);
        Frames(1);
        // The jump off the right wall pushes the player left at 6 units a second.
        Near(-6, p.velocity.x);
        Assert.True(p.velocity.y > 0);
        for (int i = 0; i < 60 && !D(p).left; i++) Frames(1);
        Assert.True(D(p).leftWallJump && !D(p).rightWallJump && !D(p).bottom);

        Engine.SetButton("Jump", false);
        Seconds(2);
        // After landing beside the left wall, the wall-jump flag for that side is no longer set.
        Assert.True(D(p).bottom && D(p).left);
        Assert.False(D(p).leftWallJump);
    }

    [Fact]
    public void DestroyWallOnABulletClearsOnlyWhereTheBulletHitsTheMap()
    {
        Bullet b = null;
        Load(() =>
        {
            // Walls are the floor row and column 6 of rows 1 and 2. The shot's radius 0.25 at y
            // 1.2 reaches below y 1 into the floor row.
            World("#     #", "#     #", "#######");
            b = Shot(1.5f, 1.2f);
            b.gameObject.AddComponent<DestroyWall>();
        });
        Frames(60);
        Assert.True(b == null);
        // The floor cells that the shot grazes stay walls. Only the wall cell it runs into, (6,
        // 1), is cleared, and the cell above it remains.
        for (int x = 1; x < 5; x++) Assert.True(map.GetTileFromPoint(x + 0.5f, 0.5f).isWall);
        Assert.False(map.GetTileFromPoint(6.5f, 1.5f).isWall);
        Assert.True(map.GetTileFromPoint(6.5f, 2.5f).isWall);
    }

    [Fact]
    public void AFallingTileLandsAndBecomesPartOfTheMap()
    {
        GameObject crate = null;
        Load(() =>
        {
            World("#    #", "#    #", "#    #", "######");
            crate = Obj("Crate", 3.5f, 3.5f, typeof(BoxCollider2D));
            crate.AddComponent<TileController>();
            crate.AddComponent<FallingTile>();
        });
        Seconds(2);
        Assert.True(crate == null);
        Assert.True(map.GetTileFromPoint(3.5f, 1.5f).isWall);
        // The crate fills only the cell it landed in, just above the floor, and not the cell above
        // it or its neighbour.
        Assert.False(map.GetTileFromPoint(3.5f, 2.5f).isWall || map.GetTileFromPoint(2.5f, 1.5f).isWall);
    }

    [Fact]
    public void MarkAsWallMakesCellsSolidForBodiesAndBullets()
    {
        Walker w = null;
        Bullet b = null;
        Load(() =>
        {
            World("#      #", "#      #", "#      #", "########");
            w = Body(1.5f, 1.4f);
            b = Shot(1.5f, 2.5f);
        });
        // Centre (4.5, 2) and size (1, 2) cover cells (4, 1) and (4, 2).
        map.MarkAsWall(new Bounds(new Vector3(4.5f, 2), new Vector3(1, 2)));
        w.move = new Vector2(1, 0);
        // The shot's right side, from 1.75, reaches the new wall at x 4 within about 17 frames, so
        // it is gone by frame 25.
        Frames(25);
        Assert.True(b == null);
        Frames(35);
        Near(4, B(w).max.x);
    }

    [Fact]
    public void ShootRayStopsWhereItFirstMeetsAWallOrAtItsEnd()
    {
        Load(() => World("######", "#     ", "#    #", "######"));
        // The open right end of row 2 only matters for the third ray.
        Assert.Equal(new Vector2(5, 1.5f), map.ShootRay(new Vector2(1.5f, 1.5f), Vector2.right, 100).point);
        Vector2 diagonal = map.ShootRay(new Vector2(1.5f, 1.2f), new Vector2(1, 1), 100).point;
        // From (1.5, 1.2) along (1, 1), the ray reaches the ceiling at y 3 after 1.8 units in each
        // axis, giving x 3.3.
        Near(3.3f, diagonal.x);
        Near(3, diagonal.y);
        // Length 3 ends the ray at x 4.5 in the open row, before any wall.
        Assert.Equal(new Vector2(4.5f, 2.5f), map.ShootRay(new Vector2(1.5f, 2.5f), Vector2.right, 3).point);
    }

    /// <summary>
    /// Colliders keep their default size. The numbers below assume a 1×1 box and a circle of radius
    /// 0.5.
    /// </summary>
    static T Collider<T>(float x, float y) where T : Collider2D { return Obj(typeof(T).Name, x, y, typeof(T)).GetComponent<T>(); }

    [Fact]
    public void PhysicsResolvesBoxBoxAndCircleBoxPairsOnly()
    {
        BoxCollider2D a = null, side = null, over = null;
        CircleCollider2D c = null;
        Load(() =>
        {
            a = Collider<BoxCollider2D>(0, 0);
            side = Collider<BoxCollider2D>(0.8f, 0.1f);
            over = Collider<BoxCollider2D>(0.1f, 0.8f);
            c = Collider<CircleCollider2D>(0, 0);
        });
        // The boxes overlap by 0.2 in x and 0.9 in y, so the normal lies on the smaller overlap.
        // The box–box result reports the penetration as negative.
        CollisionInfo info = Physics.ResolveCollision(a, side);
        Assert.Equal(new Vector2(1, 0), info.normal);
        Near(-0.2f, info.penetration);
        info = Physics.ResolveCollision(a, over);
        Assert.Equal(new Vector2(0, 1), info.normal);
        Near(-0.2f, info.penetration);
        info = Physics.ResolveCollision(c, side);
        Assert.Equal(new Vector2(1, 0), info.normal);
        Near(0.3f, info.penetration);
        // The contact point is the nearest point of side's box to the circle's centre: its left
        // edge at 0.3, with y clamped to 0.
        Assert.Equal(new Vector2(0.3f, 0), info.contactPoint);
        // The box-first order with a circle returns an empty result.
        info = Physics.ResolveCollision(a, c);
        Assert.Equal(Vector2.zero, info.normal);
        Assert.Equal(0, info.penetration);
    }

    [Fact]
    public void PhysicsResolvesACircleAgainstWallAndSlopeTilesItMovesInto()
    {
        CircleCollider2D byWall = null, onSlope = null;
        Load(() =>
        {
            // Row 1 holds a wall at column 3 and a slope rising right at column 4.
            map = Map("      ", "   #/ ", "######");
            byWall = Collider<CircleCollider2D>(2.6f, 1.5f);
            onSlope = Collider<CircleCollider2D>(4.5f, 2.1f);
        });
        CollisionInfo? wall = Physics.ResolveTileCollision(byWall, new Vector2(1, 0));
        Assert.Equal(new Vector2(1, 0), wall.Value.normal);
        // The circle's right edge is at 3.1, 0.1 into the wall that starts at x 3.
        Near(0.1f, wall.Value.penetration);
        Assert.Equal(new Vector2(3, 1.5f), wall.Value.contactPoint);
        // Only tiles in the direction of motion are tested, so moving left finds nothing.
        Assert.Null(Physics.ResolveTileCollision(byWall, new Vector2(-1, 0)));

        CollisionInfo? slope = Physics.ResolveTileCollision(onSlope, new Vector2(0, -1));
        Near(-0.7071f, slope.Value.normal.x);
        Near(0.7071f, slope.Value.normal.y);
        // The slope surface lies on the line y = x − 3. The centre (4.5, 2.1) is 0.6/√2 ≈ 0.4243
        // from that line.
        Near(0.4243f, slope.Value.penetration);
        Assert.Null(Physics.ResolveTileCollision(onSlope, new Vector2(0, 1)));
    }

    static Collider2D Solid(float x, float y, float w, float h, params Vector2[] path)
    {
        // A path gives a polygon in world coordinates, because the object sits at the origin.
        // Otherwise the object gets a box of w by h. The Map layer lets collisionMask select it.
        var g = Obj("Solid", x, y, path.Length > 0 ? typeof(PolygonCollider2D) : typeof(BoxCollider2D));
        g.layer = LayerMask.NameToLayer("Map");
        if (path.Length > 0) g.GetComponent<PolygonCollider2D>().SetPath(0, path);
        else g.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
        return g.GetComponent<Collider2D>();
    }

    [Fact]
    public void PlatformerControllerMovesAgainstBoxAndPolygonColliders()
    {
        PlatformerController pc = null, stuck = null;
        Load(() =>
        {
            Solid(5, -0.5f, 20, 1);
            Solid(-1.5f, 2, 1, 4);
            Solid(9.5f, 1, 5, 2);
            Solid(13, 3, 1, 6);
            Solid(9.5f, 4.5f, 5, 1);
            // A ramp rising from (3, 0) to (7, 2), whose top meets the block that spans x 7 to 12
            // and y 0 to 2.
            Solid(0, 0, 0, 0, new Vector2(3, 0), new Vector2(7, 0), new Vector2(7, 2));
            Solid(0, 0, 0, 0, new Vector2(20, 0), new Vector2(22, 0), new Vector2(22, 2), new Vector2(20, 2));
            pc = Obj("Box", 1, 2, typeof(BoxCollider2D)).AddComponent<PlatformerController>();
            stuck = Obj("Stuck", 21.6f, 1, typeof(BoxCollider2D)).AddComponent<PlatformerController>();
            pc.collisionMask = stuck.collisionMask = LayerMask.GetMask("Map");
        });
        Frames(1);
        // Calls Move n times and returns the collision data of the last call.
        System.Func<Vector2, int, CollisionData> move = (v, n) => { for (int i = 0; i < n; i++) pc.Move(v); return pc.collisionData; };
        Assert.True(move(new Vector2(0, -0.1f), 30).bottom);
        Near(0, B(pc).min.y);
        Assert.True(move(new Vector2(-0.1f, -0.05f), 30).left);
        Near(-1, B(pc).min.x);

        System.Action<float, float> ramp = (vx, vy) =>
        {
            for (int i = 0; i < 110; i++)
            {
                CollisionData d = move(new Vector2(vx, vy), 1);
                float x = pc.transform.position.x;
                if (x < 3.5f || x > 6.5f) continue;
                Assert.True(d.bottom && d.onSlope);
                // Along the ramp the floor height is (x − 3) / 2. Positions near either end are
                // skipped, because the box there also touches flat ground.
                Near((x - 3) / 2, B(pc).min.y, 0.15f);
            }
        };
        ramp(0.08f, -0.05f);
        Assert.True(move(new Vector2(0.08f, -0.05f), 80).right);
        // The wall from x 12.5 stops the box on top of the block, whose top is at y 2.
        Near(12.5f, B(pc).max.x);
        Near(2, B(pc).min.y);
        Assert.True(move(new Vector2(0, 0.1f), 30).top);
        // The ceiling block starts at y 4, above the block top.
        Near(4, B(pc).max.y);
        move(new Vector2(0, -0.1f), 30);
        ramp(-0.08f, -0.02f);
        Assert.True(pc.transform.position.x < 3.5f);

        stuck.Move(Vector2.zero);
        // Starting inside the square from 20 to 22, the box is moved only in x, towards the nearer
        // right side.
        Assert.Equal(new Vector2(22.2f, 1), (Vector2)stuck.transform.position);
        // A centre inside a box is not pushed out as from a polygon: the body moves as usual.
        stuck.transform.position = new Vector3(9.5f, 1.5f);
        stuck.Move(new Vector2(0, -0.1f));
        Assert.True(stuck.collisionData.bottom);
    }
}
