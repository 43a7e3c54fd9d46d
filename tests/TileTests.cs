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
}
