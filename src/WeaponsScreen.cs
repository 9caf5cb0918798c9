/*
 * Previews a weapon model from a typed card id. Activation focuses the input and turns on a
 * dedicated camera and light, and submitting spawns a copy of that card's weapon under
 * weaponHolder. Deactivation removes the model and turns the camera and light off again.
 */
using UnityEngine;

public class WeaponsScreen : SwitchableScreen
{
    [SerializeField]
    private UIInput cardIdInput;
    [SerializeField]
    private GameObject weaponCamera;
    [SerializeField]
    private GameObject weaponLight;
    [SerializeField]
    private Transform weaponHolder;

    private GameObject _model;

    protected override void OnActivated()
    {
        cardIdInput.isSelected = true;
        UIUtils.SetActive(weaponCamera, true, updateChildren: false);
        UIUtils.SetActive(weaponLight, true, updateChildren: false);
        
        base.OnActivated();
    }

    protected override void OnDeactivated()
    {
        ResetWeaponHolder();
        UIUtils.SetActive(weaponCamera, false, updateChildren: false);
        UIUtils.SetActive(weaponLight, false, updateChildren: false);

        base.OnDeactivated();
    }

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        windowFrame.SetHexBorderVisible(true);
    }

    public void OnCardIdSubmit()
    {
        string text = cardIdInput.label.text.Trim();
        
        int cardId = -1;
        // Non-numeric text, unknown cards and non-weapon cards are ignored silently; a weapon card
        // with no weapon prefab logs a warning.
        if (!int.TryParse(text, out cardId))
            return;

        SelroVan.GameData.CardData card = SelroVan.GameData.CardsDB.Get(cardId);
        if (card == null || !card.IsWeapon())
            return;

        Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);
        if (weapon == null)
        {
            Debug.LogWarning("Can't find weapon id: " + card.weaponId);
            return;
        }

        // The manager's object is cloned so that Setup and reparenting touch only the copy.
        weapon = Instantiate(weapon);

        // setup weapon from card data
        ResetWeaponHolder();
        weapon.Setup(card);

        // Setting the parent keeps the world pose, so local position, rotation and scale are reset
        // afterwards to sit exactly on the holder.
        weapon.transform.parent = weaponHolder;
        weapon.transform.localPosition = Vector3.zero;
        weapon.transform.localRotation = Quaternion.identity;
        weapon.transform.localScale = Vector3.one;
    }

    public void Mirror()
    {
        Vector3 scale = weaponHolder.localScale;
        // Negating x flips the holder, so each call toggles between normal and mirrored.
        scale.x *= -1;
        weaponHolder.localScale = scale;
    }

    private void ResetWeaponHolder()
    {
        // Only the first child is destroyed, which assumes one model at a time; Unity removes it
        // at the end of the frame, not immediately.
        if (weaponHolder.childCount > 0)
            Object.DestroyObject(weaponHolder.GetChild(0).gameObject);
    }
}
