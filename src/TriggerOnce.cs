using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Fires once per run: the first time the Player walks into its collider, or at Start when it has
/// none, it starts its dialogue and records that in SessionData. A dialogue waits while the text box
/// plays another. When the scene is loaded again it raises OnAlreadyTriggered on its first Update
/// instead.
/// </summary>
public class TriggerOnce : MonoBehaviour
{
    public delegate void AlreadyTriggered();
    /// <summary>
    /// Subscribe in Awake or Start: it is raised on the first Update, once every Start has run.
    /// </summary>
    public event AlreadyTriggered OnAlreadyTriggered;

    public DialogueAsset dialogue;

    bool triggered;
    bool retry;

    string Key
    {
        get { return "TriggerOnce/" + SceneManager.GetActiveScene().name + "/" + name; }
    }

    void Start()
    {
        if (Singleton<SessionData>.Instance.GetInt(Key, 0) != 0)
        {
            triggered = retry = true;
        }
        else if (GetComponent<Collider2D>() == null)
        {
            Trigger();
        }
    }

    void Update()
    {
        if (retry && OnAlreadyTriggered != null)
            OnAlreadyTriggered();
        retry = false;
        if (triggered)
            return;

        Bounds bounds = GetComponent<Collider2D>().bounds;
        foreach (Collider2D collider in Physics2D.OverlapAreaAll(bounds.max, bounds.min))
        {
            if (collider.gameObject.tag == "Player")
            {
                if (dialogue == null || !GameObject.Find("TextBox").GetComponent<DialogueBox>().enabled)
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
