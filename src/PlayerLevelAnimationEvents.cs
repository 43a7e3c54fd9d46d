/*
 * Handlers named for player animation events. TossWeapon drops the current powerup weapon, spawns
 * a PlayerGunThrown prefab at the held gun showing that weapon's ThrownGun sprite, and hides the
 * held gun. TossWeaponEnd then switches the animator to layer 1.
 */
using UnityEngine;

public class PlayerLevelAnimationEvents : MonoBehaviour {

    void Animation_TossWeapon()
    {
        Weapon wep = GetComponent<Weapon>();
        // The resource is looked up before RemovePowerupWeapon is called.
        WeaponResource power = wep.Assets.GetByName(wep.weapon.name);
        GetComponent<Weapon>().RemovePowerupWeapon();

        var thrown_weapon = Instantiate(Resources.Load("Prefabs/PlayerGunThrown"), transform.FindChild("PlayerGun").position, Quaternion.identity) as GameObject;
        thrown_weapon.GetComponent<SpriteRenderer>().sprite = power.ThrownGun;
        transform.FindChild("PlayerGun").GetComponent<SpriteRenderer>().enabled = false;
    }

    void Animation_TossWeaponEnd()
    {
        GetComponent<Animator>().SetLayerWeight(1, 1f);
        GetComponent<Animator>().SetLayerWeight(0, 0f);
    }
}
