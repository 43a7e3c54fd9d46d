using UnityEngine;

/// <summary>
/// On the mech's punch, beside its Bullet: the punch flies at launchVelocity, and a charge shot
/// that it touches is sent back at whatever the punch hurts.
/// </summary>
[RequireComponent(typeof(Bullet))]
public class ReflectChargeShot : MonoBehaviour
{
    public Vector2 launchVelocity;

    void Start()
    {
        GetComponent<Bullet>().velocity = launchVelocity;
    }

    void Update()
    {
        Bullet punch = GetComponent<Bullet>();
        Bounds bounds = GetComponent<Collider2D>().bounds;
        foreach (Collider2D collider in Physics2D.OverlapAreaAll(bounds.max, bounds.min))
        {
            // A shot already sent back hurts what the punch hurts, so it is not turned again.
            Bullet shot = collider.GetComponent<Bullet>();
            if (shot != null && shot.layerMask != punch.layerMask)
            {
                shot.velocity = -shot.velocity;
                shot.layerMask = punch.layerMask;
            }
        }
    }
}
