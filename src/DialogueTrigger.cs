using System.Collections;
using UnityEngine;

/// <summary>
/// Receives the events that dialogue entries name in triggerEventName; the dialogue waits until
/// the returned coroutine ends.
/// </summary>
public abstract class DialogueTrigger : MonoBehaviour
{
    public abstract IEnumerator RecieveEvent(string eventName);
}
