/*
 * A plain value holding a contact normal, a penetration depth and a contact point.
 */
using UnityEngine;

public struct CollisionInfo
{
    public Vector2 normal;
    public float penetration;
    public Vector2 contactPoint;
}
