/*
 * Within 18 units, counts down shootCooldown and sets the animator's Shooting flag for a single
 * update each time it expires; every update clears the flag first, and the count pauses while out
 * of range.
 */
using System;
using UnityEngine;

[Serializable]
public class Shooter : EnemyBase {
  float shootCooldownTime;

  public float bulletSpeed = 5;
  public float shootCooldown = 2;

  protected override void OnInitialize() {
  }

  protected override void OnDamage(ref int damage, GameObject source) {}

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = player.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    var anim = owner.GetComponent<Animator>();

    anim.SetBool("Shooting", false);

    if (toPlayer.magnitude < 18) {
      shootCooldownTime -= Time.deltaTime;
      if (shootCooldownTime < 0) {
        shootCooldownTime = shootCooldown;

        //Shoot
        anim.SetBool("Shooting", true);
      }
    }
  }

}
