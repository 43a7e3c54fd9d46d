/*
 * Runs a two-part boss. The root object picks and plays attacks, while its first child, the mech,
 * holds the health that drives the boss bar. Start caches scene objects and launches ChooseMove,
 * which loops forever through SlamAttack, LaserAttack and LeapSlam, pausing between them for the
 * moveCooldown each attack leaves behind. Damage sent to the root's own Health is cancelled and
 * only plays a deflect sound. When Update sees the mech's health reach zero, it stops every
 * coroutine, and OnBossDeath calls StopEverything to tear down any running attack before the
 * explosion, fling and end-dialogue sequence.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
class Boss_01 : MonoBehaviour 
{
	GameObject camera;
	SpriteRenderer render;
	GameObject player;
	Tiled2Unity.TiledMap map;
	GameObject slugObj;
	/// <summary>
	/// Objects an attack spawns while it is still running. StopEverything destroys whatever is
	/// listed, so each attack removes its object from here before destroying it itself.
	/// </summary>
	List<GameObject> createdObjects = new List<GameObject>();

	public DialogueAsset endDialogue;

	[FMODUnity.EventRef]
	public string BulletDeflectEvent;
	[FMODUnity.EventRef]
	public string GoalEvent;
	[FMODUnity.EventRef]
	public string LaserSound;
	[FMODUnity.EventRef]
	public string LaserChargeSound;
	[FMODUnity.EventRef]
	public string StompSound;
	[FMODUnity.EventRef]
	public string WalkSound;
	[FMODUnity.EventRef]
	public string ExplosionSound;
	[FMODUnity.EventRef]
	public string DeathSound;

	/// <summary>
	/// Ground height captured at Start. Slams land on it, and once dead the boss is never allowed
	/// below it.
	/// </summary>
	float start_y;

	bool usingMove = false;
	int current_move = 0;
	/// <summary>
	/// Pause after each attack in ChooseMove. Every attack overwrites it when it finishes, so the
	/// gap before the next attack is set by the attack that just ran.
	/// </summary>
	float moveCooldown = 0.3f;

	/// <summary>
	/// Shared by LeapSlam's hops and the post-death fall in Update. StopEverything zeroes it so a
	/// death mid-leap does not carry the leap's speed into the fall.
	/// </summary>
	Vector2 velocity;

	TileController controller;

	public bool dead = false;
	public float deathVelX = 5.0f;
	public float deathVelY = 11f;
	public float deathGravity = 20f;
	public float deathWait = 1f;
	int dead_extra_bars = 0;
	public float deathRotateSpeed;
	public float explosionWait = 1f;
	public float explosionOffset = 0.1f;

	public void Start()
	{
		start_y = transform.position.y;
		camera = GameObject.FindGameObjectWithTag("MainCamera");
		player = GameObject.FindGameObjectWithTag("Player");
		render = GetComponent<SpriteRenderer>();
		controller = GetComponent<TileController>();
		map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
		slugObj = transform.Find("Boss1_Slug").gameObject;
		StartCoroutine(ChooseMove());
	}

	void OnEnable()
	{
		GetComponent<Health>().OnDamage += TakeDamage;
	}

	void OnDisable()
	{
		GetComponent<Health>().OnDamage -= TakeDamage;
	}

	public void TakeDamage (ref int damage, GameObject source)
	{
		// Writing 0 back through the ref cancels every hit on this object's Health. The boss is
		// only hurt through the mech's Health, which Update reads.
		damage = 0;
		var deflect = FMODUnity.RuntimeManager.CreateInstance(BulletDeflectEvent);
		deflect.start();
		deflect.release();
	}

	public void WalkEvent()
	{
		var walk = FMODUnity.RuntimeManager.CreateInstance(WalkSound);
		walk.start();
		walk.release();
		transform.FindChild("WalkSystem").GetComponent<ParticleSystem>().Emit(10);
	}

	void Update()
	{
		if(!dead)
		{
			GameObject mech = transform.GetChild(0).gameObject;
			GameObject boss_health = GameObject.Find("Boss_Health");
			var bar = boss_health.GetComponent<Bar>();
			// The bar's active count follows the mech's current health every frame.
			bar.barsActive = mech.GetComponent<Health>().CurrentHealth;
			if(mech.GetComponent<Health>().CurrentHealth <= 0) 
			{
				// StopAllCoroutines ends ChooseMove and any attack part-way through. Setting dead
				// makes this branch run once, so OnBossDeath is never restarted.
				StopAllCoroutines();
				StartCoroutine(OnBossDeath ());
				dead = true;
			}
		}
		else
		{
			// Once dead, gravity is added and the root moves through its TileController. The clamp
			// below keeps it from sinking under start_y, and touching the floor or ceiling cancels
			// vertical speed.
			velocity.y -= 11f;
			controller.Move(velocity*Time.deltaTime);
			if(transform.position.y < start_y)
				transform.position = new Vector3(transform.position.x,start_y);
			if((controller.collisionData.bottom && velocity.y<0)||(controller.collisionData.top && velocity.y > 0))
			{
				velocity.y = 0;
			}
		}
	}


	/// <summary>
	/// Undoes what an interrupted attack may have left behind: spawned objects, looping sounds and
	/// animator flags on both the root and the slug. It then removes the mech's TileController,
	/// BoxCollider2D and Sprite_FollowParent and moves the root to the Default layer.
	/// </summary>
	public void StopEverything()
	{
		GameObject mech = transform.GetChild(0).gameObject;
		foreach(GameObject obj in createdObjects)
		{
			Destroy(obj);
		}
		// laserSound is only non-null while the laser is firing, and chargeSound while it charges;
		// LaserAttack sets each back to null once it ends.
		if(laserSound != null)
		{
			laserSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}
		if(chargeSound != null)
		{
			chargeSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		}
		
		Animator anim = GetComponent<Animator>();
		anim.SetBool("Moving",false);
		anim.SetBool("Lasor",false);
		anim.SetBool("Jump",false);
		anim.SetBool("JumpStance",false);
		anim.SetBool("Fall",false);
		
		Animator slugAnim = slugObj.GetComponent<Animator>();
		slugAnim.SetBool("Running",false);
		slugAnim.SetBool("Roar",false);
		
		
		Destroy(mech.GetComponent<TileController>());
		gameObject.layer = LayerMask.NameToLayer("Default");
		Destroy(mech.GetComponent<BoxCollider2D>());
		Destroy(mech.GetComponent<Sprite_FollowParent>());
		velocity = new Vector2(0,0);
	}

	IEnumerator OnBossDeath()
	{
		GameObject mech = transform.GetChild(0).gameObject;
		StopEverything();

		GameObject cam = GameObject.Find("Main Camera");
		cam.GetComponent<FMODUnity.StudioEventEmitter>().Stop();

		mech.GetComponent<Animator>().SetBool("Dead", true);
		
		float time = 0.0f;
		// Every explosionOffset seconds, three explosions land within one unit of the mech at 0.4
		// to 1.5 times scale, along with a death sound. With the defaults of 1 and 0.1, that is
		// about ten rounds, or around thirty explosions.
		while(time < explosionWait)
		{
			for(int i = 0; i < 3; i++)
			{
				var pos = mech.transform.position;
				pos.x += Random.Range(-1f, 1f);
				pos.y += Random.Range(-1f, 1f);
				var gOb = Instantiate(Resources.Load("Prefabs/GenadeExplode"), pos, Quaternion.identity) as GameObject;
				gOb.transform.localScale *= Random.Range(0.4f,1.5f);
			}

			var death = FMODUnity.RuntimeManager.CreateInstance(DeathSound);
			death.start();
			death.release();

			time += explosionOffset;
			yield return new WaitForSeconds(explosionOffset);
		}

		var gObj = Instantiate(Resources.Load("Prefabs/GenadeExplode"), mech.transform.position, Quaternion.identity) as GameObject;
		gObj.transform.localScale *= 4.0f;
		var deathEnd = FMODUnity.RuntimeManager.CreateInstance(ExplosionSound);
		deathEnd.start();
		deathEnd.release();

		mech.GetComponent<Animator>().SetBool("Spin", true);
		mech.GetComponent<SpriteRenderer>().sortingLayerName = "Player";
		mech.GetComponent<SpriteRenderer>().sortingOrder = 20;
		
		float velocityXSmoothing = 0.0f;
		int faceSide = -1;
		// faceSide points away from the player: a boss to the right of the player flies further
		// right and spins the same way at deathRotateSpeed degrees per second.
		if(transform.position.x > player.transform.position.x)
		{
			faceSide = 1;
		}
		
		time = 0.0f;
		float slime_velX = 0.0f;
		float slime_velY = deathVelY;
		// Horizontal speed eases toward faceSide times deathVelX over about 0.1s, while vertical
		// speed starts at deathVelY and loses deathGravity each second. With the defaults of 11
		// and 20, the mech rises for 0.55s, and at the 1s deathWait it is still about one unit
		// above where it started.
		while(time < deathWait)
		{	
			slime_velX = Mathf.SmoothDamp(slime_velX,faceSide*deathVelX, ref velocityXSmoothing, .1f);
			slime_velY -= deathGravity * Time.deltaTime;
			mech.transform.position += new Vector3(slime_velX,slime_velY,0) * Time.deltaTime;
			mech.transform.rotation *= Quaternion.Euler(0,0,faceSide * deathRotateSpeed * Time.deltaTime);
			time += Time.deltaTime;
			yield return null;
		}
		Destroy(mech);

		// Freezes the player before the one-second pause and end dialogue. The session's
		// ExitCutscene flag is set last.
		GameObject.Find("Player").GetComponent<Player>().canMove = false;
		yield return new WaitForSeconds(1.0f);
		GameObject textBox = GameObject.Find ("TextBox");
		textBox.GetComponent<DialogueBox>().dialogue = endDialogue;
		textBox.GetComponent<DialogueBox>().enabled = true;
		
		Singleton<SessionData>.Instance.SetInt ("ExitCutscene", 1);
	}
	
	IEnumerator ChooseMove()
	{
		while(true)
		{		
			// Rerolls until the pick differs from the previous one, so the same attack never runs
			// twice in a row. Random.Range's int maximum is exclusive, which gives 1 to 3.
			// last_attack starts at 2, so the first attack is a slam or a leap.
			int attack = last_attack;
			while(attack == last_attack)
			{
				attack = Random.Range(1,4);
			}
			last_attack = attack;
			
			if(attack == 1)
			{
				// Yielding the attack's enumerator runs it to completion before the cooldown wait
				// below.
				yield return SlamAttack();
			}

			if(attack == 2)
			{
				yield return LaserAttack();
			}

			if(attack == 3)
			{
				yield return LeapSlam();
			}
			yield return new WaitForSeconds(moveCooldown);
		}
	}
	
	public float chargeVelocity = 13;
	
	int last_attack = 2;
	IEnumerator SlamAttack()
	{
		
		Animator anim = GetComponent<Animator>();
		
		Animator slugAnim = slugObj.GetComponent<Animator>();
	
		// The charge heads toward the camera's side: a boss left of the camera's x charges right
		// with slamSide 1.
		int slamSide = 1;
		if(transform.position.x > camera.transform.position.x)
			slamSide = -1;
		render.flipX = slamSide != 1;

		Vector2 start = transform.position;
		// Half-second wind-up hop whose height follows sin(pπ), peaking at 0.25 mid-way and
		// returning to zero, while drifting 0.1 in +x.
		yield return Util.OverTime(0.5f, (float p)=>{
			var height = Mathf.Sin(p * Mathf.PI);
			var next = start + new Vector2(p * 0.1f, height * 0.25f);
			transform.position = next;
		});

		float chargeInitialTime = 0.5f;
		float currentTime = 0.0f;
		bool charging = true;
		
		anim.SetBool("Moving",true);
		
		TileInstance? nextTile = null;
		// The charge moves the transform directly rather than through the TileController. It stops
		// when the tile 0.8 scale-widths ahead is a wall; with a scale of 2, the probe sits 1.6
		// units in front.
		while(charging)
		{
			// This local shadows the velocity field, which the slam leaves untouched; speed eases
			// up over the first 0.5s and then holds at chargeVelocity.
			float velocity = chargeVelocity;
			if(currentTime <= chargeInitialTime)
			{
				float p = currentTime / chargeInitialTime;
				velocity *= Easings.inCubic(p, 0, 1, 1);
				currentTime += Time.deltaTime;
			}
			else
			{
				slugAnim.SetBool ("Running",true);
			}
			
			Vector2 pos = transform.position;
			pos.x += velocity * slamSide * Time.deltaTime;
			transform.position = pos;
			nextTile = map.GetTileFromPoint(transform.position + new Vector3(slamSide,0,0)*transform.localScale.x*0.8f);
			
			if(nextTile.Value.isWall)
				charging = false;
			yield return null;
		}

		anim.SetBool ("Moving",false);
		slugAnim.SetBool ("Running",false);
		
		Global.ShakeCamera(0.1f,0.1f,0.35f);

		var stomp = FMODUnity.RuntimeManager.CreateInstance(StompSound);
		stomp.start();
		stomp.release();

		// Spawns one unit back from the wall tile's centre, then moves to start_y minus twice the
		// boss scale. A rotation of 90 or -90 turns the base (0,16) into (-16,0) or (16,0), so the
		// wave always runs away from the wall it hit; after a rightward charge, it travels left.
		GameObject shockwave = Instantiate(Resources.Load("Prefabs/BossShockwave"), nextTile.Value.center+new Vector2(-slamSide,0), Quaternion.Euler(0,0,-90)) as GameObject;
		if(slamSide==1)
		{
			shockwave.GetComponent<SpriteRenderer>().flipX = false;
			shockwave.transform.rotation = Quaternion.Euler(0,0,90);
		}
		shockwave.transform.position = new Vector3(shockwave.transform.position.x,start_y - transform.localScale.x*2);
		var bullet = shockwave.GetComponent<Bullet>();
		bullet.velocity = shockwave.transform.rotation * new Vector2(0,16);
		bullet.lifeTime = 5;

		start = transform.position;
		// Recoil hop: slides 0.25 back from the wall while arcing up to 0.5.
		yield return Util.OverTime(0.3f, (float p)=>{
			float height = Mathf.Sin(p * Mathf.PI);
			float slide = Mathf.Sin(p * Mathf.PI * 0.5f);
			Vector2 next = start + new Vector2(slamSide * -1 * 0.25f * slide, height * 0.5f);
			transform.position = next;
		});

		yield return new WaitForSeconds(1);

		usingMove = false;
		moveCooldown = 0.5f;
	}

	public float laser_displacement_x = 1;
	public float laser_displacement_y = 1;
	public float LaserChargeTime = 1.0f;
	
	FMOD.Studio.EventInstance laserSound;
	FMOD.Studio.EventInstance chargeSound;
	
	
	IEnumerator LaserAttack()
	{
		Animator mechAnim = GetComponent<Animator>();
		Animator slugAnim = slugObj.GetComponent<Animator>();
		
		// Height scale the beam grows to and ripples around.
		int laser_size = 10;
		int faceSide = 1;
		if(transform.position.x > camera.transform.position.x)
		{
			faceSide = -1;
		}
		render.flipX = faceSide != 1;
		mechAnim.SetBool("Lasor",true);
		
		// The whole offset is multiplied by faceSide, so x flips with facing while y, multiplied
		// by faceSide twice, stays laser_displacement_y. For example, facing left with
		// displacement 1 and scale 2, the ball sits 2 left and 1 up.
		GameObject chargeBall = Instantiate (Resources.Load("Prefabs/ChargeBall"), transform.position + new Vector3(laser_displacement_x + transform.localScale.x/2.0f, laser_displacement_y * faceSide,0)*faceSide, Quaternion.identity) as GameObject;
		// Parenting keeps the ball on the boss, and listing it lets StopEverything remove it if
		// the boss dies during the charge.
		chargeBall.transform.parent = transform;
		createdObjects.Add (chargeBall);
		var anim = chargeBall.GetComponent<Animator>();

		chargeSound = Global.PlayLoopingSound(LaserChargeSound);
		Global.ShakeCamera(0.05f, 0.05f, LaserChargeTime);
		// Over the charge, the ball grows from scale 0 toward 5 and its animation speeds up from
		// 0.5 toward 1.5 along an out-cubic curve.
		yield return Util.OverTime(LaserChargeTime, (float p) => {
			float s = Easings.outCubic(p, 0, 1, 1);
			anim.speed = 0.5f + (s * 1);
			float scale = s * 5f;
			chargeBall.transform.localScale = new Vector3(scale, scale, 1);
		});
		slugAnim.SetBool("Roar",true);
		
		yield return new WaitForSeconds(0.8f);

		chargeSound.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
		chargeSound.release();
		chargeSound = null;
		
		createdObjects.Remove(chargeBall);
		Destroy (chargeBall);
		yield return new WaitForSeconds(0.05f);
		
		Vector2 pos = transform.position;
		// Casts up to 100 units along the facing; the beam length is the distance to the hit point
		// plus 2.
		RoomRay ray = map.ShootRay(transform.position, new Vector2(faceSide,0), 100);
		float distance = (ray.point-pos).magnitude + 2;
		
		GameObject laser = Instantiate (Resources.Load("Prefabs/EnemyLaser"), transform.position + new Vector3(distance/2.0f + laser_displacement_x*faceSide - 1*faceSide,laser_displacement_y * faceSide,0)*faceSide, Quaternion.identity) as GameObject;
		laser.transform.localScale = new Vector3(0,0);
		createdObjects.Add (laser);

		laserSound = Global.PlayLoopingSound(LaserSound);
		laserSound.start();
		
		Knockback knockback = laser.GetComponent<Knockback>();
		knockback.knockback = new Vector2(faceSide,0);
		
		Vector3 start = transform.position;
		float laser_shoot_time = 1.7f;
		
		if(!render.flipX)
			transform.FindChild("LaserSystem").GetComponent<ParticleSystem>().transform.localRotation = Quaternion.Euler(0,0,90);
		else
			transform.FindChild("LaserSystem").GetComponent<ParticleSystem>().transform.localRotation = Quaternion.Euler(0,0,-90);
		// Impact particles sit 0.25 short of the hit point at the beam's height, rotated 90 or -90
		// to match the facing.
		transform.FindChild("LaserSystem").position = new Vector2(ray.point.x - faceSide*0.25f,laser.transform.position.y);
		
		Global.ShakeCamera(0.1f, 0.0f, laser_shoot_time);
		// For 1.7s, the width eases over 0.3s and then settles on int(distance×2 −
		// laser_displacement_x); a distance of 8 with displacement 1 gives 15. The height eases up
		// to laser_size in 0.5s, then ripples by ±0.2 through ten cosine cycles over the remaining
		// 1.2s. Meanwhile the boss slides 0.1 back from its facing.
		yield return Util.OverTime(laser_shoot_time, (float p, float currentTime) => 
		                           {	
			float widen_time = 0.3f;
			float scaleX = 0;
			if(currentTime < widen_time)
			{
				float q = Easings.outBack(currentTime /widen_time, 0, 1, 1, 1.70158f);
				scaleX = (int)(distance*2-laser_displacement_x*q);
			}
			else
			{
				scaleX = (int)(distance*2-laser_displacement_x);
			}
			
			float increase_time = 0.5f;
			if(currentTime < increase_time)
			{
				float t = Easings.outBack(currentTime/increase_time, 0, 1, 1, 1.70158f);
				laser.transform.localScale = new Vector3(scaleX, laser_size * t, 1);
			}
			else
			{
				float q = (currentTime - increase_time)/(laser_shoot_time-increase_time);
				float r = Mathf.Cos (q*Mathf.PI*2*10);
				laser.transform.localScale = new Vector3(scaleX, laser_size + r*0.2f, 1);
			}
			
			transform.position = start - new Vector3(0.1f*faceSide*p,0,0);
			
			// For either facing, the x offset works out to distance/2 + laser_displacement_x − 0.5
			// toward the facing side, and y to laser_displacement_y, so the beam stays on the
			// recoiling boss.
			laser.transform.position = transform.position + new Vector3(distance/2.0f + laser_displacement_x - 0.5f*faceSide + (faceSide == -1 ? -1 : 0),laser_displacement_y * faceSide,0)*faceSide;
		});

		// Sets the event's EndFire parameter instead of stopping it, then releases the instance,
		// which FMOD frees once it has stopped.
		laserSound.setParameterValue("EndFire", 1.0f);
		laserSound.release();
		laserSound = null;

		// Collapses the beam's height to zero over 0.3s while keeping its width.
		yield return Util.OverTime(0.3f, (float p, float currentTime)=>{
			float dp = Easings.inExpo(p, 0, 1, 1);
			laser.transform.localScale = new Vector3(laser.transform.localScale.x, laser_size*(1.0f-dp), 1);
		});
		
		mechAnim.SetBool("Lasor",false);
		slugAnim.SetBool("Roar",false);
		
		transform.FindChild("LaserSystem").GetComponent<ParticleSystem>().Stop();
		createdObjects.Remove(laser);
		Destroy (laser);
		
		usingMove = false;
		moveCooldown = 2;
	}
	
	// Leap Attack variables
	public float slam_jump_vel = 1.0f;
	public float slam_gravity = 1.0f;
	public float slam_wait = 0.1f;
	public float slam_move_vel = 3.0f;
	public int slam_number = 3;
	public float slam_wait_after_land = 0.6f;
	/// <summary>
	/// Hops slam_number times toward the camera's side. Each hop rises from slam_jump_vel under
	/// slam_gravity for slam_wait seconds through the TileController, then drops to start_y in 0.4s
	/// and lands with a stomp, dust and camera shake.
	/// </summary>
	IEnumerator LeapSlam()
	{
		Animator mechAnim = GetComponent<Animator>();
		Animator slugAnim = slugObj.GetComponent<Animator>();
		
		float velocityXSmoothing = 0f;
		int faceSide = 1;
		if(transform.position.x > camera.transform.position.x)
		{
			faceSide = -1;
		}
		render.flipX = faceSide != 1;
		mechAnim.SetBool("JumpStance",true);
		slugAnim.SetBool("Roar",true);
		
		yield return new WaitForSeconds(0.2f);
		
		for(int i = 0; i < slam_number; i++)
		{
			yield return new WaitForSeconds(slam_wait_after_land);
			
			velocity.y = slam_jump_vel;
			mechAnim.SetBool ("Jump",true);
			slugAnim.SetBool ("Roar",false);
			float time = 0.0f;
			while(time < slam_wait)
			{
				// velocity.x and its smoothing are not reset between hops, so each later hop
				// starts at the horizontal speed the previous one reached.
				velocity.x = Mathf.SmoothDamp(velocity.x,faceSide*slam_move_vel, ref velocityXSmoothing, .1f);
				velocity.y -= slam_gravity * Time.deltaTime;
				time += Time.deltaTime;
				
				controller.Move (velocity * Time.deltaTime);

				yield return null;
			}
			mechAnim.SetBool ("Jump",false);
			mechAnim.SetBool ("Fall",true);
			slugAnim.SetBool ("Fall",true);
			
			Vector2 start = transform.position;
			yield return Util.OverTime(0.4f, (float p)=>{
				float height = Easings.inBack(p, 0, 1, 1, 1.70158f);
				height = Mathf.Clamp (height, 0.0f, 1.0f);
				// The clamp keeps any part of the inBack curve outside 0..1 from lifting the boss
				// above the hop's top or pushing it below start_y. The set after the loop snaps it
				// exactly onto start_y.
				transform.position = start - new Vector2(0,(start.y - start_y) * height);
				controller.Move(new Vector2(0, 0.1f));
			});
			transform.position = new Vector3(transform.position.x,start_y,0);

			var stomp = FMODUnity.RuntimeManager.CreateInstance(StompSound);
			stomp.start();
			stomp.release();
			
			transform.FindChild("GroundSystem").GetComponent<ParticleSystem>().Emit(30);
			Global.ShakeCamera(0.2f,0.2f, 0.35f);
			
			mechAnim.SetBool("Fall",false);
			slugAnim.SetBool ("Fall",false);		
		}
		mechAnim.SetBool("JumpStance",false);
		usingMove = false;
		moveCooldown = 1;
	}
}
