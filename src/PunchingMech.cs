/*
 * Once the player has come within 10 units, walks toward the player's side. Within 1.5 units
 * horizontally it stands and punches at most once per second, and damage from a source knocks it
 * away.
 */
using System.Collections;
using System;
using UnityEngine;

[Serializable]
public class PunchingMech : EnemyBase
{
  Vector2 inputVec;
  int moveDir = -1;

  bool active;

  bool punching;

  public LayerMask bulletMask;

  protected override void OnInitialize() {
    owner.transform.GetChild(0).GetComponent<Animator>().SetTrigger("StartImmediatly");
  }

  protected override void OnDamage(ref int damage, GameObject source) {
    Vector2 toPlayer = playerObj.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    if (source) {
      Vector2 hurtDir;
      Knockback knockback_amt = source.GetComponent<Knockback>();
      if (knockback_amt) {
        // With a Knockback component the push direction follows the player's side; otherwise it
        // points from the mech to the source.
        hurtDir = knockback_amt.knockback * Mathf.Sign(toPlayer.x);
      }else {
        hurtDir = source.transform.position - owner.transform.position;
      }

      // Sets speed 10 away from hurtDir and 5 upward: a source to the right gives (-10, 5).
      owner.GetComponent<Enemy>().velocity = new Vector2(Mathf.Sign(-hurtDir.x) * 10, 5);
    }
  }

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = playerObj.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    if (toPlayer.magnitude < 10) active = true;
    if (active) {
      if (Mathf.Abs(toPlayer.x) < 1.5) {
        input.x = 0;

        if (!punching) {
          punching = true;
          owner.StartCoroutine(Punch());
        }

      } else {
        input.x = Mathf.Sign(toPlayer.x);
      }
    }
  }

  IEnumerator Punch() {
    // Spawns one unit ahead in the facing direction and one unit down; punching blocks a new punch
    // for one second.
    var pow = Instantiate(Resources.Load("Prefabs/POWPunch"), owner.transform.position + new Vector3(renderer.flipX ? -1: 1, -1), Quaternion.identity) as GameObject;
    pow.GetComponent<Bullet>().layerMask = bulletMask;
    yield return new WaitForSeconds(1);

    punching = false;
  }
}
