/*
 * Removes the map tiles inside this object's collider bounds, either every frame or, when a Bullet
 * is attached, only when that bullet reports a collision.
 */
using UnityEngine;

public class DestroyWall : MonoBehaviour {

	Collider2D collider;
	Tiled2Unity.TiledMap map;

	bool useUpdate = true;

	void Start () 
    { 
		collider = GetComponent<Collider2D>();
		map = GameObject.FindGameObjectWithTag("Map").GetComponent<Tiled2Unity.TiledMap>();

		Bullet bullet = GetComponent<Bullet>();
		if(bullet != null)
		{
			useUpdate = false;
			bullet.OnBulletCollision += DestroyMap;
        }
    }
	
	void DestroyMap(GameObject obj)
	{
		// The map used here belongs to the object that was hit, not the one found by tag in Start.
		Tiled2Unity.TiledMap map = obj.GetComponent<Tiled2Unity.TiledMap>();
		if(map != null)
		{
			map.DestroyTilesInArea(collider.bounds);
		}
	}
	
	void Update () 
    {
		if(useUpdate)
		{
			map.DestroyTilesInArea(collider.bounds);
		}
	}
}
