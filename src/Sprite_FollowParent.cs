/*
 * Keeps a child sprite mirrored with its parent. Start turns the stored local offset back into its
 * unflipped form, and Update copies the parent's flip flags, mirroring that offset to match.
 */
using UnityEngine;

public class Sprite_FollowParent : MonoBehaviour {

	SpriteRenderer parentRender;
	SpriteRenderer render;

	public Vector2 initialPosition;

	void Start(){
		parentRender = transform.parent.GetComponent<SpriteRenderer>();
		render = GetComponent<SpriteRenderer>();
		initialPosition = transform.localPosition;
		if(render){
			if(render.flipX)
				initialPosition.x *= -1;
			if(render.flipY)
				initialPosition.y *= -1;			
		}
		transform.localPosition = initialPosition;
	}

	void Update () {
		if(render){
			render.flipX = parentRender.flipX;
			render.flipY = parentRender.flipY;
		}	
		Vector3 pos = initialPosition;
		if(parentRender.flipX)
			pos.x *= -1;
		if(parentRender.flipY)
			pos.y *= -1;
		transform.localPosition = pos;
	}
}
