/*
 * Once the player is within 10 units, starts an endless firing loop on the owner. A charge ball
 * parented to the turret grows over LaserChargeTime, is held briefly, and is then replaced by a
 * shot, followed by LaserCooldownTime. Charge balls stay in createdObjects while alive so
 * OnDestroy can remove one still charging.
 */
using System.Collections;
using System;
using UnityEngine;
using System.Collections.Generic;

[Serializable]
public class MechTurret : EnemyBase
{
  bool active;
  List<GameObject> createdObjects = new List<GameObject>();
  public float LaserChargeTime = 2;
  public float LaserCooldownTime = 4;
  public float laserBallSize = 2.5f;

  public float LaserShotSpeed = 6;

  public Vector2 launchDirection = new Vector2(-1, -1);

  protected override void OnInitialize() {
  }

  protected override void OnDestroy() {
    foreach (GameObject obj in createdObjects) {
      Destroy(obj);
    }
  }

  protected override void OnDamage(ref int damage, GameObject source) {}

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = playerObj.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    // active is never cleared, so only one firing loop is started.
    if (!active && toPlayer.magnitude < 10) {
      active = true;
      owner.StartCoroutine(FireLaserBall());
    }
  }

  IEnumerator FireLaserBall() {
    while (true) {
      var chargeBall = Instantiate(Resources.Load("Prefabs/ChargeBall"), owner.transform.position, Quaternion.identity) as GameObject;
      chargeBall.transform.parent = owner.transform;
      createdObjects.Add(chargeBall);
      var anim = chargeBall.GetComponent<Animator>();

      yield return Util.OverTime(LaserChargeTime, (float p) => {
        float value = Easings.outCubic(p, 0, 1, 1);
        anim.speed = 0.5f + value * 0.2f;
        float size = value * laserBallSize;
        chargeBall.transform.localScale = new Vector3(size, size, 1);
      });

      // With the defaults a cycle is 2 seconds charging, 0.4 held and 4 of cooldown.
      yield return new WaitForSeconds(LaserChargeTime * 0.2f);
      createdObjects.Remove(chargeBall);

      Destroy(chargeBall);

      var chargeShot = Instantiate(Resources.Load("Prefabs/ChargeShot"), chargeBall.transform.position, Quaternion.identity) as GameObject;
      // Facing decides the sign: with flipX the shot uses launchDirection, (-1, -1) times 6 by
      // default; otherwise its negation.
      chargeShot.GetComponent<Bullet>().velocity = launchDirection * (renderer.flipX ? 1: -1) * LaserShotSpeed;

      yield return new WaitForSeconds(LaserCooldownTime);
      yield return null;
    }
  }
}
