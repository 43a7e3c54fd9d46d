/*
 * Runs the shared movement and lifecycle for an enemy whose behaviour lives in an EnemyBase
 * component on the same object. OnEnable links that behaviour and subscribes to Health events.
 * Update runs while the enemy is active and still inside the camera's outer bounds: it asks the
 * behaviour for input and a jump request, applies smoothed horizontal speed and either a jump or
 * gravity, then moves through TileController. Damage, death and camera notices come in through the
 * other methods.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(BoxCollider2D))]
[RequireComponent(typeof(TileController))]
[RequireComponent(typeof(SpriteRenderer))]
public class Enemy : MonoBehaviour
{
  /// <summary>
  /// When set, Update still runs the behaviour but applies no velocity or movement, leaving
  /// positioning to it.
  /// </summary>
  public bool ignoreMovement;

  public Vector2 velocity = new Vector2(0, 0);

  TileController controller;
  SpriteRenderer sprRender;
  [HideInInspector]
  public EnemyBase enemy;

  public float moveSpeed = 6;
  public float gravity = 50;
  public float jumpVelocity = 15;
  float velocityXSmoothing;
  float accelerationTimeGround = .1f;
  float accelerationTimeAir = .2f;
  Vector2 input = new Vector2(0, 0);

  public bool active;
  /// <summary>
  /// Cleared after each active Update, so InCameraOuterBounds must be called again before the next
  /// one or the enemy deactivates.
  /// </summary>
  bool inOuterBounds;

  [SerializeField]
  [HideInInspector]
  string m_EnemyName = default;
  public string enemyName {
    get { return m_EnemyName; }
    set { m_EnemyName = value; }
  }

  [FMODUnity.EventRef]
  public string HurtEvent;
  [FMODUnity.EventRef]
  public string DeathEvent;
  // Use this for initialization
  void Start()
  {

  }

  void OnEnable() {
    GetComponent<Health>().OnDamage += TakeDamage;
    GetComponent<Health>().OnDeath += OnDeath;

    enemy = GetComponent<EnemyBase>();
    // owner is set before Initialize because Initialize reads it.
    enemy.owner = this;
    enemy.Initialize();
  }

  void OnDisable() {
    GetComponent<Health>().OnDamage -= TakeDamage;
    GetComponent<Health>().OnDeath -= OnDeath;

    enemy.Destroy();
  }

  void OnDeath(GameObject source) {
    var deathEvent = FMODUnity.RuntimeManager.CreateInstance(DeathEvent);
    deathEvent.start();
    deathEvent.release();
    Destroy(gameObject);
    var explosion = Instantiate(Resources.Load("Prefabs/EnemyExplosion"), transform.position, Quaternion.identity) as GameObject;

    explosion.transform.localScale = transform.localScale * 0.8f;
  }

  public void DestroyEvent() {
    Destroy(gameObject);
  }

  void Awake()
  {
    controller = GetComponent<TileController>();
    sprRender = GetComponent<SpriteRenderer>();

    velocity = new Vector2(0, 0);
  }

  IEnumerator DamageTakenCoroutine() {
    yield return Util.OverTime(0.1f, (float percent) => GetComponent<Renderer>().material.SetFloat("_FlashAmount", percent));
    GetComponent<Renderer>().material.SetFloat("_FlashAmount", 0);
  }

  /// <summary>
  /// A behaviour may reduce damage to 0 in Damage; then no flash, sound or activation happens.
  /// </summary>
  public void TakeDamage(ref int damage, GameObject source) {
    enemy.Damage(ref damage, source);
    if (damage != 0) {
      StartCoroutine(DamageTakenCoroutine());
      active = true;

      var hurtEvent = FMODUnity.RuntimeManager.CreateInstance(HurtEvent);
      hurtEvent.start();
      hurtEvent.release();
    }
  }

  // Update is called once per frame
  void Update()
  {
    if (!active) return;

    if (!inOuterBounds) {
      enemy.OnDeactivate();
      active = false;
      return;
    }

    inOuterBounds = false;

    bool jump = false;
    Animator anim = GetComponent<Animator>();
    enemy.UpdateEnemy(ref input, ref jump);

    if (ignoreMovement) return;

    if (input.x != 0) {
      sprRender.flipX = input.x < 0;
      if (anim) anim.SetBool("Moving", true);
    }else {
      input.x = 0;
      if (anim) anim.SetBool("Moving", false);
    }

    velocity.x = Mathf.SmoothDamp(velocity.x, input.x * moveSpeed, ref velocityXSmoothing, (controller.collisionData.bottom) ? accelerationTimeGround : accelerationTimeAir);

    // A jump is accepted when grounded this frame or last frame; gravity is skipped on the frame
    // it is added.
    if (jump && (controller.collisionData.bottom || controller.onGroundLastFrame)) {
      velocity.y += jumpVelocity;
      controller.onGroundLastFrame = false;
      if (anim) anim.SetBool("Jumping", true);
    }else {
      velocity.y -= gravity * Time.deltaTime;
    }

    controller.Move(velocity * Time.deltaTime);

    // Touching floor or ceiling zeroes vertical speed so gravity does not build up while resting.
    if (controller.collisionData.bottom || controller.collisionData.top) {
      velocity.y = 0;
      if (anim) anim.SetBool("Jumping", false);
    }
  }

  internal void OnCameraActivate() {
    if (!enabled) return;
    active = true;
    enemy.OnActivate();
  }

  internal void InCameraOuterBounds() {
    if (!enabled) return;
    inOuterBounds = true;
  }
}
