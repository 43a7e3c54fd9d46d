using UnityEngine;

/// <summary>
/// The direction a hit from this object pushes what it hurts.
/// </summary>
public class Knockback : MonoBehaviour
{
    public Vector2 knockback;
}
