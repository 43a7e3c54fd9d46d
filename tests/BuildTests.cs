/*
 * Tests that build small scenes through the inherited Load helper, advance the frame loop with
 * Frames or Seconds, and then check game scripts by their visible state: how many segments of a
 * HUD bar are lit, periodic damage from a hazard to the objects it overlaps on the masked layers,
 * and a level restart that rebuilds the active scene while session data survives.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class BuildTests : Scene
{
    /// <summary>
    /// Counts the bar's direct children whose own active flag is set. It reads activeSelf rather
    /// than activeInHierarchy, so the count does not depend on the bar itself being active.
    /// </summary>
    static int Lit(Bar bar)
    {
        return bar.transform.Cast<Transform>().Count(t => t.gameObject.activeSelf);
    }

    [Fact]
    public void BarLightsTheSegmentsThatPercentOrCountAsk()
    {
        Bar bar = null;
        Load(() =>
        {
            bar = HudBar("Boss_Health", 20);
            bar.BarOffsets = 10;
            bar.GetComponent<Image>().color = Color.red;
        });
        Frames(1);
        Assert.Equal(20, bar.transform.childCount);
        Assert.False(bar.GetComponent<Image>().enabled);
        // Segments are expected at index times BarOffsets along x: 3 × 10 = 30.
        Assert.Equal(new Vector3(30, 0, 0), bar.transform.GetChild(3).localPosition);
        Assert.Equal(Color.red, bar.transform.GetChild(3).GetComponent<Image>().color);
        Assert.Equal(20, Lit(bar));

        bar.barPercent = 0.47f;
        Frames(1);
        // 0.47 of 20 segments is 9.4, so the expected 9 means a fraction of a segment does not
        // light.
        Assert.Equal(9, Lit(bar));

        bar.barsActive = 3;
        Frames(1);
        // A segment count set through barsActive is expected to win over the earlier percentage.
        Assert.Equal(3, Lit(bar));
    }

    [Fact]
    public void ColliderDamageHurtsWhatOverlapsOnTheEnemyLayerEachInterval()
    {
        Health inside = null, outside = null, wrongLayer = null;
        ColliderDamage hazard = null;
        int deaths = 0;
        Load(() =>
        {
            hazard = Obj("Spikes", 0, 0, typeof(BoxCollider2D)).AddComponent<ColliderDamage>();
            hazard.GetComponent<BoxCollider2D>().size = new Vector2(4, 1);
            hazard.gameObject.layer = LayerMask.NameToLayer("Death");
            hazard.layerMask = LayerMask.GetMask("Enemy", "Default");
            hazard.damageInterval = 0.5f;
            inside = Obj("Inside", 1, 0, typeof(BoxCollider2D)).AddComponent<Health>();
            inside.gameObject.layer = LayerMask.NameToLayer("Enemy");
            outside = Obj("Outside", 5, 0, typeof(BoxCollider2D)).AddComponent<Health>();
            outside.gameObject.layer = LayerMask.NameToLayer("Enemy");
            wrongLayer = Obj("Crate", -1, 0, typeof(BoxCollider2D)).AddComponent<Health>();
        });
        hazard.DeathEvent = () => deaths++;

        Frames(29);
        Assert.Equal(5, inside.CurrentHealth);
        Frames(2);
        Assert.Equal(4, inside.CurrentHealth);
        // The 4 by 1 box centred at the origin spans x from −2 to 2, so 'Outside' at x 5 lies
        // clear of it.
        Assert.Equal(5, outside.CurrentHealth);
        Assert.Equal(5, wrongLayer.CurrentHealth);
        Assert.Equal(2, deaths);
        Seconds(1.1f);
        // The further 1.1 seconds cover two more 0.5 second intervals, so 'Inside' drops from 4 to
        // 2.
        Assert.Equal(2, inside.CurrentHealth);
    }

    [Fact]
    public void RestartLevelReloadsTheActiveSceneAndKeepsSessionData()
    {
        int builds = 0;
        Load(() => { builds++; Obj("Marker"); }, "Level");
        GameObject first = GameObject.Find("Marker");
        Singleton<SessionData>.Instance.SetInt("PlayerGun", 1);
        var runner = Obj("Runner").AddComponent<TileTest>();

        // The coroutine runs on 'Runner', which the restart itself removes, as the null result
        // from Find below shows.
        runner.StartCoroutine(Global.RestartLevel());
        Frames(1);

        Assert.Equal(2, builds);
        Assert.Equal("Level", SceneManager.GetActiveScene().name);
        // This relies on the overloaded == operator, which treats a destroyed object as equal to
        // null.
        Assert.True(first == null);
        Assert.NotNull(GameObject.Find("Marker"));
        Assert.Null(GameObject.Find("Runner"));
        Assert.Equal(1, SessionData.Instance.GetInt("PlayerGun", 0));
    }
}
