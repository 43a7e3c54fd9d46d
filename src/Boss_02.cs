/*
 * Runs a boss that fires bullet patterns and can only be hurt while swooped down. ChoosePattern
 * loops forever, running one of three randomly picked patterns, waiting PatternWaitTime, and after
 * every third pattern running SwoopDown. SwoopDown drops the boss nine units, opens canBeHit and
 * waits. TakeDamage lets exactly one point of damage through and clears the flag, which releases
 * SwoopDown to rise again. Update starts the level-end coroutine once health reaches zero.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
class Boss_02 : MonoBehaviour 
{
	GameObject camera;
	SpriteRenderer render;
	GameObject player;
	Tiled2Unity.TiledMap map;
	GameObject slugObj;

	float start_y;

	bool dead = false;
	bool canBeHit = false;
	List<GameObject> createdObjects = new List<GameObject>();

	public float PatternWaitTime = 2;
	public float Pattern1FireTime = 0.1f;
	public float Pattern1AngleIncrement = 30;
	public float Pattern2WaitTime = 0.5f;
	public float Pattern2BulletAngleIncrement = 50;
	public float Pattern3NumBullets = 20;
	public float Pattern3NumShots = 5;
	public float Pattern3SpreadSpeed = 4;
	public float Pattern3WaitTime = 0.25f;
	public float Pattern3FireTime = 0.1f;

	TileController controller;

	public void Start()
	{
		start_y = transform.position.y;
		camera = GameObject.FindGameObjectWithTag("MainCamera");
		player = GameObject.FindGameObjectWithTag("Player");
		render = GetComponent<SpriteRenderer>();
		controller = GetComponent<TileController>();
		map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
		StartCoroutine(ChoosePattern());
	}

	void OnEnable()
	{
		GetComponent<Health>().OnDamage += TakeDamage;
	}

	void OnDisable()
	{
		GetComponent<Health>().OnDamage -= TakeDamage;
	}

	IEnumerator OnDeath()
	{
		yield return Global.OnLevelEnd("FirstPlayable");
	}

	public void TakeDamage (ref int damage, GameObject source)
	{
		if(canBeHit)
		{
			damage = 1;
			canBeHit = false;
		}
		else
		{
			// Outside a swoop, every hit is cancelled.
			damage = 0;
		}
	}

	void Update()
	{
		// The dead flag makes OnDeath start once; stopping coroutines first ends any pattern or
		// swoop in progress.
		if(!dead && GetComponent<Health>().CurrentHealth <= 0)
		{
			StopAllCoroutines();
			StartCoroutine(OnDeath());
			dead = true;
		}
	}
	
	/// <summary>
	/// Spawns at the boss and rotates the object so its local x axis points along direction; for
	/// example, (0,-1) gives an atan2 angle of −90°.
	/// </summary>
	protected GameObject CreateBullet(string prefab, Vector2 direction)
	{
		var bullet = Instantiate(Resources.Load(prefab), transform.position, Quaternion.identity) as GameObject;
		var angle = Mathf.Atan2(direction.y, direction.x);
		angle *= Mathf.Rad2Deg;
		bullet.transform.rotation = Quaternion.Euler (0,0,angle);
		return bullet;
	}

	public GameObject ShootBullet(string Prefab, float speed, Vector2 direction)
	{
		var bullet = CreateBullet("Prefabs/" + Prefab, direction);
		bullet.GetComponent<Bullet>().velocity = direction * speed;
		bullet.GetComponent<Bullet>().lifeTime = 1000;
		// Lowers the bullet by half the boss's y scale so shots leave from below its centre.
		bullet.transform.position += new Vector3(0,-transform.localScale.y/2.0f,0);
		
		var flash = CreateBullet("Prefabs/MuzzleFlash", direction);
		flash.GetComponent<SpriteRenderer>().sortingOrder = GetComponent<SpriteRenderer>().sortingOrder + 1;
		flash.transform.position = bullet.transform.position;
		flash.transform.localScale *= bullet.GetComponent<Bullet>().flashScale;
		// The flash is drawn one sorting order above the boss and parented to it so it moves with
		// the boss.
		flash.transform.parent = transform;
		return bullet;
	}

	public IEnumerator ChoosePattern()
	{
		int numShots = 0;
		int num_patterns = 3;
		while(true)
		{
			// Random.Range's int maximum is exclusive, so this picks 1 to 3, and the same pattern
			// can come up twice in a row.
			int rand = Random.Range(1, num_patterns + 1);
			switch(rand)
			{
				case 1:
					yield return BulletPattern_01();
					break;
				case 2:
					yield return BulletPattern_02();
					break;
				case 3:
					yield return BulletPattern_03();
					break;
			}

			yield return new WaitForSeconds(PatternWaitTime);
			numShots++;
			if(numShots == 3)
			{
				yield return SwoopDown();
				numShots = 0;
			}
		}
	}

	IEnumerator SwoopDown()
	{
		Vector2 start = transform.position;
		yield return Util.OverTime(0.5f, (float p)=>{
			float height = Easings.inBack(p, 0, 1, 1, 1.70158f);
			transform.position = start + new Vector2(0,-9) * height;
		});
		canBeHit = true;
		while(canBeHit)
		{
			yield return null;
		}

		start = transform.position;
		yield return Util.OverTime(0.5f, (float p)=>{
			float height = Easings.inBack(p, 0, 1, 1, 1.70158f);
			transform.position = start + new Vector2(0,9) * height;
		});
	}

	IEnumerator BulletPattern_01 ()
	{
		float angle = 0.0f;
		// With the default 30° step, angles 0 through 180 fire one at a time, seven shots in all.
		// The direction (cos, −sin) maps 0 to right, 90 to straight down and 180 to left, sweeping
		// the lower half.
		while (angle < 180f+Pattern1AngleIncrement)
		{
			var angleRad = Mathf.Deg2Rad * angle;
			ShootBullet ("BossBullet", 4, new Vector2(Mathf.Cos(angleRad),-Mathf.Sin(angleRad)));
			yield return new WaitForSeconds(Pattern1FireTime);
			angle += Pattern1AngleIncrement;
		}
	}

	IEnumerator BulletPattern_02 ()
	{
		for(int j = 0; j < 3; j++)
		{
			// Even angles
			float angle = -Pattern2BulletAngleIncrement/2.0f;
			// With the default 50° step, the first volley fires at −25, 25, 75, 125 and 175 and
			// the second at 0, 50, 100, 150 and 200, so the two fans interleave.
			while (angle < 180f)
			{
				var angleRad = Mathf.Deg2Rad * angle;
				ShootBullet ("BossBullet", 4, new Vector2(Mathf.Cos(angleRad),-Mathf.Sin(angleRad)));
				angle += Pattern2BulletAngleIncrement;
			}
			yield return new WaitForSeconds(Pattern2WaitTime);
			// Odd angles
			angle = 0.0f;
			while (angle < 180f+Pattern2BulletAngleIncrement)
			{
				var angleRad = Mathf.Deg2Rad * angle;
				ShootBullet ("BossBullet", 4, new Vector2(Mathf.Cos(angleRad),-Mathf.Sin(angleRad)));
				angle += Pattern2BulletAngleIncrement;
			}
			yield return new WaitForSeconds(Pattern2WaitTime);
		}
	}

	IEnumerator BulletPattern_03()
	{
		// The default of 20 bullets gives an 18° ring.
		float angleDelta = 360/Pattern3NumBullets;
		
		List<GameObject> bullets = new List<GameObject>();

		for(int j = 0; j < Pattern3NumShots; j++)
		{
			var playerPos = (Vector2)player.transform.position;
			float angle = 0.0f;
			while (angle < 360f)
			{
				var angleRad = Mathf.Deg2Rad * angle;
				var bullet = ShootBullet ("BossBulletRound", Pattern3SpreadSpeed, new Vector2(Mathf.Cos(angleRad),-Mathf.Sin(angleRad)));
				bullets.Add(bullet);
				angle += angleDelta;
			}

			// Each ring spreads for 2/speed seconds, so bullets stop about two units out whatever
			// the speed.
			yield return new WaitForSeconds(2 / Pattern3SpreadSpeed);
			// A bullet that already hit a wall or the player is gone and is skipped.
			foreach(GameObject b in bullets)
			{
				if(b == null) continue;
				b.GetComponent<Bullet>().velocity = new Vector2(0,0);
			}

			yield return new WaitForSeconds (Pattern3WaitTime);
			// The halted ring then converges at speed 10 on a point three quarters of the way from
			// just below the boss to where the player stood when the ring was fired.
			Vector2 startPos = new Vector2(transform.position.x,transform.position.y - transform.localScale.y/2.0f);

			Vector2 endPos = startPos + (playerPos - startPos) * 0.75f;
			
			Debug.DrawLine(startPos, endPos);
			foreach(GameObject b in bullets)
			{
				if(b == null) continue;
				var bPos = (Vector2)b.transform.position;
				b.GetComponent<Bullet>().velocity = (endPos-bPos).normalized*10;

			}
			yield return new WaitForSeconds (Pattern3FireTime);

			// Clearing the list means the next volley steers only its own bullets.
			bullets.Clear();
		}
	}
}
