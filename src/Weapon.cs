/*
 * Chooses the weapon in use (the power-up when one is set, otherwise the base weapon), and on
 * every unpaused frame updates it, sends its ammo percentage to the XP_Bar Bar and fires it from
 * the FireAxis axis or the Fire button. Power-ups are created from a class name as
 * ScriptableObjects. Setting or dropping one swaps the Weapon Icon and PlayerGun sprites to that
 * weapon's assets. A weapon with totalAmmo above zero is dropped once its currentAmmo reaches
 * zero.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class Weapon : MonoBehaviour {

	public WeaponAssetRef Assets;
	public WeaponBase baseWeapon;
	public WeaponBase powerUpWeapon;
	public bool prevFireAxis;
	public bool canShoot = true;

	[SerializeField]
	string m_WeaponName = "WeaponBase";

	public void SetPowerupWeapon (string name) {
		// The name must be a WeaponBase subclass; otherwise the cast gives null and the next line
		// throws.
		powerUpWeapon = ScriptableObject.CreateInstance(name) as WeaponBase;
		powerUpWeapon.name = name;
		powerUpWeapon.owner = this;
		powerUpWeapon.Initialize();

		WeaponResource r = Assets.GetByName(name);

		GameObject.Find("Weapon Icon").GetComponent<Image>().sprite = r.Icon;
		GameObject.Find("PlayerGun").GetComponent<SpriteRenderer>().sprite = r.Gun;

	}

	public WeaponBase weapon {
		get {
			// Any set power-up takes priority, so baseWeapon is used again only after
			// RemovePowerupWeapon clears it.
			if (powerUpWeapon != null)
				return powerUpWeapon;
			else return baseWeapon;
		}
	}

	public bool HasPowerup () {
		return powerUpWeapon != null;
	}

	public string weaponName {
		get { return m_WeaponName; }
		set { m_WeaponName = value; }
	}

	void Awake () {
	}

	void OnEnable () {
		baseWeapon.owner = this;
		baseWeapon.Initialize();

		if(weapon)
		{
			WeaponResource r = Assets.GetByName(weapon.name);

			GameObject.Find("Weapon Icon").GetComponent<Image>().sprite = r.Icon;
			GameObject.Find("PlayerGun").GetComponent<SpriteRenderer>().sprite = r.Gun;
		}

	}

	public void RemovePowerupWeapon () {
		powerUpWeapon = null;

		WeaponResource r = Assets.GetByName(weapon.name);

		GameObject.Find("Weapon Icon").GetComponent<Image>().sprite = r.Icon;
		this.transform.FindChild("PlayerGun").GetComponent<SpriteRenderer>().sprite = r.Gun;
	}

	void Update() {
		if(Time.timeScale==0)
		{
			return;
		}
		if(weapon == null || !GetComponent<Player>().canMove || !canShoot)
			return;

		weapon.owner = this;
		weapon.WeaponUpdate(Time.deltaTime);

		GameObject.Find("XP_Bar").GetComponent<Bar>().barPercent = weapon.GetAmmoPercent();

		if(weapon.totalAmmo > 0 && weapon.currentAmmo <= 0 ) {
			RemovePowerupWeapon();
		}

		// fireDown is true only on the first frame that fire turns on; holding for three frames
		// gives true, false, false. Continuous weapons shoot on every held frame, and the others
		// shoot once per press.
		bool fire = Input.GetAxis("FireAxis") == 1 || Input.GetButton("Fire");
		bool fireDown = fire && !prevFireAxis;
		bool fireHeld = fire;

		if((weapon.continuousFire && fireHeld) || (!weapon.continuousFire && fireDown))
			weapon.Shoot(Time.deltaTime);

		prevFireAxis = fire;
	}
}
