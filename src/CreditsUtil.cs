/*
 * Handles buying in-game currency: it checks a price against the account's five cash amounts and
 * offers a real-money credits pack or an in-game conversion pack for the first type that falls
 * short. It then runs the store purchase through server confirmation and grants the rewards.
 * Conversion purchases reuse CheckEnoughCash, so being short of credits for a rune pack chains
 * into a credits offer whose callback finishes the conversion. Store purchases share
 * _isPurchaseProcessing and the _successfullPurchases queue: purchases reported during a running
 * one are queued, and PurchaseProcessEnded handles them one at a time. The flag starts set, so
 * purchases reported before InappsInitialized runs are queued too.
 */
using System;
using System.Collections.Generic;
using OnePF;
using SelroVan.GameData;
using SelroVan.Operations;
using System.Linq;

public static class CreditsUtil
{
    //@hotfix: AF-8277
    private static bool _isPurchaseProcessing = true;
    /// <summary>
    /// Store-reported purchases that arrived while another purchase was in progress, handled
    /// first-in first-out by PurchaseProcessEnded.
    /// </summary>
    private static Queue<Purchase> _successfullPurchases = new Queue<Purchase>();

    public static bool HasEnoughCash(int[] price)
    {
        return ServerRequest.account.HasEnoughCash(price);
    }

    /// <summary>
    /// The callback runs at once only if every cash type covers the price; otherwise it is handed
    /// to the purchase offer and runs only after that purchase completes.
    /// </summary>
    public static void CheckEnoughCash(int[] price, Action callback)
    {
        if (ServerRequest.account.HasEnoughCash(price))
        {
            callback();
            return;
        }

        // Stops at the first short type, so only one offer is shown. Example: price {0,0,3,0,0}
        // with cash[2] = 1 calls OfferToBuyCash(2, 2, callback).
        for (int i = 0; i < 5; i++)
        {
            if (price[i] > 0 && ServerRequest.account.cash[i] < price[i])
            {
                OfferToBuyCash(i, price[i] - ServerRequest.account.cash[i], callback);
                break;
            }
        }
    }

    /// <summary>
    /// Index 0 offers the smallest credits pack that covers the shortfall, and indices 3 and 2
    /// offer the first craft-rune or revive-rune conversion pack whatever the amount. Any other
    /// index shows nothing and never runs the callback.
    /// </summary>
    private static void OfferToBuyCash(int cashIndex, int cashAmmount, Action callback)
    {
        if (cashIndex == 0)   //buy credits
        {
            string priceText;
            var packToBuy = FindCreditsPack(cashAmmount, out priceText);
            string needCash  = Utils.CashToString(cashAmmount, cashIndex);
            string buyPrice = Utils.CashToString(OperationsCalculator.GetCredits(OperationsCalculator.GetCashPack(packToBuy)), cashIndex);
            string message = LocalizationUtils.LocalizeText("dialog_text_insufficient_founds", needCash, priceText, buyPrice);
            // The callback is forwarded, so the original action runs once the credits purchase
            // succeeds.
            MessageBox.ShowMessage(message, null, null, "button_ok", () =>
                {
                    PurchaseCredits(packToBuy, callback);
                }, "button_cancel");
        }
        else if (cashIndex == 3)
        {
            PurchaseCash(ConvertCashRequest.CashConversionPack.CraftRunesPack1, callback);
        }
        else if (cashIndex == 2)
        {
            PurchaseCash(ConvertCashRequest.CashConversionPack.ReviveRunesPack1, callback);
        }
    }

    public static void PurchaseCash(ConvertCashRequest.CashConversionPack pack)
    {
        PurchaseCash(pack, null);
    }

    /// <summary>
    /// The confirm button is labelled with the pack's cost; confirming still rechecks the balance
    /// in PurchasePack before charging.
    /// </summary>
    public static void PurchaseCash(ConvertCashRequest.CashConversionPack pack, Action callback)
    {
        int packSize = OperationsCalculator.GetCashConversionPackSize(pack);
        string price = Utils.CashToString(OperationsCalculator.GetCashConversionPackCost(pack));
        string countTextId = GetCountTextId(pack);
        string countText = LocalizationUtils.LocalizeText(countTextId, packSize);
        string info = LocalizationUtils.LocalizeText("dialog_text_confirm_convert_cash", countText, price);
        MessageBox.ShowMessage(false, info, null, null, price, () =>
            {
                PurchasePack(pack, callback);
            }, "button_cancel");
    }

    /// <summary>
    /// okMessage is a localization key and is translated only when given; the cash amounts are
    /// appended after the localized message text.
    /// </summary>
    public static void ShowCashReceivedMessage(int[] cash, string message, string okMessage = null, Action okButtonAction = null)
    {
        if (okMessage != null)
        {
            okMessage = LocalizationUtils.LocalizeText(okMessage);
        }

        string messageText = LocalizationUtils.LocalizeText(message) + " " + Utils.CashToString(cash);
        MessageBox.ShowMessage(false, messageText, okMessage, () =>
            {
                if (okButtonAction != null)
                {
                    okButtonAction();
                }
            });
    }

    /// <summary>
    /// Relies on the enum order: booster packs come before CraftRunesPack1, which comes before
    /// ReviveRunesPack1. Each group's first pack gets a singular text id and later packs a plural
    /// one, e.g. any booster pack after BoosterPack1 returns "booster_pack_count".
    /// </summary>
    private static string GetCountTextId(ConvertCashRequest.CashConversionPack pack)
    {
        if (pack == ConvertCashRequest.CashConversionPack.BoosterPack1)
            return "booster_pack_one";
        if (pack < ConvertCashRequest.CashConversionPack.CraftRunesPack1)
            return "booster_pack_count";
        if (pack == ConvertCashRequest.CashConversionPack.CraftRunesPack1)
            return "craft_rune_one_pack_name";
        if (pack < ConvertCashRequest.CashConversionPack.ReviveRunesPack1)
            return "craft_runes_pack_name";
        if (pack == ConvertCashRequest.CashConversionPack.ReviveRunesPack1)
            return "revive_rune_one_pack_name";
        return "revive_runes_pack_name";
    }

    private static void PurchasePack(ConvertCashRequest.CashConversionPack pack, Action callback)
    {
        // If credits are short, this opens the credits offer, and the conversion is charged only
        // after that purchase calls back.
        CheckEnoughCash(OperationsCalculator.GetCashConversionPack(pack), () =>
            {
                PurchasePackConfirmed(pack, callback);
            });
    }

    private static void PurchasePackConfirmed(ConvertCashRequest.CashConversionPack pack, Action callback)
    {
        // The account is charged and saved locally before the server request is sent.
        ServerRequest.account.ChargeCash(OperationsCalculator.GetCashConversionPack(pack), AccountUtils.CashOperationType.ConvertCash);
        Utils.SaveAccount();
        ServerRequest.ConvertCash(pack);

        if (callback != null)
            callback();

        SingletonCrossScene<AnalyticsHelper>.Instance().OnPurchaseCashConversionPack(pack);
    }

	private static InappData.Product FindCreditsPack(int creditsRequired, out string priceText)
	{
	    InappData.Product pack = InappData.Product.CashPack1;
        // Enum.GetValues returns members in ascending value order, so the first pack whose credits
        // reach the requirement is the smallest such one. If packs gave 100 and 500 credits,
        // needing 120 picks the second. If no pack is large enough, CashPack1 is kept.
        foreach (int packProduct in Enum.GetValues(typeof(InappData.Product)))
        {
            if (OperationsCalculator.GetCredits(OperationsCalculator.GetCashPack((InappData.Product)packProduct)) >= creditsRequired)
            {
                pack = (InappData.Product)packProduct;
                break;
            }
        }
        SkuDetails details = InAppsManager.GetProductDetails(pack);
	    priceText = details != null ? details.Price : "$XXX";
        return pack;
	}

    /// <summary>
    /// Maps a store purchase back to a product by comparing its Sku with both the store product id
    /// and the enum name; throws when nothing matches.
    /// </summary>
    private static InappData.Product FindCreditsPack(Purchase purchase)
	{
        foreach (var pack in InappsDB.Iterator())
        {
            if (pack.productId == purchase.Sku || pack.product.ToString() == purchase.Sku)
                return (InappData.Product)pack.id;
        }
        throw new Exception("Cash pack not found for purchase: " + purchase);
	}

    public static void PurchaseCredits(InappData.Product pack)
    {
        PurchaseCredits(pack, null);
    }

    /// <summary>
    /// Setting the flag makes purchases the store reports during this flow queue instead of running
    /// alongside it.
    /// </summary>
    public static void PurchaseCredits(InappData.Product pack, Action callback)
    {
        ProgressDialogUI.ShowProgress("dialog_text_processing_inapp");

        InappData.Product creditPack = pack;
        //@hotfix: AF-8277
        lock(_successfullPurchases)
        {
            _isPurchaseProcessing = true;
        }
        InAppsManager.PurchaseProduct(creditPack, (isSuccess, purchase, error) => {
            OnPaymentResult(pack, isSuccess, purchase, error, callback);
        });
    }

    public static void OnPaymentResult(Purchase purchase)
    {
        //@hotfix: AF-8277
        lock(_successfullPurchases) 
        {
            // While a purchase is in progress, the new one waits in the queue for
            // PurchaseProcessEnded.
            if (_isPurchaseProcessing)
            {
                _successfullPurchases.Enqueue(purchase);
                return;
            }
            _isPurchaseProcessing = true;
            HandlePurchase(purchase);
        }
    }

    //@hotfix: AF-8277
    private static void HandlePurchase(Purchase purchase)
    {
        InappData.Product pack = FindCreditsPack(purchase);
        ProgressDialogUI.ShowProgress("dialog_text_processing_inapp");
        OnPaymentResult(pack, true, purchase, null, null);
    }

    private static void OnPaymentResult(InappData.Product pack, bool isSuccess, Purchase purchase, string error, Action callback)
    {
        if (isSuccess)
        {
            Action<AbstractResponse> onRespone = (response) =>
                {
                    PurchaseSuccessfull(response, pack, callback, purchase);
                };
            // The receipt JSON and signature go to the server, and rewards are granted only in the
            // response handler.
            ServerRequest.PurchaseCash(pack, purchase.OriginalJson, purchase.Signature, onRespone);
        }
        else
        {
            // On a cancel or " 6:Error" nothing is shown and PurchaseProcessEnded is not called;
            // otherwise it runs when the error dialog is dismissed.
            ProgressDialogUI.Hide();
            if (!error.Contains("User canceled") && !error.Contains(" 6:Error")) //6:Error - when google play do not have test account for purchase
            {
                string message = LocalizationUtils.LocalizeText("dialog_text_failed_inapp", error);
                MessageBox.ShowMessage(message, "button_ok", PurchaseProcessEnded);
                MessageBox.SetAlertIconVisible(true);
            }
        }
    }

    private static void PurchaseSuccessfull(AbstractResponse response, InappData.Product pack, Action callback, Purchase purchase)
    {
        // The purchase is reported as processed to the store before the response is checked,
        // whatever the server answered.
        InAppsManager.PurchaseProcessed(purchase);

        PaidOperationResponse result = response as PaidOperationResponse;
        // Rewards are granted only for a PaidOperationResponse that is not already processed, so a
        // receipt the server has seen before adds nothing locally.
        if (result != null && !result.alreadyProcessed)
        {
            TryToAddCash(pack, result.isTestPurchase);
            TryToAddCards(pack);
            TryToCompleteChallenges(pack);
            TryToSetLevelAndXp(pack);
            TryToUnlockExtraMates(pack);
            Utils.SaveAccount();

            if (callback != null)
                callback();

            SingletonOneScene<LobbyLogic>.Instance().OnProductPurchased(pack);
            ++ServerRequest.account.paymentsCount;

            SingletonCrossScene<AnalyticsHelper>.Instance().OnProductPurchased(pack, result.isTestPurchase);
        }

        // Always called, which clears the busy state or starts the next queued purchase.
        PurchaseProcessEnded();
    }

    private static void TryToAddCash(InappData.Product pack, bool isTestPurchase = false)
    {
        int[] cash = OperationsCalculator.GetCashPack(pack);
        AnalyticsHelper.OnAccountBoughtCash(cash, isTestPurchase);
        ServerRequest.account.AddCash(cash);
    }

    /// <summary>
    /// Only SpecificCard rewards whose id exists in CardsDB add a card, one copy each.
    /// </summary>
    private static void TryToAddCards(InappData.Product pack)
    {
        InappData inapp = InappsDB.Get(pack);
        RewardItemData[] rewards = RewardsDB.TryGetRewards(inapp.rewardId);
        foreach (RewardItemData reward in rewards)
        {
            if (reward.type == RewardType.SpecificCard)
            {
                CardData card = CardsDB.Get(reward.value);
                if (card != null)
                {
                    AccountUtils.AddAccountCard(ServerRequest.account, (int)reward.value, 1);
                }
            }
        }
    }

    private static void TryToCompleteChallenges(InappData.Product pack)
    {
        InappData inapp = InappsDB.Get(pack);
        RewardItemData[] rewards = RewardsDB.TryGetRewards(inapp.rewardId);
        foreach (RewardItemData reward in rewards)
        {
            if (reward.type == RewardType.ChallengeCompleted)
            {
                // A challenge already completed is skipped, so it is not added twice to either
                // list.
                if (!ServerRequest.account.completedChallenges.Contains(reward.value))
                {
                    ServerRequest.account.completedChallenges.Add(reward.value);
                    ServerRequest.account.completedChallengesByMoney.Add(reward.value);
                }
            }
        }

        // This range starts one product before NecronsKey, while TryToSetLevelAndXp starts at
        // NecronsKey itself.
        if (pack >= InappData.Product.NecronsKey - 1 && pack <= InappData.Product.EventsKey)
        {
            UnlockMissionsForNoob();
        }
    }

    private static void TryToUnlockExtraMates(InappData.Product pack)
    {
        InappData inapp = InappsDB.Get(pack);
        var rewards = RewardsDB.TryGetRewards(inapp.rewardId);
        var account = ServerRequest.account;
        if (account != null && rewards != null)
        {
            foreach (RewardItemData reward in rewards)
            {
                if (reward.type == RewardType.Mate)
                {
                    if (!account.extraMates.Contains(reward.value))
                    {
                        account.extraMates.Add(reward.value);
                    }
                }
            }
        }
    }

    //Unlock all missions of the 1st chapter and the requirements of missions up to the first mission of the 4th chapter.
    static void UnlockMissionsForNoob()
    {
        List<int> missionsChain = MissionsDB.GetMissionsChain();
        List<int> challengesToComplete = new List<int>();

        // Walks the chain in order. Chapter 1 missions add all their uncompleted challenges, and
        // later missions add only their uncompleted required challenges.
        foreach (var missionId in missionsChain)
        {
            var missionData = MissionsDB.Get(missionId);
            if (missionData.chapter == 1)
            {
                var challenges = ChallengesDB.GetChallenges(missionId);
                challenges.ForEach(challenge => { if (!ServerRequest.account.completedChallenges.Contains(challenge)) { challengesToComplete.Add(challenge); } });
            }
            else
            {
                if (missionData.requiredChallenge > 0 && !ServerRequest.account.completedChallenges.Contains(missionData.requiredChallenge))
                {
                    challengesToComplete.Add(missionData.requiredChallenge);
                }
                if (missionData.requiredChallenge2 > 0 && !ServerRequest.account.completedChallenges.Contains(missionData.requiredChallenge2))
                {
                    challengesToComplete.Add(missionData.requiredChallenge2);
                }
            }
            // The break comes after the first chapter 4 mission's requirements have been
            // collected, so they are included.
            if (missionData.chapter == 4)
            {
              break;
            }
        }

        // Both lists get the whole batch at once, after the walk, because the Contains checks
        // above read completedChallenges.
        ServerRequest.account.completedChallenges.AddRange(challengesToComplete);
        ServerRequest.account.completedChallengesByMoney.AddRange(challengesToComplete);
    }

    private static void TryToSetLevelAndXp(InappData.Product pack)
    {
        // Overwrites level and experience with the fixed unlock values rather than adding to them.
        if (pack >= InappData.Product.NecronsKey && pack <= InappData.Product.EventsKey)
        {
            ServerRequest.account.level = GameParameters.necronsUnlockHeroLevel;
            ServerRequest.account.heroExperience = GameParameters.necronsUnlockHeroXp;
        }
    }

    /// <summary>
    /// Ends the initial busy state set by the field initializer: either the first queued purchase
    /// starts or the progress dialog is hidden.
    /// </summary>
    public static void InappsInitialized()
    {
        PurchaseProcessEnded();
    }

    //@hotfix: AF-8277
    private static void PurchaseProcessEnded()
    {
        // Captured before the lock so the dialog is hidden only when a process was actually
        // running.
        bool wasProcessing = _isPurchaseProcessing;
        lock(_successfullPurchases)
        {
             if (_successfullPurchases.Count > 0)
             {
                 // Returns with the flag still set and the progress dialog shown; that purchase's
                 // own end call moves on to the next one.
                 HandlePurchase(_successfullPurchases.Dequeue());
                 return;
             }
            _isPurchaseProcessing = false;
        }
        
        if (wasProcessing)
        {
            ProgressDialogUI.Hide();
        }
    }
}
