using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The text box on the "TextBox" object. It waits below its place; enabling it slides it in and
/// plays dialogue, one entry after another, then it slides out and disables itself.
/// </summary>
[RequireComponent(typeof(RectTransform))]
public class DialogueBox : MonoBehaviour
{
    [System.Serializable]
    public class State
    {
        public DialogueAsset dialogue;
        public int currentDialogueEvent;
        /// <summary>
        /// Cuts the current line short; its event still runs, then the dialogue ends.
        /// </summary>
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
    Vector3 hiddenPosition;

    void Awake()
    {
        text = transform.FindChild("TextBoxText").GetComponent<Text>();
        shownPosition = transform.localPosition;
        hiddenPosition = shownPosition - new Vector3(0, GetComponent<RectTransform>().sizeDelta.y, 0);
        transform.localPosition = hiddenPosition;
    }

    void OnEnable()
    {
        StartCoroutine(PlayDialogue());
    }

    IEnumerator PlayDialogue()
    {
        s = new State { dialogue = dialogue };
        text.text = "";
        yield return Slide(hiddenPosition, shownPosition);
        for (s.currentDialogueEvent = 0; s.currentDialogueEvent < s.dialogue.events.Count && !s.skipDialogue; s.currentDialogueEvent++)
            yield return InsertEventText(s.dialogue.events[s.currentDialogueEvent]);

        if (!s.forceNotMove)
            yield return Slide(shownPosition, hiddenPosition);
        enabled = false;
    }

    IEnumerator Slide(Vector3 from, Vector3 to)
    {
        yield return Util.OverTime(slideTime, p =>
        {
            transform.localPosition = from + (to - from) * Easings.inQuad(p, 0, 1, 1);
        });
        transform.localPosition = to;
    }

    // Submit is read only while the game runs, so that the pause menu's presses leave the line.
    static bool Submit()
    {
        return Time.timeScale != 0 && Input.GetButtonDown("Submit");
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
            if (entry.CanBeSkipped && Submit())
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
            while (!Submit() && !s.skipDialogue)
                yield return null;
            // The next line starts on the next frame, so this press does not also skip its typing.
            yield return null;
        }
        else
        {
            for (float waited = 0; waited < entry.waitTime && !s.skipDialogue; waited += Time.deltaTime)
                yield return null;
        }

        if (entry.triggerEvent)
            yield return GameObject.Find(entry.triggerObject).GetComponent<DialogueTrigger>().RecieveEvent(entry.triggerEventName);
    }
}
