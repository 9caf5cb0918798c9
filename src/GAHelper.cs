/*
 * Declares static hooks for analytics events from shop, special offer, GUI, hero and mate
 * progression, PvP rating, levels, tutorials, purchases, cards, boosters, cooldowns and revives.
 * Each method body is empty, so a call has no effect and sends nothing.
 */
using UnityEngine;
using SelroVan;
using static SelroVan.GameData.InappData;
using SelroVan.Operations;

using OnePF;

public class GAHelper
{
    public static void OnShopOpen() {}
    public static void OnShopClose() {}

    public static void OnSpecialOfferOpen() {}
    public static void OnSpecialOfferClose() {}
        
    public static void OnGuiClick(string key) {}
    public static void OnHeroLevelUp(int level) {}
    /// <summary>
    /// Takes the receipt and its signature as separate strings.
    /// </summary>
    public static void OnPurchaseStart(string receipt, string signature) {}
    /// <summary>
    /// Receives the rating before the change plus the change itself, not the resulting rating.
    /// </summary>
    public static void OnPvpRatingChange(int oldRating, int delta) {}
        
    public static void OnLevelStart(string levelName) {}
    public static void OnOptionalLevelStart(string levelName) {}
    /// <summary>
    /// isWin tells a won level from a lost one.
    /// </summary>
    public static void OnLevelEnd(string levelName, bool isWin) {}
    public static void OnChallengesComplete(string levelName, int challengesCount) {}
        
    public static void OnTutorialStart(string eventName) {}
    public static void OnTutorialComplete(string eventName) {}

    /// <summary>
    /// Takes the store product, its SKU details and the price already converted to float.
    /// </summary>
    public static void OnPurchase(Product pack, SkuDetails details, float floatPrice) {}
    /// <summary>
    /// missionId defaults to null, so callers outside a mission can leave it out.
    /// </summary>
    public static void OnCardsReceived(int[] cardsId, AccountUtils.CashOperationType operationType, string missionId = null) {}
    /// <summary>
    /// Reports a single card with an amount, whereas OnCardsReceived takes an array of card IDs.
    /// </summary>
    public static void OnCardReceived(int cardId, int amount, AccountUtils.CashOperationType operationType, string missionId = null) {}
    public static void OnPurchaseCashConversionPack(ConvertCashRequest.CashConversionPack pack) {}
    public static void OnBoosterOpened(int[] price) {}
    public static void OnCardCrafted(AccountUtils.CraftLevel craftLevel, bool isEnhancedCraft, bool isSuccess, SelroVan.GameData.CardData.Rarity rarity) {}
    public static void OnPurchaseInstantMateRest(int[] price) {}
    public static void OnPurchaseSurvivalCooldown(int[] price) {}
	public static void OnPurchaseNecronsUnlockForCredits() {}
	public static void OnUseReviveRune(bool isSurvivalMode) {}
    public static void OnPurchaseMateLevelUp(SelroVan.GameData.AccountData account, SelroVan.GameData.AccountData.Mate mate) {}
}
