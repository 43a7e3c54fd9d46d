using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// On Start, gives the sprite a random image from possibleSprites, a random uniform scale between
/// MinScale and MaxScale, and a random z rotation between MinRotation and MaxRotation.
/// </summary>
public class RandomStart : MonoBehaviour {

    public float MinRotation;
    public List<Sprite> possibleSprites;
    public float MinScale = 1f;
    public float MaxScale = 2f;
    public float MaxRotation = 360f;

    // Use this for initialization
    void Start () {
        // The integer range excludes Count, so any index is valid; an empty list makes the index 0
        // lookup throw.
        GetComponent<SpriteRenderer>().sprite = possibleSprites[UnityEngine.Random.Range(0, possibleSprites.Count)];
        float scale = UnityEngine.Random.Range(MinScale, MaxScale);
        transform.localScale = new Vector3(scale, scale, 1f);
        transform.eulerAngles = new Vector3(0, 0, UnityEngine.Random.Range(MinRotation, MaxRotation));
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
