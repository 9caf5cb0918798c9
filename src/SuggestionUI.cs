/*
 * Drives a lobby special-offer tile: assigning suggestionState rebuilds the offer details from its
 * string id and then refreshes the picture, countdown, reward label and store price in that order.
 * The picture is a card when the state's image string parses as an existing card id, and otherwise
 * one of the cash icons matched by name. Offer details come from the nested SuggestionInfo, which
 * looks the id up in two suggestion tables and keeps defaults when neither has it. A click hands
 * the state and the timer start to the lobby's special-offer screen.
 */
using UnityEngine;
using System;
using OnePF;
using SelroVan.GameData;

public class SuggestionUI : MonoBehaviour
{
    public LobbyUI lobbyUi;

    [HideInInspector]
    public Int64 startTime;

    public UISprite imageBack;
    public UITexture image;
    public UILabel label;
    public UILabel labelOrigPrice;
    public UILabel labelPrice;

    public GameObject cashBack;
    /// <summary>
    /// cashIcons[i] pairs with cashNames[i]; the entry past the last name is the fallback icon.
    /// </summary>
    public GameObject[] cashIcons = new GameObject[6];
    public string[] cashNames = new string[] { "credits", "parts", "liferunes", "boosters", "craftrunes" };

    private SuggestionUI.SuggestionInfo _suggestionInfo;
    private SuggestionState _suggestionState;

    [HideInInspector]
    public SuggestionState suggestionState
    {
        set
        {
            _suggestionState = value;
            // The info must be rebuilt before the refreshes below, since SetLabel and SetPrice
            // read it.
            _suggestionInfo = new SuggestionInfo(_suggestionState.strId);
            SetImage();
            SetTimer();
            SetLabel();
            SetPrice();
        }
        get
        {
            return _suggestionState;
        }
    }

    public void OnSpecialOfferScreenClick()
    {
        lobbyUi.SpecialOfferScreenActivate(suggestionState, startTime);
    }

    public InappData.Product GetProduct()
    {
        // Without info, CashPack1 is reported, matching SuggestionInfo's own default product.
        return _suggestionInfo != null ? _suggestionInfo.GetProduct() : InappData.Product.CashPack1;
    }

    void SetImage()
    {
        for (int i = 0; i < cashIcons.Length; ++i)
        {
            UIUtils.SetActive(cashIcons[i], false);
        }
        CardData cardData = null;
        int cardId = 0;
        // A non-numeric image, or an id with no matching card, falls through to the cash icons.
        if (Int32.TryParse(suggestionState.image, out cardId))
        {
            cardData = CardsDB.Get(cardId);
        }
        bool isCard = cardData != null;

        UIUtils.SetActive(imageBack.gameObject, isCard);
        UIUtils.SetActive(image.gameObject, isCard);
        UIUtils.SetActive(cashBack, !isCard);

        if (isCard)
        {
            imageBack.spriteName = GetCardBackSpriteName(cardData.rarity);
            if (!string.IsNullOrEmpty(cardData.imageName))
            {
                // The texture is reloaded only when the name differs, and the old one is released
                // first through ClearCardImage.
                if (image.mainTexture == null || image.mainTexture.name != cardData.imageName)
                {
                    ClearCardImage(image);
                    image.mainTexture = MaterialManager.Instance().GetCardTexture(cardData.imageName);
                }
            }
        }
        else
        {
            int i = 0;
            for (; i < cashNames.Length; ++i)
            {
                if (cashNames[i] == suggestionState.image)
                    break;
            }
            // With the five default names, an unmatched image leaves i at 5 and turns on
            // cashIcons[5].
            UIUtils.SetActive(cashIcons[i], true);
        }
    }

    void SetTimer()
    {
        // The countdown starts only for offers with a positive impressDelaySec and a UITimer on
        // this object; the current time is divided by 1000 before use.
        if (suggestionState.impressDelaySec > 0)
        {
            UITimer timer = gameObject.GetComponent<UITimer>();
            if (timer != null)
            {
                startTime = GameUtils.CurrentTime() / 1000;
                timer.Show(startTime, suggestionState.expirationTimeSec);
            }
        }
    }

    void SetLabel()
    {
        if (label == null || _suggestionInfo == null)
        {
            return;
        }

        string labelText = string.Empty;
        string freeText = string.Empty;
        int cardCount = 0;
        // Card rewards are only counted; each other listed type adds one icon, joined with " + ",
        // and unlisted types add nothing.
        foreach (RewardItemData rewards in _suggestionInfo.GetRewards())
        {
            string freeIcon = string.Empty;
            switch (rewards.type)
            {
                case RewardType.RandomCard:
                case RewardType.SpecificCard:
                    ++cardCount;
                    break;
                case RewardType.Boosters:
                    freeIcon = LocalizationUtils.LocalizeText("button_shop_boosters_cat");
                    break;
                case RewardType.Credits:
                    freeIcon = "¾";
                    break;
                case RewardType.Parts:
                    freeIcon = "§";
                    break;
                case RewardType.CraftRunes:
                    freeIcon = "†";
                    break;
                case RewardType.ReviveRunes:
                    freeIcon = "‰";
                    break;
            }
            if (freeIcon.Length > 0)
            {
                freeText += (freeText.Length > 0 ? " + " : string.Empty) + freeIcon;
            }
        }

        // Example: two cards plus credits and parts give a first line with 2 and the card glyph,
        // then a line starting "+ " with both icons. With no cards, the label holds only the
        // joined icons.
        if (cardCount > 0)
        {
            labelText += string.Format("{0} ½", cardCount);
            if (!string.IsNullOrEmpty(freeText))
            {
                labelText += string.Format("\n+ {0}", freeText.TrimStart());
            }
        }
        if (labelText.Length == 0)
        {
            labelText = freeText;
        }
        label.text = labelText;
    }

    void SetPrice()
    {
        if (_suggestionInfo == null)
        {
            return;
        }
        SkuDetails productDetails = InAppsManager.GetProductDetails(_suggestionInfo.GetProduct());
        if (productDetails == null)
        {
            Debug.LogWarning(string.Format("Can't find details for in-app {0}", _suggestionInfo.GetProduct()));
            return;
        }
        // A positive discount shows the original price, derived from the store price and the
        // discount, inside strikethrough markup.
        if (_suggestionInfo.GetDiscount() > 0 && labelOrigPrice != null)
        {
            labelOrigPrice.text = "[s]" + ShopScreenItem.GetOriginalPrice(productDetails.Price, _suggestionInfo.GetDiscount()) + "[/s]";
        }
        if (labelPrice != null)
        {
            string price = productDetails.Price;
            // The ruble sign in the store price is replaced by the product's currency code.
            price = price.Replace("₽", productDetails.CurrencyCode);
            labelPrice.text = price;
        }
    }

    public static string GetCardBackSpriteName(CardData.Rarity rarity)
    {
        string spriteName = "card_back_01";
        // Epic and Legendary get their own backs; every other rarity uses the first.
        switch (rarity)
        {
            case CardData.Rarity.Epic:
                spriteName = "card_back_02";
                break;
            case CardData.Rarity.Legendary:
                spriteName = "card_back_03";
                break;
        }
        return spriteName;
    }

    public static void ClearCardImage(UITexture imageContainer)
    {
        if (imageContainer != null && imageContainer.mainTexture != null)
        {
            string textureName = imageContainer.mainTexture.name;
            // The reference is dropped before the texture is released by name.
            imageContainer.mainTexture = null;
            MaterialManager.Instance().KillCardTexture(textureName);
        }
    }

    public class SuggestionInfo
    {
        int _rewardId;
        int _discount;
        RewardItemData[] _rewards = new RewardItemData[0];
        InappData.Product _product = InappData.Product.CashPack1;
        string _strId;
        int _inappId;

        public SuggestionInfo(string suggestionStrId)
        {
            // The string id is tried in the regular suggestions table first, then in the revolver
            // table.
            Suggestion sugg = SuggestionsDB.TryGetByStrId(suggestionStrId);
            if (sugg != null)
            {
                Init(sugg.rewardId, sugg.discount, SuggestionsDB.TryGetRewards(sugg), sugg.GetProduct(), sugg.strId, sugg.inappId);
                return;
            }

            RevolverSuggestion suggRevolver = RevolverSuggestionsDB.TryGetByStrId(suggestionStrId);
            if (suggRevolver != null)
            {
                Init(suggRevolver.rewardId, suggRevolver.discount, RevolverSuggestionsDB.TryGetRewards(suggRevolver), suggRevolver.GetProduct(), suggRevolver.strId, suggRevolver.inappId);
                return;
            }

            // When neither table has the id, the defaults stay: no rewards, zero discount and
            // CashPack1, so the tile shows an empty label and that pack's price.
            Debug.LogError(string.Format("SuggestionUI: suggestion not found: {0}", suggestionStrId));
        }

        private SuggestionInfo()
        { }

        void Init(int rewardId, int discount, RewardItemData[] rewards, InappData.Product product, string strId, int inappId)
        {
            _rewardId = rewardId;
            _discount = discount;
            _rewards = rewards;
            _product = product;
            _strId = strId;
            _inappId = inappId;
        }

        public int GetRewardId()
        {
            return _rewardId;
        }
        public int GetDiscount()
        {
            return _discount;
        }
        public RewardItemData[] GetRewards()
        {
            return _rewards;
        }
        public InappData.Product GetProduct()
        {
            return _product;
        }
        public string GetStrId()
        {
            return _strId;
        }
        public int GetInappId()
        {
            return _inappId;
        }
    }
}
