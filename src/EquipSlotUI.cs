/*
 * Shows one equipment slot of a unit. UpdateEquip reads the unit's equipment at index, picks
 * either the normal visual or the two-handed big visual, and fills that visual's icon, rarity
 * back, ammo panel and dimmer. _currentSlot is the shared state that every other method draws on,
 * and Awake sets it before any setter runs. SetHighlight(card) lights the slot when the card fits
 * this hand. Clicks are forwarded only while the UIButtonMessage is enabled.
 */
using System;
using UnityEngine;
using static SelroVan.ServerUnit;

public class EquipSlotUI :MonoBehaviour {
    public enum EquipSlotHand
    {
        Left, Right
    }

    public int index;
    public EquipSlotVisual normalSlot;
    public EquipSlotVisual bigSlot;
    public EquipSlotUI neighborSlot;
    public string ammoTypePrefix;

    public EquipSlotHand hand;
        
    
    /// <summary>
    /// Whichever of normalSlot or bigSlot is shown right now; only SetCurrentEquipSlotVisual
    /// assigns it.
    /// </summary>
    EquipSlotVisual _currentSlot;
    private UIButtonMessage _messager;

    [Serializable]
    public class EquipSlotVisual
    {
        public GameObject root;
        public UITexture icon;
        public UISprite iconBack;
        public GameObject normalBorder;
        public GameObject highlightedBorder;
        public GameObject dimmer;
        public GameObject ammoPanel;
        public UISprite ammoLabel;
        public UISprite ammoType;
        public GameObject rageFire;
    }

    void Awake()
    {
        enabled = false;

        _messager = GetComponent<UIButtonMessage>();

        // Passing null selects the normal visual and activates its root, so _currentSlot is set
        // before SetEnabled or SetHighlight can use it.
        SetCurrentEquipSlotVisual(null);
    }

    // Use this for initialization
    void Start () {       
	  
	}

    public void UpdateEquip(Unit unit)
    {
        if(unit == null){
            gameObject.SetActive(false);
            return;
        }
        // The slot hides itself while its neighbour shows the big two-handed visual, so the two
        // are not drawn at once.
        if(neighborSlot != null && neighborSlot.bigSlot != null && neighborSlot.bigSlot.root.activeSelf)
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        EquipmentSlot equip = unit.GetEquipment()[index];
        SelroVan.GameData.CardData card = equip.card;
        SetCurrentEquipSlotVisual(card);
        if (card != null && !string.IsNullOrEmpty(card.imageName))
        {
            _currentSlot.icon.gameObject.SetActive(true);
            _currentSlot.iconBack.gameObject.SetActive(true);
            CardUI.SetupCardImage(_currentSlot.icon, card);
            _currentSlot.iconBack.spriteName = CardUI.GetCardBackSpriteName(card.rarity);
        }
        else
        {
            CardUI.ClearCardImage(_currentSlot.icon);
            _currentSlot.icon.gameObject.SetActive(false);
            _currentSlot.iconBack.gameObject.SetActive(false);
        }

        if(card != null && card.ammoCapacity > 0)
        {
            _currentSlot.ammoPanel.SetActive(true);
            // The count picks a sprite by name, so a capacity of 3 shows the sprite named "3". The
            // panel is gated by the card's capacity, but the number shown comes from the equipped
            // slot.
            _currentSlot.ammoLabel.spriteName = equip.ammoCapacity.ToString();

            if (card.weapon != null && (Weapon.AmmoType)card.weapon.ammoType != Weapon.AmmoType.None)
            {
                _currentSlot.ammoType.gameObject.SetActive(true);
                // The sprite name is ammoTypePrefix followed by the string form of the weapon's
                // ammoType value.
                _currentSlot.ammoType.spriteName = ammoTypePrefix + card.weapon.ammoType.ToString();
            }
            else
            {
                _currentSlot.ammoType.gameObject.SetActive(false);
            }
        }
        else
        {
            _currentSlot.ammoPanel.SetActive(false);
        }

        // This dims an empty slot and blocks its clicks. The next step can dim an active equip
        // that has no ammo again while leaving it clickable.
        SetEnabled(card != null);

        if(card != null && card.IsActiveEquip() && !equip.HasAmmo())
        {
            _currentSlot.dimmer.SetActive(true);
        }
        // Passing false restores the normal border and does not call SetEnabled, so the enabled
        // and dimmed state set above is kept.
        SetHighlight(false);
    }

    public void SetEnabled(bool isEnabled)
    {
        // _messager gates OnSlotClick, so a disabled slot ignores clicks.
        _messager.enabled = isEnabled;
            _currentSlot.dimmer.SetActive(!isEnabled);
    }

    public void SetHighlight(bool highlight)
    {
        _currentSlot.normalBorder.SetActive(!highlight);
        _currentSlot.highlightedBorder.SetActive(highlight);
        UIUtils.PlayTweens(_currentSlot.highlightedBorder, true);
        if(highlight)
        {
            // A highlighted slot is made clickable and undimmed, even when it is empty or out of
            // ammo.
            SetEnabled(true);
        }        
    }

    public void SetHighlight(SelroVan.GameData.CardData card)
    {
        if (card == null)
            return;
        // Any hand type ordered before LeftHanded in the enum lights both slots. LeftHanded and
        // RightHanded light only the matching slot; for example, a RightHanded card lights a Right
        // slot but not a Left one.
        bool hilight = (card.handType < SelroVan.GameData.CardData.HandType.LeftHanded ||
                        (card.handType == SelroVan.GameData.CardData.HandType.LeftHanded
                         && hand == EquipSlotHand.Left
                         )
                        ||
                        (card.handType == SelroVan.GameData.CardData.HandType.RightHanded
                         && hand == EquipSlotHand.Right
                        )
                       );
        SetHighlight(hilight);
    }

    public void SetCancelEnabled(bool isEnabled)
    {
        Debug.LogWarning("Depricated");
    }

    public void SetRageFireVisible(bool visible)
    {
        if (bigSlot.rageFire != null)
        {
            UIUtils.SetActive(bigSlot.rageFire, visible);
        }
        if (normalSlot.rageFire != null)
        {
            UIUtils.SetActive(normalSlot.rageFire, visible);
        }
    }

    void SetCurrentEquipSlotVisual(SelroVan.GameData.CardData card)
    {
        // Only a TwoHanded card uses the big visual; null or any other hand type uses the normal
        // one.
        bool showBigSlot = card != null && card.handType == SelroVan.GameData.CardData.HandType.TwoHanded;

        _currentSlot = showBigSlot ? bigSlot : normalSlot;

        bigSlot.root.SetActive(showBigSlot);
        normalSlot.root.SetActive(!showBigSlot);
    }

    void OnSlotClick()
    {
        if (_messager.enabled)
        {
            // Component.SendMessage calls "OnClick" on every script on this GameObject.
            _messager.SendMessage("OnClick");
        }
    }

}
