using System.Collections.Generic;
using Tiled2Unity;
using UnityEngine;
using Xunit;

public class TileTests : Scene
{
    class Walker : EnemyBase
    {
        public Vector2 move;
        public bool jump;
        protected override void OnUpdate(ref Vector2 input, ref bool jumping) { input = move; jumping = jump; jump = false; }
    }

    TiledMap map;

    /// <summary>The map with a camera that wakes the enemies on it and a "Player" for them to find.</summary>
    void World(params string[] rows)
    {
        map = Map(rows);
        MainCamera(null, 6, 4);
        Obj("Target").tag = "Player";
    }

    /// <summary>An Enemy driven by a Walker, with a w by h box.</summary>
    static Walker Body(float x, float y, float w = 0.8f, float h = 0.8f)
    {
        var e = SpawnEnemy<Walker>("Body", x, y);
        e.GetComponent<BoxCollider2D>().size = new Vector2(w, h);
        return e.GetComponent<Walker>();
    }

    static TileController Tc(Component c) { return c.GetComponent<TileController>(); }
    static Bounds B(Component c) { return c.GetComponent<Collider2D>().bounds; }
    static void Near(float expected, float actual, float tolerance = 0.001f) { Assert.InRange(actual, expected - tolerance, expected + tolerance); }

    [Fact]
    public void ABodyFallsOntoAFloorAndRestsOnIt()
    {
        Walker w = null;
        Load(() => { World("#    #", "#    #", "#    #", "######"); w = Body(2.5f, 3.2f); });
        var hits = new List<(Vector2 normal, TileInstance tile)>();
        Tc(w).OnCollision += (n, t) => hits.Add((n, t));

        Frames(40);
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            Assert.True(Tc(w).collisionData.bottom);
            Near(1, B(w).min.y);
        }
        TileInstance under = Tc(w).collisionData.bottomTile;
        Assert.True(under.isWall && under.x == 2 && under.y == 0);
        Assert.Contains(hits, h => h.normal == new Vector2(0, 1) && h.tile.y == 0);
    }

    [Fact]
    public void WallsStopABodyFlushAndCeilingsStopItsRise()
    {
        Walker w = null;
        Load(() => { World("######", "#    #", "#    #", "#    #", "######"); w = Body(2.5f, 1.4f); });
        var normals = new List<Vector2>();
        Tc(w).OnCollision += (n, t) => normals.Add(n);

        w.move = new Vector2(1, 0);
        Frames(60);
        Near(5, B(w).max.x);
        Assert.True(Tc(w).collisionData.right);
        Assert.Contains(new Vector2(-1, 0), normals);

        w.move = new Vector2(-1, 0);
        Frames(60);
        Near(1, B(w).min.x);
        Assert.True(Tc(w).collisionData.left);
        Assert.Contains(new Vector2(1, 0), normals);

        w.move = Vector2.zero;
        w.jump = true;
        for (int i = 0; i < 30 && !Tc(w).collisionData.top; i++) Frames(1);
        Assert.True(Tc(w).collisionData.top);
        Near(4, B(w).max.y);
        Frames(30);
        Near(1, B(w).min.y);
    }

    [Fact]
    public void MapEdgesAreWallsUnlessDisabledAndBelowTheMapIsAPit()
    {
        Walker w = null, pit = null;
        Load(() => { World("       ", "       ", "### ###"); w = Body(5.5f, 1.4f); pit = Body(3.5f, 2); });
        w.move = new Vector2(1, 0);
        Frames(60);
        Near(7, B(w).max.x);
        Assert.True(Tc(w).collisionData.right);
        Assert.True(pit.transform.position.y < 0);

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
        System.Func<float, float> surface = x => Mathf.Clamp(Mathf.Min(x - 4, 11 - x), 1, 3);
        Frames(2);
        foreach (int dir in new[] { 1, -1 })
        {
            w.move = new Vector2(dir, 0);
            for (int i = 0; i < 150; i++)
            {
                Frames(1);
                float x = w.transform.position.x;
                Assert.True(Tc(w).collisionData.bottom && Tc(w).collisionData.onSlope);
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
        Load(() => { World("#     #", "# vvv #", "#     #", "#     #", "#######"); w = Body(3.5f, 1.4f); });
        Frames(2);
        w.jump = true;
        for (int i = 0; i < 30 && !Tc(w).collisionData.top; i++) Frames(1);
        Assert.True(Tc(w).collisionData.top);
        // The underside rises from 3 to 4 across the cell; the head meets it above the top-left probe.
        Near(3.26f, B(w).max.y);
    }

    [Fact]
    public void OneWayTilesArePassedFromOneSideOnly()
    {
        Walker up = null, under = null, drop = null;
        Load(() =>
        {
            World("#      #", "#      #", "#      #", "# ==-- #", "#      #", "#      #", "########");
            up = Body(2.5f, 1.4f);
            under = Body(4.5f, 1.4f);
            drop = Body(5.5f, 5.5f);
        });
        up.GetComponent<Enemy>().jumpVelocity = 20;
        Frames(2);
        up.jump = under.jump = true;
        bool stopped = false;
        for (int i = 0; i < 60; i++)
        {
            Frames(1);
            if (!Tc(under).collisionData.top) continue;
            stopped = true;
            Near(3, B(under).max.y);
            Assert.False(Tc(under).collisionData.bottom);
        }
        Assert.True(stopped);
        Assert.True(Tc(up).collisionData.bottom);
        Near(4, B(up).min.y);
        Near(1, B(drop).min.y);

        Tc(up).fallThrough = true;
        Frames(40);
        Near(1, B(up).min.y);
    }
}
