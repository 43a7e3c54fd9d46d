using UnityEngine;

public class DestroyAnimationEvent : MonoBehaviour {

	// Use this for initialization
	public void Start () {
	
	}
	
	/// <summary>
	/// Meant to be called from an animation event at the end of a clip.
	/// </summary>
	public void DestroyEvent () {
	    
        Destroy(this.gameObject);
	}
}
