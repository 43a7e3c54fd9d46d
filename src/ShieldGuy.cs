/*
 * Patrols a tile map with MoveCo, which writes inputVec for OnUpdate to hand to Enemy, turning at
 * walls and ledges and pausing briefly. Hits from the side its shield faces are cancelled and
 * start EatCo, which restarts patrolling afterwards.
 */
using System.Collections;
using UnityEngine;
using System;

[Serializable]
public class ShieldGuy : EnemyBase
{
  Vector2 inputVec;
  int moveDir = -1;
  public float eatTime = 0.8f;

  [FMODUnity.EventRef]
  public string BulletDeflectEvent;

  protected override void OnInitialize() {
    owner.StartCoroutine(MoveCo());
  }

  public bool CheckForDamage(GameObject source) {
    Vector2 bulletDir = source.transform.position - owner.transform.position;
    int shieldDir = (renderer.flipX) ? -1 : 1;
    // The shield faces right unless flipX is set, and damage passes only from the other side:
    // facing right, a source to the right is blocked.
    return Mathf.Sign(bulletDir.x) != shieldDir;
  }

  protected override void OnDamage(ref int damage, GameObject source) {
    bool hasDamaged = CheckForDamage(source);
    if (!hasDamaged) {
      damage = 0;
      var deflectEvent = FMODUnity.RuntimeManager.CreateInstance(BulletDeflectEvent);
      deflectEvent.start();
      deflectEvent.release();

      // Stopping the patrol lets EatCo hold the enemy still.
      owner.StopAllCoroutines();
      owner.GetComponent<Renderer>().material.SetFloat("_FlashAmount", 0);
      owner.StartCoroutine(EatCo());
    }
  }

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    input = inputVec;
  }

  IEnumerator MoveCo() {
    float stop_timer = 0.5f;
    float stopTimeAmount = 0.25f;

    var map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
    float timer = 0;
    while (true) {
      inputVec.x = moveDir;
      Vector2 position = owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0);
      TileInstance next_ti = map.GetTileFromPoint(position.x + moveDir * 0.51f, position.y + 0.5f);
      TileInstance corner_ti = map.GetTileFromPoint(position.x + moveDir * 0.5f, position.y - 0.5f);

      // Turns when the tile ahead at body height is not empty, or when the tile below the front
      // edge is neither a wall nor a top one-way platform.
      if (next_ti.tileRef.id != 0 || (!corner_ti.tileRef.isWall && corner_ti.tileRef.OneWay != "Top")) {
        moveDir *= -1;

        inputVec.x = 0;
        timer = 0;
        yield return new WaitForSeconds(0.5f);
      }

      timer += Time.deltaTime;
      // After more than 0.5 seconds of walking it halts for 0.25.
      if (timer > stop_timer) {
        timer = 0;
        inputVec.x = 0;
        yield return new WaitForSeconds(stopTimeAmount);
      }
      yield return null;
    }
  }

  IEnumerator EatCo() {
    inputVec = new Vector2(0, 0);

    Animator anim = GetComponent<Animator>();
    anim.SetBool("Eat", false);
    // Waiting a frame with Eat false lets a new blocked hit restart the eat animation.
    yield return null;

    anim.SetBool("Eat", true);

    yield return new WaitForSeconds(eatTime);

    anim.SetBool("Eat", false);
    yield return new WaitForSeconds(0.8f);

    owner.StartCoroutine(MoveCo());
    yield return null;
  }
}
