/*
 * Places eight probe points around a Collider2D at its next position and finds the map tiles under
 * them and in the cells between them. CalculatePoints must run first, because it fills point_list,
 * which CalcCollisionsY and CalcCollisionsX read when they rebuild tile_list. After either call,
 * the first four entries of tile_list are corner tiles in tileIndex order, and FillRemainingTiles
 * appends the other cells of the rectangle those corners span. Draw marks the points and the tile
 * centres for debugging.
 */
using System.Collections.Generic;
using UnityEngine;
using Tiled2Unity;

class CollisionPoints
{
    /// <summary>
    /// Stored in pointIndex order: BL..TR are the bottom and top probes, pulled in from the
    /// corners, and LB..RT are the side probes, pulled in from the top and bottom.
    /// </summary>
    public Vector2[] point_list = new Vector2[8];
    /// <summary>
    /// Empty until a CalcCollisions call, so the tile_ properties throw an out-of-range exception
    /// before then.
    /// </summary>
    public List<TileInstance> tile_list = new List<TileInstance>();

    /// <summary>
    /// In BL..TR the first letter names the bottom or top edge; in LB..RT it names the left or
    /// right edge.
    /// </summary>
    private enum pointIndex : uint { BL = 0, BR = 1, TL = 2, TR = 3, LB = 4, LT = 5, RB = 6, RT = 7};
    private enum tileIndex : uint { BL = 0, BR = 1, TL = 2, TR = 3};

    public Vector2 point_bottomLeft
    {
        get { return point_list[(uint)pointIndex.BL]; }
        set { point_list[(uint)pointIndex.BL] = value; }
    }
    public Vector2 point_bottomRight
    {
        get { return point_list[(uint)pointIndex.BR]; }
        set { point_list[(uint)pointIndex.BR] = value; }
    }
    public Vector2 point_topLeft
    {
        get { return point_list[(uint)pointIndex.TL]; }
        set { point_list[(uint)pointIndex.TL] = value; }
    }
    public Vector2 point_topRight
    {
        get { return point_list[(uint)pointIndex.TR]; }
        set { point_list[(uint)pointIndex.TR] = value; }
    }

    public Vector2 point_leftBottom
    {
        get { return point_list[(uint)pointIndex.LB]; }
        set { point_list[(uint)pointIndex.LB] = value; }
    }
    public Vector2 point_leftTop
    {
        get { return point_list[(uint)pointIndex.LT]; }
        set { point_list[(uint)pointIndex.LT] = value; }
    }
    public Vector2 point_rightBottom
    {
        get { return point_list[(uint)pointIndex.RB]; }
        set { point_list[(uint)pointIndex.RB] = value; }
    }
    public Vector2 point_rightTop
    {
        get { return point_list[(uint)pointIndex.RT]; }
        set { point_list[(uint)pointIndex.RT] = value; }
    }

    /// <summary>
    /// tile_bottom shares slot BL with tile_bottomLeft, and tile_top shares slot TL with
    /// tile_topLeft, so writing one also changes the other.
    /// </summary>
    public TileInstance tile_bottom
    {
        get { return tile_list[(int)tileIndex.BL]; }
        set { tile_list[(int)tileIndex.BL] = value; }
    }
    public TileInstance tile_top
    {
        get { return tile_list[(int)tileIndex.TL]; }
        set { tile_list[(int)tileIndex.TL] = value; }
    }
    public TileInstance tile_bottomLeft
    {
        get { return tile_list[(int)tileIndex.BL]; }
        set { tile_list[(int)tileIndex.BL] = value; }
    }
    public TileInstance tile_bottomRight
    {
        get { return tile_list[(int)tileIndex.BR]; }
        set { tile_list[(int)tileIndex.BR] = value; }
    }
    public TileInstance tile_topLeft
    {
        get { return tile_list[(int)tileIndex.TL]; }
        set { tile_list[(int)tileIndex.TL] = value; }
    }
    public TileInstance tile_topRight
    {
        get { return tile_list[(int)tileIndex.TR]; }
        set { tile_list[(int)tileIndex.TR] = value; }
    }

    /// <summary>
    /// The probe centre is position plus velocity plus the collider offset scaled by modelScale;
    /// only the extents of the current bounds are used, never their position.
    /// </summary>
    public void CalculatePoints(Collider2D collider, Vector2 velocity, Vector2 position, Vector2 modelScale)
    {
        Bounds bounds = collider.bounds;
        Vector2 center = new Vector2(position.x + velocity.x,
                                     position.y + velocity.y);
        center.x += collider.offset.x * modelScale.x;
        center.y += collider.offset.y * modelScale.y;


        // For example, extents (0.5, 1) with alpha 0.6 put BL at (-0.3, -1) and LB at (-0.5, -0.6)
        // before the centre is added, so the bottom and top probes sit inside the side edges and
        // the side probes sit inside the top and bottom edges.
        float verticalAlpha = .6f;
        float horizontalAlpha = .6f;

        point_list[(uint)pointIndex.BL].Set(verticalAlpha * -bounds.extents.x, -bounds.extents.y);
        point_list[(uint)pointIndex.BR].Set(verticalAlpha  *  bounds.extents.x, -bounds.extents.y);
        point_list[(uint)pointIndex.TL].Set(verticalAlpha * -bounds.extents.x,  bounds.extents.y);
        point_list[(uint)pointIndex.TR].Set(verticalAlpha *  bounds.extents.x,  bounds.extents.y);

        point_list[(uint)pointIndex.LB].Set(-bounds.extents.x, horizontalAlpha * -bounds.extents.y);
        point_list[(uint)pointIndex.LT].Set(-bounds.extents.x, horizontalAlpha *  bounds.extents.y);
        point_list[(uint)pointIndex.RB].Set( bounds.extents.x, horizontalAlpha * -bounds.extents.y);
        point_list[(uint)pointIndex.RT].Set( bounds.extents.x, horizontalAlpha *  bounds.extents.y);

        // Every point is shifted by the same centre, which keeps the box shape while moving it to
        // the next position.
        for (int i = 0; i < point_list.Length; ++i)
        {
            point_list[i] += (center);
        }
    }
    /// <summary>
    /// Looks up the tiles under the four bottom and top probes and then fills in the tiles between
    /// them.
    /// </summary>
    public void CalcCollisionsY(TiledMap map)
    {
        // After clearing, the list is padded with four default tiles so that the indexed writes
        // below have slots to land in.
        tile_list.Clear();
        TileInstance tile = new TileInstance();
        tile_list.Add(tile);
        tile_list.Add(tile);
        tile_list.Add(tile);
        tile_list.Add(tile);

        Vector2 offset = new Vector2(0, 0);

        // When the bottom and top probes floor to the same row (for example y 2.2 and 2.9, which
        // both give 2), the bottom probes are looked up one unit lower, at 1.2.
        if (Mathf.FloorToInt(point_list[(uint)pointIndex.BL].y) == Mathf.FloorToInt(point_list[(uint)pointIndex.TL].y))
            offset.y = -1;

        tile_list[(int)tileIndex.BL] = map.GetTileFromPoint(point_list[(uint)pointIndex.BL] + offset);
        tile_list[(int)tileIndex.BR] = map.GetTileFromPoint(point_list[(uint)pointIndex.BR] + offset);
        tile_list[(int)tileIndex.TL] = map.GetTileFromPoint(point_list[(uint)pointIndex.TL]);
        tile_list[(int)tileIndex.TR] = map.GetTileFromPoint(point_list[(uint)pointIndex.TR]);
        FillRemainingTiles(map);
    }

    /// <summary>
    /// Runs the vertical lookup, then rebuilds the list from the side probes: LB goes in slot BL,
    /// RB in BR, LT in TL and RT in TR.
    /// </summary>
    public void CalcCollisionsX(TiledMap map)
    {
        CalcCollisionsY(map);

        tile_list.Clear();
        TileInstance tile = new TileInstance();
        tile_list.Add(tile);
        tile_list.Add(tile);
        tile_list.Add(tile);
        tile_list.Add(tile);
        tile_list[(int)tileIndex.BL] = map.GetTileFromPoint(point_list[(uint)pointIndex.LB]);
        tile_list[(int)tileIndex.BR] = map.GetTileFromPoint(point_list[(uint)pointIndex.RB]);
        tile_list[(int)tileIndex.TL] = map.GetTileFromPoint(point_list[(uint)pointIndex.LT]);
        tile_list[(int)tileIndex.TR] = map.GetTileFromPoint(point_list[(uint)pointIndex.RT]);
        FillRemainingTiles(map);
    }

    /// <summary>
    /// Walks every integer x from slot 0's x to slot 1's x and every integer y from slot 0's y to
    /// slot 2's y, skipping the corner combinations, and appends the tile found at each one. For
    /// example, corners spanning x 3..5 and y 7..8 add only (4,7) and (4,8). If brX is below blX or
    /// tlY is below blY, nothing is added.
    /// </summary>
    private void FillRemainingTiles(TiledMap map)
    {
        int blX = tile_list[0].x;
        int brX = tile_list[1].x;
        int blY = tile_list[0].y;
        int tlY = tile_list[2].y;

        for (int x = blX; x <= brX; ++x)
        {
            for (int y = blY; y <= tlY; ++y)
            {
                // When blX equals brX, every cell in that column at the two end rows is skipped as
                // a corner.
                if ((x == blX || x == brX) && (y == blY || y == tlY))
                    continue;

                tile_list.Add(map.GetTileFromPoint(new Vector2(x,y)));
            }
        }
    }


    /// <summary>
    /// Draws the eight probes and then a red marker at each tile centre in tile_list, corners and
    /// filled cells alike.
    /// </summary>
    public void Draw()
    {
        float alpha = 0.2f;
        DebugExtension.DrawPoint(point_list[0], alpha);
        DebugExtension.DrawPoint(point_list[1], alpha);
        DebugExtension.DrawPoint(point_list[2], alpha);
        DebugExtension.DrawPoint(point_list[3], alpha);
        DebugExtension.DrawPoint(point_list[4], alpha);
        DebugExtension.DrawPoint(point_list[5], alpha);
        DebugExtension.DrawPoint(point_list[6], alpha);
        DebugExtension.DrawPoint(point_list[7], alpha);
        for(int i = 0; i < tile_list.Count; ++i)
        { 
            Vector2 center = tile_list[i].center;
            DebugExtension.DrawPoint(new Vector3(center.x, center.y, 0.0f), Color.red, 0.2f);
        }
}
}
