using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A speaker: the name shown with its lines and its portraits.
/// </summary>
[System.Serializable]
public class CharacterAsset : ScriptableObject
{
    public string characterName;
    public List<CharacterEmotion> emotions = new List<CharacterEmotion>();
}
