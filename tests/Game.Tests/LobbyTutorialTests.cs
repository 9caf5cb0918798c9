/*
 * Each test calls StartAfterTheFirstMission with the tutorial it checks, so every tutorial ahead
 * of it in Order is already marked done and the lobby opens on that one. The test then drives the
 * UI through Run and RunAll command strings (click, send, key, frames) and reads the visible texts
 * with "labels" to follow the tutorial's prompts step by step. Results are checked on the account
 * reloaded from the save with Utils.LoadAccount, so only what was persisted counts. Most tests
 * also require UICamera.fixedInputHandler to be cleared once the tutorial ends.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;
using Xunit;
using TutorialIndex = TutorialManager.TutorialSequence.TutorialIndex;

// The lobby's tutorials, each shown once the first mission is won, followed tap by tap as they ask,
// then marked done in the saved account.
public class LobbyTutorialTests : GameTest
{
    // the lobby's tutorials in the order they come, one after the other, after the first mission
    private static readonly TutorialIndex[] Order = { TutorialIndex.StartMission, TutorialIndex.Disassemble, TutorialIndex.ForgePart1, TutorialIndex.ForgePart2,
        TutorialIndex.Evolve, TutorialIndex.DeckEditor, TutorialIndex.ArmorUpgrade };

    // the first mission's victory is in the saved account, as winning it leaves it, and the tutorials before this one are
    // done; the lobby starts anew and its day's reward is closed
    private void StartAfterTheFirstMission(TutorialIndex tutorial)
    {
        StartGame("Lobby");
        Run("frames 3");
        // The victory of challenge 1 goes into the live account here; it reaches the save only
        // through SaveAccount below.
        ServerRequest.account.completedChallenges.Add(1);
        // TakeWhile stops at the tutorial under test. For ForgePart1 it marks StartMission and
        // Disassemble, and for StartMission it marks none. A tutorial missing from Order would
        // mark all seven.
        foreach (TutorialIndex index in Order.TakeWhile(index => index != tutorial))
        {
            Utils.SetTutorialCompleted((int)index);
        }
        // This must come before the second StartGame, or the restarted lobby would load an account
        // without these edits.
        Utils.SaveAccount();
        StartGame("Lobby");
        RunAll("frames 3", "key Escape", "frames 2");
    }

    private static bool IsDone(TutorialIndex index)
    {
        // This reloads the saved account on each call, so it fails if the tutorial was marked done
        // only in memory.
        return GameUtils.IsTutorialCompleted(Utils.LoadAccount(), (int)index);
    }

    [Fact]
    public void GotoMissionLeadsFromPlayToTheNextMission()
    {
        StartAfterTheFirstMission(TutorialIndex.StartMission);
        Assert.Contains("header: To battle", Run("labels"));

        RunAll("click PlayButton", "frames 1");
        Assert.Contains("text: Tap Missions", Run("labels"));
        RunAll("click MissionsButton", "frames 2");
        Assert.Contains("text: The Jungle Path is open", Run("labels"));
        RunAll("click MissionButtonUI 0", "frames 1");   // beside the pointed mission: the tap goes to it
        Assert.Contains("text: Tap Select", Run("labels"));
        // the frame's Select, then its Play: a tap on the button's own object, inside the frame's reference to it
        RunAll("click rightButton 1", "frames 1");
        Assert.Contains("text: Tap Play to start the mission.", Run("labels"));
        // The same rightButton object now carries the frame's Play. The ten frames give the
        // mission's level time to load.
        RunAll("click rightButton 1", "frames 10");
        Assert.Equal("1_01_jungle", ApplicationWrapper.loadedLevelName);
        Assert.True(IsDone(TutorialIndex.StartMission));
        // A handler still set here would mean the tutorial left input pinned after it ended.
        Assert.Null(UICamera.fixedInputHandler);
    }

    [Fact]
    public void ForgeTutorialCraftsACard()
    {
        StartAfterTheFirstMission(TutorialIndex.ForgePart1);
        Assert.Contains("header: The forge", Run("labels"));

        RunAll("click CraftButton", "frames 1");
        Assert.Contains("text: Tap Craft to forge a card", Run("labels"));
        // CraftButton in the lobby opens the forge, while craftButton on the forge's screen does
        // the crafting.
        RunAll("click craftButton", "frames 5");
        Assert.Contains("header: A new card", Run("labels"));
        RunAll("click closeCollider", "frames 1");
        Assert.True(IsDone(TutorialIndex.ForgePart1));
    }

    [Fact]
    public void SecondForgeTutorialCraftsAtTheHighestLevelWithARuneThenCraftsFollowTheLevelsChances()
    {
        StartAfterTheFirstMission(TutorialIndex.ForgePart2);

        RunAll("click CraftButton", "frames 1");
        Assert.Contains("text: The higher the craft level", Run("labels"));
        RunAll("click Craft4", "frames 1");
        Assert.Contains("header: Chances", Run("labels"));
        // closeCollider shuts the Chances popup, and enhancedCraftButton switches the craft to the
        // rune-backed one the 0% fail chance below reflects.
        RunAll("click closeCollider", "frames 1", "click enhancedCraftButton", "frames 1");
        Assert.Contains("failChanceLabel: 0%", Run("labels"));
        RunAll("click craftButton", "frames 5", "click closeCollider", "frames 1");
        // The tutorial's craft must give exactly one card 191200 to the saved account.
        Assert.Equal(1, Utils.LoadAccount().GetCardsCount(191200));
        Assert.True(IsDone(TutorialIndex.ForgePart2));

        // the highest level's chances give no common card
        ServerRequest.account.cash[1] += GameParameters.craft4Cost;
        // cash[1] was just topped up by one top-level craft's cost. The counts are snapshotted so
        // the crafted card can be found afterwards.
        Dictionary<int, int> owned = ServerRequest.account.cardsOwned.ToDictionary(card => card.Key, card => card.Value.count);
        // Escape closes the popup and the craft is repeated at the level the tutorial left chosen.
        RunAll("key Escape", "frames 2", "click craftButton", "frames 5");
        // GetValueOrDefault counts a card not owned before as 0. Single throws unless exactly one
        // card's count rose.
        int crafted = Utils.LoadAccount().cardsOwned.Single(card => card.Value.count > owned.GetValueOrDefault(card.Key)).Key;
        Assert.NotEqual(CardData.Rarity.Common, CardsDB.Get(crafted).rarity);
    }

    [Fact]
    public void ArmorUpgradeTutorialUnlocksTheFirstSlot()
    {
        StartAfterTheFirstMission(TutorialIndex.ArmorUpgrade);
        // OnOpenArmorUpgrade is sent straight to the upgrades screen instead of reaching it by
        // taps.
        RunAll("click UpgradesButton", "send UpgradesAndBonusesScreenUI OnOpenArmorUpgrade", "frames 1");
        Assert.Contains("header: Armour upgrades", Run("labels"));

        RunAll("click closeCollider", "frames 1", "click lockButton", "frames 1");
        Assert.Contains("text: Tap OK to unlock it.", Run("labels"));
        // The message box's left button is the OK the prompt asks for.
        RunAll("click MessageBoxLeftButton 1", "frames 1");
        Assert.True(Utils.LoadAccount().IsUpgradeSlotUnlocked(1));
        Assert.Contains("header: Choose", Run("labels"));
        // The first tap closes the Choose popup and the second closes the screen behind it, which
        // ends the tutorial.
        RunAll("click closeCollider", "frames 1", "click closeCollider", "frames 1");
        Assert.True(IsDone(TutorialIndex.ArmorUpgrade));
        Assert.Null(UICamera.fixedInputHandler);
    }

    [Fact]
    public void DeckEditorTutorialTakesACardOutOfTheDeckAndOpensTheCollection()
    {
        StartAfterTheFirstMission(TutorialIndex.DeckEditor);
        // the power armour's deck, the second of the row
        RunAll("click DecksButton", "click Deck(Clone) 1", "frames 30");
        Assert.Contains("header: Your deck", Run("labels"));
        // The size is read in memory before the tap. The check below reads the save, so it also
        // proves the removal was persisted.
        int cards = ServerRequest.account.GetDeck(AccountData.ArmorType.PowerArmor).GetSize();

        // With no index, the click goes to the first DeckCard(Clone).
        RunAll("click DeckCard(Clone)", "frames 2");
        Assert.Equal(cards - 1, Utils.LoadAccount().GetDeck(AccountData.ArmorType.PowerArmor).GetSize());
        Assert.Contains("header: Your collection", Run("labels"));
        RunAll("click CollectionCell(Clone)", "frames 2");
        Assert.True(IsDone(TutorialIndex.DeckEditor));
        Assert.Null(UICamera.fixedInputHandler);
    }

    // the scout's deck is empty: the tutorial has no card to point at and ends
    [Fact]
    public void DeckEditorTutorialEndsOnAnEmptyDeck()
    {
        StartAfterTheFirstMission(TutorialIndex.DeckEditor);
        RunAll("click DecksButton", "click Deck(Clone) 0", "frames 30");

        Assert.True(IsDone(TutorialIndex.DeckEditor));
        Assert.Null(UICamera.fixedInputHandler);
        // The early end must not have logged any error.
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void DisassembleTutorialTakesTheSpareJumpPackApartForParts()
    {
        StartAfterTheFirstMission(TutorialIndex.Disassemble);
        // The parts currency in cash[1] is recorded before the card is taken apart.
        int parts = ServerRequest.account.cash[1];
        Assert.Contains("header: Your cards", Run("labels"));

        RunAll("click DecksButton", "frames 2");
        Assert.Contains("text: You have a spare Jump Pack", Run("labels"));
        RunAll("click CollectionCell(Clone)", "frames 30", "click CollectionCard(Clone)", "frames 2");
        Assert.Contains("text: Tap Disassemble.", Run("labels"));
        RunAll("click disassembleModeButton", "frames 2", "click disassembleButton", "frames 40");
        Assert.Contains("text: Tap Back to keep the parts.", Run("labels"));
        // leftButton2 is Back. This first tap keeps the parts, and the second one below returns to
        // the main screen.
        RunAll("click leftButton2 1", "frames 2");
        AccountData saved = Utils.LoadAccount();
        Assert.Equal(0, saved.GetCardsCount(5010));
        // The expected gain is element 1 of the disassemble reward for one card 5010.
        Assert.Equal(parts + OperationsCalculator.GetDisassembleReward(5010, 1)[1], saved.cash[1]);
        RunAll("click leftButton2 1", "frames 2");
        Assert.True(IsDone(TutorialIndex.Disassemble));
        Assert.Equal(LobbyUI.MAIN_SCREEN_NAME, SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());
    }

    [Fact]
    public void EvolveTutorialEvolvesTheTwoSpareMedikits()
    {
        StartAfterTheFirstMission(TutorialIndex.Evolve);

        RunAll("click DecksButton", "frames 2");
        Assert.Contains("text: You have two spare Medikits", Run("labels"));
        // Index 1 picks the second CollectionCard(Clone), the card the evolve prompt points at.
        RunAll("click CollectionCell(Clone)", "frames 30", "click CollectionCard(Clone) 1", "frames 30");
        Assert.Contains("text: Tap Evolve.", Run("labels"));
        RunAll("click upgradeModeButton", "frames 2", "click EvolveButton", "frames 40");
        Assert.Contains("text: Tap Back to keep the new card.", Run("labels"));
        RunAll("click leftButton2 1", "frames 2");
        AccountData saved = Utils.LoadAccount();
        // After evolving, the save must hold two of card 5070 and one of card 5071.
        Assert.Equal(new[] { 2, 1 }, new[] { saved.GetCardsCount(5070), saved.GetCardsCount(5071) });
        RunAll("click leftButton2 1", "frames 2");
        Assert.True(IsDone(TutorialIndex.Evolve));
    }
}
