using UnityEngine;

public partial class TileController
{
    void ResolveY(ref Vector2 velocity, ref Vector2 position)
    {
        resolvingY = true;
        hasResolvedY = false;
        // A body on the ground probes point_height lower, so that a slope falling away under it is
        // still found and HandleSlope keeps it on the surface.
        float reach = onGroundLastFrame ? point_height : 0f;
        collision.CalculatePoints(collider, new Vector2(0, velocity.y - reach), position, transform.localScale);
        collision.CalcCollisionsY(map);

        foreach (TileInstance ti in collision.tile_list)
        {
            // A one-way tile is met only from its open side: the feet at or above a "Top" tile,
            // the head at or below a "Bottom" one.
            if (ti.OneWay == "Top" && (fallThrough || position.y < Tile_Resolve_Y(ti, 1, false) - resolve_dist))
                continue;
            if (ti.OneWay == "Bottom" && position.y > Tile_Resolve_Y(ti, -1, false) + resolve_dist)
                continue;
            ResolveTileY(ti, ref velocity, ref position);
        }
    }

    void ResolveX(ref Vector2 velocity, ref Vector2 position)
    {
        resolvingY = false;
        hasResolvedX = false;
        collision.CalculatePoints(collider, new Vector2(velocity.x, 0), position, transform.localScale);
        collision.CalcCollisionsX(map);

        foreach (TileInstance ti in collision.tile_list)
        {
            if (!ti.isWall)
                continue;
            int direction = ti.center.x < position.x ? 1 : -1;
            if (Try_Tile_Resolve_X(ref position.x, velocity.x, 0, ti, direction))
            {
                ReactCollision(ref velocity.x, new Vector2(direction, 0), ti);
                collisionData.left |= direction == 1;
                collisionData.right |= direction == -1;
            }
        }

        // A wall within boundsPadding of either side lets a body in the air jump off it.
        if (!collisionData.bottom)
        {
            Vector2 padding = new Vector2(boundsPadding, 0);
            collisionData.leftWallJump = map.GetTileFromPoint(collision.point_leftBottom - padding).isWall
                || map.GetTileFromPoint(collision.point_leftTop - padding).isWall;
            collisionData.rightWallJump = map.GetTileFromPoint(collision.point_rightBottom + padding).isWall
                || map.GetTileFromPoint(collision.point_rightTop + padding).isWall;
        }
    }
}
