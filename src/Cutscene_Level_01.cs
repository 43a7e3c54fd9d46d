/*
 * Plays a level's opening cutscene as a timed coroutine started in Start. It flips the object
 * upside down, plays a slam, stops its spin, shakes the camera and bursts particles, then animates
 * it rolling over and getting up before passing the dialogue asset to the text box. If TriggerOnce
 * reports an earlier trigger, the listed objects are activated instead, this object is destroyed,
 * and a saved gun removes the gun pickup.
 */
using UnityEngine;
using System.Collections;
using XInputDotNetPure;
using System.Collections.Generic;

public class Cutscene_Level_01 : MonoBehaviour 
{
	public List<GameObject> activateList;

	public DialogueAsset dialogue;

	[FMODUnity.EventRef]
	public string PlayerSlamSound;

	public GameObject player;

	// Use this for initialization
	void Awake () 
	{
		GetComponent<TriggerOnce>().OnAlreadyTriggered += Cutscene_Level_01_OnAlreadyTriggered;
	}
	
	void Start()
	{
		StartCoroutine(Cutscene());
	}

	Vector2 camVelocity;

    public void ActivateObjects()
    {
        foreach (GameObject go in activateList) {
            go.SetActive(true);
        }

        GameObject.Find("Main Camera").GetComponent<CameraController>().enabled = true;

        // Destroying the GameObject also stops the Cutscene coroutine if it is still running.
        Destroy(gameObject);
    }

    public void Cutscene_Level_01_OnAlreadyTriggered()
    {
        ActivateObjects();

		// Default 0 here, so a missing key counts as no gun.
		int has_gun = Singleton<SessionData>.Instance.GetInt("PlayerGun", 0);
		if(has_gun != 0)
		{
          	Destroy(GameObject.Find("GunOnGround"));
			Destroy(GameObject.Find("DialogueTriggerGun"));
			GameObject.Find("EnemyJumperTutorial").GetComponent<Enemy>().enabled = true;	
		}
    }

    IEnumerator Cutscene()
	{
		// Default -1 marks a missing key, so only a first run writes 0 and an existing value is
		// kept.
		int has_gun = Singleton<SessionData>.Instance.GetInt("PlayerGun", -1);

		if(has_gun == -1)
		{
			Singleton<SessionData>.Instance.SetInt("PlayerGun", 0);
		}

		transform.eulerAngles = new Vector3(0f, 0f, 180f);

		yield return new WaitForSeconds(1.42f);

		// Released right after start, so FMOD frees the instance once the sound finishes.
		var slam = FMODUnity.RuntimeManager.CreateInstance(PlayerSlamSound);
		slam.start();
		slam.release();

		yield return new WaitForEndOfFrame();

		GetComponent<SpinAround>().velocity.x = 0;
		GetComponent<SpinAround>().velocity.y = 0;
		GetComponent<SpinAround>().Rotation = 0f;

		transform.position = new Vector3(6.5f, 3f);

		Global.ShakeCamera(0.3f, 0.8f, 0.4f);

		GameObject.Find("SlamParticles").GetComponent<ParticleSystem>().Emit(1000);
		yield return new WaitForSeconds(2f);

		Animator anim = GetComponent<Animator>();
		anim.SetBool("PullOut", true);

		yield return new WaitForEndOfFrame();

		transform.position += new Vector3(0f, 0.5f, 0f);
		transform.eulerAngles = new Vector3(0f, 0f, 0f);
	
		yield return new WaitForSeconds(0.7f);

		// Pivot is the position plus (0.5, -0.5), the negative of the start offset, so at p = 0
		// the object stays where it was.
		Vector2 initPosition = transform.position + new Vector3(0.5f, -0.5f);

		yield return Util.OverTime(1f, (p) => 
			{
				// Quintic ease-in starts the roll slowly and reaches -90 degrees at p = 1.
				float ip = Easings.inQuint(p, 0f, 1f, 1f);
				
				float rotAmount = -90 * ip;
				float x = -0.5f;
				float y = 0.5f;

       			float sin = Mathf.Sin(rotAmount * Mathf.Deg2Rad);
		        float cos = Mathf.Cos(rotAmount * Mathf.Deg2Rad);

				Vector2 offset = new Vector2(-0.5f, 0.5f);
		        // Rotates (-0.5, 0.5) by rotAmount: at -90 degrees, sin = -1 and cos = 0 give
		        // (0.5, 0.5), swinging the object about the pivot.
		        offset.x = x * cos + y * -sin;
		        offset.y = x * sin + y * cos;
		
				transform.eulerAngles = new Vector3(0f, 0f, rotAmount);
				transform.position = initPosition + offset;
			});
		transform.eulerAngles = new Vector3(0f, 0f, 0f);

		anim.SetBool("LayDown", true);

		yield return new WaitForSeconds(0.5f);

		anim.SetBool("GetUp", true);

		yield return new WaitForSeconds(0.5f);

		GameObject textBox = GameObject.Find("TextBox");

		// Dialogue is set before enabling the box, so it opens with this cutscene's text.
		textBox.GetComponent<DialogueBox>().dialogue = dialogue;

		textBox.GetComponent<DialogueBox>().enabled = true;
	}
	
	// Update is called once per frame
	void Update () 
	{
	
	}
}
