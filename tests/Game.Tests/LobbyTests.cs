using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;
using Xunit;

// The lobby jobs, driven as the player does: commands, the screens' handlers (what a wired button
// sends, with the button's object as NGUI passes it) and the Escape key.
public class LobbyTests : GameTest
{
    private LobbyUI StartLobby()
    {
        StartGame("Lobby");
        Run("frames 3");
        return SingletonOneScene<LobbyUI>.Instance();
    }

    // A button of the scene: an object named as the handler reads it.
    private static GameObject Button(string name)
    {
        return new GameObject(name);
    }

    private static void Send(string component, string method, object argument)
    {
        Program.Find(component).SendMessage(method, argument);
        Run("frames 1");
    }

    // the message box's left button: the price / OK of a confirmation
    private static void ConfirmMessage(LobbyUI lobby)
    {
        Assert.True(MessageBox.IsShowing());
        lobby.messageBox.OnButtonClick(lobby.messageBox.leftButton.gameObject);
        Run("frames 1");
    }

    private static AccountData SavedAccount()
    {
        return Utils.LoadAccount();
    }

    private static void CloseDailyReward()
    {
        EngineHost.PressKey(KeyCode.Escape);
        Run("frames 2");
    }

    [Fact]
    public void LobbyOpensOfflineOnTheDayReward()
    {
        LobbyUI lobby = StartLobby();

        Assert.NotNull(lobby);
        Assert.Equal("Lobby\n", Run("scene"));
        Assert.Contains("statusLabel: Offline", Run("labels"));
        Assert.Equal(lobby.screenDailyReward.name, lobby.GetCurrentScreenName());

        CloseDailyReward();
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());
        Assert.True(lobby.mainScreen.activeSelf);
    }

    [Fact]
    public void DailyRewardIsTakenOnceADayAndSaved()
    {
        StartLobby();
        int credits = ServerRequest.account.cash[0];

        Run("send DailyRewardScreen OnGetRewardClick");
        Run("frames 5");

        AccountData saved = SavedAccount();
        Assert.True(saved.cash[0] > credits);
        Assert.Equal(1, saved.dailyRewardDay);
        Assert.Equal(-1, AccountUtils.GetCurrentDailyReward(saved));
        Assert.Contains("rewardText: " + (saved.cash[0] - credits), Run("labels"));

        // the rewards screen goes back to the day's screen, which has nothing more to give today
        Run("send RewardScreenContainerUI OnBackClick");
        Run("send DailyRewardScreen OnGetRewardClick");
        Run("frames 5");
        Assert.Equal(saved.cash[0], SavedAccount().cash[0]);
    }

    [Fact]
    public void MissionInfoThenSquadThenPlayLoadsTheLevel()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();

        Run("send LobbyUI OnMissionsClick");
        Assert.Equal(lobby.screenMissions.name, lobby.GetCurrentScreenName());

        Send("MissionsMapScreenUI", "OnMissionClick", Button("1"));
        MissionInfoUI info = lobby.screenMissions.missionInfoScreen;
        Assert.Equal(info.name, lobby.GetCurrentScreenName());
        Assert.Equal(1, info.missionId);

        Run("send MissionInfoUI OnSelectClick");
        Assert.Equal(lobby.screenMissions.missionConfigScreen.name, lobby.GetCurrentScreenName());

        Run("send MissionConfigScreenUI OnPlayClick");
        Run("frames 5");
        Assert.Equal(1, ServerRequest.missionData.id);
        Assert.Equal("0_01_jungle", ApplicationWrapper.loadedLevelName);
        Assert.Equal(1, SavedAccount().savedMissionId);
    }

    [Fact]
    public void CraftWithAnIronRuneGivesACardForParts()
    {
        StartLobby();
        int parts = ServerRequest.account.cash[1];
        int runes = ServerRequest.account.cash[3];
        int cards = ServerRequest.account.GetCardsCount(5030);

        Run("send LobbyUI OnCraftClick");
        Run("send CraftScreen OnEnhancedCraftClick");
        Run("send CraftScreen OnCraftClick");
        Run("frames 5");

        // before the craft tutorials the forge gives the bolt pistol
        AccountData saved = SavedAccount();
        Assert.Equal(cards + 1, saved.GetCardsCount(5030));
        Assert.Equal(parts - GameParameters.craft1Cost, saved.cash[1]);
        Assert.Equal(runes - 1, saved.cash[3]);
        Assert.Equal("screenRewards", SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());
    }

    [Fact]
    public void BoosterOpensIntoCardsAndAnEmptyStockOffersToBuyOne()
    {
        LobbyUI lobby = StartLobby();
        int cardsBefore = ServerRequest.account.cardsOwned.Values.Sum(c => c.count);
        Assert.Equal(1, ServerRequest.account.cash[4]);

        Run("send LobbyUI OnCraftClick");
        Run("send CraftScreen OnOpenBoosterClick");
        Run("frames 5");

        AccountData saved = SavedAccount();
        Assert.Equal(0, saved.cash[4]);
        Assert.Equal(cardsBefore + GameParameters.boosterCardsCount, saved.cardsOwned.Values.Sum(c => c.count));

        Run("send RewardScreenContainerUI OnBackClick");
        Run("send CraftScreen OnOpenBoosterClick");
        Assert.True(MessageBox.IsShowing());
        Assert.Equal(0, ServerRequest.account.cash[4]);
    }

    [Fact]
    public void PromoCodeIsRefusedWhenShortAndRedeemedOtherwise()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();
        int credits = ServerRequest.account.cash[0];

        Run("send PromoCodeManager OnPromoCodeClick");
        UIInput input = Program.Find("promoCodeInput").GetComponent<UIInput>();
        // the scene's input shows its hint through a UILocalize
        input.gameObject.AddComponent<UILocalize>().key = "label_promo_code_hint";

        Run("type promoCodeInput ABC");
        Run("send PromoCodeManager OnPromoCodeSubmitClick");
        Assert.True(MessageBox.IsShowing());
        Assert.Equal(Localization.Get("dialog_text_invalid_promo_code"), lobby.messageBox.textLabel.text);
        Assert.Equal(credits, ServerRequest.account.cash[0]);

        Run("type promoCodeInput SELROVAN1");
        Run("send PromoCodeManager OnPromoCodeSubmitClick");
        Run("frames 5");

        AccountData saved = SavedAccount();
        Assert.Equal(credits + 500, saved.cash[0]);
        Assert.Equal(1, saved.GetCardsCount(5600));
        Assert.True(SingletonOneScene<RewardsScreenUI>.Instance().gameObject.activeSelf);
    }

    [Fact]
    public void SpecialOfferOpensFromTheLobbyAndAnUnpaidPurchaseChangesNothing()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();
        int[] cash = (int[])ServerRequest.account.cash.Clone();

        Run("send LobbyUI OnSuggestionClick");
        Assert.Equal(lobby.screenSpecialOffer.name, lobby.GetCurrentScreenName());

        Run("send SpecialOfferScreenUI OnBuyClick");
        Run("frames 2");
        Assert.True(MessageBox.IsShowing());
        Assert.Equal(cash, SavedAccount().cash);
    }

    [Fact]
    public void ShopOpensItsFoldersSellsBoostersForCreditsAndLeavesUnpaidPurchases()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();

        Run("send LobbyUI OnShopClick");
        Assert.Equal(lobby.screenShop.name, lobby.GetCurrentScreenName());
        Send("ShopScreenUI", "OnFolderClick", Button("Boosters"));

        int credits = ServerRequest.account.cash[0];
        Send("ShopScreenUI", "OnConversionPackClick", Button("BoosterPack1"));
        ConfirmMessage(lobby);
        AccountData saved = SavedAccount();
        Assert.Equal(credits - GameParameters.boostersPack1Price, saved.cash[0]);
        Assert.Equal(1 + GameParameters.boostersPack1Count, saved.cash[4]);

        GameObject item = Button("CashPack1");
        item.AddComponent<ShopScreenItem>().product = InappData.Product.CashPack1;
        Send("ShopScreenUI", "OnItemClick", item);
        Run("frames 2");
        Assert.True(MessageBox.IsShowing());
        Assert.Equal(saved.cash, SavedAccount().cash);
    }

    [Fact]
    public void ArmorIsUnlockedForCreditsFromTheSquadScreen()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();
        ServerRequest.account.cash[0] = 600;

        Run("send LobbyUI OnPvpClick");
        GameObject terminator = Button("Terminator");
        terminator.AddComponent<ArmorClassButtonUI>().armorType = AccountData.ArmorType.Terminator;
        Send("MissionConfigScreenUI", "OnArmorClick", terminator);
        ConfirmMessage(lobby);

        AccountData saved = SavedAccount();
        Assert.True(saved.IsArmorUnlocked(AccountData.ArmorType.Terminator));
        Assert.Equal(100, saved.cash[0]);
    }

    [Fact]
    public void SettingsAndLanguageSurviveARestart()
    {
        StartLobby();
        CloseDailyReward();

        Run("send LobbyUI OnSettingsClick");
        Run("send SettingsUI OnSoundClick");
        Run("send SettingsUI OnGridClick");
        Run("send SettingsUI OnLanguagesClick");
        Run("send LanguagesUI SelectLanguage English");

        StartLobby();
        Assert.True(SettingsUI.IsSoundMuted());
        Assert.False(SettingsUI.IsMusicMuted());
        Assert.True(SettingsUI.IsVisibleGrid());
        Assert.Equal("English", PlayerPrefs.GetString("selected_language"));
        Assert.Equal("English", Localization.language);
    }

    [Fact]
    public void EscapeClosesTheTopScreen()
    {
        LobbyUI lobby = StartLobby();
        CloseDailyReward();

        Run("send LobbyUI OnMissionsClick");
        Send("MissionsMapScreenUI", "OnMissionClick", Button("1"));
        Assert.Equal(lobby.screenMissions.missionInfoScreen.name, lobby.GetCurrentScreenName());

        EngineHost.PressKey(KeyCode.Escape);
        Run("frames 1");
        Assert.Equal(lobby.screenMissions.name, lobby.GetCurrentScreenName());

        EngineHost.PressKey(KeyCode.Escape);
        Run("frames 1");
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());
    }

    private class CollectionListener : CardsCollectionData2.IListener
    {
        public int sortChanges;
        public void OnCollectionChanged() {}
        public void OnPageChanged() {}
        public void OnSortChanged() { sortChanges++; }
    }

    private static int[] PageCards(CardsCollectionData2 collection)
    {
        return collection.GetCurrentPage().Select(c => c.GetInitialCard().id).ToArray();
    }

    [Fact]
    public void CollectionKeepsACardsLevelsTogetherAndPagesFiltersAndSortsThem()
    {
        StartLobby();
        CardsCollectionData2 collection = new CardsCollectionData2();
        CollectionListener listener = new CollectionListener();
        collection.SetListener(listener);
        collection.SetItemsPerPage(2);

        collection.AddToCollection(5000, 2);
        collection.AddToCollection(5001, 1);
        collection.AddToCollection(5090, 1);
        collection.AddToCollection(5140, 1);

        Assert.Same(collection.FindContainerData(5000), collection.FindContainerData(5001));
        Assert.Equal(3, collection.FindContainerByInitialCard(5000).GetCardsNum());
        Assert.Equal(2, collection.GetPagesCount());
        Assert.Equal(new[] { 5000, 5090 }, PageCards(collection));
        Assert.True(collection.NextPage());
        Assert.False(collection.NextPage());
        Assert.Equal(2, collection.GetCurrentPageIndex());

        collection.AplyFilter(CardsCollectionData2.FilterRare.Epic | CardsCollectionData2.FilterRare.UnCommon, CardsCollectionData2.FilterType.All);
        Assert.Equal(1, collection.GetCurrentPageIndex());
        Assert.Equal(new[] { 5090, 5140 }, PageCards(collection));
        collection.AplyFilter(CardsCollectionData2.FilterRare.All, CardsCollectionData2.FilterType.Move);
        Assert.Equal(new[] { 5000 }, PageCards(collection));

        collection.AplyFilter(CardsCollectionData2.FilterRare.All, CardsCollectionData2.FilterType.All);
        collection.SetSortType(CardsCollectionData2.SortType.Rarity);
        Assert.Equal(new[] { 5140, 5090 }, PageCards(collection));
        collection.SetSortType(CardsCollectionData2.SortType.Level);
        Assert.Equal(5000, PageCards(collection)[0]);
        Assert.Equal(5, listener.sortChanges);
    }

    [Fact]
    public void DeckTakesAtMostTheCardsLimitOfOneCard()
    {
        StartLobby();
        CardsCollectionData2 collection = new CardsCollectionData2();
        collection.AddToCollection(5030, 5);
        collection.PrepareForUseInDeckEditor();
        CardLevelsContainerData2 container = collection.FindContainerData(5030);

        for (int i = 0; i < container.GetMaxCardsNumInDeck(); i++)
        {
            Assert.True(container.AddCardToDeck(5030, 1));
            Assert.True(container.DecreaseCardsNum(5030, 1));
        }
        Assert.False(container.AddCardToDeck(5030, 1));
        Assert.Equal(container.GetMaxCardsNumInDeck(), container.GetCardsInDeck());

        // one back from the deck
        Assert.True(container.AddCardToDeck(5030, -1));
        collection.AddToCollection(5030, 1);
        Assert.Equal(container.GetMaxCardsNumInDeck() - 1, container.GetCardsInDeck());
        Assert.Equal(5 - container.GetMaxCardsNumInDeck() + 1, container.GetCardsNum(5030));
    }
}
