using UnityEngine;

/// <summary>
/// On Start, places NumberOfGuns copies of the Prefabs/GunModel resource at random points inside
/// this object's BoxCollider2D bounds.
/// </summary>
public class GenerateGuns : MonoBehaviour {

    public int NumberOfGuns = 50;
	
    // Use this for initialization
    void Start() {
        Bounds bounds = GetComponent<BoxCollider2D>().bounds;
        for (int i = 0; i < NumberOfGuns; i++)
        {
            float x = UnityEngine.Random.Range(bounds.min.x, bounds.max.x);
            float y = UnityEngine.Random.Range(bounds.min.y, bounds.max.y);
            
            float dir = 0f;
            // The integer overload excludes the max, so this is a 0 or 1 coin flip that turns half
            // the guns by 180 degrees.
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                dir = 180f;
            }
            // The integer range gives a tilt from -35 to 34 degrees around whichever facing was
            // picked.
            float rot = UnityEngine.Random.Range(-35, 35) + dir;
            Instantiate(Resources.Load("Prefabs/GunModel"), new Vector2(x,y), Quaternion.Euler(0,0,rot));
        }
    }

    // Update is called once per frame
    void Update() {
	
	}
}
