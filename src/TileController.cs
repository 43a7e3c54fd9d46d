/*
 * Moves an object through a tile map one step at a time. Move resolves the vertical axis and then
 * the horizontal one against tiles, then writes the final position and records ground and slope
 * state for the next call. Helpers compute the position that puts the collider flush against a
 * tile side. ResolveTileY sorts tiles into slopes, inverse slopes, one-way platforms and walls;
 * slopes and walls go through HandleSlope, which snaps the collider's deepest point onto the
 * tile's surface line.
 */
using UnityEngine;

[RequireComponent (typeof (Collider2D))]
public partial class TileController : MonoBehaviour {
    public const float boundsPadding = 0.05f;
    public const float point_height = 0.1f;
    public const float resolve_dist = 0.1f;

    [HideInInspector]
    public LayerMask collisionMask;
    [HideInInspector]
    public CollisionData collisionData;

    Collider2D collider;
    Tiled2Unity.TiledMap map;
    [HideInInspector]
    public int slopeDirection;
    [HideInInspector]
    public bool onGroundLastFrame;
    [HideInInspector]
    public bool onSlopeLastFrame;
    [HideInInspector]
    public bool fallThrough = false;
    [HideInInspector]
    public bool disabled;
    CollisionPoints collision = new CollisionPoints();
    bool resolvingY = true;
    Vector2 lastCollisionNormal;
    bool hasResolvedY = false;
    bool hasResolvedX = false;

    /// <summary>
    /// Forty-five degrees; isSlopeWalkable accepts directions between -45 and 45.
    /// </summary>
    Vector2 maxWalkableSlope = new Vector2(1, 1).normalized;
    float slopeEscapeSpeed = 8f;

    public event CollisionEvent OnCollision;
    public delegate void CollisionEvent (Vector2 normal, TileInstance ti);

    void Awake () {
        collider = GetComponent<Collider2D> ();
        map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();
    }

    public void Move (Vector2 velocity) {
        
        if (disabled) return;

        collisionData.Reset ();

        Vector2 position = new Vector2 (transform.position.x, transform.position.y);

        // bottomTile is taken between the axes; the final position adds whatever velocity the
        // resolvers left unzeroed.
        ResolveY (ref velocity, ref position);
        collisionData.bottomTile = collision.tile_bottom;
        ResolveX (ref velocity, ref position);

        transform.position = new Vector3 (position.x + velocity.x, position.y + velocity.y, 0f);
        
        onSlopeLastFrame = collisionData.onSlope;

        // Read by the next Move: Try_Tile_Resolve_Y and HandleSlope use it to keep a grounded
        // mover on floors and slopes.
        onGroundLastFrame = collisionData.bottom;
    }

    public Vector2 GetColliderBounds (int direction) {
        // Distance from transform to collider edge on that side: size (1,2), offset.y 0.5, scale
        // 1, direction 1 gives y = 1 - 0.5 = 0.5.
        Vector2 bounds = collider.bounds.size * direction * 0.5f;
        bounds.x -= (collider.offset.x * transform.localScale.x);
        bounds.y -= (collider.offset.y * transform.localScale.y);
        return bounds;
    }

    public float Tile_Resolve_X (TileInstance tile, int direction) {
        return tile.center.x + direction * 0.5f + GetColliderBounds (direction).x;
    }

    public float Tile_Resolve_Y(TileInstance tile, int direction, bool callCollision = true) {
        if (OnCollision != null && callCollision)
            OnCollision (new Vector2(0, direction), tile);
        
        // A tile centred at y 3 with direction 1 gives 3.5 + 0.5 = 4, so the collider bottom rests
        // on the tile top.
        return tile.center.y + direction * 0.5f + GetColliderBounds (direction).y;
    }

    public bool Try_Tile_Resolve_X (ref float pos, float vel, float dist, TileInstance tile, int direction) {
        // Skips when moving away from the side, when the resolved position lies further out than
        // pos, or when dist is positive and the correction isn't shorter.
        if (vel * direction > 0)
            return false;
        float res = Tile_Resolve_X (tile, direction);
        if (res * direction > pos * direction)
            return false;

        if (dist <= 0f || Mathf.Abs (res - pos) < dist) {
            pos = res;
            return true;
        }
        return false;
    }

    public bool Try_Tile_Resolve_Y (ref float pos, float vel, TileInstance tile, int direction) {
        if (vel * direction > 0)
            return false;
        float res = Tile_Resolve_Y (tile, direction, false);

        // Snaps if this step ends past the surface and the start was within resolve_dist of it, or
        // the mover was grounded: res 4, pos 4.05, vel -0.1 snaps to 4.
        if (res * direction > (pos + vel) * direction) {

            if ((res - resolve_dist * direction) * direction < pos * direction || onGroundLastFrame) {
                pos = res;
                return true;
             }
         }
         return false;
    }

    public bool ResolveTileY(TileInstance ti, ref Vector2 velocity, ref Vector2 position)
    {
         // Slopes raise the lower corners into a surface line; inverse slopes also swap x, so the
         // line runs right to left and faces down as a ceiling.
         Vector2 top_left = ti.center;
         Vector2 top_right = ti.center;
         top_left.x -= 0.5f;
         top_left.y -= 0.5f;
         top_right.x += 0.5f;
         top_right.y -= 0.5f;
         bool standard_collision = true;
         
         if (ti.isSlope)
         {
             top_left.y += ti.slope_start;
             top_right.y += ti.slope_end;
         } 
         else if (ti.isInvSlope)
         {
             top_left.x += 1;
             top_right.x -= 1;
             top_left.y += ti.slope_end;
             top_right.y += ti.slope_start;
         } 
         else if (ti.OneWay != null && ti.OneWay != string.Empty) {
                                   
                    // One-way tiles skip HandleSlope: Top only catches a mover from above and sets
                    // bottom, Bottom only from below and sets top.
                    if (ti.OneWay == "Top") {
                          standard_collision = false;
                          if (Try_Tile_Resolve_Y (ref position.y, velocity.y, ti, 1)) {
                              ReactCollision (ref velocity.y, new Vector2(0f, 1f), ti);
                              collisionData.bottom = true;
                          }
                     }
                     else if (ti.OneWay == "Bottom") {
                          standard_collision = false;
                          if (Try_Tile_Resolve_Y (ref position.y, velocity.y, ti, -1)) {
                              ReactCollision (ref velocity.y, new Vector2(0f, -1f), ti);
                              collisionData.top = true;
                          }
                    }
            }
            else if (ti.isWall) {
                // A wall becomes its top edge for a mover above its centre, otherwise its bottom
                // edge reversed to face down.
                if (position.y > ti.center.y)
                {
                    top_left.y += 1;
                    top_right.y += 1;
                }
                else
                {
                    top_left.x += 1;
                    top_right.x -= 1;
                }
            } 
            else 
                standard_collision = false;
            
             if (standard_collision) {
                    HandleSlope (ref position, ref velocity, ti, top_left, top_right);
                            
            }
            return false;
    }

    bool isSlopeWalkable(Vector2 slope)
    {
        float minSlopeAngle = Mathf.Atan2(maxWalkableSlope.y, maxWalkableSlope.x);
        float maxSlopeAngle = Mathf.Atan2(-maxWalkableSlope.y, maxWalkableSlope.x);
        float slopeAngle = Mathf.Atan2(slope.y, slope.x);

        return (slopeAngle <= minSlopeAngle && slopeAngle >= maxSlopeAngle );
    }

    void ReactCollision (ref float velocity, Vector2 normal, TileInstance ti) {

        // OnCollision fires only while the current axis's hasResolved flag is unset.
        velocity = 0;

        if (OnCollision != null)
        {
            if (resolvingY && !hasResolvedY)
            {
                hasResolvedY = true;
                OnCollision(normal.normalized, ti);
            }
            else if(!resolvingY && !hasResolvedX)
            {
                hasResolvedX = true;
                OnCollision(normal.normalized, ti);
            }
        }
    }

    public void HandleSlope (ref Vector2 position, ref Vector2 velocity, TileInstance ti, Vector2 slopeStart, Vector2 slopeEnd) {

        Vector2 slopeVect = slopeEnd - slopeStart;
        // A line (1, d) gives normal (d, -1), so floors get diagDir 1; a reversed line faces up
        // and marks a ceiling.
        Vector2 slopeNormal = new Vector2(slopeVect.y, -slopeVect.x);
        int diagDir = slopeNormal.y > 0 ? -1 : 1;

        float normalVelDot = Vector2.Dot (velocity, slopeNormal);

        // Per-step x over smoothDeltaTime is units per second: 0.1 at 1/60 s is 6, under
        // slopeEscapeSpeed.
        bool slopeEscaping = onGroundLastFrame && Mathf.Abs(velocity.x / Time.smoothDeltaTime) < slopeEscapeSpeed;

        // Slope Escape
        if (isSlopeWalkable(slopeVect) && slopeEscaping && velocity.y <= 0) {
                // Dropping 2 units forces the surface test below to pass, so a slow grounded mover
                // sticks to a walkable slope.
                position.y -= 2;
            }// If I'm not escaping
            else if (!slopeEscaping || velocity.y * diagDir > 0) {
                // If we're going toward the normal (out of the slope)
                if (normalVelDot < 0) { 
                    return;
                }
            }

        normalVelDot = 0;
        Vector2 slopeCorner = (collision.point_bottomLeft + collision.point_topRight) / 2;
        Vector2 closest = collision.point_bottomLeft;
       
        // Keeps the collider point reaching furthest along the normal from the box centre; only
        // positive dots replace the bottom-left default.
        for(uint i = 0; i < 4; i++)
        {
            Vector2 point = collision.point_list[i];
            float dot = Vector2.Dot(point - slopeCorner, slopeNormal);
            if(dot > normalVelDot)
            {
                normalVelDot = dot;
                closest = point;
            }
        }

        float left = Mathf.Min(slopeStart.x, slopeEnd.x);
        // For example, a 0→1 slope centred at (5,2) with the point at x 4.75 gives 0.25 and a
        // surface y of 1.75 before the collider bound.
        float slopePart = Mathf.Clamp(closest.x - left, 0f, 1f);

        if(diagDir == -1)
            slopePart = 1 -slopePart;

        // Calculate Clamped Y
        float newY = Mathf.Lerp(slopeStart.y, slopeEnd.y, slopePart);
        newY += GetColliderBounds(diagDir).y;

        // Handle if new Y is in bounds
        if(position.y * diagDir <= newY * diagDir)
        {
            // The normal is flipped to point out of the tile before being stored.
            position.y = newY;

            // Calculate New Normal
            slopeNormal = new Vector2(-slopeVect.y, slopeVect.x);
            lastCollisionNormal = slopeNormal;

            if(diagDir == 1)
            {
                if(velocity.y < 0)
                    ReactCollision(ref velocity.y, slopeNormal, ti);
                collisionData.bottom = true;
                collisionData.onSlope = true;
            }
            else
            {
                if(velocity.y > 0)
                    ReactCollision(ref velocity.y, slopeNormal, ti);
                collisionData.top = true;
            }
        }

    }

    public void OnDrawGizmos()
    {
        collision.Draw();
    }
}
