using UnityEngine;

/// <summary>
/// What CameraController reads from the body it follows.
/// </summary>
public interface PlayerCamera
{
    int RightFacing { get; }
    int UpFacing { get; }
    Vector2 Velocity { get; }
    bool OnGround { get; }
    bool OnWall { get; }
    TileInstance GroundTile { get; }
    GameObject GameObject { get; }
}
