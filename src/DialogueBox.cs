using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text box on the "TextBox" object. Enabling it plays dialogue, one entry after another, then
/// it slides out and disables itself.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DialogueBox : MonoBehaviour
{
    [System.Serializable]
    public class State
    {
        public DialogueAsset dialogue;
        public int currentDialogueEvent;
        public bool skipDialogue;
        public bool forceNotMove;
    }

    const float charactersPerSecond = 30;
    const float slideTime = 0.3f;

    public DialogueAsset dialogue;
    public State s = new State();
    /// <summary>
    /// Optional: where the speaker's name and portrait are shown.
    /// </summary>
    public Text speakerName;
    public Image portrait;

    Text text;
    Vector3 shownPosition;

    void Awake()
    {
        text = transform.FindChild("TextBoxText").GetComponent<Text>();
        shownPosition = transform.localPosition;
    }

    void OnEnable()
    {
        transform.localPosition = shownPosition;
        StartCoroutine(PlayDialogue());
    }

    IEnumerator PlayDialogue()
    {
        s.dialogue = dialogue;
        s.skipDialogue = false;
        for (s.currentDialogueEvent = 0; s.currentDialogueEvent < s.dialogue.events.Count; s.currentDialogueEvent++)
        {
            yield return InsertEventText(s.dialogue.events[s.currentDialogueEvent]);
            if (s.skipDialogue)
                break;
        }

        if (!s.forceNotMove)
        {
            float height = GetComponent<RectTransform>().sizeDelta.y;
            yield return Util.OverTime(slideTime, p =>
            {
                transform.localPosition = shownPosition - new Vector3(0, height * Easings.inQuad(p, 0, 1, 1), 0);
            });
            transform.localPosition = shownPosition - new Vector3(0, height, 0);
        }
        enabled = false;
    }

    /// <summary>
    /// Plays one entry now: its speaker, its talking animation, its text, the wait and its event.
    /// </summary>
    public IEnumerator InsertEventText(DialogueEventAsset entry)
    {
        CharacterAsset speaker = entry.speakingCharacter;
        if (speakerName != null)
            speakerName.text = speaker != null ? speaker.characterName : "";
        if (portrait != null && speaker != null && speaker.emotions.Count > 0)
            portrait.sprite = speaker.emotions[0].image;

        if (entry.UsingTalkingAnimation)
            GameObject.Find(entry.TalkingObject).GetComponent<Animator>().SetBool(entry.TalkingAnimation, entry.TalkingAnimationOn);

        string line = entry.text ?? "";
        float typed = 0;
        text.text = "";
        while (text.text.Length < line.Length && !s.skipDialogue)
        {
            if (entry.CanBeSkipped && Input.GetButtonDown("Submit"))
            {
                text.text = line;
                // The press that finished the line must not also advance it.
                yield return null;
                break;
            }
            typed += Time.deltaTime * charactersPerSecond * entry.speed;
            text.text = line.Substring(0, Mathf.Min(Mathf.FloorToInt(typed), line.Length));
            yield return null;
        }

        if (entry.buttonAdvance)
        {
            while (!Input.GetButtonDown("Submit") && !s.skipDialogue)
                yield return null;
            // The next line starts on the next frame, so this press does not also skip its typing.
            yield return null;
        }
        else
            yield return new WaitForSeconds(entry.waitTime);

        if (entry.triggerEvent && !s.skipDialogue)
            yield return GameObject.Find(entry.triggerObject).GetComponent<DialogueTrigger>().RecieveEvent(entry.triggerEventName);
    }
}
