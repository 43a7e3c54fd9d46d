using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Fires once per run: the first time the Player walks into its collider, or at Start when it has
/// none, it starts its dialogue and records that in SessionData. When the scene is loaded again it
/// raises OnAlreadyTriggered at Start instead.
/// </summary>
public class TriggerOnce : MonoBehaviour
{
    public delegate void AlreadyTriggered();
    /// <summary>
    /// Subscribe in Awake: it is raised in Start.
    /// </summary>
    public event AlreadyTriggered OnAlreadyTriggered;

    public DialogueAsset dialogue;

    bool triggered;

    string Key
    {
        get { return "TriggerOnce/" + SceneManager.GetActiveScene().name + "/" + name; }
    }

    void Start()
    {
        if (Singleton<SessionData>.Instance.GetInt(Key, 0) != 0)
        {
            triggered = true;
            if (OnAlreadyTriggered != null)
                OnAlreadyTriggered();
        }
        else if (GetComponent<Collider2D>() == null)
        {
            Trigger();
        }
    }

    void Update()
    {
        if (triggered)
            return;

        Bounds bounds = GetComponent<Collider2D>().bounds;
        foreach (Collider2D collider in Physics2D.OverlapAreaAll(bounds.max, bounds.min))
        {
            if (collider.gameObject.tag == "Player")
            {
                Trigger();
                return;
            }
        }
    }

    void Trigger()
    {
        triggered = true;
        Singleton<SessionData>.Instance.SetInt(Key, 1);
        if (dialogue != null)
        {
            DialogueBox box = GameObject.Find("TextBox").GetComponent<DialogueBox>();
            box.dialogue = dialogue;
            box.enabled = true;
        }
    }
}
