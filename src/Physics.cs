/*
 * Computes contact data (contact point, normal, penetration) between pairs of 2D colliders, and
 * between a circle collider and the tiles of a Tiled2Unity map. ResolveCollision and
 * ResolveTileCollision only pick a helper from the collider types. The tile path samples four
 * points on the circle's rim, keeps the nearest wall or slope tile, and builds an axis-aligned
 * result for walls or a result against the slope's line for slopes. A null result means no tile
 * was hit or the given velocity points away from the contact.
 */
using UnityEngine;
public class Physics
{
    /// <summary>
    /// Argument order matters: only box-box and circle-then-box are handled, so a box-then-circle
    /// pair, like any other pair, gets a default CollisionInfo.
    /// </summary>
    public static CollisionInfo ResolveCollision(Collider2D collider1, Collider2D collider2)
    {
        if(collider1 is BoxCollider2D && collider2 is BoxCollider2D)
        {
            return Collision_BoxBox(collider1 as BoxCollider2D, collider2 as BoxCollider2D);
        }
        if(collider1 is CircleCollider2D && collider2 is BoxCollider2D)
        {
            return Collision_CircleBox(collider1 as CircleCollider2D, collider2 as BoxCollider2D);
        }
        return new CollisionInfo();

    }

    /// <summary>
    /// Example: b1 at (0,0) and b2 at (1.5,0), both 2 wide: the contact point is (1,0), p2 is
    /// (0.5,0), dir is (0.5,0), so the normal is (1,0) and the penetration is 0.5 - 1 = -0.5. The
    /// normal is always +x or +y, whatever side b2 is on.
    /// </summary>
    public static CollisionInfo Collision_BoxBox(BoxCollider2D b1, BoxCollider2D b2)
    {
        CollisionInfo info = new CollisionInfo();
        info.contactPoint = b1.bounds.ClosestPoint(b2.transform.position);
        Vector2 p2 = b2.bounds.ClosestPoint(b1.transform.position);
        Vector2 p1 = b1.transform.position;
        Vector2 dir = p2 - p1;
        if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
        {
            info.normal = new Vector2(1,0);
            info.penetration = p2.x - info.contactPoint.x;
        }
        else
        {
            info.normal = new Vector2(0, 1);
            info.penetration = p2.y - info.contactPoint.y;
        }
        return info;
    }

    /// <summary>
    /// The normal points from the circle's center toward the nearest box point, and the penetration
    /// is that distance, with the radius not taken off. If the center lies inside the box,
    /// ClosestPoint returns the center itself, so both come out zero.
    /// </summary>
    public static CollisionInfo Collision_CircleBox(CircleCollider2D c1, BoxCollider2D b2)
    {
        CollisionInfo info;
        Vector2 p2 = b2.bounds.ClosestPoint(c1.transform.position);
        Vector2 p1 = c1.transform.position;
        Vector2 dir = p2 - p1;
        info.normal = dir.normalized;
        info.penetration = dir.magnitude;
        info.contactPoint = p2;
        return info;
    }

    /**
     *  Resolves a dynamic collision between a circle and a tile. 
    **/
    public static CollisionInfo? ResolveTileCollision(Collider2D c1, Vector2 velocity)
    {
        
        if( c1 is CircleCollider2D)
        {
      
            return ResolveTileCollision_Circle(c1 as CircleCollider2D, velocity);
        }
         return new CollisionInfo();
    }

    public static CollisionInfo? ResolveTileCollision_Circle(CircleCollider2D c1, Vector2 velocity)
    {
        
        CollisionInfo info = new CollisionInfo();
        // Looks up the map on every call, so a GameObject tagged "Map" with a TiledMap component
        // must exist.
        Tiled2Unity.TiledMap map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
        Vector2 p1 = c1.transform.position;

        // add 4 sample points
        Vector2[] samplePositions = new Vector2[4]{
            p1 + new Vector2(1,0) * c1.radius,
            p1 + new Vector2(0,1) * c1.radius,
            p1 + new Vector2(-1,0) * c1.radius,
            p1 + new Vector2(0,-1) * c1.radius,
        };

      
        TileInstance? hit = null;
        // The smallest distance found; it stays at float.MaxValue only when no sample landed on a
        // wall or slope tile.
        float closestDist = float.MaxValue;

        

        // Tiles are ranked by the distance from their center to the circle's center. On equal
        // distances the earlier sample wins, in the order right, up, left, down.
        foreach (Vector2 point in samplePositions)
        {
            TileInstance tile = map.GetTileFromPoint(point);
            float dist = (tile.center - p1).magnitude;
            if (tile.isWall || tile.isSlope)
            {

                if(dist < closestDist)
                {
                    closestDist = dist;
                    hit = tile;
                }
            }
        }

       

        if(closestDist != float.MaxValue)
        {
            if(hit.Value.isWall)
            {
                Bounds tileBounds = new Bounds(hit.Value.center,new Vector3(1,1,1));
                Vector2 tileCenter = hit.Value.center;
           
                Vector2 dir = p1 - tileCenter;
               

                info.contactPoint = tileBounds.ClosestPoint(p1);
        
                // A negative dot product means the velocity leads away from the contact point, so
                // no collision is reported.
                if (Vector2.Dot(velocity, info.contactPoint - p1) < 0)
                {
                    return null;
                }
                // The penetration is how far the circle reaches past the tile face, signed toward
                // the tile.
                if (Mathf.Abs(dir.x) > Mathf.Abs(dir.y))
                {
                    info.normal = new Vector2(1, 0);
                    // Example: tile center (0,0), circle at (0.9,0) with radius 0.5. The contact
                    // is (0.5,0), so the penetration is 0.9 - 0.5 - 0.5 = -0.1.
                    info.penetration = p1.x - Mathf.Sign(dir.x) * c1.radius - info.contactPoint.x;
                }
                else
                {
                    info.normal = new Vector2(0, 1);
                    info.penetration = p1.y - Mathf.Sign(dir.y) * c1.radius - info.contactPoint.y;
                }
     
                Debug.DrawLine(p1, p1 + info.normal,Color.black);

                return info;
            }

            if(hit.Value.isSlope)
            {
                TileInstance tInstance = hit.Value;

                //Calculate end points of line representing slope
                float bottomLine = (tInstance.center.y - 0.5f);
                float topLine = (bottomLine + 1);
                // Tiles are taken as 1 unit square. slope_start and slope_end blend between the
                // bottom and top edges at the left and right sides. For example, 0 and 1 give a
                // line from the bottom-left corner to the top-right corner.
                float start = tInstance.slope_start * topLine + (1 - tInstance.slope_start) * bottomLine;
                float end = tInstance.slope_end * topLine + ( (1 - tInstance.slope_end) * bottomLine);
                Vector2 lineStart = new Vector2(tInstance.center.x - 0.5f, start);
                Vector2 lineEnd = new Vector2(tInstance.center.x + 0.5f, end);

                Vector2 contactPoint = MathUtility.GetClosestPointOnLineSegment(lineStart, lineEnd, p1);

                Vector2 dir = p1 - contactPoint;

                if (Vector2.Dot(velocity, contactPoint - p1) < 0)
                {
                    return null;
                }

                info.contactPoint = contactPoint;
                // Normal and penetration come from the offset between the circle's center and the
                // nearest point on the slope line, again without the radius.
                info.normal = dir.normalized;
                info.penetration = dir.magnitude;

                Debug.DrawLine(p1, p1 + info.normal, Color.black);

                return info;
            }
        }
        else
            return null;
        return null;
    }
}
