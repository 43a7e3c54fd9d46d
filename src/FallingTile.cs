/*
 * Each frame, pulls the tile down with accelerating speed through its TileController; on landing,
 * hands its collider bounds to the "Map" object's TiledMap via CreateTemporary, then removes
 * itself.
 */
using UnityEngine;

public class FallingTile : MonoBehaviour {

    private TileController controller;

    private Vector2 velocity;
    public float Gravity = 5;
	
	void Start () {
        controller = GetComponent<TileController>();
	}
	
	// Update is called once per frame
	void Update () {
        // Gravity acts as acceleration, so with Gravity 5 the fall speed grows by 5 units per
        // second.
        velocity.y -= Gravity * Time.deltaTime;
        controller.Move(velocity * Time.deltaTime);
        if (controller.collisionData.bottom)
        {
            velocity.y = 0;
            Debug.DrawLine(transform.position, transform.position + new Vector3(0, 1, 0), Color.magenta);

            // The bounds are read before Destroy, while the collider still exists.
            GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>().CreateTemporary(GetComponent<Collider2D>().bounds);
            Destroy(gameObject);
        }



    }
}
