/*
 * Drives a slime tethered to a ground anchor. BounceCo and WanderCo run on the owner and write
 * input_x and jump, which OnUpdate hands to Enemy. WanderCo also sets the position directly,
 * swaying the slime around its spawn point. When the cooldown has expired and the player is within
 * chainDist, LaunchCo lunges at the player, then WanderBack returns to the spawn point and
 * restarts WanderCo. Body segments are laid out between slime and anchor every update.
 */
using UnityEngine;
using System;
using System.Collections;

[Serializable]
class ChainedSlime : EnemyBase {
  public float chainDist = 4;
  public float launchCooldown = 3;
  public bool launching;

  public int bodyParts = 3;

  /// <summary>
  /// Starts at zero, so the first launch needs only the distance check; it is reset to
  /// launchCooldown after each landing.
  /// </summary>
  private float cooldownTimer;
  private float input_x;
  private bool jump;
  private Vector2 initialPoint;

  private GameObject groundObj;
  private GameObject[] bodyObjs;

  public float pullRatio = 0.1f;

  protected override void OnInitialize() {
    initialPoint = owner.transform.position;
    owner.StartCoroutine(BounceCo());
    owner.StartCoroutine(WanderCo());

    groundObj = Instantiate(Resources.Load("Prefabs/NommerEnemyGround"), transform.position, Quaternion.identity) as GameObject;
    bodyObjs = new GameObject[bodyParts];
    for (int i = 0; i < bodyParts; i++) {
      bodyObjs[i] = Instantiate(Resources.Load("Prefabs/NommerEnemyBody"), transform.position, Quaternion.identity) as GameObject;
    }
  }

  protected override void OnDestroy() {
    Destroy(groundObj);

    for (int i = 0; i < bodyParts; i++) {
      Destroy(bodyObjs[i]);
    }
  }

  protected override void OnUpdate(ref Vector2 input, ref bool jumping) {
    Vector2 toPlayer = playerObj.transform.position - (owner.transform.position - new Vector3(0, owner.transform.localScale.y / 2, 0));
    cooldownTimer -= Time.deltaTime;
    if (cooldownTimer < 0 && !launching && toPlayer.magnitude < chainDist) {
      launching = true;
      // Halts every coroutine on the owner, so LaunchCo alone sets input_x and jump.
      owner.StopAllCoroutines();
      owner.StartCoroutine(LaunchCo());
    }

    input.x = input_x;
    jumping = jump;

    if (bodyParts > 0) {
      Vector3 pointA = transform.position + new Vector3(0, -0.45f, 0);
      // The chain starts 0.45 down and 0.4 behind the centre, on the side opposite the sprite's
      // facing.
      if (GetComponent<SpriteRenderer>().flipX) pointA.x += 0.4f;
      else pointA.x -= 0.4f;

      Vector3 pointB = groundObj.transform.position + new Vector3(0, -0.45f, 0);
      Vector3 containedVector = pointB - pointA;
      // Dividing by bodyParts + 1 keeps segments off both ends: with 3 parts and an 8 unit gap
      // they sit 2, 4 and 6 units along.
      containedVector /= bodyParts + 1;

      for (int i = 0; i < bodyParts; i++) {
        bodyObjs[i].transform.position = pointA + containedVector * (i + 1);
      }
    }
  }

  IEnumerator BounceCo() {
    float jumpTime = 0.2f;
    while (true) {
      // Jump is held for one frame and then released for 0.2 seconds; Enemy applies it only when
      // grounded this frame or last frame.
      jump = true;
      yield return null;
      jump = false;

      yield return new WaitForSeconds(jumpTime);
    }
  }

  IEnumerator WanderCo() {
    float wander_time = 3;
    float wander_range = chainDist / 4;
    float waitTime = 1f;
    float waitVariation = 0.1f;

    float new_x = initialPoint.x;
    yield return new WaitForSeconds(waitTime + UnityEngine.Random.Range(-waitVariation, waitVariation));
    renderer.flipX = true;
    yield return Util.OverTime(wander_time, (float p) => {
      // v is 0 at p = 0, about 0.71 at p = 0.5 and 1 at p = 1, so each sweep slows as it arrives.
      float v = Mathf.Sin(Mathf.PI * 1 / 2 * p);

      owner.transform.position = new Vector3(new_x - v * wander_range, owner.transform.position.y, 0);
    });
    yield return new WaitForSeconds(waitTime + UnityEngine.Random.Range(-waitVariation, waitVariation));

    while (true) {
      // After the first half sweep the loop swings between spawn minus and plus wander_range, each
      // sweep covering 2 * wander_range, which is 2 units with the default chainDist.
      new_x = initialPoint.x - wander_range;
      renderer.flipX = false;
      yield return Util.OverTime(wander_time, (float p) => {
        float v = Mathf.Sin(Mathf.PI * 1 / 2 * p);

        owner.transform.position = new Vector3(new_x + v * wander_range * 2, owner.transform.position.y, 0);
      });

      new_x = initialPoint.x + wander_range;
      yield return new WaitForSeconds(waitTime + UnityEngine.Random.Range(-waitVariation, waitVariation));
      renderer.flipX = true;
      yield return Util.OverTime(wander_time, (float p) => {
        float v = Mathf.Sin(Mathf.PI * 1 / 2 * p);
        owner.transform.position = new Vector3(new_x - v * wander_range * 2, owner.transform.position.y, 0);
      });
      yield return new WaitForSeconds(waitTime + UnityEngine.Random.Range(-waitVariation, waitVariation));
    }
  }

  IEnumerator WanderBack() {
    Vector2 currentPos = owner.transform.position;
    Vector2 origin = initialPoint;
    Vector2 toOrigin = origin - currentPos;

    while (true) {
      currentPos = owner.transform.position;
      origin = initialPoint;
      toOrigin = origin - currentPos;
      float mag = toOrigin.magnitude;

      // Input is full beyond 1 unit and proportional inside it, e.g. 0.5 at 0.5 units away; the
      // loop ends within 0.1 units, measured in both axes.
      input_x = Mathf.Sign(toOrigin.x) * (mag < 1 ? mag : 1);
      if (mag < 0.1) break;

      yield return null;
    }

    input_x = 0;

    currentPos = owner.transform.position;
    origin = initialPoint;
    toOrigin = origin - currentPos;

    yield return Util.OverTime(0.1f, (float p) => {
      owner.transform.position = new Vector3(currentPos.x + toOrigin.x * p, owner.transform.position.y, 0);
    });

    owner.StartCoroutine(WanderCo());
  }

  IEnumerator LaunchCo() {
    jump = false;
    input_x = 0;
    Animator anim = GetComponent<Animator>();
    yield return new WaitForSeconds(1f);

    Vector2 playerPos = playerObj.transform.position;
    Vector2 startPos = owner.transform.position;
    Vector2 toPlayer = playerPos - startPos;
    toPlayer = toPlayer.normalized * chainDist;

    // With ignoreMovement set, Enemy.Update skips its own velocity and Move during the lunge.
    owner.GetComponent<Enemy>().ignoreMovement = true;
    var controller = owner.GetComponent<TileController>();

    anim.SetBool("Attack", true);

    //orient spr to player
    renderer.flipX = toPlayer.x < 0;

    //Raise creature
    yield return Util.OverTime(0.1f, (float p) => {
      float value = Easings.inBack(p, 0, 40, 40, 1.70158f);
      owner.transform.position = startPos + toPlayer * value;
    });

    //Snap to player
    float strikeTime = 0.2f;
    yield return Util.OverTime(strikeTime, (float p) => {
      // If called every frame this moves about toPlayer in total: 4 units in 0.2 seconds at the
      // default chainDist.
      controller.Move(toPlayer * (1 / strikeTime) * Time.deltaTime);
    });

    //Extra movement via collision
    float extra_time = 0.5f;
    yield return Util.OverTime(extra_time, (float p) => {
      // Speed is toPlayer times 0.25 per second, about 0.5 units over extra_time at the default
      // chainDist.
      controller.Move(toPlayer * (1 / strikeTime) * 0.1f  * extra_time * Time.deltaTime);
    });

    //Final move 
    Vector2 endPos = owner.transform.position;
    yield return Util.OverTime(0.25f, (float p) => {
      owner.transform.position = endPos;
    });

    owner.GetComponent<Enemy>().velocity.y = 0;

    owner.GetComponent<Enemy>().ignoreMovement = false;
    // Clearing bottom makes the wait below last until a later UpdateEnemy reports ground contact.
    collisionData.bottom = false;

    anim.SetBool("Attack", false);
    while (!collisionData.bottom) {
      yield return null;
    }

    launching = false;
    owner.StartCoroutine(BounceCo());
    owner.StartCoroutine(WanderBack());
    cooldownTimer = launchCooldown;
  }
}
