using UnityEngine;

/// <summary>
/// On the mech's punch, beside its Bullet: the punch flies at launchVelocity, and a charge shot
/// that it touches is sent back at whatever the punch hurts.
/// </summary>
[RequireComponent(typeof(Bullet))]
public class ReflectChargeShot : MonoBehaviour
{
    public Vector2 launchVelocity;

    void Update()
    {
        Bullet punch = GetComponent<Bullet>();
        punch.velocity = launchVelocity;

        Bounds bounds = GetComponent<Collider2D>().bounds;
        foreach (Collider2D collider in Physics2D.OverlapAreaAll(bounds.max, bounds.min))
        {
            Bullet shot = collider.GetComponent<Bullet>();
            if (shot != null && shot != punch && shot.layerMask != punch.layerMask)
            {
                shot.velocity = -shot.velocity;
                shot.layerMask = punch.layerMask;
            }
        }
    }
}
