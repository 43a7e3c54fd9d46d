/*
 * Turns a Bullet into a bouncing explosive. It replaces the bullet's death with an area explosion
 * and turns off the bullet's direct damage. Gravity and movement run through a TileController,
 * whose collision callback reflects the velocity and loses some energy on each bounce.
 */
using UnityEngine;
using FMODUnity;
using FMOD.Studio;

[RequireComponent(typeof(Bullet))]
public class Grenade : MonoBehaviour 
{
	public LayerMask layerMask;
    [EventRef] public string ExplodeEvent;
    [EventRef] public string WallHitEvent;

    public Vector2 gravity = new Vector2(0, -25);
    public Vector2 velocity;

    public float energyLoss = .1f;
    public float explodeRadius = 4;
	// Use this for initialization
	void Start () 
    {
        // Boom replaces the bullet's death handler, so the lifetime timer and wall or overlap hits
        // detonate the grenade.
        GetComponent<Bullet>().DeathEvent = new Bullet.OnDeath(Boom);
        GetComponent<Bullet>().disableDamage = true;
    }

    void OnEnable()
    {
        // Subscribing in OnEnable and unsubscribing in OnDisable keeps the bounce handler attached
        // only while the component is active.
        GetComponent<TileController>().OnCollision += OnTileCollision;
    }

    void OnDisable()
    {
        GetComponent<TileController>().OnCollision -= OnTileCollision;
    }

    void Boom()
    {
        Collider2D[] c = Physics2D.OverlapCircleAll(transform.position, explodeRadius, layerMask);

        foreach (Collider2D obj in c)
        {
            if (obj.gameObject.layer == LayerMask.NameToLayer("Enemy"))
            {
                ShieldGuy s = obj.gameObject.GetComponent<ShieldGuy>();
                // A ShieldGuy in range whose CheckForDamage returns false takes the damage alone,
                // and the grenade is destroyed without the explosion sound or effect.
                if (s != null && !s.CheckForDamage(gameObject))
                {
                    obj.gameObject.GetComponent<Health>().TakeDamage(GetComponent<Bullet>().damage, gameObject);
                    Destroy(gameObject);
                    return;
                }
            }
        }

        foreach(Collider2D obj in c)
        {
            if (obj.gameObject.layer == LayerMask.NameToLayer("Enemy") 
                && (obj.gameObject.GetComponent<Health>()))
            {
                obj.gameObject.GetComponent<Health>().TakeDamage(GetComponent<Bullet>().damage, gameObject);
            }
        }

        EventInstance instance = RuntimeManager.CreateInstance(ExplodeEvent);
        instance.start();
        instance.release();
        GameObject flash = Instantiate(Resources.Load("Prefabs/GenadeExplode"), transform.position, Quaternion.identity) as GameObject;
        // The effect is scaled to the blast diameter, so a radius of 4 multiplies its scale by 8.
        flash.transform.localScale *= explodeRadius * 2;
        Destroy(gameObject);
    }
	
	// Update is called once per frame
	void Update ()
	{
        

	    velocity += gravity * Time.smoothDeltaTime;

        TileController controller = GetComponent<TileController>();
        controller.Move(velocity * Time.smoothDeltaTime);
	}

    void OnTileCollision(Vector2 normal, TileInstance ti)
    {
        float d = Vector2.Dot(velocity.normalized, normal);
        // Ignores contacts where the grenade already moves along or away from the surface.
        if (d >= 0)
        {
            return;
        }

        // Reflects the velocity about the normal. Energy loss goes from energyLoss/4 at a grazing
        // hit to energyLoss head-on. For example, with (0,-10) hitting normal (0,1), d is -1,
        // giving (0,10) scaled by 0.9 to (0,9).
        Vector2 newV = velocity - 2 * Vector2.Dot(velocity, normal) * normal;
        velocity = newV * (1 - Mathf.Lerp(energyLoss/ 4, energyLoss, -d));

        // Side bounces make no sound. Other bounces play the hit sound only when the impact is
        // fairly direct (d below -.3).
        if(normal.x == 1 || normal.x == -1)
        {
            return;
        }
        
        if (d < -.3f)
        {
            EventInstance instance = RuntimeManager.CreateInstance(WallHitEvent);
            instance.start();
            instance.release();
        }
    }
}
