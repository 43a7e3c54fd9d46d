/*
 * Positions an orthographic camera each LateUpdate. It either eases toward a PlayerCamera focus
 * with horizontal look-ahead and a dead zone, or snaps to a plain focus, or returns to its start
 * position. It then clamps the view to the tile map and adds any active shake. Last, it notifies
 * enemies near the view through two overlap boxes: a tight one that activates them and a wider one
 * for the outer bounds.
 */
using UnityEngine;
using Tiled2Unity;
using System.Collections.Generic;

public class CameraController : MonoBehaviour
{
    public GameObject focus;
    private Vector2 currentFocusPoint;
    private Vector2 focusPointOffset;

    public Vector2 parallaxOffset;

    public float focusSpeedX = 10;
    public float focusSpeedY = 10;

    public float CameraSpeedX = 10;
    public float CameraSpeedY = 10;

    public float CameraAccelX = 10;
    public float CameraAccelY = 10;

    private float currentCameraSpeedX = 0;
    private float currentCameraSpeedY = 0;

    private int playerLastFacingX = 0;

    public bool canMove = true;

    private float Desired_Point_Y;
    private int playerY_State;
    private int playerY_LastState;
    private bool playerOnGroundLastFrame = true;
    private bool snapToPlayer = false;

    private float CameraShakeTime;
    private float CameraShakeX;
    private float CameraShakeY;

    public bool CameraMovementY_Enabled = false;
    public float CameraOffsetPercentY = .5f;
    public float CameraDeadZoneY = 0;
    private float currentCameraDeadZoneY = 0;
    
    public float ground;
    public Vector3 start_position;

    List<GameObject> previousEnemies = new List<GameObject>();

    public LayerMask enemyLayerMask;

    public Vector2 DeadZoneOffset = new Vector2();
    public float DeadZoneWidth = 5;
    public float DeadZoneHeight = 5;
    public float InnerDeadZonePercent = .8f;

    private bool TrackToPlayer_X = false;
    /// <summary>
    /// Only its x is updated after Start; y keeps the camera's starting height.
    /// </summary>
    private Vector2 DeadZonePosition;
    private float TrackFocusPoint_X = 0;

    void Start ()
    {
        start_position = transform.position;
        currentFocusPoint = new Vector2(transform.position.x, transform.position.y);
        DeadZonePosition = new Vector2(transform.position.x, transform.position.y);
    }

    /// <summary>
    /// Overwrites any running shake. x and y are the largest random offsets per frame, and time is
    /// in seconds.
    /// </summary>
    public void ShakeCamera(float x, float y, float time)
    {
        CameraShakeTime = time;
        CameraShakeX = x;
        CameraShakeY = y;
    }

    delegate void BoundryInterpolate(float bounds_dx);
    delegate void BoundryInterpolateFacing(float bounds_dx, int facing);

    /// <summary>
    /// Works on a local copy of the camera position and writes it back once at the end, with z
    /// fixed at -10.
    /// </summary>
    public void UpdateToPlayer<T>(T player) where T : PlayerCamera
    {
        Camera camera = GetComponent<Camera>();

        Vector2 pos = new Vector2(transform.position.x, transform.position.y);
        
        float camHeight = 2 * camera.orthographicSize;
        float camWidth = camera.aspect * camHeight;

        // Look-ahead is 0.2 of the view width toward RightFacing. With a camera width of 20, the
        // point sits 4 units ahead of the focus.
        float focus_position_x = focus.transform.position.x + (camWidth * .5f * player.RightFacing * .4f);
        float focus_position_y = focus.transform.position.y + (camHeight * .5f * CameraOffsetPercentY);
        
        // Eases the dead zone by 1/focusSpeedX of the gap per call. With focusSpeedX 10 and a 5
        // unit gap, it moves 0.5.
        DeadZonePosition.x += ((focus.transform.position.x - DeadZonePosition.x) / focusSpeedX);

        Bounds innerDeadZone = new Bounds(DeadZonePosition + 
            new Vector2(DeadZoneOffset.x, DeadZoneOffset.y), 
            new Vector2(DeadZoneWidth * InnerDeadZonePercent, DeadZoneHeight * InnerDeadZonePercent));

        Bounds playerBounds = player.GameObject.GetComponent<Collider2D>().bounds;

        DebugDrawPoint(DeadZonePosition, Color.blue);
        DebugDrawPoint(new Vector2(focus_position_x, focus_position_y), Color.cyan);

        float bounds_move_dx = 2f;
        // Halved distances from the player's left and right edges to the inner zone's edges. They
        // are clamped at 0, so a player past an edge gives 0.
        float l_dx = Mathf.Clamp(playerBounds.min.x - innerDeadZone.min.x, 0, float.MaxValue) / bounds_move_dx;
        float r_dx = Mathf.Clamp(innerDeadZone.max.x - playerBounds.max.x, 0, float.MaxValue) / bounds_move_dx;

        // Acts only while the player's edge is within 2 units of that zone edge (bounds_dx < 1).
        // The closer the edge, the larger t. For example, 0.5 units inside gives dx 0.25 and t
        // 0.75, so with focusSpeedX 10 the camera covers 7.5% of the gap this frame.
        BoundryInterpolateFacing moveFacing = (float bounds_dx, int facing) =>
        {
            if (bounds_dx < 1)
            {
                float t = 1-bounds_dx;

                float fx = focus.transform.position.x;

                // The full look-ahead is used when the player faces the side being approached.
                // Otherwise the look-ahead shrinks by (1 - t) toward the bare focus position.
                if (facing == player.RightFacing)
                {
                    fx += (camWidth * .5f * player.RightFacing * .4f);
                }
                else
                {
                    fx += (camWidth * .5f * player.RightFacing * .4f) * (1-t);
                }

                float ddx = fx - pos.x;
                float dt = (1 / focusSpeedX) * (t);

                pos.x += (ddx) * dt;
            }
        };

        // Both sides are evaluated each call. A narrow zone can let both pull the camera in the
        // same frame.
        moveFacing(l_dx, -1);
        moveFacing(r_dx, 1);

        float bounds_move_dy = 2f;
        // Vertical uses the same 2 unit band, easing toward focus_position_y, which is raised by
        // CameraOffsetPercentY of half the view height.
        float u_dy = Mathf.Clamp(playerBounds.min.y - innerDeadZone.min.y, 0, float.MaxValue) / bounds_move_dy;
        float d_dy = Mathf.Clamp(innerDeadZone.max.y - playerBounds.max.y, 0, float.MaxValue) / bounds_move_dy;

        BoundryInterpolate move = (float bounds_dy) =>
        {
            if (bounds_dy < 1)
            {
                float t = 1 - bounds_dy;

                float ddy = focus_position_y - pos.y;
                float dt = (1 / focusSpeedY) * t;

                pos.y += (ddy) * dt;
            }
        };

        move(u_dy);
        move(d_dy);

        transform.position = new Vector3(pos.x, pos.y, -10);
    }

    void DebugDrawZone(Bounds r, Color c)
    {
        Debug.DrawLine(new Vector3(r.min.x, r.max.y), new Vector3(r.max.x, r.max.y), c);
        Debug.DrawLine(new Vector3(r.max.x, r.max.y), new Vector3(r.max.x, r.min.y), c);
        Debug.DrawLine(new Vector3(r.max.x, r.min.y), new Vector3(r.min.x, r.min.y), c);
        Debug.DrawLine(new Vector3(r.min.x, r.min.y), new Vector3(r.min.x, r.max.y), c);
    }

    void DebugDrawPoint(Vector2 p, Color c)
    {
        float size = .5f;
        Vector2 pos = p;
        Debug.DrawLine(pos, pos + new Vector2(0, size), c);
        Debug.DrawLine(pos, pos + new Vector2(size, 0), c);
        Debug.DrawLine(pos, pos + new Vector2(0, -size), c);
        Debug.DrawLine(pos, pos + new Vector2(-size, 0), c);
    }

    void LateUpdate()
    {
        Camera cam = GetComponent<Camera>();
        // A paused game skips movement, clamping, shake and enemy activation entirely.
        if (Time.timeScale == 0)
        {
            return;
        }

        if (canMove)
        {
            if (focus)
            {
                PlayerCamera player = focus.GetComponent<PlayerCamera>();

                if (player != null)
                {
                    UpdateToPlayer(player);
                }
                else
                {
                    // A focus without a PlayerCamera is followed exactly; its z is replaced by -10
                    // at the end.
                    transform.position = focus.transform.position;
                }
            }
            else
            {
                transform.position = start_position;
            }
        }

        // The clamp treats the map as spanning 0 to NumTilesWide and 0 to NumTilesHigh world
        // units. With a map 40 wide and a view 16 wide, x stays within 8 to 32. The upper clamp
        // runs second, so it wins on a map smaller than the view.
        TiledMap map = GameObject.FindGameObjectWithTag("Map").GetComponent<TiledMap>();

        Vector2 pos = transform.position;
        float camHeight = 2 * cam.GetComponent<Camera>().orthographicSize;
        float camWidth = cam.GetComponent<Camera>().aspect * camHeight;

        // lower bounds
        if (pos.x - camWidth / 2 < 0)
        {
            pos.x = camWidth / 2;
        }
        if (pos.y - camHeight / 2 < 0)
        {
            pos.y = camHeight / 2;
        }

        if (pos.x + camWidth / 2 > map.NumTilesWide)
        {
            pos.x = map.NumTilesWide - camWidth / 2;
        }
        if(pos.y + camHeight/2 > map.NumTilesHigh)
        {
            pos.y = map.NumTilesHigh - camHeight / 2;
        }

        transform.position = new Vector3(pos.x, pos.y, -10);

        //================================================================================
        // Camera shake
        //================================================================================

        if (CameraShakeTime > 0)
        {
            CameraShakeTime -= Time.deltaTime;
            // The shake is added after clamping, so it can briefly show past the map edge. A new
            // offset is rolled every frame until the time runs out.
            transform.position += new Vector3(Random.Range(-CameraShakeX, CameraShakeX), Random.Range(-CameraShakeY, CameraShakeY));
        }

        //================================================================================
        // Gather all enemies nearby and enable them
        //================================================================================
        Bounds b = new Bounds(transform.position, new Vector3(camWidth, camHeight));
        // Bounds.Expand grows the total size, so the view box gains 0.75 units on each side.
        b.Expand(1.5f);

        DebugDrawZone(b, Color.blue);

        Collider2D[] colliders = Physics2D.OverlapAreaAll(b.max, b.min, enemyLayerMask);
        if (colliders.Length > 0)
        {
            foreach (Collider2D col in colliders)
            {
                Enemy e = col.gameObject.GetComponent<Enemy>();
                if (e != null)
                {
                    e.OnCameraActivate();
                }
            }
        }

        b = new Bounds(transform.position, new Vector3(camWidth, camHeight));
        // The outer box gains 7.5 units horizontally and 4 vertically per side. Enemies in the
        // inner box also fall inside this one, so they receive both calls.
        b.Expand(new Vector3(15, 8));

        DebugDrawZone(b, Color.red);

        colliders = Physics2D.OverlapAreaAll(b.max, b.min, enemyLayerMask);
        if (colliders.Length > 0)
        {
            foreach (Collider2D col in colliders)
            {
                Enemy e = col.gameObject.GetComponent<Enemy>();
                if (e)
                {
                    e.InCameraOuterBounds();
                }
            }
        }
    }
}
