/*
 * Moves a box-collider character by a given per-call displacement, using rows of raycasts against
 * collisionMask. Awake caches the collider and Start fixes the ray spacing once; each Move call
 * then rebuilds the inset ray origins, clears collisionData and casts against them. A character
 * whose center sits inside a polygon collider is pushed out instead of moved. Otherwise slope
 * probing runs first when the character was grounded, then the horizontal cast, and the vertical
 * cast unless a slope was found. The clipped displacement is applied with Translate, and the
 * bottom flag is kept in onGroundLastFrame for the next call.
 */
using UnityEngine;



[RequireComponent(typeof(BoxCollider2D))]
public class PlatformerController : MonoBehaviour {
    
    /// <summary>
    /// Rays fired sideways, spaced evenly up the inset height. Start clamps this to at least 2 so
    /// the spacing divides by at least 1.
    /// </summary>
    public int horizontalRayCount = 8;

    public int verticalRayCount = 4;

    /// <summary>
    /// Skin width. Ray origins sit this far inside each edge of the collider, and ray lengths and
    /// corrections add or subtract it.
    /// </summary>
    public const float boundsPadding = 0.05f;

    [HideInInspector]
    public float horizontalRaySpacing;
    [HideInInspector]
    public float verticalRaySpacing;

    private BoxCollider2D collider;

    private RayCastOrigins origins;

    public LayerMask collisionMask;

    public CollisionData collisionData;

    [HideInInspector]
    public bool onGroundLastFrame;

    /// <summary>
    /// Sign carried from one CollideSlope call to the next, which shifts that call's first downward
    /// probe toward one side of the body.
    /// </summary>
    private int slopeDirection;
    [Range(0,90)]
    public float slopeLimit = 50f;

    private void Awake()
    {
        collider = GetComponent<BoxCollider2D>();
    }

    private void Start()
    {
        CalculateRaySpacing();
        collisionData.Reset();
    }

    private void CalculateRaycastOrigins()
    {
        Bounds bounds = collider.bounds;
        // Expand(-0.1) shrinks the total size by 0.1, so each edge moves in by boundsPadding.
        bounds.Expand(-boundsPadding * 2);
        origins.topLeft = new Vector2(bounds.min.x,bounds.max.y);
        origins.topRight = new Vector2(bounds.max.x, bounds.max.y);
        origins.bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        origins.bottomRight = new Vector2(bounds.max.x, bounds.min.y);
    }

    private void CalculateRaySpacing()
    {
        Bounds bounds = collider.bounds;
        bounds.Expand(-boundsPadding * 2);
        horizontalRayCount = Mathf.Clamp(horizontalRayCount, 2, int.MaxValue);
        verticalRayCount = Mathf.Clamp(verticalRayCount, 2, int.MaxValue);
        // Example: a 1 x 2 collider becomes 0.9 x 1.9 after the inset, so 8 horizontal rays are
        // 1.9 / 7 ≈ 0.27 apart and 4 vertical rays are 0.9 / 3 = 0.3 apart. This runs only in
        // Start, so later size changes keep the old spacing.
        horizontalRaySpacing = bounds.size.y / (horizontalRayCount - 1);
        verticalRaySpacing = bounds.size.x / (verticalRayCount - 1);
    }

    public void Move(Vector2 velocity)
    {
      

       
        CalculateRaycastOrigins();

       

        

        collisionData.Reset();

        // A zero-length raycast acts as a point overlap test. If the character's center is inside
        // a polygon collider on the mask, it is pushed out and the normal move is skipped for this
        // frame; inside any other collider it moves as usual.
        RaycastHit2D hit = Physics2D.Raycast(transform.position, new Vector2(0, 0),0, collisionMask);
        if (hit && hit.collider is PolygonCollider2D) {

            PolygonCollider2D poly = hit.collider as PolygonCollider2D;

            
            Vector2 closestPoint = transform.position;
            // GetPath returns local points, so each path is moved to world space before the
            // closest point on it is found. The nearest point over all paths is kept.
            for (int i = 0; i < poly.pathCount; i++)
            {
                Vector2[] path = poly.GetPath(i);
                for (int j = 0; j < path.Length; j++)
                {
                    path[j] = poly.transform.TransformPoint(path[j]);
                }
                Vector2 po = MathUtility.FindClosestPointOnPolygon(path, transform.position);
                // The first path's point is taken while closestPoint still equals the start
                // position; after that only a nearer point replaces it.
                if (closestPoint == new Vector2(transform.position.x,transform.position.y) || Vector2.Distance(transform.position, po) < Vector2.Distance(transform.position, closestPoint))
                {
                    closestPoint = po;
                   
                }

            }
          
            Vector2 dir = new Vector2(closestPoint.x, closestPoint.y) - new Vector2(transform.position.x, transform.position.y);
            
            // Places the character 1.5 times as far from its old center as the edge point.
            // Example: center (0,0) and edge point (0.4,0) give a new position of (0.6,0).
            transform.position = closestPoint + (dir * 0.5f);
          
            return;
        }


        // With no horizontal input, faceDir keeps its last sign, so horizontal rays still point
        // that way.
        if (velocity.x != 0)
        {
            collisionData.faceDir = (int)Mathf.Sign(velocity.x);
        }

     


        // Slope probing may replace velocity.y and set onSlope and bottom, so it must run before
        // the checks that read those flags.
        if(onGroundLastFrame)
            CollideSlope(ref velocity);

        CorrectionData xCollision = CollideHorizontal(velocity);

        CorrectionData yCollision;
        yCollision.correctionAmount = 0;
        yCollision.raysHit = 0;

        // On a slope the vertical cast is skipped, and yCollision keeps zero hits, so velocity.y
        // stays as the slope step set it.
        if (!collisionData.onSlope)
        {
            yCollision = CollideVertical(velocity);
        }

        if (xCollision.raysHit > 0)
        {
            // When the vertical cast also hit, the horizontal clip needs more than half the rays,
            // using integer division. With 8 rays, 4 hits leave velocity.x unchanged and 5 clip
            // it.
            if(yCollision.raysHit == 0 || xCollision.raysHit > horizontalRayCount/2)
            {
               
                velocity.x = xCollision.correctionAmount;
               
            }
            
            
        }
        if(yCollision.raysHit > 0)
        {
            velocity.y = yCollision.correctionAmount;
        }

    
        transform.Translate(new Vector3(velocity.x, velocity.y, 0));
        // Read by the next Move call to decide whether to probe for slopes.
        onGroundLastFrame = collisionData.bottom;

    }

    /// <summary>
    /// Resolves any movement on slopes by performing raycast checks
    /// both directly down from the point and checks towards the direction
    /// the velocity is going towards to correct the position along the slope.
    /// </summary>
    /// <param name="velocity">The velocity of the entity.</param>
    private void CollideSlope(ref Vector2 velocity)
    {
        int dir = collisionData.faceDir;
        float rayDis =  1f ;
        Bounds bounds = collider.bounds;
        // Probes come from a body shrunk by 0.4 on each side. origin ends at the center x and the
        // top of that shrunk box, and offset is half its width.
        bounds.Expand(-0.4f);

        Vector2 topLeft = new Vector2(bounds.min.x, bounds.max.y);
        Vector2 topRight = new Vector2(bounds.max.x, bounds.max.y);
        Vector2 bottomLeft = new Vector2(bounds.min.x, bounds.min.y);
        Vector2 bottomRight = new Vector2(bounds.max.x, bounds.min.y);
       
        
        Vector2 origin = bottomLeft + topRight;
        origin /= 2f;
        origin.y = topLeft.y;
        float offset = Mathf.Abs((( bottomLeft.x - bottomRight.x) / 2));
        int sDir = slopeDirection;

        //Cast down from the middle of the bounds to get direction of slope normal.
        var hit = Physics2D.Raycast(origin + velocity + new Vector2(offset * sDir,0), Vector2.up * -1,rayDis, collisionMask);
        Debug.DrawRay(origin + velocity + new Vector2(offset * sDir, 0), Vector2.up * -rayDis, Color.cyan);
        // Reset before anything else, so returning early on flat ground leaves slopeDirection at
        // 0.
        slopeDirection = 0;
        float angle = float.MaxValue;
        int preferredDirection = dir;
        if(hit)
        {
            // The angle between the surface normal and the facing direction is 90 on flat ground.
            // Example: facing right with normal (-0.5,0.866), the angle is 120, so
            // preferredDirection becomes 1 and the slope angle becomes 30.
            angle =  Vector2.Angle(hit.normal, Vector2.right * dir);
            if (angle == 90)
            {
                return;
            }
            else if (angle > 90)
            {
                preferredDirection = 1;
            }
            else
            {
                preferredDirection = -1;
            }
            // The slope's angle from flat, uphill or downhill, to compare to slopeLimit; 140 and 40
            // both become 50.
            angle = Mathf.Abs(angle - 90);

        }

        // A missing first hit leaves angle at float.MaxValue, so only a surface below slopeLimit
        // leads to the further probes.
        if(angle < slopeLimit)
        {
            var hit2 = Physics2D.Raycast(origin + velocity - new Vector2(offset * sDir, 0), Vector2.up * -1, rayDis, collisionMask);
            //Cast down from either side of the bounds to verify the slopes direction.
            int actualDirection = 0;
            // The second probe sits on the side opposite the first. It reports 0 when it misses or
            // finds flat ground, and that counts as agreeing.
            if (hit2)
            {
                angle = Vector2.Angle(hit2.normal, Vector2.right * dir);
                if (angle != 90)
                {
                    if (angle > 90f) // Angle is maximum of 180
                    {
                        actualDirection = 1;
                    }
                    else
                    {
                        actualDirection = -1;
                    }
                }
            }
            // if our original cast and one of the new ones lines up with the same direction we have hit a slope
            // or if neither new cast hit a slope
            if (actualDirection == 0 || preferredDirection == actualDirection)
            {
                // Cast again along the slopes normal
                origin.x += offset * preferredDirection * dir;
                // The final probe is shifted offset * preferredDirection * dir from the center,
                // and its own angle must also pass slopeLimit.
                hit = Physics2D.Raycast(origin + velocity, Vector2.up * -1, rayDis, collisionMask);
                Debug.DrawRay(origin + velocity, Vector2.up * -2, Color.green);
                if (hit)
                {
                    angle = Vector2.Angle(hit.normal, Vector2.right * dir);
                    angle = Mathf.Abs(angle - 90);
                }
                // if the slope is less than our allowed slope limit
                if (hit && angle < slopeLimit)
                {
                   
                    // Sets the vertical step that brings the inset bottom-left ray origin level
                    // with the slope hit point.
                    velocity.y = hit.point.y - origins.bottomLeft.y;
                    collisionData.onSlope = true;
                    collisionData.bottom = true;
                }

            }
        }
        // With no first hit this is dir * dir, so it depends only on the size of faceDir, not its
        // sign.
        slopeDirection = preferredDirection * dir;
    }

    private CorrectionData CollideHorizontal(Vector2 velocity)
    {
        CorrectionData data;
        data = new CorrectionData();
        data.raysHit = 0;
        data.correctionAmount = 0;
       
        float skinWidth = boundsPadding;
        float directionX = collisionData.faceDir;
        // Rays reach the full horizontal move plus the skin, so a wall just past the move distance
        // is still found.
        float rayDistance = Mathf.Abs(velocity.x) + skinWidth;

        float minCorrection = float.MaxValue;
      
        Vector2 rayOrigin = ((directionX < 0) ? origins.bottomLeft : origins.bottomRight);
        for (int i = 0; i < horizontalRayCount; i++)
        {
            Vector2 min = new Vector2(rayOrigin.x, rayOrigin.y + (horizontalRaySpacing * i));
            RaycastHit2D hit = Physics2D.Raycast(min, Vector2.right * directionX, rayDistance, collisionMask);
            Debug.DrawRay(min, Vector2.right * directionX * rayDistance, Color.red);
            if (hit)
            {
                // Only hits with an exactly horizontal normal count; slope surfaces are skipped
                // here.
                if (hit.normal.normalized.x != 1 && hit.normal.normalized.x != -1)
                    continue;
                float correctionAmount = hit.point.x - min.x;
              
                // A ray that starts right on a surface, at distance 0, is not counted in raysHit
                // but can still set the correction and the side flag.
                if(correctionAmount != 0)
                    data.raysHit++;
              
                if (Mathf.Abs(correctionAmount) < minCorrection)
                {
                    minCorrection = Mathf.Abs(correctionAmount);
                    // The nearest hit wins. Example: moving right by 0.3 with a wall 0.2 from a
                    // ray origin gives a correction of 0.2 - 0.05 = 0.15, or 0 when on a slope.
                    if (collisionData.onSlope)
                    {
                        data.correctionAmount = 0;
                    }
                    else
                        data.correctionAmount = hit.point.x - min.x - skinWidth * directionX;
                    if (directionX > 0)
                    {
                        collisionData.right = true; 
                    } else
                    {
                        collisionData.left = true; 
                    }
                }
               

            }
                
        }
        
        return data;
    }

    private CorrectionData CollideVertical(Vector2 velocity)
    {
        CorrectionData data;
        data = new CorrectionData();
        data.raysHit = 0;
        data.correctionAmount = 0;
        float skinWidth = boundsPadding;
        // Mathf.Sign returns 1 for zero, so with no vertical motion the rays point up from the top
        // edge, only one skin width long.
        float directionY = Mathf.Sign(velocity.y);
        float rayDistance = Mathf.Abs(velocity.y) + skinWidth;
        float minCorrection = float.MaxValue;

        Vector2 rayOrigin = ((directionY > 0) ? origins.topLeft : origins.bottomLeft);
  
        for (int i = 0; i < verticalRayCount; i++)
        {
            Vector2 min = new Vector2(rayOrigin.x + (verticalRaySpacing * i), rayOrigin.y);
            RaycastHit2D hit = Physics2D.Raycast(min, Vector2.up * directionY, rayDistance, collisionMask);
            Debug.DrawRay(min, Vector2.up * directionY * (rayDistance), Color.red);
            if (hit && hit.collider)
            {
                data.raysHit++;
                // Example: falling by 0.5 with ground 0.3 below an origin gives -0.3 + 0.05 =
                // -0.25. That lands the collider's bottom, 0.05 below the origin, exactly on the
                // ground.
                float correctionAmount = hit.point.y - min.y - skinWidth * directionY;
                if (Mathf.Abs(correctionAmount) >= minCorrection)
                    continue;
                minCorrection = Mathf.Abs(correctionAmount);
                data.correctionAmount = hit.point.y - min.y - skinWidth * directionY;
                if (directionY > 0)
                {
                    collisionData.top = true;
                }
                else
                {
                    collisionData.bottom = true;
                }


            }
         
        }
        return data;
    }



}
