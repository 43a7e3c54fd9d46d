/*
 * Turns each frame's input into a velocity through dashing, smoothed walking, floor and wall jump
 * grace timers and gravity, then passes the per-frame displacement to TileController.Move, which
 * refreshes the collision flags the next frame reads. Damage arrives through Health.OnDamage: the
 * handler can cancel the hit while invincible, applies knockback, and starts a death sequence that
 * spins the body away and restarts the level. Landing on a tile records a respawn point, and the
 * static lastCheckpoint carries the spawn position across level reloads. Looping FMOD instances
 * are created in OnEnable and released in OnDisable, while one-shot sounds are created, started
 * and released at once.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof(SpriteRenderer), typeof(BoxCollider2D), typeof(TileController))]
public class Player : MonoBehaviour, PlayerCamera
{
	/// <summary>
	/// When false, Update replaces player input with forceInput, drops jump and dash presses, and
	/// skips the overlap and fall-out checks.
	/// </summary>
	public bool canMove = true;

	public float moveSpeed = 6;
	public float invincibilityTime = 1;
	/// <summary>
	/// Floor for velocity.y, so it caps fall speed in units per second; Move receives velocity
	/// times smoothDeltaTime.
	/// </summary>
	public float fallMinimum = -1;
	private BoxCollider2D collider;

	private TileController controller;
	private SpriteRenderer sprRender;
	private GameObject playerGun;

	public Vector2 velocity;
	public Vector2 forceInput;
	/// <summary>
	/// Counts down by deltaTime every Update; while positive, TakeDamage sets incoming damage to
	/// zero.
	/// </summary>
	public float invincibilityCurrent;
	public LayerMask layerMask;

	public float gravity;
	public float jumpVelocity;
	public float jumpVelocityDecay = 0.95f;
	/// <summary>
	/// Either 1 or -1, taken from the sprite's flipX in Awake and from the sign of horizontal input
	/// afterwards.
	/// </summary>
	public int rightFacing = 1;
	public int upFacing;

	float velocityXSmoothing;

	float accelerationTimeGround = 0.1f;
	float accelerationTimeAir = 0.2f;

	private bool jumping;
	private float lastJumpTime;
	public float maxLeapTime = 0.1f;
	public float minLeapTime = 0.04f;
	public float leapStep = 0.02f;

	public float dashCooldown = 0.1f;
	private float dashCooldownTimer;
	public float dashTime = 0.1f;
	private bool hasAirDash;

	private float dashTimer;
	public float dashVelocity = 5f;
	private int dashFacing = 1;
	/// <summary>
	/// Vertical dead zone: any input.y whose magnitude is at or below this is treated as zero.
	/// </summary>
	public float yBuffer;

	/// <summary>
	/// Respawn point one unit above the centre of the last tile landed on, used for death-layer
	/// hits and for falling below y = 0.
	/// </summary>
	private Vector2 lastJumpPoint;

	public float stunTime = 0;

	private bool onWall;

	/// <summary>
	/// Wall jump grace: stays true for wallJumpTime seconds after wall contact ends, so a jump
	/// pressed just after leaving the wall still counts.
	/// </summary>
	private bool wallJumpFlag;
	private bool wallOnRight;
	private float wallJumpTimer;
	public float wallJumpTime;

	/// <summary>
	/// Floor jump grace: floorJumpFlag stays true for floorJumpTime seconds after leaving the
	/// ground.
	/// </summary>
	private float floorJumpTimer;
	private bool floorJumpFlag;
	public float floorJumpTime;

	private float startJumpHeight;
	public float jumpHeight;

	[FMODUnity.EventRef]
	public string WalkEvent;
	[FMODUnity.EventRef]
	public string JumpEvent;
	[FMODUnity.EventRef]
	public string DashEvent;
	[FMODUnity.EventRef]
	public string LandEvent;
	[FMODUnity.EventRef]
	public string HurtEvent;
	[FMODUnity.EventRef]
	public string WallSlideEvent;
	[FMODUnity.EventRef]
	public string DeathEvent;
	FMOD.Studio.EventInstance walkSound;
	FMOD.Studio.EventInstance wallSlide;
	FMOD.Studio.EventInstance jump;

	/// <summary>
	/// Static, so it survives scene reloads; a value of exactly (0, 0) is read as no checkpoint.
	/// </summary>
	public static Vector2 lastCheckpoint;

	bool dead = false;

	private void Awake()
	{
		lastJumpPoint = transform.position;
		// Destroys every other Player-tagged object, so only this instance stays in the scene.
		var arr = GameObject.FindGameObjectsWithTag("Player");
		foreach (var p in arr)
		{
			if (p != gameObject)
				GameObject.Destroy(p);
		}
		collider = GetComponent<BoxCollider2D>();
		controller = GetComponent<TileController>();
		sprRender = GetComponent<SpriteRenderer>();
		Cursor.visible = false;
		// Spawns at the stored checkpoint and snaps a camera that is following this object, so it
		// does not pan over from its old position.
		if (lastCheckpoint != new Vector2(0, 0))
		{
			transform.position = lastCheckpoint;
			GameObject cam = GameObject.FindGameObjectWithTag("MainCamera");
			if (cam.GetComponent<CameraController>().focus == gameObject)
			{
				cam.transform.position = new Vector2(transform.position.x, transform.position.y);
			}
		}
		else
		{
			lastCheckpoint = transform.position;
		}
		rightFacing = sprRender.flipX ? -1 : 1;

		// A missing key defaults to 1, so the gun counts as held unless session data stores 0;
		// without it the gun sprite is hidden, animator layer 1 replaces layer 0, and shooting is
		// off.
		if (Singleton<SessionData>.Instance.GetInt("PlayerGun", 1) == 0) // If player does not have gun
		{
			transform.FindChild("PlayerGun").GetComponent<SpriteRenderer>().enabled = false;
			GetComponent<Animator>().SetLayerWeight(1, 1);
			GetComponent<Animator>().SetLayerWeight(0, 0);
			GetComponent<Weapon>().canShoot = false;
		}
	}

	void OnEnable()
	{
		// Each subscription here must be matched by one in OnDisable, or a re-enabled object would
		// run its handlers twice.
		GetComponent<Health>().OnDamage += TakeDamage;
		GetComponent<TileController>().OnCollision += OnTileCollision;
		walkSound = FMODUnity.RuntimeManager.CreateInstance(WalkEvent);
		wallSlide = FMODUnity.RuntimeManager.CreateInstance(WallSlideEvent);
		jump = FMODUnity.RuntimeManager.CreateInstance(JumpEvent);
	}

	void OnDisable()
	{
		GetComponent<Health>().OnDamage -= TakeDamage;
		GetComponent<TileController>().OnCollision -= OnTileCollision;
		walkSound.release();
		wallSlide.release();
		jump.release();
	}
    
	void Start()
    {
		playerGun = GameObject.Find("PlayerGun");
    }

    void OnValidate()
    {

    }

	IEnumerator DamageTakenCoroutine()
	{
		// Ramps the shader's _FlashAmount over 0.1 seconds, then resets it to 0 so the sprite does
		// not stay flashed.
		yield return Util.OverTime(0.1f, percent =>
		{
			GetComponent<Renderer>().material.SetFloat("_FlashAmount", percent);
		});
		GetComponent<Renderer>().material.SetFloat("_FlashAmount", 0);
	}

	/// <summary>
	/// Damage is passed by ref, so setting it to 0 cancels the hit for the caller; a hit that gets
	/// through grants invincibilityTime seconds of immunity.
	/// </summary>
	void TakeDamage(ref int damage, GameObject source)
	{
		if (invincibilityCurrent > 0)
		{
			damage = 0;
			return;
		}

		var sound = FMODUnity.RuntimeManager.CreateInstance(HurtEvent);
		sound.start();
		sound.release();

		invincibilityCurrent = invincibilityTime;
		StartCoroutine(DamageTakenCoroutine());

		// Knockback
		if (source)
		{
			Vector2 kb;
			var kbc = source.GetComponent<Knockback>();
			if (kbc)
			{
				// The sign points from the player toward the source; with the source at x = 5 and
				// the player at x = 3, the sign is +1.
				kb = kbc.knockback * Mathf.Sign(source.transform.position.x - transform.position.x);
			}
			else
			{
				kb = source.transform.position - transform.position;
			}

			// The push goes away from the source, so in the example above velocity becomes (-10,
			// 5).
			velocity = new Vector2(Mathf.Sign(-kb.x) * 10f, 5f);
		}

		// Death
		if (GetComponent<Health>().CurrentHealth - damage <= 0)
		{
			var s = FMODUnity.RuntimeManager.CreateInstance(DeathEvent);
			s.start();
			s.release();
			GetComponent<Animator>().SetBool("Dead", true);
			transform.GetChild(0).GetComponent<SpriteRenderer>().enabled = false;

			StartCoroutine(DeathCo());
		}
	}

	IEnumerator DeathSpin()
	{
		// Launches left or right at random and moves the transform directly under manual gravity,
		// bypassing the controller, so nothing blocks the fall. The loop never ends on its own.
		velocity.x = 5 * (Random.Range(0, 2) == 0 ? 1f : -1f);
		velocity.y = 10;
		float angle = 0;
		while (true)
		{
			angle += 90 * Time.deltaTime;
			velocity.y -= gravity * Time.deltaTime;
			transform.position += new Vector3(velocity.x * Time.deltaTime, velocity.y * Time.deltaTime);
			transform.localRotation = Quaternion.Euler(0, 0, angle);
			yield return null;
		}
	}

	IEnumerator DeathCo()
	{
		var hb = GameObject.Find("Health_Bar");
		hb.GetComponent<Bar>().barPercent = 0;
		GameObject cam = GameObject.Find("Main Camera");
		cam.GetComponent<CameraController>().canMove = false;
		wallSlide.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
		dead = true;
		canMove = false;
		StartCoroutine(DeathSpin());
		// Once dead is set, Update returns early, so DeathSpin is the only thing moving the body
		// until it drops below y = 0.
		while (transform.position.y >= 0f) // until the player has fallen far enough
		{
			yield return null;
		}
		// wait some seconds and restart level
		yield return new WaitForSeconds(0.5f);
		yield return Global.RestartLevel();
	}

	#region PlayerCamera
	public int RightFacing
	{
		get { return rightFacing; }
	}

	public int UpFacing
	{
		get { return upFacing; }
	}

	public Vector2 Velocity
	{
		get { return velocity; }
	}

	/// <summary>
	/// Stays false during a jump even while the controller still reports bottom contact.
	/// </summary>
	public bool OnGround { get { return !jumping && controller.collisionData.bottom; } }
	public bool OnWall { get { return onWall; } }

	public TileInstance GroundTile { get { return controller.collisionData.bottomTile; } }

	public GameObject GameObject { get { return gameObject; } }
	#endregion

	bool forceJumpFlag;
	Vector2 forceJumpVelocity;
	/// <summary>
	/// Only stores the request; Update applies it in the following frame.
	/// </summary>
	public void ForceJump(Vector2 velocity)
	{
		forceJumpFlag = true;
		forceJumpVelocity = velocity;
	}

	/// <summary>
	/// Runs for each overlap found in Update: enemies deal 1 damage unless the player is
	/// invincible, and death-layer objects send the player back to lastJumpPoint.
	/// </summary>
	void OnCollision(Collider2D collision)
	{
		if (collision.gameObject.layer == LayerMask.NameToLayer("Enemy"))
		{
			if (invincibilityCurrent <= 0f)
			{
				GetComponent<Health>().TakeDamage(1, collision.gameObject);
			}
		}

		if (collision.gameObject.layer == LayerMask.NameToLayer("Death"))
		{
			transform.position = lastJumpPoint;
		}
	}

	void OnTileCollision(Vector2 normal, TileInstance ti)
	{
		// A positive normal.y means the tile is below the player.
		if (normal.y > 0) // if bottom collision
		{
			lastJumpPoint = ti.center;
			lastJumpPoint.y += 1;
		}
	}

	void Update()
	{
		// Returns while paused, before any timers advance.
		if (Time.timeScale == 0) return;
		var input = new Vector2(Input.GetAxisRaw("Horizontal"), Input.GetAxisRaw("Vertical"));
		var jump = Input.GetButtonDown("Jump");
		var dash = Input.GetButtonDown("Dash");

		if (dead) return;

		// Forces canMove off each frame until stunTime drops below zero, which turns control back
		// on.
		if (stunTime > 0)
		{
			stunTime -= Time.deltaTime;
			canMove = false;
			if (stunTime < 0)
				canMove = true;
		}

		if (!canMove)
		{
			input = forceInput;

			dash = false;
			jump = false;
			dashTimer = 0;
		}

		if (Mathf.Abs(input.y) <= yBuffer)
			input.y = 0f;

		Animator anim = GetComponent<Animator>();

		invincibilityCurrent -= Time.deltaTime;

		var healthbar = GameObject.Find("Health_Bar");

		healthbar.GetComponent<Bar>().barPercent = GetComponent<Health>().GetHealthPercent();

		if (input.x != 0)
		{
			sprRender.flipX = input.x < 0;
			anim.SetBool("Moving", true);

			rightFacing = input.x < 0 ? -1 : 1;
			if (controller.collisionData.bottom)
			{
				FMOD.Studio.PLAYBACK_STATE state;
				walkSound.getPlaybackState(out state);
				if (state == FMOD.Studio.PLAYBACK_STATE.STOPPED) {
					walkSound.start();
				}
			}

			anim.SetBool("FacingLeft", !sprRender.flipX);
		}
		else
		{
			anim.SetBool("Moving", false);
		}
		
		controller.fallThrough = false;
		// A side collision during a dash ends it and stops horizontal motion.
		if (dashTimer >= 0 && (controller.collisionData.left || controller.collisionData.right))
		{
			dashTimer = 0;
			velocity.x = 0;
		}

		dashTimer -= Time.deltaTime;
		dashCooldownTimer -= Time.deltaTime;

		if (dash && dashCooldownTimer <= 0)
		{
			if (controller.collisionData.bottom || hasAirDash)
			{
				if (!controller.collisionData.bottom)
					hasAirDash = false; // can't air dash again
				dashFacing = rightFacing;
				velocity.x = dashVelocity * dashFacing;
				dashCooldownTimer = dashCooldown;
				// Dashing into a wall already touched on that side gives no motion, but the
				// cooldown, effect and sound still happen.
				if ((controller.collisionData.left && rightFacing == -1)
					|| (controller.collisionData.right && rightFacing == 1))
				{
					velocity.x = 0;
				}
				else
				{
					// Zeroing velocity.y keeps the dash flat; while dashTimer runs, gravity is
					// skipped.
					velocity.y = 0; // cancel velocity so suddend upwards dash breaks through ceilings sometimes
					dashTimer = dashTime;
				}

				GameObject dashFX = Instantiate(Resources.Load("Prefabs/DashFX"), transform.position, Quaternion.identity) as GameObject;
				dashFX.GetComponent<SpriteRenderer>().flipX = rightFacing == -1;

				var dashSound = FMODUnity.RuntimeManager.CreateInstance(DashEvent);
				dashSound.start();
				dashSound.release();
			}
		}

		if (controller.collisionData.bottom)
		{
			hasAirDash = true;
		}

		// x goes from 1 down to 0 as the dash runs out. For an easing value e, speed is (1 - e) ·
		// 1.5 · dashVelocity + dashVelocity: e = 0 gives 2.5× dashVelocity, e = 1 gives 1×.
		if (dashTimer >= 0) // eased dash velocity
		{
			float x = dashTimer / dashTime;
			velocity.x = (1 - Easings.outExpo(1 - x, 0f, 1f, 1f)) * dashVelocity * 1.5f * dashFacing + dashVelocity * dashFacing;
		}

		if (dashTimer <= 0) // general x velocity for moving and falling
		{
			// Outside a dash, velocity eases toward input times moveSpeed, faster on the ground
			// (0.1 s) than in the air (0.2 s), and the clamp also caps knockback speed.
			velocity.x = Mathf.SmoothDamp(
				velocity.x,
				input.x * moveSpeed,
				ref velocityXSmoothing,
				controller.collisionData.bottom ? accelerationTimeGround : accelerationTimeAir
			);
			velocity.x = Mathf.Clamp(velocity.x, -moveSpeed, moveSpeed);
		}

		// Snaps tiny leftover speeds from SmoothDamp to exactly zero.
		if (Mathf.Abs(velocity.x) < 0.001f)
			velocity.x = 0;

		if (controller.collisionData.bottom)
		{
			anim.SetBool("Jumping", false);
			onWall = false;
			floorJumpFlag = true;
			floorJumpTimer = 0f;
			jumping = false;
		}
		else if (floorJumpFlag)
		{
			floorJumpTimer += Time.deltaTime;
			if (floorJumpTimer > floorJumpTime)
			{
				floorJumpFlag = false;
			}
		}

		// Counts as on the wall only while airborne and pressing into the touched side; this also
		// gives back the air dash.
		if (!controller.collisionData.bottom)
		{
			if ((controller.collisionData.right && input.x > 0) || (controller.collisionData.left && input.x < 0))
			{
				onWall = true;
				wallJumpFlag = true;
				wallJumpTimer = 0f;
				wallOnRight = controller.collisionData.right;

				hasAirDash = true;
			}
			else if (wallJumpFlag)
			{
				onWall = false;
				wallJumpTimer += Time.deltaTime;
				if (wallJumpTimer > wallJumpTime)
				{
					wallJumpFlag = false;
				}
			}
		}

		// Child 1 holds the wall-slide particles; they are moved sideways by input.x · 0.3 toward
		// the wall being pressed.
		GameObject wallSlideFX = transform.GetChild(1).gameObject;
		if (onWall)
		{
			FMOD.Studio.PLAYBACK_STATE wallSlideState;
			wallSlide.getPlaybackState(out wallSlideState);
			if (wallSlideState == FMOD.Studio.PLAYBACK_STATE.STOPPED)
				wallSlide.start();

			var pos = wallSlideFX.transform.localPosition;
			pos.x = input.x * 0.3f;
			wallSlideFX.transform.localPosition = pos;

			if (!wallSlideFX.GetComponent<ParticleSystem>().isPlaying)
				wallSlideFX.GetComponent<ParticleSystem>().Play();
		}
		else
		{
			wallSlide.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
			wallSlideFX.GetComponent<ParticleSystem>().Stop();
		}

		if (forceJumpFlag)
		{
			forceJumpFlag = false;
			velocity = forceJumpVelocity;
			controller.onGroundLastFrame = false;
			onWall = false;
			anim.SetBool("Jumping", true);
			this.jump.start();
		}

		if (jump && !forceJumpFlag)
		{
			bool jumpFlag = false;
			// Floor jumps take priority over wall jumps.
			if (floorJumpFlag)
			{
				velocity.y = jumpVelocity;
				controller.onGroundLastFrame = false;
				anim.SetBool("Jumping", true);
				onWall = false;
				jumpFlag = true;
			}
			else if (wallJumpFlag || (controller.collisionData.rightWallJump && input.x < 0) || (controller.collisionData.leftWallJump && input.x > 0))
			{
				// if the player is purposefully trying to jump off of the wall, detach from the wall early
				if ((controller.collisionData.rightWallJump && input.x < 0) || (controller.collisionData.leftWallJump && input.x > 0))
				{
					wallOnRight = controller.collisionData.rightWallJump;
				}

				velocity.y = jumpVelocity * 0.8f;
				velocity.x = jumpVelocity * 0.4f * (wallOnRight ? -1 : 1);
				controller.onGroundLastFrame = false;
				anim.SetBool("Jumping", true);
				onWall = false;
				wallJumpFlag = false;
				jumpFlag = true;
			}

			if (jumpFlag)
			{
				jumping = true;
				// Clearing bottom makes the rest of this frame treat the player as airborne, so
				// gravity applies and the grace timers start running.
				controller.collisionData.bottom = false;
				dashTimer = 0;
				lastJumpTime = Time.time;
				startJumpHeight = this.transform.position.y;
				this.jump.start();
			}

		}

		// Elapsed time since the last jump, measured from Time.time.
		float jumpElapsed = Time.time - lastJumpTime; // Don't replace this with deltaTime, breaks stuff for some reason.
		jumpHeight = this.transform.position.y - startJumpHeight;
		// Variable jump height: letting go of Jump while rising cuts upward speed to zero.
		if (Input.GetButtonUp("Jump") && jumping && velocity.y > 0) // Stop jumping
		{
			velocity.y = 0;
			jumping = false;
		}

		// Sliding on a wall uses a fixed slow fall of gravity · 0.05, e.g. -2 when gravity is 40,
		// unless the player is moving upward.
		if (!onWall || (onWall && velocity.y > 0)) // if not on the wall or has been pushed off the wall
		{
			if (dashTimer <= 0)
			{
				velocity.y -= gravity * Time.smoothDeltaTime;
				if (velocity.y < fallMinimum)
				{
					velocity.y = fallMinimum;
				}
			}
		}
		else if (dashTimer <= 0) // make the guy slide down slowly
		{
			velocity.y = -gravity * 0.05f;
		}

		// ======= Send player movement message to controller =======

		bool wasGrounded = controller.collisionData.bottom;
		// Move updates collisionData, which the checks below and the next frame rely on.
		controller.Move(velocity * Time.smoothDeltaTime);

		// Stops vertical speed against floor or ceiling, so gravity does not build up while
		// grounded.
		if ((controller.collisionData.bottom && velocity.y < 0) || (controller.collisionData.top && velocity.y > 0)) // if collided with wall or ground
		{
			velocity.y = 0;
		}
		if (canMove)
		{
			Bounds bounds = collider.bounds;
			// Finds colliders in layerMask that overlap the player's box and handles each through
			// OnCollision.
			Collider2D[] hits = Physics2D.OverlapAreaAll(bounds.max,
								bounds.min, layerMask);
			if (hits.Length > 0)
				foreach (Collider2D hit in hits)
					OnCollision(hit);
			// Falling below y = 0 costs 1 damage and returns the player to lastJumpPoint.
			if (transform.position.y < 0)
			{
				transform.position = lastJumpPoint;
				GetComponent<Health>().TakeDamage(1, null);
			}
		}
		// Plays the landing sound only on the frame bottom contact begins.
		if (!wasGrounded && controller.collisionData.bottom) {
			var sound = FMODUnity.RuntimeManager.CreateInstance(LandEvent);
			sound.start();
			sound.release();
		}
	}

	public void playVictoryAnimation()
	{
		canMove = false;
		StartCoroutine(VictoryAnimation());
	}

	/// <summary>
	/// Steers velocity.x toward the goal, with target speed scaled by distance inside one unit,
	/// e.g. 0.8 units away gives 0.8 · moveSpeed, and stops within 0.5 units.
	/// </summary>
	IEnumerator VictoryAnimation() // kinda broken but good enough
	{
		GameObject goal = GameObject.Find("Goal");
		Vector2 endPoint = goal.transform.position;

		Animator playerAnim = GetComponent<Animator>();
		float delta_x = transform.position.x - endPoint.x;
		while (Mathf.Abs(delta_x) > 0.5f)
		{
			delta_x = transform.position.x - endPoint.x;
			float abs_delta_x = Mathf.Abs(delta_x);
			playerAnim.SetBool("Moving", true);
			sprRender.flipX = delta_x > 0f;

			velocity.x = Mathf.SmoothDamp(
				velocity.x,
				Mathf.Sign(-delta_x) * moveSpeed * ((abs_delta_x < 1) ? abs_delta_x : 1f),
				ref velocityXSmoothing,
				controller.collisionData.bottom ? accelerationTimeGround : accelerationTimeAir
			);
			yield return null;
		}
		playerAnim.SetBool("Moving", false);
		velocity.x = 0;
		playerAnim.SetBool("Victory", true);
	}
}
