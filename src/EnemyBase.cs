/*
 * Base for enemy behaviours driven by Enemy: its public methods cache the sprite renderer, player
 * and collision data, then forward to the protected virtual hooks that subclasses override.
 */
using System;
using UnityEngine;

[Serializable]
public abstract class EnemyBase : MonoBehaviour {
  [HideInInspector]
  public MonoBehaviour owner;

  protected SpriteRenderer renderer;
  protected GameObject playerObj;
  protected Player player;

  /// <summary>
  /// Refreshed from the owner's TileController in every UpdateEnemy, just before OnUpdate reads it.
  /// </summary>
  protected CollisionData collisionData;

  public void Initialize() {
    renderer = owner.GetComponent<SpriteRenderer>();
    playerObj = GameObject.FindGameObjectWithTag("Player");
    if (playerObj) player = playerObj.GetComponent<Player>();

    OnInitialize();
  }

  public void Destroy() {
    OnDestroy();
  }

  public void Damage(ref int damage, GameObject source) {
    OnDamage(ref damage, source);
  }

  public void UpdateEnemy(ref Vector2 input, ref bool jumping) {
    // The player lookup is retried each update until the Player component is found.
    if (player == null) {
      playerObj = GameObject.FindGameObjectWithTag("Player");
      // With no player in the scene the enemy has nothing to act on this frame.
      if (!playerObj) return;
      player = playerObj.GetComponent<Player>();
    }

    collisionData = owner.GetComponent<TileController>().collisionData;
    OnUpdate(ref input, ref jumping);
  }

  protected float DistanceToPlayer() {
    // Returns 0 when no player has been found.
    if (player == null) return 0;
    return (player.transform.position - owner.transform.position).magnitude;
  }


  protected virtual void OnInitialize() {}
  protected virtual void OnDestroy() {}

  public virtual void OnActivate(){}
  public virtual void OnDeactivate(){}

  protected virtual void OnDamage(ref int damage, GameObject source) {}
  protected virtual void OnUpdate(ref Vector2 input, ref bool jumping) {}
}
