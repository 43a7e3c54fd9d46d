/*
 * Holds the four corner points of a box as a plain value.
 */
using UnityEngine;

public struct RayCastOrigins
{
    public Vector2 topLeft;
    public Vector2 topRight;
    public Vector2 bottomLeft;
    public Vector2 bottomRight;
}
