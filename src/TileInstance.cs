using UnityEngine;
using Tiled2Unity;

/// <summary>
/// One cell of the map, as GetTileFromPoint returns it: its place, its centre and what its tile
/// type makes it.
/// </summary>
public struct TileInstance
{
    public int x;
    public int y;
    public Vector2 center;
    public bool isWall;
    public bool isSlope;
    public bool isInvSlope;
    public float slope_start;
    public float slope_end;
    public string OneWay;
    public TileType tileRef;
}
