/*
 * Keeps a unit's two hand slots, each holding the card that equipped it and that card's weapon
 * model, plus the weapon currently in use. EquipWeapon replaces one slot's card and model, and
 * also empties the other slot when the new weapon or the other slot's weapon is two-handed.
 * UseWeapon looks for the card's weapon in the slots, first by card id and then by weapon id, and
 * otherwise creates a temporary model that EndUseWeapon destroys. Models are copies of the scene
 * WeaponManager's prefabs, parented to a slot bone and equipped on the owner's mesh. Each change
 * ends by passing the used weapon and the other weapon to the owner's animation, and without
 * SetOwner the mesh and animation steps are skipped.
 */
using UnityEngine;
using SelroVan.GameData;

public class WeaponHolder : MonoBehaviour
{
	public Transform firstSlotBone;
	public Transform secondSlotBone;

	private Unit _owner;
	/// <summary>
	/// Both arrays are indexed by slot: 0 is the first slot and 1 is the second. A slot can hold a
	/// card with a null weapon when no prefab was found.
	/// </summary>
	private readonly CardData[] _cards = new CardData[2];
	private readonly Weapon[] _weapons = new Weapon[2];
	private Weapon _usedWeapon;
	/// <summary>
	/// When true, _usedWeapon is a model outside both slots that is owned by the current use.
	/// </summary>
	private bool _usedWeaponIsTemporary;

	public void SetOwner(Unit owner)
	{
		_owner = owner;
	}

	public void EquipWeapon(CardData card, bool firstSlot)
	{
		if (card == null)
		{
			return;
		}

		// Here 1 - slot is the other hand: with slot 0 it is 1, and with slot 1 it is 0.
		int slot = firstSlot ? 0 : 1;
		Weapon prefab = GetWeaponPrefab(card);

		// a two-handed weapon takes both hands, and a one-handed one takes a hand from it
		if (prefab != null && prefab.handType == Weapon.Hand.TwoHanded)
		{
			RemoveWeapon(1 - slot);
		}
		else if (_weapons[1 - slot] != null && _weapons[1 - slot].handType == Weapon.Hand.TwoHanded)
		{
			RemoveWeapon(1 - slot);
		}
		// This empties the slot itself, which destroys its model and clears _usedWeapon if that
		// model was in use.
		RemoveWeapon(slot);

		// The card is stored even when there is no prefab, so HasWeapon reports true without a
		// model.
		_cards[slot] = card;
		if (prefab != null)
		{
			_weapons[slot] = CreateWeapon(prefab, card, slot);
		}

		UpdateAnimationWeapons();
	}

	public void UseWeapon(CardData card)
	{
		// A temporary weapon from the previous use is destroyed before a new one is chosen.
		EndUseWeapon();
		if (card == null)
		{
			return;
		}

		for (int slot = 0; slot < _cards.Length; slot++)
		{
			if (_weapons[slot] != null && _cards[slot] != null && _cards[slot].id == card.id)
			{
				_usedWeapon = _weapons[slot];
				break;
			}
		}

		if (_usedWeapon == null)
		{
			// Next the lookup goes by weapon id, so a different card that uses the same weapon
			// reuses the equipped model.
			Weapon prefab = GetWeaponPrefab(card);
			for (int slot = 0; _usedWeapon == null && prefab != null && slot < _weapons.Length; slot++)
			{
				if (_weapons[slot] != null && _weapons[slot].id == prefab.id)
				{
					_usedWeapon = _weapons[slot];
				}
			}
			if (_usedWeapon == null && prefab != null)
			{
				// The temporary model goes on the first slot's bone, and the flag makes
				// EndUseWeapon destroy it.
				_usedWeapon = CreateWeapon(prefab, card, 0);
				_usedWeaponIsTemporary = true;
			}
		}

		UpdateAnimationWeapons();
	}

	public void EndUseWeapon()
	{
		// Slot weapons are never destroyed here: only the reference to them is dropped.
		if (_usedWeaponIsTemporary && _usedWeapon != null)
		{
			DestroyWeapon(_usedWeapon);
		}
		_usedWeapon = null;
		_usedWeaponIsTemporary = false;

		UpdateAnimationWeapons();
	}

	public bool HasWeapon()
	{
		return _cards[0] != null || _cards[1] != null;
	}

	public Weapon GetUsedWeapon()
	{
		if (_usedWeapon != null)
		{
			return _usedWeapon;
		}
		// Without an active use, the first slot's model is returned, then the second slot's, or
		// null if both are empty.
		return _weapons[0] != null ? _weapons[0] : _weapons[1];
	}

	private static Weapon GetWeaponPrefab(CardData card)
	{
		// With no WeaponManager in the scene this gives null, and the card is then kept without a
		// model.
		return SingletonOneScene<WeaponManager>.IsExists() ? SingletonOneScene<WeaponManager>.Instance().GetWeapon(card) : null;
	}

	private Weapon CreateWeapon(Weapon prefab, CardData card, int slot)
	{
		Transform bone = slot == 0 ? firstSlotBone : secondSlotBone;
		if (bone == null)
		{
			// When the slot's bone is not assigned, the holder's own transform is used instead.
			bone = transform;
		}

		Weapon weapon = (Weapon)Instantiate(prefab);
		weapon.transform.parent = bone;
		weapon.transform.localPosition = Vector3.zero;
		weapon.transform.localRotation = Quaternion.identity;
		weapon.Setup(card);
		weapon.AttachedToHand(slot == 1);

		UnitAnimation animation = _owner != null ? _owner.GetAnimation() : null;
		if (animation != null && animation.mesh != null)
		{
			weapon.EquipOnObject(animation.mesh);
		}
		return weapon;
	}

	private void RemoveWeapon(int slot)
	{
		Weapon weapon = _weapons[slot];
		if (weapon != null)
		{
			if (weapon == _usedWeapon)
			{
				_usedWeapon = null;
			}
			DestroyWeapon(weapon);
		}
		_weapons[slot] = null;
		// The card is cleared together with the model, so the slot counts as empty for HasWeapon.
		_cards[slot] = null;
	}

	// the weapon leaves the unit's mesh (the parts it hid or showed) before it is destroyed
	private void DestroyWeapon(Weapon weapon)
	{
		UnitAnimation animation = _owner != null ? _owner.GetAnimation() : null;
		if (animation != null && animation.mesh != null)
		{
			weapon.RemoveFromObject(animation.mesh);
		}
		Destroy(weapon.gameObject);
	}

	private void UpdateAnimationWeapons()
	{
		UnitAnimation animation = _owner != null ? _owner.GetAnimation() : null;
		if (animation == null)
		{
			return;
		}

		Weapon main = GetUsedWeapon();
		// other is whichever slot weapon is not main. If main is in slot 0, other is _weapons[1].
		// If main is in slot 1 or is temporary, other is _weapons[0].
		Weapon other = main == _weapons[0] ? _weapons[1] : _weapons[0];
		animation.SetWeapon(main, other);
	}
}
