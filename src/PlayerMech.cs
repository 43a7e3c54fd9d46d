/*
 * Moves and fights as the player mech each frame. Update reads input, fires punches and starts the
 * laser, then smooths horizontal speed and handles jumps with a short grace window after leaving
 * ground. It then applies capped gravity, hands the frame's displacement to TileController.Move
 * and reads its collision flags back. The laser, ground pound and death run as coroutines that
 * take over through using_laser, usingGroundPound, canMove and dead, which Update checks to zero
 * input or return early. Damage arrives through Health's OnDamage event, where invincibility can
 * cancel it and knockback rewrites velocity.
 */
using UnityEngine;
using System.Collections;
using XInputDotNetPure;
using Tiled2Unity;

public class PlayerMech: MonoBehaviour, PlayerCamera {

    BoxCollider2D collider;
    TileController controller;
    SpriteRenderer sprRender;

    public Vector2 velocity;
    public float moveSpeed;

    public float accelerationTimeGround;
    public float accelerationTimeAir;

    public float invincibilityTime = 1f;
    /// <summary>
    /// Counts down every Update; a hit lands only once it has reached zero or below.
    /// </summary>
    public float invincibilityCurrent = 0f;
    float velocityXSmoothing;

    Vector2 lastJumpPoint;
    float floorJumpTimer;
    /// <summary>
    /// Stays true for floorJumpTime seconds after the mech leaves the ground, so a jump pressed
    /// within 0.1 s of walking off an edge still works.
    /// </summary>
    bool floorJumpFlag;
    float floorJumpTime = 0.1f;

    float startJumpHeight = 0f;

    float jumpHeight;
    float lastJumpTime;
    bool jumping;

    bool forceJumpFlag = false;
    Vector2 forceJumpVelocity;


    public float gravity;
    public float jumpVelocity;
    public float fallMinimum = -1f;
    public float jumpVelocityDecay = 0.95f;
    public float punchCooldown = 0.1f;
    float punchCooldownTimer = 0;

    public LayerMask layerMask;

	[FMODUnity.EventRef]
	public string WalkSound; 
	FMOD.Studio.EventInstance walkSound;

	[FMODUnity.EventRef]
	public string JumpEvent; 
	FMOD.Studio.EventInstance jump;

	[FMODUnity.EventRef]
	public string LandEvent;

	bool dead = false;
	[FMODUnity.EventRef]
	public string LaserSound;

	[FMODUnity.EventRef]
	public string LaserChargeSound;

	public float laser_displacement_x;
	public float laser_displacement_y;
	public bool canMove = true;
	bool using_laser = false;
	bool usingGroundPound = false;

	public int RightFacing{
		get{
			// -1 when the sprite is flipped (facing left), 1 otherwise; used to place and aim the
			// punch.
			return sprRender.flipX ? -1 : 1;
		}
	}

	public int UpFacing{
		get{
			return 0;
		}
	}

	public Vector2 Velocity{
		get{
			// While ground pounding, the reported downward speed is capped at -5 whenever
			// velocity.y is lower.
			if (usingGroundPound && velocity.y < -5f) {
				return new Vector2 (velocity.x, -5f);
			}
			return velocity;
		}
	}

	public bool OnGround{
		get{
			// The jumping flag keeps the frame a jump starts from reading as grounded.
			return !jumping && controller.collisionData.bottom;
		}
	}

	public bool OnWall{
		get{
			return false;
		}
	}

	public TileInstance GroundTile{
		get{
			return controller.collisionData.bottomTile;
		}
	}

	public GameObject GameObject{
		get{
			return gameObject;
		}
	}

	void Awake(){
		// Leaves a single player: any other object tagged Player is destroyed when this one wakes.
		var players = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject player in players) {
			if(player != gameObject){
				Destroy(player);
			}
		}
        collider = GetComponent<BoxCollider2D>();
        controller = GetComponent<TileController>();
		sprRender = GetComponent<SpriteRenderer>();

		// Starting grounded lets the first Update grant a jump, and since prevOnBottom is then
		// true, no landing sound or shake plays on spawn.
		controller.collisionData.bottom = true;
    }

	void OnEnable(){
		// Paired with OnDisable: TakeDamage runs only while enabled, and the single jump instance
		// created here is reused by every jump until released there.
		GetComponent<Health>().OnDamage += TakeDamage;
		jump = FMODUnity.RuntimeManager.CreateInstance (JumpEvent);
	}

	void OnDisable(){ 
		GetComponent<Health>().OnDamage -= TakeDamage;
		jump.release();
	}

	public void WalkEvent()
	{
		// One-shot: releasing right after start lets FMOD free the instance once it finishes.
		FMOD.Studio.EventInstance instance = FMODUnity.RuntimeManager.CreateInstance (WalkSound);
		instance.start ();
		instance.release ();
		Global.ShakeCamera (0.05f, 0.05f, 0.05f);
	}

	IEnumerator DamageTakenCoroutine(){
		// Ramps _FlashAmount over 0.1 s, then forces it back to 0 so the sprite doesn't stay
		// tinted.
		yield return Util.OverTime (0.1f, percent => {
			GetComponent<Renderer> ().material.SetFloat ("_FlashAmount", percent);
		});
		GetComponent<Renderer> ().material.SetFloat ("_FlashAmount", 0);
	}

	void TakeDamage(ref int damage, GameObject source){
		// During invincibility the damage is zeroed through the ref parameter, cancelling the hit
		// for the caller; otherwise a fresh invincibilityTime window starts.
		if (invincibilityCurrent > 0) {
			damage = 0;
			return;
		}

		invincibilityCurrent = invincibilityTime;
		StartCoroutine (DamageTakenCoroutine());
     
		if (source)
        {
			Vector2 knockback;
			Knockback kbComponent = source.GetComponent<Knockback> ();
			if (kbComponent) {
				// For example, a source to the right with Knockback (1,0) gives knockback.x = 1,
				// so velocity.x becomes -10 and the mech flies left, away from it. Without the
				// component, the raw offset to the source decides the side. Upward speed is always
				// 5.
				knockback = kbComponent.knockback * Mathf.Sign (source.transform.position.x - transform.position.x);
			} else {
				knockback = source.transform.position - transform.position;
			}
            velocity = new Vector2(Mathf.Sign(-knockback.x) * 10, 5f);
        }

		// Death is judged on current health minus this hit's damage.
		if (GetComponent<Health> ().CurrentHealth - damage <= 0) {
			StartCoroutine(DeathCo ());
		}
    }

	IEnumerator DeathSpin(){
		// Picks a drift of 1 or -1 and a 10-unit launch, then moves the transform directly,
		// without TileController, spinning 90 degrees per second until the object stops.
		velocity.x = 5*Random.Range (0, 2) == 0 ? 1 : -1;
		velocity.y = 10f;
		float angle = 0;
		while (true) {
			angle += 90 * Time.deltaTime;
			velocity.y -= gravity * Time.deltaTime;
			transform.position += new Vector3 (velocity.x * Time.deltaTime, velocity.y * Time.deltaTime);
			transform.localRotation = Quaternion.Euler (0, 0, angle);
			yield return null;
		}
	}

	IEnumerator DeathCo(){
		// Empties the health bar and disables the camera controller so the view stops following;
		// dead makes Update return at once.
		GameObject.Find ("Health_Bar").GetComponent<Bar>().barPercent = 0;
		GameObject cam = GameObject.Find ("Main Camera");
		cam.GetComponent<CameraController> ().enabled = false;
		dead = true;
		canMove = false;
		StartCoroutine (DeathSpin());
		// Waits until the body drops below y = 0, pauses 0.5 s, then restarts the level.
		while (transform.position.y >= 0)
			yield return null;
		yield return new WaitForSeconds (0.5f);
		yield return Global.RestartLevel(); 
	}

	IEnumerator LaserAttack()
	{
		FMOD.Studio.EventInstance laserSound = null;
		Animator mechAnim = GetComponent<Animator> ();
		int faceSide = sprRender.flipX ? -1 : 1;
		mechAnim.SetBool ("Lasor", true);
		GameObject chargeBall = (GameObject)Instantiate (Resources.Load ("Prefabs/PlayerChargeBall"), 
			transform.position + new Vector3(laser_displacement_x + transform.localScale.x/2, laser_displacement_y*faceSide, 0) * faceSide, Quaternion.identity);
		chargeBall.transform.parent = transform;
		Animator anim = chargeBall.GetComponent <Animator>();
		FMOD.Studio.EventInstance chargeSound = FMODUnity.RuntimeManager.CreateInstance (LaserChargeSound);
		chargeSound.start ();

		float min_charge_time = 0.5f;
		float max_charge_time = 2f;
		bool fire_axis = Input.GetAxis ("FireAxis") == 1 || Input.GetButton ("Fire");
		float charge_time = 0;

		// Charging continues while fire is held, and for at least min_charge_time even if released
		// early, but never past max_charge_time.
		while ((fire_axis || charge_time < min_charge_time) && charge_time < max_charge_time) {
			fire_axis = Input.GetAxis ("FireAxis") == 1 || Input.GetButton ("Fire");
			// The eased charge fraction drives the ball: animation speed rises from 0.5 to 1.5 and
			// scale from 0.3 to 5 at full charge.
			float percent = charge_time / max_charge_time;
			percent = Easings.inQuad (percent, 0, 1, 1);
			anim.speed = 0.5f + percent * 1F;
			float scale = 0.3f + percent * 4.7f;
			chargeBall.transform.localScale = new Vector3 (scale, scale, 1);
			charge_time += Time.deltaTime;
			Global.ShakeCamera (0.05f, 0.05f, Time.deltaTime);
			yield return null; 
		}
		yield return new WaitForSeconds (0.1f);
		chargeSound.stop (FMOD.Studio.STOP_MODE.IMMEDIATE);
		chargeSound.release ();
		Destroy (chargeBall);

		if (charge_time < min_charge_time) {
			mechAnim.SetBool ("Lasor", false);
			using_laser = false;
			yield break;
		}
				
		if (charge_time >= max_charge_time)
			charge_time = max_charge_time;
		// For example, 1 s of charge gives charge_percent 0.5, laser_size (int)4.5 = 4,
		// laser_shoot_time 0.4 s and distance 10; a full 2 s gives 7, 0.7 s and 15.
		float charge_percent = charge_time / max_charge_time;
		int laser_size = (int)(2 + 5 * charge_percent);
		float laser_shoot_time = 0.1f + 0.6f * charge_percent;

		yield return new WaitForSeconds (0.05f);
		float distance = 5 + 5f * charge_time;
		GameObject laser = (GameObject)Instantiate (Resources.Load ("Prefabs/PlayerLaser"), 
			transform.position + new Vector3(distance/2 + laser_displacement_x*faceSide - 1 * faceSide, laser_displacement_y*faceSide, 0) * faceSide, 
			Quaternion.identity);
		laser.transform.localScale = new Vector3 (0, 0);
		laserSound = FMODUnity.RuntimeManager.CreateInstance (LaserSound);
		laserSound.start ();
		laser.GetComponent<Knockback> ().knockback = new Vector2 (faceSide, 0);

		Vector3 start = transform.position;
		bool destroy = false;
		Global.ShakeCamera (0.1f, 0, laser_shoot_time);
		yield return Util.OverTime (laser_shoot_time, (p, currentTime) => {
			// The first 17.6% of the shot eases the beam's length out. The first 29.4% eases its
			// height from 0 to laser_size, after which the height ripples by ±0.2 through ten
			// cycles.
			float extendTime = 0.176f * laser_shoot_time;
			float scaleX = 0;
			if(currentTime < extendTime){
				float percent = (currentTime / extendTime);
				float extend = Easings.outBack(percent, 0 ,1, 1);
				scaleX = (int)(distance * 2 - laser_displacement_x * extend);
			}
			else{
				scaleX = (int)(distance * 2 - laser_displacement_x);
			}
			float orangeTime = 0.294f * laser_shoot_time;
			if (currentTime < orangeTime) { //inital "windup"
				float percent = orangeTime;
				percent = currentTime / percent;
				percent = Easings.outBack (percent, 0, 1, 1);
				laser.transform.localScale = new Vector3 (scaleX,laser_size * percent, 1);
			}
			else
			{ 
				if(!destroy){
					// Tiles inside the beam's bounds are destroyed once, when the windup ends at
					// full height; the destroy flag stops later frames repeating it.
					GameObject.FindGameObjectWithTag("Map").GetComponent<TiledMap>().DestroyTilesInArea(laser.GetComponent<Collider2D>().bounds);
					destroy = true;
				}
				float percent = (currentTime - orangeTime) / (laser_shoot_time - orangeTime);
				float wave = Mathf.Cos (percent * Mathf.PI * 2 * 10);
				laser.transform.localScale = new Vector3 (scaleX,laser_size + wave * 0.2f, 1);
				
			}
			// Recoil pushes the mech back 0.1 units against its facing in proportion to p, and the
			// beam is re-placed from the mech each frame so it stays attached.
			transform.position = start - new Vector3 (0.1f * faceSide * p, 0);
			laser.transform.position = transform.position + 
				new Vector3 (distance/2 + laser_displacement_x - 0.5f*faceSide +  (faceSide == -1 ? -1 : 0), laser_displacement_y*faceSide, 0) * faceSide;
		});
		laserSound.setParameterValue ("EndFire", 1f);
		laserSound.release ();
		laserSound = null;
		// After EndFire, the height eases to zero over 0.05 s plus a quarter of the charge time
		// before the beam is destroyed and using_laser cleared.
		yield return Util.OverTime (0.05f + charge_time*0.25f, (p, currentTime) => {
			float q = Easings.inExpo (p, 0, 1, 1);
			laser.transform.localScale = new Vector3 (laser.transform.localScale.x, 
				laser_size * (1-q), 1);
		});
		mechAnim.SetBool ("Lasor", false);
		Destroy (laser);
		using_laser = false;
	}

	IEnumerator GroundPound(){

		canMove = false;
		Vector2 start = transform.position;
		// Eases the mech up 0.5 units over 0.2 s, also running controller.Move upward by 0.1 each
		// frame so collision flags come from the raised position.
		yield return Util.OverTime (0.2f, (p) => {
			float q = Easings.outQuad (p, 0, 1, 1);
			transform.position = start + new Vector2(0, 0.5f) * q;
			controller.Move(new Vector2(0, 0.1f));
		});

		float old_gravity = gravity;
		// Eightfold gravity and the second child's DestroyWall last until Update's Move reports
		// ground contact; both are then restored.
		gravity *= 8;
		transform.GetChild(1).GetComponent<DestroyWall>().enabled = true;

		while(!controller.collisionData.bottom) yield return null;
		gravity = old_gravity;
		transform.GetChild(1).GetComponent<DestroyWall>().enabled = false;
		yield return new WaitForSeconds(0.1f);
		canMove = true;
		usingGroundPound = false;
	}

    void Update() {

		if (dead)
			return;

		Vector2 input = new Vector2 (Input.GetAxisRaw ("Horizontal"), Input.GetAxisRaw ("Vertical"));
		bool jumpInput = Input.GetButtonDown ("Jump");
		Animator mechAnim = GetComponent<Animator> ();

		// Attack input is read before the movement lock below, so while fire is held a punch
		// spawns each time the cooldown runs out.
		bool attack = Input.GetAxis ("FireAxis") == 1 || Input.GetButton ("Fire");

		punchCooldownTimer -= Time.deltaTime;

		if (attack && punchCooldownTimer < 0) {
			GameObject punch = (GameObject)Instantiate (Resources.Load ("Prefabs/POWPunch"), 
				transform.position + new Vector3(RightFacing, -0.9f), Quaternion.identity);
			punch.GetComponent<ReflectChargeShot> ().launchVelocity = new Vector2 (RightFacing * 1.5F, 0);
			punchCooldownTimer = punchCooldown;
		}
		if (Input.GetButtonDown ("Fire") && !using_laser) {
			using_laser = true;
			StartCoroutine (LaserAttack ());
		}

		// Zeroed input lets SmoothDamp slow the mech down rather than stop it dead.
		if (!canMove || using_laser) {
			input = new Vector2 (0, 0);
			jumpInput = false;
		}

		invincibilityCurrent -= Time.deltaTime;
		GameObject.Find ("Health_Bar").GetComponent<Bar>().barPercent = GetComponent<Health> ().GetHealthPercent ();

		if (input.x != 0) {
			sprRender.flipX = input.x < 0;
			mechAnim.SetBool ("Moving", true);
		} else
			mechAnim.SetBool ("Moving", false);
		controller.fallThrough = false;
		// The smoothing time comes from the previous Move's bottom flag; residuals under 0.001 are
		// snapped to zero.
		velocity.x = Mathf.SmoothDamp (velocity.x, input.x * moveSpeed, ref velocityXSmoothing, 
			controller.collisionData.bottom ? accelerationTimeGround : accelerationTimeAir);

		if (Mathf.Abs (velocity.x) < .001f)
			velocity.x = 0f;

		if (controller.collisionData.bottom) {
			mechAnim.SetBool ("Jumping", false);
			mechAnim.SetBool ("JumpStance", false);
			mechAnim.SetBool ("Fall", false);
			floorJumpFlag = true;
			floorJumpTimer = 0f;
		} else if (floorJumpFlag) {
			floorJumpTimer += Time.deltaTime;
			if (floorJumpTimer > floorJumpTime) {
				floorJumpFlag = false;
			}
		}

		if (forceJumpFlag) {
			forceJumpFlag = false;
			velocity = forceJumpVelocity;
			controller.onGroundLastFrame = false;
			mechAnim.SetBool ("Jumping", true);
			mechAnim.SetBool ("JumpStance", true);
			jump.start ();
		}

		if (jumpInput && !forceJumpFlag) {

			bool jumped = false;

			if (floorJumpFlag) {
				velocity.y = jumpVelocity;
				// Clearing onGroundLastFrame stops TileController's ground snapping in
				// Try_Tile_Resolve_Y and HandleSlope from pulling the mech back down during this
				// frame's Move.
				controller.onGroundLastFrame = false;
				mechAnim.SetBool ("Jumping", true);
				mechAnim.SetBool ("JumpStance", true);
				jumped = true;
			}

			if (jumped) {
				jumping = true;
				controller.collisionData.bottom = false;
				lastJumpTime = Time.time;
				startJumpHeight = transform.position.y;
				jump.start ();
			}
		}
			
		jumpHeight = transform.position.y - startJumpHeight;

		// Pushing down past -0.9 while airborne starts a ground pound; usingGroundPound blocks
		// restarting until it ends.
		if (!usingGroundPound && !controller.collisionData.bottom && Input.GetAxis ("Vertical") < -0.9f) {
			usingGroundPound = true;
			StartCoroutine (GroundPound ());
		}

		// Variable jump height: releasing Jump while rising cuts vertical speed to zero; a jump
		// also ends once the mech starts falling.
		if (Input.GetButtonUp ("Jump") && jumping) {
			velocity.y = 0;
			jumping = false;
			mechAnim.SetBool ("Fall", true);
		}

		if (jumping && velocity.y < 0) {
			jumping = false;
			mechAnim.SetBool ("Fall", true);
		}

		// Gravity and Move both scale by smoothDeltaTime, so velocity is in units per second;
		// fallMinimum caps fall speed.
		velocity.y -= gravity * Time.smoothDeltaTime;
		if (velocity.y < fallMinimum)
			velocity.y = fallMinimum;


		bool prevOnBottom = controller.collisionData.bottom;
		controller.Move (velocity * Time.smoothDeltaTime);
		// Vertical speed is zeroed only when the blocked side matches the motion: a floor stops
		// falling, a ceiling stops rising.
		if (controller.collisionData.bottom && velocity.y < 0 || controller.collisionData.top && velocity.y > 0) {
			velocity.y = 0;
		}

		if (canMove) {
			var bounds = collider.bounds;
			Collider2D[] over = Physics2D.OverlapAreaAll (bounds.max, bounds.min, layerMask);
			if (over.Length > 0) {
				foreach (Collider2D collider in over) {
				}
			}
		}

		// On leaving ground, records the centre of the tile behind the mech: x 3.7 moving right
		// gives floor(3.2) + 0.5 = 3.5, and y 2.3 gives 2.5.
		if (prevOnBottom && !controller.collisionData.bottom) {
			Vector2 newPos = transform.position;

			newPos.x = Mathf.Floor(newPos.x - 0.5f * Mathf.Sign(velocity.x));
			newPos.y = Mathf.Floor(newPos.y);
			newPos.x += 0.5f;
			newPos.y += 0.5f;
			lastJumpPoint = newPos;
		}

		// A false-to-true change of bottom across this Move counts as landing.
		if (!prevOnBottom && controller.collisionData.bottom) {
			var land = FMODUnity.RuntimeManager.CreateInstance (LandEvent);
			land.start ();
			land.release ();
			Global.ShakeCamera (0.1f, 0.1f, 0.1f);
		}
    }
}
