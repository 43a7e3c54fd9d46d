using UnityEngine;

public class TileTest : MonoBehaviour {

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {

        // Moves right at 10 units per second.
        transform.position += new Vector3(10, 0,0) * Time.deltaTime;
	}
}
