/*
 * Asset holding an emotion's name and its sprite.
 */
using UnityEngine;

[System.Serializable]
public class CharacterEmotion : ScriptableObject
{
    public string name;
    public Sprite image;
};
