/*
 * Holds one frame of collision results for a mover: which sides touch, which wall-jump sides
 * apply, its facing, slope contact and the tile below.
 */
using UnityEngine;
using Tiled2Unity;
public struct CollisionData
{
    public bool top;
    public bool bottom;
    public bool left;
    public bool right;
    public bool rightWallJump;
    public bool leftWallJump;
    public int faceDir;
    public bool onSlope;
    public TileInstance bottomTile;

    public void Reset()
    {
        top = false;
        bottom = false;
        left = false;
        right = false;
        onSlope = false;
        leftWallJump = false;
        rightWallJump = false;
        bottomTile = default(TileInstance);
        // faceDir goes back to 1, not zero.
        faceDir = 1;
    }
};
