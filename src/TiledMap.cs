using System.Collections.Generic;
using UnityEngine;

namespace Tiled2Unity
{
    /// <summary>
    /// A kind of tile. Slopes give the height of their surface at the cell's left and right edge,
    /// in cells; OneWay is "Top" or "Bottom" for platforms passed from one side.
    /// </summary>
    [System.Serializable]
    public class TileType
    {
        public int id;
        public bool isWall;
        public bool isSlope;
        public bool isInvSlope;
        public float slope_start;
        public float slope_end;
        public string OneWay = "";
    }

    /// <summary>
    /// The level's tile grid. One tile is one world unit, cell (0, 0) sits at the origin and y
    /// points up. Left and right of the map are walls unless disableBoundCollision; above and below
    /// it is empty.
    /// </summary>
    public class TiledMap : MonoBehaviour
    {
        public int NumTilesWide;
        public int NumTilesHigh;
        public bool disableBoundCollision;

        /// <summary>
        /// Tile type ids, row by row from the bottom row up; id 0 is an empty cell.
        /// </summary>
        public int[] tiles;
        /// <summary>
        /// The tile types by id; types[0] is the empty tile.
        /// </summary>
        public List<TileType> types = new List<TileType>();

        static readonly TileType outsideWall = new TileType { id = -1, isWall = true };

        public TileInstance GetTileFromPoint(Vector2 point)
        {
            return GetTileFromPoint(point.x, point.y);
        }

        public TileInstance GetTileFromPoint(float x, float y)
        {
            int cellX = Mathf.FloorToInt(x);
            int cellY = Mathf.FloorToInt(y);

            TileType type;
            if (cellX < 0 || cellX >= NumTilesWide)
                type = disableBoundCollision ? types[0] : outsideWall;
            else if (cellY < 0 || cellY >= NumTilesHigh)
                type = types[0];
            else
                type = types[tiles[cellY * NumTilesWide + cellX]];

            TileInstance tile = new TileInstance();
            tile.x = cellX;
            tile.y = cellY;
            tile.center = new Vector2(cellX + 0.5f, cellY + 0.5f);
            tile.isWall = type.isWall;
            tile.isSlope = type.isSlope;
            tile.isInvSlope = type.isInvSlope;
            tile.slope_start = type.slope_start;
            tile.slope_end = type.slope_end;
            tile.OneWay = type.OneWay;
            tile.tileRef = type;
            return tile;
        }

        public void MarkAsWall(Bounds bounds)
        {
            SetTiles(bounds, WallId());
        }

        /// <summary>
        /// Makes the cells under bounds part of the map, as when a falling piece lands.
        /// </summary>
        public void CreateTemporary(Bounds bounds)
        {
            SetTiles(bounds, WallId());
        }

        public void DestroyTilesInArea(Bounds bounds)
        {
            SetTiles(bounds, 0);
        }

        /// <summary>
        /// Walks the ray from cell to cell and stops where it enters the first wall, or at
        /// maxDistance. A ray that starts in a wall stops at its origin.
        /// </summary>
        public RoomRay ShootRay(Vector2 origin, Vector2 direction, float maxDistance)
        {
            Vector2 dir = direction.normalized;
            int cellX = Mathf.FloorToInt(origin.x);
            int cellY = Mathf.FloorToInt(origin.y);
            int stepX = dir.x > 0 ? 1 : -1;
            int stepY = dir.y > 0 ? 1 : -1;
            // Distance along the ray to the next vertical and horizontal cell edge.
            float nextX = dir.x != 0 ? (cellX + (stepX > 0 ? 1 : 0) - origin.x) / dir.x : float.MaxValue;
            float nextY = dir.y != 0 ? (cellY + (stepY > 0 ? 1 : 0) - origin.y) / dir.y : float.MaxValue;
            float distance = 0;

            while (distance < maxDistance && !GetTileFromPoint(cellX + 0.5f, cellY + 0.5f).isWall)
            {
                if (nextX < nextY)
                {
                    distance = nextX;
                    cellX += stepX;
                    nextX += stepX / dir.x;
                }
                else
                {
                    distance = nextY;
                    cellY += stepY;
                    nextY += stepY / dir.y;
                }
            }

            RoomRay ray = new RoomRay();
            ray.point = origin + dir * Mathf.Min(distance, maxDistance);
            return ray;
        }

        int WallId()
        {
            for (int i = 1; i < types.Count; i++)
                if (types[i].isWall && !types[i].isSlope && !types[i].isInvSlope && string.IsNullOrEmpty(types[i].OneWay))
                    return i;
            types.Add(new TileType { id = types.Count, isWall = true });
            return types.Count - 1;
        }

        void SetTiles(Bounds bounds, int id)
        {
            int minX = Mathf.Max(Mathf.FloorToInt(bounds.min.x), 0);
            // A bound that ends on a cell's edge only touches that cell.
            int maxX = Mathf.Min(Mathf.CeilToInt(bounds.max.x) - 1, NumTilesWide - 1);
            int minY = Mathf.Max(Mathf.FloorToInt(bounds.min.y), 0);
            int maxY = Mathf.Min(Mathf.CeilToInt(bounds.max.y) - 1, NumTilesHigh - 1);
            for (int y = minY; y <= maxY; y++)
                for (int x = minX; x <= maxX; x++)
                    tiles[y * NumTilesWide + x] = id;
        }
    }
}
