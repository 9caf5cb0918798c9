/*
 * A lobby screen for crafting cards and opening boosters. The chosen craft level and the enhancer
 * toggle set the price via GetCraftPrice. After a cash check the price is charged and saved on the
 * local account before the server request, and controls stay blocked until the response adds the
 * returned cards and shows them on the rewards screen. UpdateControls repaints highlights, price,
 * fail chance and booster count on activation, on each choice, after each response and whenever
 * lobby cash changes.
 */
using System;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Operations;

public class CraftScreen : SwitchableScreen
{
    /// <summary>
    /// While active it also swallows back clicks, so the screen can't close while a request is
    /// pending.
    /// </summary>
    public GameObject controlsBlocker;
    public GameButtonUI craftButton;
    public GameButtonUI enhancedCraftButton;
    // named after AccountUtils.CraftLevel, Craft1 to Craft4
    public GameButtonUI[] craftLevelButtons;

    public UILabel priceLabel;
    public UILabel failChanceLabel;
    public UILabel boostersLabel;

    /// <summary>
    /// Kept between activations; only the enhancer toggle is reset in OnActivated.
    /// </summary>
    private AccountUtils.CraftLevel _craftLevel = AccountUtils.CraftLevel.Craft1;
    private bool _useCraftEnhancer;

    protected override void Prepare()
    {
        base.Prepare();
        windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        // Registered once in Prepare; UpdateControls simply returns while there is no account.
        SingletonOneScene<LobbyLogic>.Instance().AddCashChangeListener(UpdateControls);
    }

    protected override void OnActivated()
    {
        UIUtils.SetActive(controlsBlocker, false);
        _useCraftEnhancer = false;
        UpdateControls();
    }

    public override void OnBackClick()
    {
        if (controlsBlocker != null && controlsBlocker.activeSelf)
        {
            return;
        }
        base.OnBackClick();
    }

    public void OnCraftLevelClick(GameObject button)
    {
        AccountUtils.CraftLevel level;
        // Button names must parse as a CraftLevel; Booster parses but is refused here, since
        // boosters go through OnOpenBoosterClick.
        if (button == null || !Enum.TryParse(button.name, out level) || level == AccountUtils.CraftLevel.Booster)
        {
            return;
        }
        _craftLevel = level;
        UpdateControls();
    }

    public void OnEnhancedCraftClick()
    {
        // Turning the enhancer on with no craft runes opens a purchase instead and leaves the
        // toggle off; turning it off never needs runes.
        if (!_useCraftEnhancer && OperationsCalculator.GetCraftRunes(ServerRequest.account.cash) <= 0)
        {
            CreditsUtil.PurchaseCash(ConvertCashRequest.CashConversionPack.CraftRunesPack1, UpdateControls);
            return;
        }
        _useCraftEnhancer = !_useCraftEnhancer;
        UpdateControls();
    }

    public void OnCraftClick()
    {
        int[] price = GetCraftPrice(_craftLevel, _useCraftEnhancer);
        // The price is captured here, so the amount charged in the callback is the one that was
        // checked.
        CreditsUtil.CheckEnoughCash(price, () => PerformCraft(price));
    }

    public void OnOpenBoosterClick()
    {
        // A booster costs one unit of the fifth cash kind.
        int[] price = OperationsCalculator.CreateCashArray(0, 0, 0, 0, 1);
        if (!ServerRequest.account.HasEnoughCash(price))
        {
            CreditsUtil.PurchaseCash(ConvertCashRequest.CashConversionPack.BoosterPack1, UpdateControls);
            return;
        }

        // The charge is applied and saved locally before the request goes out.
        ServerRequest.account.ChargeCash(price);
        Utils.SaveAccount();
        SetBlocked(true);
        ServerRequest.OpenBooster(OnOpenBoosterResponse);
    }

    public static int[] GetCraftPrice(AccountUtils.CraftLevel craftLevel, bool useCraftEnhancer)
    {
        int parts;
        switch (craftLevel)
        {
            case AccountUtils.CraftLevel.Craft2:
                parts = GameParameters.craft2Cost;
                break;
            case AccountUtils.CraftLevel.Craft3:
                parts = GameParameters.craft3Cost;
                break;
            case AccountUtils.CraftLevel.Craft4:
                parts = GameParameters.craft4Cost;
                break;
            default:
                parts = GameParameters.craft1Cost;
                break;
        }
        // For example, Craft3 without the enhancer gives {0, craft3Cost, 0, 0, 0}, and with it the
        // fourth slot becomes 1; unmatched levels cost craft1Cost.
        return OperationsCalculator.CreateCashArray(0, parts, 0, useCraftEnhancer ? 1 : 0, 0);
    }

    private void PerformCraft(int[] price)
    {
        ServerRequest.account.ChargeCash(price);
        Utils.SaveAccount();

        SetBlocked(true);
        ServerRequest.CraftCard(_craftLevel, _useCraftEnhancer, OnCraftResponse);
    }

    private void OnCraftResponse(AbstractResponse response)
    {
        SetBlocked(false);

        CraftCardResponse craftResponse = response as CraftCardResponse;
        // A cardId of 0 counts as a failed craft: the popup shows and no card is added.
        if (craftResponse == null || craftResponse.cardId == 0)
        {
            LobbyUI.ShowPopup("popup_craft_failed", true);
            UpdateControls();
            return;
        }

        AccountUtils.AddAccountCard(ServerRequest.account, craftResponse.cardId, 1);
        Utils.SaveAccount();

        // After the last rune is used, the toggle turns off so the next price doesn't include a
        // rune the player lacks.
        if (_useCraftEnhancer && OperationsCalculator.GetCraftRunes(ServerRequest.account.cash) <= 0)
        {
            _useCraftEnhancer = false;
        }
        UpdateControls();

        ShowCards(new int[] { craftResponse.cardId });
    }

    private void OnOpenBoosterResponse(AbstractResponse response)
    {
        SetBlocked(false);

        OpenBoosterResponse boosterResponse = response as OpenBoosterResponse;
        if (boosterResponse == null || boosterResponse.cardIds == null)
        {
            UpdateControls();
            return;
        }

        foreach (int cardId in boosterResponse.cardIds)
        {
            AccountUtils.AddAccountCard(ServerRequest.account, cardId, 1);
        }
        Utils.SaveAccount();
        UpdateControls();

        ShowCards(boosterResponse.cardIds);
    }

    private void ShowCards(int[] cardIds)
    {
        // Zero cash, so the rewards screen shows only the cards.
        GameUtils.CashAndCardsReward reward = new GameUtils.CashAndCardsReward
        {
            cash = new int[AccountData.CASH_COUNT],
            cards = cardIds
        };
        SingletonOneScene<LobbyUI>.Instance().OpenRewardsScreen(reward, null);
    }

    private void SetBlocked(bool isBlocked)
    {
        UIUtils.SetActive(controlsBlocker, isBlocked);
    }

    private void UpdateControls()
    {
        AccountData account = ServerRequest.account;
        if (account == null)
        {
            return;
        }

        for (int i = 0; i < craftLevelButtons.Length; i++)
        {
            // The button's object name is compared with the enum name, the same match
            // OnCraftLevelClick parses.
            craftLevelButtons[i].SetHighlight(craftLevelButtons[i].name == _craftLevel.ToString());
        }

        int[] price = GetCraftPrice(_craftLevel, _useCraftEnhancer);
        if (priceLabel != null)
        {
            priceLabel.text = Utils.CashToString(price);
        }
        if (failChanceLabel != null)
        {
            // Enhanced crafts and levels missing from CraftChancesDB show 0; otherwise the stored
            // value is divided by 10 in integer math, e.g. 155 shows "15%".
            int failChance = _useCraftEnhancer || !CraftChancesDB.Contains((int)_craftLevel) ? 0 : CraftChancesDB.Get(_craftLevel).failChance;
            failChanceLabel.text = (failChance / 10) + "%";
        }
        if (boostersLabel != null)
        {
            // The last cash slot is shown as the booster count.
            boostersLabel.text = account.cash[AccountData.CASH_COUNT - 1].ToString();
        }

        if (enhancedCraftButton != null)
        {
            enhancedCraftButton.SetHighlight(_useCraftEnhancer);
        }
        if (windowFrame != null)
        {
            windowFrame.UpdateCash();
        }
    }
}
