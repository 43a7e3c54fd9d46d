/*
 * Hops toward the player: whenever grounded it walks at half input toward the player's side, and
 * within 4 units it jumps after landTime of grounded time.
 */
using UnityEngine;
using System;

[Serializable]
class Lunger : EnemyBase
{
  public bool active;
  bool jumpFlag;

  public float landTime = 0.5f;
  public int launch_direction;
  public float timer_land;

  protected override void OnInitialize() {
    timer_land = landTime;
  }

  protected override void OnDamage(ref int damage, GameObject source) {
    active = true;
  }

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = playerObj.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    if (toPlayer.magnitude < 4) jumpFlag = true;
    else jumpFlag = false;

    if (collisionData.bottom) {
      launch_direction = (int)Mathf.Sign(toPlayer.x);
      input.x = launch_direction * 0.5f;
    }
    if (collisionData.bottom && jumpFlag) {
      // The timer runs only on grounded, in-range frames and resets after each jump.
      timer_land -= Time.deltaTime;

      if (timer_land < 0) {
        jumping = true;
        timer_land = landTime;
      }
    }
  }
}
