using UnityEngine;

/// <summary>
/// Where a ray shot through the map stopped: the first wall it met, or its end.
/// </summary>
public class RoomRay
{
    public Vector2 point;
}
