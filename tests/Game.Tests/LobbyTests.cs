/*
 * Drives the lobby as the player does, through typed commands (send, click, key, type, answer,
 * frames, load) run by Program.Execute. The tests read back the "labels" text dump, the current
 * screen name and the account reloaded from disk. StartLobby leaves the daily reward screen open,
 * and StartOnMainScreen also closes it with Escape. Each test starts from its own empty save
 * folder. The last two tests build a CardsCollectionData2 by hand to check its grouping of card
 * levels, paging, filters, sorts and per-card deck limits.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;
using Xunit;

// The lobby jobs, driven as the player does: its typed commands (the screens' handlers a wired button
// sends, taps, the Escape key) on the scene the player's builder makes, then the saved account.
public class LobbyTests : GameTest
{
    /// <summary>
    /// Answers a confirmation dialog with its left button. Tests that send it then find the price
    /// taken or the action done in the saved account.
    /// </summary>
    private const string CONFIRM = "send MessageBox OnButtonClick MessageBoxLeftButton";

    /// <summary>
    /// Three frames let the lobby build its screens. The daily reward screen is current when this
    /// returns.
    /// </summary>
    private LobbyUI StartLobby()
    {
        StartGame("Lobby");
        Run("frames 3");
        return SingletonOneScene<LobbyUI>.Instance();
    }

    // the day's reward opens first; Escape closes it
    private LobbyUI StartOnMainScreen()
    {
        LobbyUI lobby = StartLobby();
        Run("key Escape");
        Run("frames 2");
        return lobby;
    }

    /// <summary>
    /// Reads the account back from disk, so the asserts that use it check what was saved rather
    /// than what is only in memory.
    /// </summary>
    private static AccountData SavedAccount()
    {
        return Utils.LoadAccount();
    }

    [Fact]
    public void LobbyOpensOfflineOnTheDayReward()
    {
        StartGame("Lobby");
        // the screen's labels show before its first frame too
        Assert.Contains("Label: Chapter I: The Jungle", Run("labels"));
        // This is the first run of frames; the label check above ran before it.
        Run("frames 3");
        LobbyUI lobby = SingletonOneScene<LobbyUI>.Instance();

        // The scene command prints the scene name followed by a newline.
        Assert.Equal("Lobby\n", Run("scene"));
        Assert.Equal(lobby.screenDailyReward.name, lobby.GetCurrentScreenName());
        Assert.Contains("loginNumText: Today", Run("labels"));

        Run("key Escape");
        Run("frames 2");
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());
        // StartGame defaults to online = false, hence the offline status.
        Assert.Contains("statusLabel: Offline", Run("labels"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DailyRewardIsTakenOnceADayAndSaved()
    {
        StartLobby();
        int credits = ServerRequest.account.cash[0];

        // RunAll also fails the test if any of these commands prints output.
        RunAll("send DailyRewardScreen OnGetRewardClick", "frames 5");

        AccountData saved = SavedAccount();
        Assert.True(saved.cash[0] > credits);
        // After the reward is taken, GetCurrentDailyReward gives -1 for the saved account.
        Assert.Equal(-1, AccountUtils.GetCurrentDailyReward(saved));
        // The label shows the gain itself; for example, going from 100 to 350 credits shows
        // "rewardText: 250".
        Assert.Contains("rewardText: " + (saved.cash[0] - credits) + "\nCreditsIcon: ¾", Run("labels"));

        // the rewards screen goes back to the day's screen, which has nothing more to give today
        RunAll("send RewardScreenContainerUI OnBackClick", "send DailyRewardScreen OnGetRewardClick", "frames 5");
        // The second claim adds nothing: the saved credits still equal the first claim's total.
        Assert.Equal(saved.cash[0], SavedAccount().cash[0]);
    }

    [Fact]
    public void MissionsMapShowsTheChaptersThenAMissionsInfoSquadAndPlayLoadsTheLevel()
    {
        LobbyUI lobby = StartOnMainScreen();

        RunAll("send LobbyUI OnMissionsClick", "frames 2");
        string map = Run("labels");
        Assert.Contains("Label: Chapter IV: The Necrons", map);
        // the second mission opens once the first is won
        Assert.Contains("Label: The Landing", map);
        Assert.DoesNotContain("The Jungle Path", map);

        // Argument 1 picks mission id 1, whose name appears in the info screen's nameLabel.
        Run("send MissionsMapScreenUI OnMissionClick 1");
        Assert.Contains("nameLabel: The Landing", Run("labels"));
        Run("send MissionInfoUI OnSelectClick");
        // Select moves on from the info screen to the squad and config screen.
        Assert.Equal(lobby.screenMissions.missionConfigScreen.name, lobby.GetCurrentScreenName());
        Assert.Contains("armorLabel: Power Armour", Run("labels"));

        RunAll("send MissionConfigScreenUI OnPlayClick", "frames 5");
        // After Play, the chosen mission is in ServerRequest, its level scene is loaded and its id
        // is saved as savedMissionId.
        Assert.Equal(1, ServerRequest.missionData.id);
        Assert.Equal("0_01_jungle", ApplicationWrapper.loadedLevelName);
        Assert.Equal(1, SavedAccount().savedMissionId);
    }

    [Fact]
    public void DeckEditorAddsAndRemovesACardAndSavesTheDeck()
    {
        StartOnMainScreen();
        // The scout deck starts empty, so the counts below are only the cards this test adds.
        AccountData.AccountDeck scoutDeck = ServerRequest.account.GetDeck(AccountData.ArmorType.Scout);
        Assert.Equal(0, scoutDeck.GetSize());

        // the first deck of the row is the scout's; the first cell of the collection is Advance
        RunAll("send LobbyUI OnDecksClick", "send Deck(Clone) OnDeckClick", "frames 30", "send CollectionCell(Clone) OnClick", "frames 30");
        // a tap on the open card puts it in the deck: the three owned, not a fourth
        RunAll("click CollectionCard(Clone) 0", "click CollectionCard(Clone) 0", "click CollectionCard(Clone) 0", "click CollectionCard(Clone) 0", "frames 2");
        // The count 3 is wrapped in colour markup and shown against the 30-card deck size.
        Assert.Contains("cardsNum: [FF0000]3[-]/30", Run("labels"));
        // ToCardsDictionary maps a card id to its copies in the deck: 3 of card 5000.
        Assert.Equal(3, SavedAccount().GetDeck(AccountData.ArmorType.Scout).ToCardsDictionary()[5000]);

        // a tap on a card of the deck takes one back
        RunAll("send DeckCard(Clone) OnCardClick", "frames 2");
        // One tap on the deck card takes it from 3 to 2.
        Assert.Equal(2, SavedAccount().GetDeck(AccountData.ArmorType.Scout).ToCardsDictionary()[5000]);
    }

    [Fact]
    public void TwoCardsAreEvolvedIntoTheNextLevelTwiceInARow()
    {
        StartOnMainScreen();
        // The account starts with three of card 5000, which the evolve below draws on.
        Assert.Equal(3, ServerRequest.account.GetCardsCount(5000));

        // the card's levels open in a row; the next level is the one to evolve into
        RunAll("send LobbyUI OnDecksClick", "send CollectionCell(Clone) OnClick", "frames 30", "send UICardScroll SetTarget 2", "frames 30");
        // UpgradeCard selects the action and OnUpgradeClick asks to confirm it.
        RunAll("send DeckCardsEditor2UI UpgradeCard", "send DeckCardsEditor2UI OnUpgradeClick");
        // Advance is in the power armour's deck: the deck is left short
        Assert.Contains("textLabel: The deck will not be complete after this. Go on?", Run("labels"));
        RunAll(CONFIRM, "frames 40");
        // a second evolve in a row, of the bolters (the third cell), lands too
        RunAll("key Escape", "click CollectionCell(Clone) 2", "frames 30", "send UICardScroll SetTarget 2", "frames 30",
            "send DeckCardsEditor2UI UpgradeCard", "send DeckCardsEditor2UI OnUpgradeClick", CONFIRM, "frames 40");

        AccountData saved = SavedAccount();
        // An evolve spends two of a level for one of the next. Card 5000 goes from 3 to 1 and 5001
        // to 1, while the bolters' 5020 is used up into one 5021.
        Assert.Equal(1, saved.GetCardsCount(5000));
        Assert.Equal(1, saved.GetCardsCount(5001));
        Assert.Equal(0, saved.GetCardsCount(5020));
        Assert.Equal(1, saved.GetCardsCount(5021));
    }

    // the collection's first card
    private static string FirstCardName()
    {
        string labels = Run("labels");
        int start = labels.IndexOf("nameLabel: ") + "nameLabel: ".Length;
        return labels.Substring(start, labels.IndexOf('\n', start) - start);
    }

    [Fact]
    public void CollectionSortsByEffortAndByRarity()
    {
        StartOnMainScreen();
        RunAll("send LobbyUI OnDecksClick");
        // Advance comes first in the default order.
        Assert.Equal("Advance", FirstCardName());

        RunAll("send DeckCardsEditor2UI OnFilterDialogClick", "click Effort");
        Assert.Equal("Stimulants", FirstCardName());
        // The filter dialog stays open after the Effort click, so Rarity is clicked without
        // opening it again.
        RunAll("click Rarity");
        Assert.Equal("Iron Halo", FirstCardName());
    }

    [Fact]
    public void ASpareCardIsDisassembledForParts()
    {
        StartOnMainScreen();
        int parts = ServerRequest.account.cash[1];
        // Index 1 of the reward is parts, the same currency as cash[1].
        int reward = OperationsCalculator.GetDisassembleReward(5010, 1)[1];

        // the uncommon filter puts the jump pack first
        RunAll("send LobbyUI OnDecksClick", "send DeckCardsEditor2UI OnFilterDialogClick", "click UnCommon", "send DeckCardsEditor2UI OnFilterDialogClick",
            "send CollectionCell(Clone) OnClick", "frames 30");
        RunAll("send DeckCardsEditor2UI DisassembleCard", "send DeckCardsEditor2UI OnDisassembleClick", "frames 2");
        // The panel shows the same parts reward that OperationsCalculator gives for one copy of
        // 5010.
        Assert.Contains("partsReward: " + reward, Run("labels"));
        // leaving the panel disassembles
        RunAll("key Escape", "frames 2");

        AccountData saved = SavedAccount();
        Assert.Equal(0, saved.GetCardsCount(5010));
        // The parts reward is added once and the single copy of 5010 is gone.
        Assert.Equal(parts + reward, saved.cash[1]);
    }

    [Fact]
    public void AMateRestingFromALeftMissionIsReadiedAtOnceForCredits()
    {
        StartOnMainScreen();
        // Mission 2 is played with mate 1 in the first slot, which is what sends him to rest when
        // the mission is left.
        RunAll("send LobbyUI OnMissionsClick", "send MissionsMapScreenUI OnMissionClick 2", "send MissionInfoUI OnSelectClick", "send MateSlot1 SelectMate 1",
            "send MissionConfigScreenUI OnPlayClick", "frames 30");
        // Mission 2's scene loads.
        Assert.Equal("1_01_jungle", ApplicationWrapper.loadedLevelName);
        // leaving the mission, a card chosen, sends the squad to rest
        RunAll("click SmallCardContainer 0", "send GameUI OnExitClick", "send MessageBox OnButtonClick leftButton", "frames 30", "key Escape", "frames 2");
        Assert.Equal("Lobby", ApplicationWrapper.loadedLevelName);
        Assert.Equal("_MainLobbyScreen", SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());

        // the mission's squad shows his rest time while he is chosen, and none with no mate
        RunAll("send LobbyUI OnMissionsClick", "send MissionsMapScreenUI OnMissionClick 2", "send MissionInfoUI OnSelectClick");
        // Mate 1's rest timer shows while he is in the slot.
        Assert.Contains("timeLabel: 01:", Run("labels"));
        Run("send MateSlot1 SelectMate 0");
        // With no mate in the slot, no rest timer shows.
        Assert.DoesNotContain("timeLabel", Run("labels"));
        // his portrait comes back to the second slot with its level
        Assert.DoesNotContain("Level {0}", Run("labels"));
        RunAll("key Escape", "key Escape");

        RunAll("send LobbyUI OnSquadClick");
        // The squad screen shows his rest time too.
        Assert.Contains("restTimeLabel: 01:", Run("labels"));
        int credits = ServerRequest.account.cash[0];
        Run("send Mate1 OnFinishClick");
        // The price is computed from the saved rest end time in the same way the game computes it,
        // so the dialog text must match it exactly.
        int[] price = OperationsCalculator.GetInstantRestPrice(1, SavedAccount().matesData[0].timeWhenRested);
        Assert.Contains("ready at once for " + Utils.CashToString(price), Run("labels"));
        RunAll("click MessageBoxLeftButton", "frames 1");

        AccountData saved = SavedAccount();
        // A timeWhenRested of 0 means he is no longer resting. Only price[0], the credits, is
        // checked against the balance.
        Assert.Equal(0, saved.matesData[0].timeWhenRested);
        Assert.Equal(credits - price[0], saved.cash[0]);
        Assert.DoesNotContain("restTimeLabel", Run("labels"));

        // the squad opens again with him in the first slot: the second slot offers him no more, and takes another
        RunAll("key Escape", "send LobbyUI OnMissionsClick", "send MissionsMapScreenUI OnMissionClick 2", "send MissionInfoUI OnSelectClick");
        // The second slot hides mate 1's button because the first slot already holds him.
        Assert.False(Program.Find("MateSlot2").GetComponent<SelectMateUI>().matesButtons[1].gameObject.activeSelf);
        RunAll("send MateSlot2 SelectMate 2", "send MissionConfigScreenUI OnPlayClick", "frames 30");
        // The mates are saved in slot order: mate 1, then mate 2.
        Assert.Equal(new[] { AccountData.PlayerUnits.MATE_1, AccountData.PlayerUnits.MATE_2 }, SavedAccount().selectedMates);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AMatesArmorIsUnlockedForCreditsAndHisUpgradesOpen()
    {
        LobbyUI lobby = StartOnMainScreen();
        // Credits are set to 600 so the 500 unlock leaves a known 100.
        ServerRequest.account.cash[0] = 600;

        RunAll("send LobbyUI OnSquadClick", "send Mate5 OnUnlockClick");
        Assert.Contains("textLabel: Unlock the Terminator Armour for 500 ¾?", Run("labels"));
        RunAll(CONFIRM);
        Assert.True(SavedAccount().IsArmorUnlocked(AccountData.ArmorType.Terminator));
        // 600 credits minus the 500 price leaves the saved 100.
        Assert.Equal(100, SavedAccount().cash[0]);

        // once the lock has opened, the battle brother's upgrades show
        Run("frames 40");
        // Forty frames after the unlock, the current screen is the mate's upgrade screen.
        Assert.Equal(lobby.screenSquad.upgradeScreen.name, lobby.GetCurrentScreenName());
        Assert.Contains("mateNameLabel: Brother Gaius", Run("labels"));

        // the captain's upgrades in that armour have their two slots too
        RunAll("key Escape", "key Escape", "send LobbyUI OnUpgradesClick", "send UpgradesAndBonusesScreenUI OnOpenArmorUpgrade", "click Terminator");
        // Clicking Terminator switches the captain's upgrade view to that armour.
        Assert.Contains("heroNameLabel: Terminator Armour", Run("labels"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AMateIsLevelledUpForCredits()
    {
        StartOnMainScreen();
        int credits = ServerRequest.account.cash[0];

        RunAll("send LobbyUI OnSquadClick", "send Mate1 OnInfoClick", "send SquadUpgradeScreenUI OnLevelUpClick");
        // Raising the level costs 100 credits, checked in the saved balance below.
        Assert.Contains("textLabel: Raise the level of Brother Castor for 100 ¾?", Run("labels"));
        RunAll(CONFIRM);

        AccountData saved = SavedAccount();
        // Level 2 here means the mate went up one level from 1.
        Assert.Equal(2, saved.matesData[0].level);
        Assert.Equal(credits - 100, saved.cash[0]);
        Assert.Contains("unitLevelLabel: Level 2", Run("labels"));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void AnArmorUpgradeSlotIsUnlockedForCredits()
    {
        StartOnMainScreen();
        int credits = ServerRequest.account.cash[0];

        RunAll("send LobbyUI OnUpgradesClick", "send UpgradesAndBonusesScreenUI OnOpenArmorUpgrade", "send UpgradeSlot1 OnUnlockClick");
        Assert.Contains("textLabel: Unlock this slot for 100 ¾?", Run("labels"));
        RunAll(CONFIRM);

        AccountData saved = SavedAccount();
        // Slot 1 is saved as unlocked, and exactly its 100-credit price is taken.
        Assert.True(saved.IsUpgradeSlotUnlocked(1));
        Assert.Equal(credits - 100, saved.cash[0]);
        // the next slot shows the level it needs
        Assert.Contains("labelLevelRequirement: 3", Run("labels"));
    }

    [Fact]
    public void AGeneUpgradeSlotIsUnlockedAndItsSecondUpgradeChosen()
    {
        StartOnMainScreen();
        // The level is set on the in-memory account before the gene screen is opened.
        ServerRequest.account.level = 2;

        RunAll("send LobbyUI OnUpgradesClick", "send UpgradesAndBonusesScreenUI OnOpenGeneUpgrade", "send GeneSlot1 OnUnlockClick");
        Assert.Contains("textLabel: Unlock this slot for 200 ¾?", Run("labels"));
        // After confirming, "slot2 1" picks the slot's second upgrade, whose header is then shown.
        RunAll(CONFIRM, "click slot2 1");
        Assert.Contains("infoHeader: Sentinel Genes", Run("labels"));
        // leaving the screen saves the choice
        RunAll("key Escape");
        AccountData saved = SavedAccount();
        // Upgrade 10 is the one picked and 9 the slot's other choice; only 10 may be selected.
        Assert.True(saved.IsUpgradeSelected(10));
        Assert.False(saved.IsUpgradeSelected(9));
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void CraftWithAnIronRuneGivesACardForParts()
    {
        StartOnMainScreen();
        int parts = ServerRequest.account.cash[1];
        // cash[3] holds the runes that the enhanced craft uses.
        int runes = ServerRequest.account.cash[3];
        int cards = ServerRequest.account.GetCardsCount(5030);

        RunAll("send LobbyUI OnCraftClick", "send CraftScreen OnEnhancedCraftClick");
        // With a rune the enhanced craft shows a 0% fail chance, so the card below is certain.
        Assert.Contains("failChanceLabel: 0%", Run("labels"));
        RunAll("send CraftScreen OnCraftClick", "frames 5");

        // before the craft tutorials the forge gives the bolt pistol
        AccountData saved = SavedAccount();
        Assert.Equal(cards + 1, saved.GetCardsCount(5030));
        // One craft costs craft1Cost in parts plus exactly one rune.
        Assert.Equal(parts - GameParameters.craft1Cost, saved.cash[1]);
        Assert.Equal(runes - 1, saved.cash[3]);
        Assert.Contains("titleLabel: You receive 1 cards\nnameLabel: Bolt Pistol", Run("labels"));
    }

    [Fact]
    public void BoosterOpensIntoCardsAndAnEmptyStockOffersToBuyOne()
    {
        StartOnMainScreen();
        int cardsBefore = ServerRequest.account.cardsOwned.Values.Sum(c => c.count);
        // The account starts with exactly one booster in cash[4].
        Assert.Equal(1, ServerRequest.account.cash[4]);

        RunAll("send LobbyUI OnCraftClick", "send CraftScreen OnOpenBoosterClick", "frames 5");

        AccountData saved = SavedAccount();
        Assert.Equal(0, saved.cash[4]);
        // The total number of cards owned grows by exactly boosterCardsCount.
        Assert.Equal(cardsBefore + GameParameters.boosterCardsCount, saved.cardsOwned.Values.Sum(c => c.count));
        Assert.Contains("titleLabel: You receive " + GameParameters.boosterCardsCount + " cards", Run("labels"));

        // With no booster left, the same button offers to buy one.
        RunAll("key Escape", "frames 2", "send CraftScreen OnOpenBoosterClick");
        Assert.Contains("textLabel: Buy a booster for", Run("labels"));
    }

    [Fact]
    public void PromoCodeIsRefusedWhenShortAndRedeemedOtherwise()
    {
        StartOnMainScreen();
        int credits = ServerRequest.account.cash[0];

        // The three-letter code is refused, and the credits stay as they were.
        RunAll("send PromoCodeManager OnPromoCodeClick", "type promoCodeInput ABC", "send PromoCodeManager OnPromoCodeSubmitClick");
        Assert.Contains("textLabel: This promo code is not valid.", Run("labels"));
        Assert.Equal(credits, ServerRequest.account.cash[0]);

        // The middle button closes the error box before the second try.
        RunAll("send MessageBox OnButtonClick MessageBoxMiddleButton", "send PromoCodeManager OnPromoCodeClick", "type promoCodeInput selrovan1",
            "send PromoCodeManager OnPromoCodeSubmitClick", "frames 5");

        AccountData saved = SavedAccount();
        // The valid code adds 500 credits and one copy of card 5600.
        Assert.Equal(credits + 500, saved.cash[0]);
        Assert.Equal(1, saved.GetCardsCount(5600));
        Assert.Contains("rewardText: 500\nCreditsIcon: ¾", Run("labels"));
    }

    [Fact]
    public void SpecialOfferOpensFromTheLobbyAndAnUnpaidPurchaseChangesNothing()
    {
        LobbyUI lobby = StartOnMainScreen();
        // The array is cloned because cash is an int[] reference; without the clone, later changes
        // to the account would also change this copy.
        int[] cash = (int[])ServerRequest.account.cash.Clone();

        Run("send LobbyUI OnSuggestionClick");
        Assert.Equal(lobby.screenSpecialOffer.name, lobby.GetCurrentScreenName());
        Assert.Contains("nameLabel: Power Sword", Run("labels"));
        // the offer lasts a minute
        Assert.Matches("timeLeftLabel: 00:0(1:00|0:59)", Run("labels"));

        RunAll("send SpecialOfferScreenUI OnBuyClick", "frames 2");
        Assert.Contains("textLabel: The purchase failed", Run("labels"));
        // Assert.Equal compares the arrays element by element, so an unpaid purchase must leave
        // every currency unchanged.
        Assert.Equal(cash, SavedAccount().cash);

        // a minute on, the offer has ended: its screen goes as it opens
        RunAll("send MessageBox OnButtonClick MessageBoxMiddleButton", "key Escape");
        // Moving the start back by 60 puts the offer past its minute. The next click then drops
        // its screen at once.
        lobby.suggestion.startTime -= 60;
        RunAll("send LobbyUI OnSuggestionClick", "frames 1");
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());
    }

    [Fact]
    public void ShopOpensItsFoldersSellsBoostersForCreditsAndCreditsForAPaidPurchase()
    {
        LobbyUI lobby = StartOnMainScreen();
        int credits = ServerRequest.account.cash[0];

        RunAll("send LobbyUI OnShopClick", "click Boosters", "click BoosterPack1", CONFIRM);
        AccountData saved = SavedAccount();
        Assert.Equal(credits - GameParameters.boostersPack1Price, saved.cash[0]);
        // cash[4] started at 1 booster, so the pack's count adds to that.
        Assert.Equal(1 + GameParameters.boostersPack1Count, saved.cash[4]);

        // Purchases answer as paid with this price and currency until reset. The finally block
        // resets it even if a command fails, so later tests see unpaid purchases again.
        OnePF.OpenIAB.AnswerPaidForTest(true, "0.99", "USD");
        try
        {
            RunAll("click Credits", "click CashPack1", "frames 2");
        }
        finally
        {
            OnePF.OpenIAB.AnswerPaidForTest(false);
        }
        Assert.Equal(saved.cash[0] + 500, SavedAccount().cash[0]);
        // paymentsCount is read from memory and counts this single paid purchase.
        Assert.Equal(1, ServerRequest.account.paymentsCount);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ChapterFourOpensTheNecronsStoreWhoseKeyGoesToTheStore()
    {
        LobbyUI lobby = StartOnMainScreen();
        int[] cash = (int[])ServerRequest.account.cash.Clone();

        RunAll("send LobbyUI OnMissionsClick", "click Chapter4");
        Assert.Equal(lobby.screenShop.name, lobby.GetCurrentScreenName());
        RunAll("click NecronsKey", "frames 2");
        // The failure message includes the store's own reason and the product that was asked for.
        Assert.Contains("textLabel: The purchase failed: Purchase failed: the store received no payment for com.selrovan.necronskey", Run("labels"));
        Assert.Equal(cash, SavedAccount().cash);
    }

    [Fact]
    public void SettingsAndLanguageSurviveARestart()
    {
        StartOnMainScreen();

        RunAll("send LobbyUI OnSettingsClick", "send SettingsUI OnSoundClick", "send SettingsUI OnGridClick", "send SettingsUI OnLanguagesClick");
        Assert.Contains("Label: English", Run("labels"));
        // the back button gives back the settings
        RunAll("key Escape");
        // After Escape the settings panel is still active.
        Assert.True(Program.Find("SettingsUI").activeSelf);
        Assert.DoesNotContain("Label: English", Run("labels"));
        RunAll("send SettingsUI OnLanguagesClick", "click English");
        // the quality asks for a restart, which goes back to the lobby's scene of that quality
        RunAll("send SettingsUI OnQualityClick", CONFIRM, "frames 10");
        Assert.Equal("Lobby_hd\n", Run("scene"));

        // This is a restart from the same save folder: the asserts below see only settings that
        // were kept.
        StartLobby();
        Assert.True(SettingsUI.IsHDEnabled());
        // Sound was toggled once, so it is muted, while music was never touched.
        Assert.True(SettingsUI.IsSoundMuted());
        Assert.False(SettingsUI.IsMusicMuted());
        Assert.True(SettingsUI.IsVisibleGrid());
        Assert.Equal("English", PlayerPrefs.GetString("selected_language"));
        Assert.Equal("English", Localization.language);
    }

    // The settings' ad buttons show the networks' ads, which close at once; offline the server offers no
    // rewarded video
    [Fact]
    public void SettingsAdButtonsShowTheNetworksAdsAndOfflineNoRewardedVideo()
    {
        StartOnMainScreen();
        // Dispose restores the log, so no finally block is needed here.
        StringWriter log = CaptureLog();
        int credits = ServerRequest.account.cash[0];

        RunAll("send LobbyUI OnSettingsClick", "send SettingsUI OnFyberClick", "send SettingsUI OnChartboostClick", "send SettingsUI OnRewardedVideoClick",
            "frames 5");
        Assert.Contains("Fyber: OFFER_WALL shown and closed", log.ToString());
        Assert.Contains("Chartboost: interstitial at Default shown and dismissed", log.ToString());
        Assert.DoesNotContain("REWARDED_VIDEO", log.ToString());
        // No interstitial is left open after the frames run.
        Assert.False(SingletonCrossScene<AdsHelper>.Instance().IsInterstitialActive());
        // No credits come from the rewarded video while offline.
        Assert.Equal(credits, SavedAccount().cash[0]);
    }

    [Fact]
    public void CreditsScrollUpAndGiveBackTheSettings()
    {
        StartOnMainScreen();

        RunAll("send LobbyUI OnSettingsClick", "send SettingsUI OnCreditsClick", "frames 2");
        Transform text = Program.Find("CreditsUI").GetComponent<CreditsUI>().text.transform;
        Assert.Contains("text: SelRoVan", Run("labels"));
        // The text's y is read before the scroll so the move can be measured.
        float start = text.localPosition.y;
        Run("frames 30");
        Assert.True(text.localPosition.y > start);

        // at the end of the text the credits close
        Run("frames 600");
        // After 600 more frames the credits text is gone and the settings panel shows again.
        Assert.DoesNotContain("text: SelRoVan", Run("labels"));
        Assert.True(Program.Find("SettingsUI").activeSelf);
    }

    [Fact]
    public void RatingOpensThePlayersPageOfTheRatingSite()
    {
        StartOnMainScreen();
        // The log is captured by hand and set back in finally, so Console.Error is restored even
        // if a command fails.
        var log = new System.IO.StringWriter();
        EngineHost.Log = log;
        try
        {
            RunAll("send LobbyUI OnSettingsClick", "send SettingsUI OnRatingClick");
        }
        finally
        {
            EngineHost.Log = Console.Error;
        }
        Assert.Contains("OpenURL https://example.com/selrovan/rating/0\n", log.ToString());
    }

    [Fact]
    public void EscapeClosesTheTopScreen()
    {
        LobbyUI lobby = StartOnMainScreen();

        RunAll("send LobbyUI OnMissionsClick", "send MissionsMapScreenUI OnMissionClick 1");
        Assert.Equal(lobby.screenMissions.missionInfoScreen.name, lobby.GetCurrentScreenName());

        // Each Escape closes only the top screen: first the info screen, then the mission map,
        // which leaves the main screen.
        Run("key Escape");
        Assert.Equal(lobby.screenMissions.name, lobby.GetCurrentScreenName());
        Run("key Escape");
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());
    }

    [Fact]
    public void EscapeOnTheMainScreenAsksToQuitWhereCancelStaysAndOkQuits()
    {
        LobbyUI lobby = StartOnMainScreen();

        Run("key Escape");
        Assert.Contains("MobileNativeDialog: Quit the game? [OK] [Cancel]\n", Run("labels"));
        RunAll("answer Cancel");
        Assert.DoesNotContain("Quit the game?", Run("labels"));
        // Cancel neither quits nor leaves the lobby's main screen.
        Assert.False(EngineHost.QuitRequested);
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, lobby.GetCurrentScreenName());

        RunAll("key Escape", "answer OK");
        // OK sets QuitRequested.
        Assert.True(EngineHost.QuitRequested);
    }

    [Fact]
    public void OnceTheDaysAndLaunchesRateUsWaitsForHavePassedTheLobbyAsksToRateAndSavesTheAnswer()
    {
        StartOnMainScreen();
        Assert.DoesNotContain("Rate the game", Run("labels"));
        // This is a time one day past the prompt delay, in milliseconds; for example, a delay of 3
        // days gives 4 * 24 * 3600 * 1000 = 345,600,000 ms before now.
        string daysAgo = (GameUtils.CurrentTime() - (GameParameters.DAYS_UNTIL_PROMPT + 1) * 24L * 3600 * 1000).ToString();
        PlayerPrefs.SetString("RateApp_first_launch", daysAgo);
        PlayerPrefs.SetString("RateApp_curr_launch", daysAgo);
        // With both launch dates that old and the use count at its threshold, the next lobby load
        // meets every condition for the prompt.
        PlayerPrefs.SetInt("RateApp_use_count", GameParameters.USES_UNTIL_PROMPT);

        // "load Lobby" reloads the scene within the same run, so the prefs set above are read.
        RunAll("load Lobby", "frames 3");
        Assert.Contains("MobileNativeRateUs: Rate the game Enjoying the game? Please take a moment to rate it. [Rate] [Later] [No, thanks]\n", Run("labels"));
        RunAll("answer Later");

        // the reminder waits its days, from the next start on too
        StartLobby();
        // "Later" stored a reminder date within the last 60000 ms, one minute.
        Assert.True(GameUtils.CurrentTime() - long.Parse(PlayerPrefs.GetString("RateApp_reminder_date")) < 60000);
        RunAll("load Lobby", "frames 3");
        // The reload after the restart shows no prompt, because the reminder's wait has not
        // passed.
        Assert.DoesNotContain("Rate the game", Run("labels"));
    }

    [Fact]
    public void TenAlternatingSoundAndMusicTapsOpenTheWeaponViewer()
    {
        LobbyUI lobby = StartOnMainScreen();

        Run("send LobbyUI OnSettingsClick");
        // Six rounds make twelve alternating taps, which covers the ten the feature needs.
        for (int i = 0; i < 6; i++)
        {
            RunAll("send SettingsUI OnMusicClick", "send SettingsUI OnSoundClick");
        }
        Assert.True(lobby.settings.weaponsScreenButton.activeSelf);

        // Card id 5020 is typed in and submitted, and the weapon viewer loads that card's weapon
        // model.
        RunAll("send SettingsUI OnWeaponsScreenButtonClick", "type cardIdInput 5020", "send WeaponsScreen OnCardIdSubmit");
        Assert.Equal(lobby.screenWeapons.name, lobby.GetCurrentScreenName());
        Assert.NotNull(Program.Find("Weapon1(Clone)"));
    }

    /// <summary>
    /// Counts only sort notifications; the other callbacks are ignored.
    /// </summary>
    private class CollectionListener : CardsCollectionData2.IListener
    {
        public int sortChanges;
        public void OnCollectionChanged() {}
        public void OnPageChanged() {}
        public void OnSortChanged() { sortChanges++; }
    }

    /// <summary>
    /// Each entry is a container's initial card, the first level of that card.
    /// </summary>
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
        // With two containers per page, three containers take two pages.
        collection.SetItemsPerPage(2);

        collection.AddToCollection(5000, 2);
        collection.AddToCollection(5001, 1);
        collection.AddToCollection(5090, 1);
        collection.AddToCollection(5140, 1);

        // Card 5001 is joined to the same container as 5000 as its next level, so there are three
        // containers rather than four.
        Assert.Same(collection.FindContainerData(5000), collection.FindContainerData(5001));
        // The two copies of 5000 and the one of 5001 give 3.
        Assert.Equal(3, collection.FindContainerByInitialCard(5000).GetCardsNum());
        Assert.Equal(2, collection.GetPagesCount());
        Assert.Equal(new[] { 5000, 5090 }, PageCards(collection));
        Assert.True(collection.NextPage());
        // NextPage moves to page 2, then gives false because there is no third page.
        Assert.False(collection.NextPage());
        // Page indexes count from 1.
        Assert.Equal(2, collection.GetCurrentPageIndex());

        collection.AplyFilter(CardsCollectionData2.FilterRare.Epic | CardsCollectionData2.FilterRare.UnCommon, CardsCollectionData2.FilterType.All);
        // Applying a filter goes back to page 1.
        Assert.Equal(1, collection.GetCurrentPageIndex());
        // The epic-or-uncommon filter leaves only 5090 and 5140.
        Assert.Equal(new[] { 5090, 5140 }, PageCards(collection));
        collection.AplyFilter(CardsCollectionData2.FilterRare.All, CardsCollectionData2.FilterType.Move);
        // The Move type leaves only 5000's container.
        Assert.Equal(new[] { 5000 }, PageCards(collection));

        collection.AplyFilter(CardsCollectionData2.FilterRare.All, CardsCollectionData2.FilterType.All);
        collection.SetSortType(CardsCollectionData2.SortType.Rarity);
        Assert.Equal(new[] { 5140, 5090 }, PageCards(collection));
        collection.SetSortType(CardsCollectionData2.SortType.Level);
        Assert.Equal(5000, PageCards(collection)[0]);
        // Five OnSortChanged calls arrive over the three filters and the two sort changes above.
        Assert.Equal(5, listener.sortChanges);
    }

    [Fact]
    public void DeckTakesAtMostTheCardsLimitOfOneCard()
    {
        StartLobby();
        CardsCollectionData2 collection = new CardsCollectionData2();
        collection.AddToCollection(5030, 5);
        // The collection is readied for the deck editor before any card goes into a deck.
        collection.PrepareForUseInDeckEditor();
        CardLevelsContainerData2 container = collection.FindContainerData(5030);

        // Each step moves one copy from the collection's free count into the deck, until the deck
        // limit for one card is reached.
        for (int i = 0; i < container.GetMaxCardsNumInDeck(); i++)
        {
            Assert.True(container.AddCardToDeck(5030, 1));
            Assert.True(container.DecreaseCardsNum(5030, 1));
        }
        // One more than the limit is refused, and the deck count stays at the limit.
        Assert.False(container.AddCardToDeck(5030, 1));
        Assert.Equal(container.GetMaxCardsNumInDeck(), container.GetCardsInDeck());

        // one back from the deck
        Assert.True(container.AddCardToDeck(5030, -1));
        collection.AddToCollection(5030, 1);
        Assert.Equal(container.GetMaxCardsNumInDeck() - 1, container.GetCardsInDeck());
        // For example, with a limit of 3: 5 owned - 3 in the deck + 1 returned = 3 free.
        Assert.Equal(5 - container.GetMaxCardsNumInDeck() + 1, container.GetCardsNum(5030));
    }
}
