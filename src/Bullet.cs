/*
 * Moves a projectile each physics step, checks each frame for overlapping colliders and wall
 * tiles, and ends it through the DeathEvent delegate on a hit or when its lifetime runs out.
 * Overlaps with Enemy or Player layer objects that have Health deal damage, optionally once per
 * target, after snapping the bullet to the target's edge. Every hit raises OnBulletCollision so
 * other components can react. DeathEvent defaults to a flash, a hit sound and destruction, but
 * another component may replace it.
 */
using UnityEngine;
using System.Collections.Generic;
using Tiled2Unity;
using FMODUnity;
using FMOD.Studio;
using System.Linq;

public class Bullet : MonoBehaviour
{
    public delegate void CollisionAction(GameObject obj);
    public delegate void OnDeath();

    public WeaponBase weaponBase;

    public event CollisionAction OnBulletCollision;
    
    public Vector2 velocity = new Vector2(0, 0);

    public bool OnlyDealDamageOnce = true;
	public int damage = 1;

    public float lifeTime = .25f;
    public float flashScale = 1;
    public bool DisableWallCollision = false;
    public bool DisableDeathOnCollision = false;
    public bool DisableCollisionResolution = false;
    public LayerMask layerMask;
    public bool disableDamage = false;
    /// <summary>
    /// Targets already damaged. With OnlyDealDamageOnce set, a second overlap with one of these
    /// returns early, so it neither damages nor kills the bullet.
    /// </summary>
    private List<GameObject> hurtObject = new List<GameObject>();
    public OnDeath DeathEvent;
    
	private TiledMap map;
    [EventRef] public string HitEvent;

	void Start()
	{
        map = GameObject.FindGameObjectWithTag("Map").GetComponent<TiledMap>();

        // The default is only installed while DeathEvent is still null, so a handler assigned by
        // another component (Grenade sets one) survives whichever Start runs first.
        if (DeathEvent == null)
        {
            DeathEvent = new OnDeath(CallOnDeath);
        }
    }

    void CallOnDeath()
    {
		GameObject flash = Instantiate(Resources.Load("Prefabs/MuzzleFlash"), transform.position, Quaternion.identity) as GameObject;
		flash.transform.localScale *= flashScale;
        // An empty HitEvent skips only the sound; the flash is spawned either way.
        if (HitEvent != string.Empty)
        {
            EventInstance instance = RuntimeManager.CreateInstance(HitEvent);
            instance.start();
            instance.release();
        }
        Destroy(gameObject);
    }

    void Update()
    {
        Bounds b = GetComponent<CircleCollider2D>().bounds;

        Collider2D[] colliders = Physics2D.OverlapAreaAll(b.max, b.min, layerMask);
        foreach (Collider2D collider in colliders)
        {
            OnCollision(collider);
        }

        // Samples the tile at a point shifted horizontally by half of this frame's x travel,
        // signed by Vector3.left and by localScale.x.
        TileInstance ti = map.GetTileFromPoint(transform.position + Vector3.left * velocity.x * Time.deltaTime * transform.localScale.x * .5f);
        if (ti.isWall)
        {
            // The map object is passed as the collided object for wall hits. The bullet dies here
            // unless DisableWallCollision is set.
            if(OnBulletCollision != null)
            {
                OnBulletCollision(GameObject.FindGameObjectWithTag("Map"));
            }

            if (!DisableWallCollision)
            {
                DeathEvent();
            }
        }
    }

    void FixedUpdate()
    {
        Vector2 dp = velocity * Time.deltaTime;
        transform.position += new Vector3(dp.x, dp.y, 0);

        // Time.deltaTime inside FixedUpdate is the fixed step. With lifeTime .25 and a 0.02 step,
        // the bullet dies around the thirteenth step.
        lifeTime -= Time.deltaTime;
        if (lifeTime < 0 && DeathEvent != null)
        {
            DeathEvent();
        }
    }

	void OnCollision (Collider2D c) 
	{
        if (c.gameObject.layer == LayerMask.NameToLayer("Enemy")
            || c.gameObject.layer == LayerMask.NameToLayer("Player"))
        {
            if (!disableDamage && c.gameObject.GetComponent<Health>())
            {
                if(OnlyDealDamageOnce && hurtObject.Contains(c.gameObject))
                {
                    return;
                }

                if (!DisableCollisionResolution)
                {
                    CollisionInfo info = Physics.ResolveCollision(GetComponent<CircleCollider2D>(), c);
                    Vector2 size = c.bounds.size * 0.5f;

                    // Snaps the bullet to the target's side facing the incoming direction, using
                    // half the target's bounds size measured from its transform position. For
                    // example, velocity (5,0) gives velDir (1,0), so x becomes the target's x
                    // minus its half width.
                    Vector2 velDir = velocity.normalized;
                    if (velDir.x == 0)
                    {
                        transform.position = new Vector3(transform.position.x, c.transform.position.y - velDir.y * size.y);

                    }
                    else if (velDir.y== 0)
                    {
                        transform.position = new Vector3(c.transform.position.x - velDir.x * size.x, transform.position.y);
                    }
                    else
                    {
                        transform.position = c.transform.position - new Vector3(velDir.x * size.x, velDir.y * size.y);
                    }
                }

                if(OnlyDealDamageOnce)
                {
                    hurtObject.Add(c.gameObject);
                }

                if (OnBulletCollision != null)
                {
					OnBulletCollision(c.gameObject);
                }

				Health h;
				if ((h = c.gameObject.GetComponent<Health>()) != null)
				{
					h.TakeDamage(damage, gameObject);
				}
            }
        }
        else
        {
            if (OnBulletCollision != null)
            {
                OnBulletCollision(c.gameObject);
            }
        }

        // Reached for every overlap except an already-hurt target, so a non-damaging Enemy or
        // Player overlap still ends the bullet.
        if (!DisableDeathOnCollision && DeathEvent != null)
        {
            DeathEvent();
        }
	}
}
