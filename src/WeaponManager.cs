using SelroVan.GameData;

// The weapon models of the scene, one prefab per weapon (WeaponData id).
public class WeaponManager : SingletonOneScene<WeaponManager>
{
	public Weapon[] weapons = new Weapon[0];

	public Weapon GetWeapon(CardData card)
	{
		if (card == null || card.weapon == null)
		{
			return null;
		}
		return GetWeaponById(card.weapon.id);
	}

	public Weapon GetWeaponById(int weaponId)
	{
		if (weaponId < 0 || weapons == null)
		{
			return null;
		}

		foreach (Weapon weapon in weapons)
		{
			if (weapon != null && weapon.id == weaponId)
			{
				return weapon;
			}
		}
		return null;
	}
}
