/*
 * Damages every Health holder on the Enemy or Player layer whose collider overlaps this object's
 * Collider2D bounds within layerMask, at most once per damageInterval seconds.
 */
using UnityEngine;

public class ColliderDamage : MonoBehaviour {

	public int damage = 1;
    public LayerMask layerMask;
    public bool disableDamage;
    public float damageInterval;
    private float damageTimer;

    public delegate void OnDeath();
    public OnDeath DeathEvent;
	// Use this for initialization
	void Start () 
    {
        
    }
	
	// Update is called once per frame
	void Update ()
    {
        damageTimer += Time.deltaTime;
        // With a damageInterval of 0 or less, the check runs every frame.
        if (damageTimer >= damageInterval)
        {
            damageTimer = 0;

            Bounds bounds = GetComponent<Collider2D>().bounds;

            Collider2D[] collisionArray;
            collisionArray = Physics2D.OverlapAreaAll(bounds.max, bounds.min, layerMask);

            foreach (Collider2D col in collisionArray)
            {
                if (col.gameObject.layer == LayerMask.NameToLayer("Enemy") || col.gameObject.layer == LayerMask.NameToLayer("Player"))
                {
                    if (!disableDamage && col.gameObject.GetComponent<Health>())
                    {
                        col.gameObject.GetComponent<Health>().TakeDamage(damage, gameObject);
                    }
                }

                // DeathEvent is raised once for each overlapping collider found, whatever its
                // layer and even when damage is disabled.
                if (DeathEvent != null)
                {
                    DeathEvent();
                }
            }
        }
    }
}
