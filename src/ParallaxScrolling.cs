/*
 * Positions a sprite each frame against an orthographic camera at a per-axis rate and, when
 * looping is on, tiles copies of it across the view. In Start the original instance measures its
 * half size and the camera's half extents, then instantiates clones, giving each a fixed offset
 * from its start position, a shared jump multiplier, the clone flag and a link back to it. In
 * LateUpdate every instance scales the camera's lower-left corner plus the CameraController's
 * parallaxOffset by speed, adds its offset, then snaps by whole rows or columns to stay in view.
 */
using UnityEngine;

public class ParallaxScrolling : MonoBehaviour {
	public Camera camera;
	public GameObject parentParallax;
	public Vector2 speed = new Vector2(1, 1);
	public bool loopX;
	public float loopXOffset;
	public bool loopY;
	public float loopYOffset;
	public Vector2 manualScroll;

	private Vector3 offset = new Vector3(0,0,0);
	private Vector3 imageSize = new Vector3(0,0,0);
	private Vector2 camSize = new Vector2(0,0);
	/// <summary>
	/// Number of tile spacings a wrapping tile moves per snap; the original keeps the value from
	/// the last clone loop that ran.
	/// </summary>
	private float jumpScale = 2f;
	private bool clone;

	void Start () {
		SpriteRenderer rendererer = GetComponent<SpriteRenderer>();
		// Half extents of the scaled sprite, so twice this is one full tile.
		imageSize = rendererer.sprite.bounds.size * 0.5f;
		imageSize.x *= transform.localScale.x;
		imageSize.y *= transform.localScale.y;
		
		camSize.y = camera.orthographicSize;
		// Half the view width: an orthographic size of 5 on a 16:9 screen gives 8.89.
		camSize.x = camSize.y * Screen.width / Screen.height;
		
		// Instantiate points a clone's reference to its original at the clone itself, so each clone
		// is pointed back at the original below for tint copying.
		if (!clone) {
			parentParallax = gameObject;
		}
		if (!clone) {
			offset = new Vector3() + transform.position;
			//Clone images to fill scene
			//Horizontal
			if (loopX) {
				// Half view width 8.89 and half tile width 5 give 2 + 1 = 3 clones and a jumpScale
				// of 4.
				int imageXCloneAmount = (2 + Mathf.FloorToInt(camSize.x / imageSize.x));
				for (int i = 1; i <= imageXCloneAmount; i++) {
					GameObject clonedImage = Instantiate(gameObject);
					ParallaxScrolling parallax = clonedImage.GetComponent<ParallaxScrolling>();
					parallax.offset = offset + new Vector3((imageSize.x * 2f + loopXOffset) * i, 0, 0);
					// A wrapping tile jumps over the whole row, its copies and the original, so the
					// tiles never overlap.
					parallax.jumpScale = jumpScale = imageXCloneAmount + 1;
					// Set before the clone's own Start runs, so clones skip this block and create
					// no further copies.
					parallax.clone = true;
					parallax.parentParallax = gameObject;
				}
			}

			if (loopY) {
				int imageYCloneAmount = (2 + Mathf.FloorToInt(camSize.y / imageSize.y));
				for (int i = 1; i <= imageYCloneAmount; i++) {
					GameObject clonedImage = Instantiate(gameObject);
					ParallaxScrolling parallax = clonedImage.GetComponent<ParallaxScrolling>();
					parallax.offset = offset + new Vector3(0, (imageSize.y * 2f + loopYOffset) * i, 0);
					parallax.jumpScale = jumpScale = imageYCloneAmount + 1;
					parallax.clone = true;
					parallax.parentParallax = gameObject;
				}
			}
			//Horizontal + Vertical
			if (loopX && loopY) {
				int imageXCloneAmount = (2 + Mathf.FloorToInt(camSize.x / imageSize.x));
				int imageYCloneAmount =  (2 + Mathf.FloorToInt(camSize.y / imageSize.y));
				// The grid uses the larger per-axis count on both axes.
				int imageCloneAmount = imageXCloneAmount;

				if (imageYCloneAmount > imageXCloneAmount) {
					imageCloneAmount = imageYCloneAmount;
				}
				for (int xCounter = 1; xCounter <= imageCloneAmount; xCounter++) {
					for (int yCounter = 1; yCounter <= imageCloneAmount; yCounter++) {
						GameObject clonedImage = Instantiate(gameObject);
						ParallaxScrolling parallax = clonedImage.GetComponent<ParallaxScrolling>();
						parallax.offset = offset + new Vector3((imageSize.x * 2f + loopXOffset) * xCounter, (imageSize.y * 2f + loopYOffset) * yCounter, 0);
						parallax.jumpScale = jumpScale = imageCloneAmount + 1;
						parallax.clone = true;
						parallax.parentParallax = gameObject;
					}
				}
			}
		}
	}
	
	void LateUpdate () {
		camSize.y = camera.orthographicSize;
		camSize.x = camSize.y * Screen.width / Screen.height;
		
		Vector3 camPhysical = camera.transform.position; // the camera's position
		// Lower-left corner of the visible area.
		camPhysical.x -= camSize.x; // screen space as per camera size
		camPhysical.y -= camSize.y;
		
		Vector3 scroll = camera.gameObject.GetComponent<CameraController>().parallaxOffset;
		Vector3 displacement = new Vector3(0, 0, 0);
		displacement.x = (camPhysical.x + scroll.x) * speed.x; // how much the layer will be displaced from the camera
		displacement.y = (camPhysical.y + scroll.y) * speed.y;
		// Added after scaling, so this offset does not move at speed.
		displacement += offset;

		if (loopX) {
			//Horizontal
			while (displacement.x - imageSize.x - (camera.transform.position.x + camSize.x) > loopXOffset) { //Image on the wrong side, snap
				displacement.x -= (imageSize.x*2f + loopXOffset) * jumpScale;
			}
			// Right edge left of the view's left edge: step forward by the same amount.
			while (displacement.x + imageSize.x < camera.transform.position.x - camSize.x) {
				displacement.x += (imageSize.x*2f + loopXOffset) * jumpScale;
			}
		}

		if (loopY) {
			//Vertical
			while (displacement.y - imageSize.y - (camera.transform.position.y + camSize.y) > loopYOffset) { //Image on the wrong side, snap
				displacement.y -= (imageSize.y*2f + loopYOffset) * jumpScale;
			}
			while (displacement.y + imageSize.y - (camera.transform.position.y - camSize.y) < loopYOffset) {
				displacement.y += (imageSize.y*2f + loopYOffset) * jumpScale;
			}
		}
		transform.position = displacement;

		// Clones copy the original's tint every frame.
		if (clone) {
			//Copy tint
			GetComponent<SpriteRenderer>().color = parentParallax.GetComponent<SpriteRenderer>().color;
		}
	}
}
