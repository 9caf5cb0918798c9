/*
 * Asks the scene's SoundManager to play this unit type's step sound at the unit's position.
 */
using UnityEngine;

public class UnitSounds : MonoBehaviour
{
    public SoundManager.UnitType soundUnitType;
    public SoundManager.ArmorType armorType;

    public void OnPlayStepSound()
    {
        SingletonOneScene<SoundManager>.Instance().PlayStepSound(soundUnitType, transform.position);
    }
}
