/*
 * Asset for one dialogue step: its speaker, text, pacing, advance and skip rules, and optional
 * event and talking-animation triggers.
 */
using UnityEngine;

[System.Serializable]
public class DialogueEventAsset : ScriptableObject
{
  public CharacterAsset speakingCharacter;
  public string text;
  public bool buttonAdvance = true;
  public float speed = 1;
  public float waitTime = 0;
  public bool triggerEvent;
  public string triggerObject;
  public string triggerEventName;
  public bool UsingTalkingAnimation;
  public bool TalkingAnimationOn = true;
  public string TalkingObject;
  public string TalkingAnimation;
  public bool CanBeSkipped = true;
};
