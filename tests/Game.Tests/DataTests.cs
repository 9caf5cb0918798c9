/*
 * Starts the game once per test and then checks the loaded tables. The first test checks that
 * every table has rows, that cards link to their weapons and that each armour's free deck is
 * valid. The second saves a suggestion row and a card to bytes, loads them back and compares the
 * fields. The third loads each main mission's level and quest-event files and checks its spawns,
 * teams and victory and defeat events. Each test ends by asserting that EngineHost.Errors is
 * empty, so any error logged during the checks fails the test.
 */
using System;
using System.IO;
using System.Linq;
using SelroVan.GameData;
using SelroVan.QuestEvents;
using UnityEngine;
using Xunit;

// The data shipped in Resources/Export (written by the exporter in data/), as the game reads it.
public class DataTests : GameTest
{
    /// <summary>
    /// Errors logged while the game starts are cleared here, so the closing Assert.Empty of each
    /// test sees only errors from CheckDataIsLoaded and from the test itself.
    /// </summary>
    private void LoadShippedData()
    {
        StartGame(Program.FIRST_SCENE);
        EngineHost.Errors.Clear();
        GameDataManager.CheckDataIsLoaded();
    }

    [Fact]
    public void ShippedDataLoadsAndTheCardsAreLinked()
    {
        LoadShippedData();

        // a file that fails stops the ones after it, so each table is looked at
        int[] counts =
        {
            LanguagesDB.Count(), PvpGroupsDB.Count(), BuffsDB.Count(), UpgradesDB.Count(), UpgradeSlotsDB.Count(),
            CraftChancesDB.Count(), RewardsDB.Count(), DailyRewardsDB.Count(), WeaponsVisualDB.Count(), ColorsDB.Count(),
            MissionsDB.Count(), CharactersDB.Count(), ChallengesDB.Count(), LevelExperienceDB.Count(), InappsDB.Count(),
            WeaponsDB.Count(), UnitsDB.Iterator().Count(), CardsDB.Iterator().Count(), AchievementsDB.Count(),
            AchievementsByStoreDB.Count(), SuggestionsDB.Count(), RevolverSuggestionsDB.Count(), AIDataDB.Count(),
            CoolDownDB.Count(), CraftGroupsDB.Count()
        };
        // One empty table anywhere in the list fails this assert. Units and cards are counted
        // through their iterators.
        Assert.DoesNotContain(0, counts);
        Assert.Equal("0_01_jungle", MissionsDB.Get(GameParameters.tutorialMissionId).sceneName);
        // A key that resolves to its text shows the language table was loaded.
        Assert.Equal("OK", Localization.Get("button_ok"));

        // Cards with weaponId 0 are skipped; every other card must resolve to a loaded weapon.
        foreach (CardData card in CardsDB.Iterator().Where(c => c.weaponId != 0))
        {
            Assert.NotNull(card.weapon);
        }
        Assert.True(CardsDB.Get(5050).IsThrowGrenade());

        // the hero of each armour starts with a full deck of cards that armour may use
        foreach (AccountData.ArmorType armor in new[] { AccountData.ArmorType.PowerArmor, AccountData.ArmorType.Terminator, AccountData.ArmorType.Scout })
        {
            DeckData deck = DecksDB.Get(GameParameters.GetArmorFreeDeckId(armor));
            // InRange includes both ends, so a deck of exactly minDeckSize or maxDeckSize passes.
            Assert.InRange(deck.cards.Length, GameParameters.minDeckSize, GameParameters.maxDeckSize);
            // The message names the card and the armour, so a failure points at the offending
            // entry.
            Assert.All(deck.cards, card => Assert.True(card.IsCompatibleArmorType(armor), card + " in the " + armor + " deck"));
        }
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void ARowAndACardSurviveSaveThenLoad()
    {
        LoadShippedData();

        // a row: its discount and its in-app product share the field code 5
        Suggestion row = SuggestionsDB.TryGetByStrId("suggestion.starter.pack");
        // The copy is filled only from the bytes that Save wrote, so any field the writer and
        // reader disagree on shows up as a mismatch below.
        Suggestion rowCopy = new Suggestion();
        rowCopy.Load(SavedAndReopened(writer => row.Save(writer)));
        // Putting the fields in two object arrays lets a single assert report every differing
        // field at once.
        Assert.Equal(new object[] { row.id, row.strId, row.rewardId, row.discount, row.inappId, row.enabled, row.store },
            new object[] { rowCopy.id, rowCopy.strId, rowCopy.rewardId, rowCopy.discount, rowCopy.inappId, rowCopy.enabled, rowCopy.store });
        // The two values must differ for the check above to mean anything: if they were equal,
        // reading one into the other's slot of the shared code 5 would go unnoticed.
        Assert.NotEqual(row.discount, row.inappId);

        // a card: enums, parameter lists and an additional action
        CardData card = CardsDB.Get(5060);
        // The card is rebuilt through its reading constructor from the bytes WriteData produced.
        CardData cardCopy = new CardData(SavedAndReopened(writer => card.WriteData(writer)));
        Assert.Equal(card.ToString(), cardCopy.ToString());
        Assert.Equal(new object[] { card.areaType, card.equipType, card.handType, card.ammoCapacity, card.weaponId, card.additionalActionType },
            new object[] { cardCopy.areaType, cardCopy.equipType, cardCopy.handType, cardCopy.ammoCapacity, cardCopy.weaponId, cardCopy.additionalActionType });
        // The parameter list is compared element by element, apart from the ToString check.
        Assert.Equal(card.additionalActionParameters, cardCopy.additionalActionParameters);
        Assert.Empty(EngineHost.Errors);
    }

    [Fact]
    public void EachMissionHasItsLevelWonByClearingTheEnemiesAndLostWithTheHero()
    {
        LoadShippedData();

        // Only main missions are checked; each one needs its level file and its quest-events file
        // under DATA_FOLDER.
        foreach (MissionData mission in MissionsDB.Iterator().Where(mission => mission.isMainMission))
        {
            LevelData level = new LevelData(true);
            using (Stream export = Utils.LoadBinary(GameDataManager.DATA_FOLDER + mission.sceneName))
            {
                level.Load(export);
            }
            // The manager is attached to the level before its events are loaded into it.
            QuestEventManager quests = new QuestEventManager(null, level);
            level.questEventManager = quests;
            using (Stream events = Utils.LoadBinary(GameDataManager.DATA_FOLDER + mission.sceneName + GameDataManager.FILENAME_QUEST_EVENTS_SUFFIX))
            {
                quests.Load(events);
            }
            quests.CheckForPossibleErrors();

            // Team 0 is the player's side: it needs a player spawn and a mate unit, and team 1
            // needs at least one enemy.
            Assert.Contains(level.spawners, spawner => spawner.isPlayerSpawn && spawner.team == 0);
            Assert.Contains(level.units, unit => unit.team == 0 && AccountData.IsMateType(unit.playerUnitType));
            Assert.Contains(level.units, unit => unit.team == 1);
            Assert.NotEmpty(level.triggerZones);

            // Single requires exactly one victory event per mission, and that event must have
            // exactly one condition: all of a team's units dead.
            QuestEvent victory = quests.GetEvents().Single(e => e.IsVictoryQuest());
            Assert.Equal(QuestCondition.Type.TeamUnitsDead, victory.GetConditions().Single().type);
            // The victory's challenge must be one of those listed for this mission.
            Assert.Contains(victory.challengeId, ChallengesDB.GetChallenges(mission.id));
            Assert.NotEmpty(victory.GetRewards());
            // The defeat event is identified by its LoseMission effect, and its one condition must
            // be the main hero's death.
            QuestEvent defeat = quests.GetEvents().Single(e => e.GetEffects().Exists(f => f.type == QuestEffect.Type.LoseMission));
            Assert.Equal(QuestCondition.Type.MainHeroDied, defeat.GetConditions().Single().type);
        }
        Assert.Empty(EngineHost.Errors);
    }

    /// <summary>
    /// Runs the save into a memory stream and then opens a fresh stream over a copy of the bytes.
    /// ToArray copies the bytes whatever the position, and the new stream starts at 0, whereas the
    /// written stream is left at its end.
    /// </summary>
    private static BinaryReader SavedAndReopened(Action<BinaryWriter> save)
    {
        MemoryStream stream = new MemoryStream();
        save(new BinaryWriter(stream));
        return new BinaryReader(new MemoryStream(stream.ToArray()));
    }
}
