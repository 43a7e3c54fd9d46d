/*
 * Fires the player's bullets. Initialize fills the ammo and clears the cooldown, and WeaponUpdate
 * counts the cooldown down each frame. Once it has run out, Shoot resets it and spawns a bullet at
 * the owner's PlayerGun child, moving horizontally in the player's facing direction. Shoot also
 * plays the shoot event found under this asset's name and spends one round unless ammo is
 * unlimited.
 */
using UnityEngine;

/// <summary>
/// The player's gun: Weapon creates it by class name and fires it through Shoot.
/// </summary>
[System.Serializable]
public class WeaponBase : ScriptableObject
{
    [HideInInspector]
    public Weapon owner;

    public string bulletPrefab = "Prefabs/PlayerBullet";
    public float bulletSpeed = 20;
    public float timeBetweenShots = 0.1f;
    public bool continuousFire;
    /// <summary>
    /// A total of 0 means unlimited ammo.
    /// </summary>
    public int totalAmmo;
    public int currentAmmo;

    float shotTimer;

    public void Initialize()
    {
        currentAmmo = totalAmmo;
        shotTimer = 0;
    }

    public void WeaponUpdate(float dt)
    {
        shotTimer -= dt;
    }

    public void Shoot(float dt)
    {
        if (shotTimer > 0)
            return;
        shotTimer = timeBetweenShots;

        Transform gun = owner.transform.FindChild("PlayerGun");
        int facing = owner.GetComponent<Player>().rightFacing;
        var bullet = Instantiate(Resources.Load(bulletPrefab), gun.position, Quaternion.identity) as GameObject;
        bullet.GetComponent<Bullet>().velocity = new Vector2(facing * bulletSpeed, 0);
        bullet.GetComponent<Bullet>().weaponBase = this;

        var shootEvent = FMODUnity.RuntimeManager.CreateInstance(owner.Assets.GetByName(name).ShootEvent);
        shootEvent.start();
        shootEvent.release();

        if (totalAmmo > 0)
            currentAmmo--;
    }

    public float GetAmmoPercent()
    {
        // Unlimited ammo (totalAmmo 0) reads as full, giving 1; with 30 total and 12 left the
        // result is 12 / 30 = 0.4.
        return totalAmmo > 0 ? currentAmmo / (float)totalAmmo : 1f;
    }
}
