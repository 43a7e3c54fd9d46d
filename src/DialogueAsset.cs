using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A conversation: its entries in the order they are played.
/// </summary>
[System.Serializable]
public class DialogueAsset : ScriptableObject
{
    public List<DialogueEventAsset> events = new List<DialogueEventAsset>();
}
