/*
 * Displays one CardData. The image texture comes from MaterialManager by image name and is
 * released by name when replaced or hidden. The back sprite follows rarity, and localized name,
 * description and stats fill the labels. Setters toggle the overlays and the header size;
 * description hints come from CardHintUI.FindHints and show only while visible and not disabled.
 * Clicks go to the listener. Awake starts with the small header and the hints hidden.
 */
using UnityEngine;
using SelroVan.GameData;

public class CardUI : MonoBehaviour
{
    public interface IListener
    {
        void OnCardClick(CardUI cardUI);
    }

    private const string CARD_NAME_KEY = "CardName_";
    private const string CARD_DESCRIPTION_KEY = "CardDescription_";

    public UITexture image;
    public UISprite back;

    public GameObject header;
    public UILabel nameLabel;
    public GameObject bigHeader;
    public UILabel bigNameLabel;

    public UILabel descriptionLabel;
    public UILabel effortLabel;
    public UILabel accuracyLabel;
    public UILabel rangeLabel;
    public UILabel damageLabel;
    public UILabel levelLabel;

    public GameObject dimmedOverlay;
    public GameObject depletedOverlay;
    public GameObject noActionsOverlay;
    public GameObject noAmmoOverlay;
    public GameObject noAmmoEquipOverlay;
    public GameObject rageFire;

    public CardHintUI[] descriptionHints;

    public UIFixedRotate rotator;

    /// <summary>
    /// Set from code rather than in the inspector.
    /// </summary>
    [HideInInspector]
    public IListener listener;

    private CardData _card;
    private bool _hintsVisible;
    private bool _hintsDisabled;

    public void Awake()
    {
        if (rotator == null)
        {
            // Falls back to a rotator on the same object.
            rotator = GetComponent<UIFixedRotate>();
        }
        SetUseBigHeader(false);
        SetHintsActive(false);
    }

    public void SetCard(CardData card, bool resetRotation = true)
    {
        // When the new card has the same image name and a texture is loaded, the texture is kept
        // instead of being released and fetched again.
        bool sameImage = _card != null && card != null && _card.imageName == card.imageName && image != null && image.mainTexture != null;
        _card = card;

        if (!sameImage)
        {
            // The old texture is released before the new one is requested.
            HideCardImage();
            SetupCardImage(image, card);
        }

        if (back != null && card != null)
        {
            // A null card keeps the previous back sprite.
            back.spriteName = GetCardBackSpriteName(card.rarity);
        }

        UpdateText();
        UpdateHints();

        if (resetRotation)
        {
            ResetRotation(false);
        }
    }

    public CardData GetCard()
    {
        return _card;
    }

    // Writes the card's texts and numbers again (they depend on the card's current parameters).
    public void UpdateText()
    {
        if (_card == null)
        {
            return;
        }

        string cardName = LocalizationUtils.LocalizeText(CARD_NAME_KEY + _card.id);
        SetText(nameLabel, cardName);
        SetText(bigNameLabel, cardName);

        if (descriptionLabel != null)
        {
            // With a UILocalize component, the description is built from the card's data;
            // otherwise it is a plain lookup of the key plus the card id.
            if (descriptionLabel.GetComponent<UILocalize>() != null)
            {
                LocalizationUtils.LocalizeCardData(descriptionLabel, _card, _card.id);
            }
            else
            {
                descriptionLabel.text = LocalizationUtils.LocalizeText(CARD_DESCRIPTION_KEY + _card.id);
            }
        }

        SetText(effortLabel, _card.effort.ToString());
        // Levels of 0 or less show nothing; others are shown as Roman numerals.
        SetText(levelLabel, _card.level > 0 ? Utils.NumeralToRoman(_card.level) : string.Empty);
        // Accuracy and damage stay blank for cards without damage.
        SetText(accuracyLabel, _card.HasDamage() ? _card.accuracy + "%" : string.Empty);
        SetText(damageLabel, _card.HasDamage() ? _card.GetDamage().ToString() : string.Empty);

        string range = string.Empty;
        if (_card.MaxRange() > 0)
        {
            // Min 2 and max 5 give "2-5"; min 0 and max 5 give "5"; a max of 0 leaves the label
            // blank.
            range = _card.MinRange() > 0 ? _card.MinRange() + "-" + _card.MaxRange() : _card.MaxRange().ToString();
        }
        SetText(rangeLabel, range);
    }

    public void HideCardImage()
    {
        ClearCardImage(image);
    }

    public void ResetRotation(bool animated = false)
    {
        if (rotator == null)
        {
            return;
        }
        if (animated)
        {
            rotator.RotateToStart();
        }
        else
        {
            rotator.OnEnable();
        }
    }

    public void SetCanRotate(bool canRotate)
    {
        if (rotator != null)
        {
            rotator.enabled = canRotate;
        }
    }

    public void SetDepleted(bool isDepleted)
    {
        UIUtils.SetActive(depletedOverlay, isDepleted);
    }

    public void SetDimmed(bool isDimmed)
    {
        UIUtils.SetActive(dimmedOverlay, isDimmed);
    }

    public void SetNoActions(bool noActions)
    {
        UIUtils.SetActive(noActionsOverlay, noActions);
    }

    // onlyEquip: the card can only be equipped, so it is the equip that lacks ammo
    public void SetNoAmmo(bool noAmmo, bool onlyEquip)
    {
        // When ammo is lacking, exactly one of the two overlays shows.
        UIUtils.SetActive(noAmmoOverlay, noAmmo && !onlyEquip);
        UIUtils.SetActive(noAmmoEquipOverlay, noAmmo && onlyEquip);
    }

    public void SetRageFireVisible(bool visible)
    {
        UIUtils.SetActive(rageFire, visible);
    }

    public void SetUseBigHeader(bool useBigHeader)
    {
        UIUtils.SetActive(bigHeader, useBigHeader);
        UIUtils.SetActive(header, !useBigHeader);
    }

    public void SetDescriptionHintsVisible(bool visible)
    {
        _hintsVisible = visible;
        UpdateHints();
    }

    public void DisableDescriptionHints(bool disable)
    {
        _hintsDisabled = disable;
        UpdateHints();
    }

    public void OnClick()
    {
        if (listener != null)
        {
            listener.OnCardClick(this);
        }
    }

    private void UpdateHints()
    {
        if (descriptionHints == null || descriptionHints.Length == 0)
        {
            return;
        }

        // Being disabled overrides being made visible, and without a card nothing is shown.
        if (!_hintsVisible || _hintsDisabled || _card == null)
        {
            SetHintsActive(false);
            return;
        }

        CardHintUI.HintType[] hints = CardHintUI.FindHints(_card);
        // Slot i shows hint i; slots beyond the hints found are hidden, and hints beyond the slots
        // are dropped.
        for (int i = 0; i < descriptionHints.Length; i++)
        {
            if (descriptionHints[i] == null)
            {
                continue;
            }
            if (i < hints.Length)
            {
                descriptionHints[i].ShowHint(hints[i]);
            }
            else
            {
                descriptionHints[i].Hide();
            }
        }
    }

    private void SetHintsActive(bool active)
    {
        if (descriptionHints == null)
        {
            return;
        }
        foreach (CardHintUI hint in descriptionHints)
        {
            if (hint != null)
            {
                UIUtils.SetActive(hint.gameObject, active);
            }
        }
    }

    private static void SetText(UILabel label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }

    public static void ClearCardImage(UITexture imageContainer)
    {
        if (imageContainer != null && imageContainer.mainTexture != null)
        {
            // The name is read before clearing so the manager can release the texture by name.
            string textureName = imageContainer.mainTexture.name;
            imageContainer.mainTexture = null;
            MaterialManager.Instance().KillCardTexture(textureName);
        }
    }

    public static void SetupCardImage(UITexture imageContainer, CardData card)
    {
        if (imageContainer == null || card == null || string.IsNullOrEmpty(card.imageName))
        {
            return;
        }
        // An already-loaded texture with the same name is kept.
        if (imageContainer.mainTexture != null && imageContainer.mainTexture.name == card.imageName)
        {
            return;
        }
        ClearCardImage(imageContainer);
        imageContainer.mainTexture = MaterialManager.Instance().GetCardTexture(card.imageName);
    }

    public static string GetCardBackSpriteName(CardData.Rarity rarity)
    {
        // Epic and Legendary have their own backs; all other rarities share the first.
        switch (rarity)
        {
            case CardData.Rarity.Epic:
                return "card_back_02";
            case CardData.Rarity.Legendary:
                return "card_back_03";
            default:
                return "card_back_01";
        }
    }
}
