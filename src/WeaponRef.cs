using UnityEngine;
using System.Collections.Generic;
using FMODUnity;

[System.Serializable]
public class WeaponAssetRef : ScriptableObject
{
    public List<WeaponResource> Resources = new List<WeaponResource>();

    /// <summary>
    /// Returns the first entry whose Name matches exactly. An unknown name falls back to the first
    /// entry, and an empty list throws.
    /// </summary>
    public WeaponResource GetByName(string name)
    {
        foreach(var r in Resources)
        {
            if(r.Name == name)
            {
                return r;
            }
        }

        return Resources[0];
    }
}

[System.Serializable]
public class WeaponResource : ScriptableObject
{
    public Sprite Icon;
    public Sprite Gun;
    public Sprite ThrownGun;
    public string Name;
    [EventRef]
    public string ShootEvent;
    public bool showPosition = true;
    
};
