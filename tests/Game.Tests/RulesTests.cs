/*
 * Plays match rules on the server side without a network. Each test writes a small 7 by 7 level
 * with LevelData.Save, loads it into a ServerGameLogic through the Match helper, and sends card
 * requests the way the offline client would, passing each through the Photon parameter form first.
 * RulesData adds the few test rows the matches use to the card, deck, unit and reward tables, but
 * only where they are missing, and it builds the level and quest streams. The constructor points
 * the engine at the test save folder and resources, loads the game data, ensures those rows and
 * gives ServerRequest a fresh account, which Dispose clears. Other tests cover path finding, area
 * shapes, saving and resuming, the serializer, and the account rules for disassembling, evolving
 * and crafting cards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SelroVan;
using SelroVan.Areas;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Operations;
using SelroVan.PathFind;
using SelroVan.QuestEvents;
using SelroVan.Utils;
using UnityEngine;
using Xunit;
using Direction = SelroVan.ServerUnit.Direction;

// The rules of a match as the local server plays them: a ServerGameLogic with LocalUser users, a level
// written by LevelData.Save, requests run the way ServerRequest.LocalUpdate runs them offline.
public class RulesTests : GameTest, IDisposable
{
    public RulesTests()
    {
        EngineHost.PersistentDataPath = saveFolder;
        EngineHost.ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        // The game data is loaded before RulesData adds to its tables, so the test rows sit beside
        // the loaded ones.
        GameDataManager.CheckDataIsLoaded();
        RulesData.Ensure();
        // A new account for each test, since the deck test changes ServerRequest.account and the
        // craft test replaces it.
        ServerRequest.account = new AccountData();
    }

    void IDisposable.Dispose()
    {
        ServerRequest.account = null;
        Dispose();
    }

    [Fact]
    public void DamageIsHalvedByDefenceAndAKillFreesTheCellAndFiresTheDeathCard()
    {
        var match = new Match(RulesData.Level(level =>
        {
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 1, Direction.Up);
            RulesData.Put(level, 2, RulesData.GRUNT, 1, 1, 3, Direction.Down);   // 15 hp, 1 defence, blast on death
            RulesData.Put(level, 3, RulesData.TROOPER, 1, 2, 3, Direction.Down); // beside the grunt
        }));
        ServerUnit grunt = match.Unit(2), trooper = match.Unit(3);

        // The second argument pair is the target cell, here the grunt at (1,3), shot by the hero
        // who is the current unit.
        match.Use(0, 1, 3); // 10 damage against 1 defence point
        // Defence halves a hit while a point lasts: 10 becomes 5, so 15 hp drops to 10, and the
        // point is spent.
        Assert.Equal(10, grunt.health);
        Assert.Equal(0, grunt.defencePoints);

        AbstractResponse response = match.Use(0, 1, 3); // full 10 damage now
        Assert.True(grunt.IsDead());
        Assert.Null(match.Cell(1, 3).occupant);
        Assert.False(match.Cell(1, 3).isBusy);
        // Exactly one death event, and it carries the death card named in the grunt's table row.
        UnitDiedEvent died = Assert.Single(response.triggeredEvents.OfType<UnitDiedEvent>());
        Assert.Equal(2, died.cardUsedEvent.unitId);
        Assert.Equal(RulesData.BLAST, died.cardUsedEvent.cardId);
        Assert.Equal(7, trooper.health); // the blast of the death card hit the neighbour
    }

    [Fact]
    public void OverwatchShootsOnceAtAUnitThatMovesIntoRange()
    {
        var match = new Match(RulesData.Level(level =>
        {
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 0, Direction.Up);
            RulesData.Put(level, 2, RulesData.SENTRY, 1, 1, 6, Direction.Down); // overwatch gun, range 2
        }));
        ServerUnit hero = match.Unit(1), sentry = match.Unit(2);

        AbstractResponse response = match.Move(RulesData.MOVE, 1, 2); // 4 cells away: out of range
        // The hero still has its table health of 30: no shot was fired.
        Assert.Equal(30, hero.health);
        Assert.Empty(response.triggeredEvents.OfType<OverwatchUsedEvent>());

        response = match.Move(RulesData.MOVE, 1, 4); // 2 cells away
        OverwatchUsedEvent shot = Assert.Single(response.triggeredEvents.OfType<OverwatchUsedEvent>());
        Assert.Equal(2, shot.cardUsedEvent.unitId);
        // One shot of the gun's 8 damage, 30 - 8 = 22, takes the ammo from 2 to 1 and marks the
        // overwatch as used, so it fires only once.
        Assert.Equal(22, hero.health);
        Assert.Equal(1, sentry.GetEquipment()[0].ammoCapacity);
        Assert.True(sentry.IsOverwatchUsed());
    }

    [Fact]
    public void AMoveGoesAroundWallsAndUnitsWithinItsPoints()
    {
        var match = new Match(RulesData.Level(level =>
        {
            RulesData.Wall(level, 2, 1, 2, 2, 2, 3); // a wall between (1,2) and (3,2)
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 2, Direction.Up);
            RulesData.Put(level, 2, RulesData.TROOPER, 1, 1, 3, Direction.Down);
            RulesData.Put(level, 3, RulesData.TROOPER, 1, 5, 5, Direction.Down);
        }));
        LevelData level = match.logic.GetLevel();
        ServerUnit hero = match.Unit(1);
        CellData from = match.Cell(1, 2), to = match.Cell(3, 2);

        // Search from (1,2) to (3,2), without jumping, with at most 6 points.
        CellPath path = PathFinder.FindPath(level, hero, from, to, false, 6, false);
        Assert.Equal(6, path.TotalCost); // round the wall by (1,0); (1,3) is taken
        CellData[] cells = path.ToArray();
        Assert.Equal(from, cells[0]);
        Assert.Equal(to, cells[cells.Length - 1]);
        // Every step goes to a neighbour of the cell before it, and to a cell the hero can stand
        // in.
        for (int k = 1; k < cells.Length; k++)
        {
            Assert.Contains(cells[k], cells[k - 1].neighbours);
            Assert.True(PathFinder.CanStand(level, hero, cells[k], false));
        }
        // One point short of the 6 the way round costs, so there is no path.
        Assert.Null(PathFinder.FindPath(level, hero, from, to, false, 5, false));
        // (5,5) holds the third unit, and a path ending on it is returned only when the last
        // argument is true.
        Assert.Null(PathFinder.FindPath(level, hero, from, match.Cell(5, 5), false, -1, false));
        Assert.NotNull(PathFinder.FindPath(level, hero, from, match.Cell(5, 5), false, -1, true));
        Assert.Equal(2, PathFinder.FindPath(level, hero, from, to, true, 2, false).TotalCost); // a jump flies over

        match.Move(RulesData.MOVE, 1, 0, Direction.Left); // a move card gives the unit 2 points
        Assert.Equal(match.Cell(1, 0), hero.GetCell());
        Assert.Equal(hero, match.Cell(1, 0).occupant);
        Assert.False(match.Cell(1, 2).isBusy);
        Assert.Equal(Direction.Left, hero.direction);
        Assert.ThrowsAny<Exception>(() => match.Move(RulesData.MOVE, 3, 2)); // 4 steps round the wall
        // The refused move leaves the hero where it was.
        Assert.Equal(match.Cell(1, 0), hero.GetCell());
    }

    [Fact]
    public void AreasHoldTheCellsOfTheirShape()
    {
        // Lists the cells an area of the given shape yields around (5,5), as offsets i:j from the
        // centre, each checked to lie inside the area. Ordinal sorting makes the string
        // independent of the order the area yields them in.
        string Cells(CardData.AreaType type, Direction facing, int min, int max)
        {
            Area area = AreaFactory.Create(type);
            area.Init(5, 5, facing, min, max);
            var cells = new List<string>();
            int i, j;
            while (area.GetNextCell(out i, out j))
            {
                Assert.True(area.IsInside(i, j));
                cells.Add((i - 5) + ":" + (j - 5));
            }
            cells.Sort(StringComparer.Ordinal);
            return string.Join(" ", cells);
        }

        // The round area from 1 to 2 holds the eight cells around the centre plus the four two
        // cells away in a straight line, 12 in all, and not the centre.
        Assert.Equal("-1:-1 -1:0 -1:1 -2:0 0:-1 0:-2 0:1 0:2 1:-1 1:0 1:1 2:0", Cells(CardData.AreaType.Round, Direction.Up, 1, 2));
        // The line area facing Left holds the cells one and two away along both axes, 8 in all.
        Assert.Equal("-1:0 -2:0 0:-1 0:-2 0:1 0:2 1:0 2:0", Cells(CardData.AreaType.Line, Direction.Left, 1, 2));
        // The square of reach 2 is the 5 by 5 block less its centre: 25 - 1 = 24.
        Assert.Equal(24, Cells(CardData.AreaType.Square, Direction.Up, 1, 2).Split(' ').Length);
        Assert.DoesNotContain("0:0", Cells(CardData.AreaType.Square, Direction.Up, 1, 2).Split(' '));
        // Sectors open from the centre towards the facing: Up widens along +j, Left along -i.
        Assert.Equal("-1:2 0:1 0:2 1:2", Cells(CardData.AreaType.Sector, Direction.Up, 0, 2));
        Assert.Equal("-1:0 -2:-1 -2:0 -2:1", Cells(CardData.AreaType.Sector, Direction.Left, 0, 2));
    }

    [Fact]
    public void TheHerosDeathLosesTheMissionWithNoReward()
    {
        // The quest event loses the mission when team 0's main hero dies.
        var lose = new QuestEvent("lose", 0, null);
        lose.AddCondition(RulesData.Condition(QuestCondition.Type.MainHeroDied, QuestCondition.KEY_TEAM, 0));
        lose.AddEffect(RulesData.Effect(QuestEffect.Type.LoseMission));
        var match = new Match(RulesData.Level(level =>
        {
            // The hero is cut to 5 health, two cells from an enemy trooper whose shot of 10 kills
            // it.
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 1, Direction.Up, 5);
            RulesData.Put(level, 2, RulesData.TROOPER, 1, 1, 3, Direction.Down);
            RulesData.Put(level, 3, RulesData.TROOPER, 0, 6, 6, Direction.Down); // the player still has a unit
        }), RulesData.Quests(lose));
        int[] cash = (int[]) ServerRequest.account.cash.Clone();

        // Ending the hero's turn lets the enemy side act, and after it the hero is expected dead.
        match.Run(RulesData.Request("EndTurnRequest"));

        Assert.True(match.Unit(1).IsDead());
        MissionCompletedEvent end = Assert.Single(match.player.events.OfType<MissionCompletedEvent>());
        Assert.Equal(0, end.reward.xp);
        // No reward: zero xp, and cash that is either absent or all zeros.
        Assert.True(end.reward.cash == null || end.reward.cash.All(c => c == 0));
        // The account's cash, copied before the turn, is unchanged.
        Assert.Equal(cash, ServerRequest.account.cash);
        int turns = match.player.events.OfType<UnitTurnEvent>().Count();
        match.Run(RulesData.Request("EndTurnRequest"));
        Assert.Equal(turns, match.player.events.OfType<UnitTurnEvent>().Count()); // nobody gets a turn after the end
    }

    [Fact]
    public void ASavedMatchResumesInTheSameState()
    {
        var match = new Match(RulesData.Level(level =>
        {
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 1, Direction.Up);
            RulesData.Put(level, 2, RulesData.GRUNT, 1, 1, 3, Direction.Down);
            RulesData.Put(level, 3, RulesData.SENTRY, 1, 3, 1, Direction.Down);
        }));
        match.Use(RulesData.DISARM, 3, 1); // the sentry loses its gun
        byte[] saved = match.Save();

        // The resumed match gets no level or quests, only the saved stream.
        var resumed = new Match(null, null, new MemoryStream(saved));

        Assert.Equal(1, resumed.logic.GetCurrentUnit().id);
        // After the disarm the hero is still the current unit, with one action left and the same
        // hand.
        Assert.Equal(1, resumed.Unit(1).GetActionsCount());
        Assert.Equal(match.Unit(1).GetCardsIdsFromHand(), resumed.Unit(1).GetCardsIdsFromHand());
        Assert.Null(resumed.Unit(3).GetEquipment()[0].card);
        // Saving the resumed match gives the same bytes, so the round trip loses nothing.
        Assert.Equal(saved, resumed.Save());
        // The same shot on both must keep them equal; the grunt drops to 10 as in the damage test.
        match.Use(0, 1, 3);
        resumed.Use(0, 1, 3);
        Assert.Equal(10, resumed.Unit(2).health);
        Assert.Equal(match.Save(), resumed.Save());
    }

    [Fact]
    public void RequestsAndEventsCrossTheSerializerWhole()
    {
        var request = new SyncGameRequest {units = new List<SyncGameResponse.UnitInfo>
        {
            new SyncGameResponse.UnitInfo {id = 7, health = 12, direction = Direction.Left, hand = new List<int> {3, 4}}
        }};
        var copy = new SyncGameRequest();
        // The request goes to its Photon parameters and back into an empty instance. The nested
        // unit list, its hand and the request's uid must survive the trip.
        Serializer.FromData(request.ToClientRequest().Parameters, copy);
        SyncGameResponse.UnitInfo info = Assert.Single(copy.units);
        Assert.Equal(new object[] {7, 12, Direction.Left}, new object[] {info.id, info.health, info.direction});
        Assert.Equal(new[] {3, 4}, info.hand);
        Assert.Equal(request.requestUID, copy.requestUID);

        Func<Stream> levelStream = () => RulesData.Level(level =>
        {
            RulesData.Put(level, 1, RulesData.HERO, 0, 1, 1, Direction.Up);
            RulesData.Put(level, 2, RulesData.GRUNT, 1, 1, 3, Direction.Down);
            RulesData.Put(level, 3, RulesData.TROOPER, 1, 2, 3, Direction.Down);
        });
        var match = new Match(levelStream());
        // Two shots at the grunt, as in the damage test: the second kills it and fires the blast.
        var shots = new[] {match.Use(0, 1, 3), match.Use(0, 1, 3)};

        // the client gets each response through the Serializer and replays it on its own copy of the board
        var replica = new LevelData(false);
        replica.Load(levelStream());
        foreach (AbstractResponse shot in shots)
        {
            var received = new UseCardResponse();
            Serializer.FromData(Serializer.ToData(shot), received);
            // Each response's card processor is set up on the replica and replayed, the way a
            // client applies it.
            received.useCardProcessor.Setup(replica);
            received.useCardProcessor.Use();
            // Only a shot that set off events carries any, and here that is the single death.
            if (received.triggeredEvents.Length > 0)
            {
                Assert.IsType<UnitDiedEvent>(Assert.Single(received.triggeredEvents));
            }
        }
        Assert.True(replica.FindUnit(2).IsDead());

        // an event alone is made of the class its id names, with what it carries
        var died = (UnitDiedEvent) Serializer.DeserializeValue(typeof(AbstractEvent),
            Serializer.ToData(shots[1].triggeredEvents.OfType<UnitDiedEvent>().Single()));
        Assert.Equal(RulesData.BLAST, died.cardUsedEvent.cardId);
        died.cardUsedEvent.useCardProcessor.Setup(replica);
        died.cardUsedEvent.useCardProcessor.Use();
        // Only the shots were replayed so far, so the trooper is still at 10. Replaying the
        // deserialized blast brings it to the server's 10 - 3 = 7.
        Assert.Equal(match.Unit(3).health, replica.FindUnit(3).health);
        Assert.Equal(7, replica.FindUnit(3).health);
    }

    [Fact]
    public void DisassemblingAndEvolvingKeepEveryDeckPlayable()
    {
        AccountData account = ServerRequest.account;
        // The deck is built at exactly the minimal size, so it cannot lose a copy.
        int size = GameParameters.minDeckSize;
        AccountUtils.AddAccountCard(account, RulesData.LESSER, 3);
        AccountUtils.AddAccountCard(account, RulesData.MOVE, size);
        AccountUtils.ModifyDeck(account, AccountData.ArmorType.Terminator,
            new Dictionary<int, int> {{RulesData.LESSER, 2}, {RulesData.MOVE, size - 2}}); // just the minimal size

        Assert.True(AccountUtils.CanDisassembleCard(account, RulesData.LESSER, 1)); // the spare copy
        Assert.False(AccountUtils.CanDisassembleCard(account, RulesData.LESSER, 2)); // the deck would fall short
        Assert.False(AccountUtils.CanDisassembleCard(account, RulesData.GREATER, 1)); // none owned
        // One copy's reward holds some parts, and two copies give twice each entry.
        int[] reward = OperationsCalculator.GetDisassembleReward(RulesData.LESSER, 1);
        Assert.True(OperationsCalculator.GetParts(reward) > 0);
        Assert.Equal(reward.Select(value => 2 * value), OperationsCalculator.GetDisassembleReward(RulesData.LESSER, 2));

        // two copies evolve into the greater card, which takes the place of the copy the deck loses
        Assert.True(AccountUtils.CanUpgradeCard(account, RulesData.LESSER, 1));
        // 3 copies are owned and two make one greater card, so one upgrade fits; two would need 4.
        Assert.False(AccountUtils.CanUpgradeCard(account, RulesData.LESSER, 2));
        AccountUtils.UpgradeCard2(account, RulesData.LESSER, 1);
        AccountData.AccountDeck deck = account.GetDeck(AccountData.ArmorType.Terminator);
        // 3 - 2 = 1 lesser copy is left and 1 greater card is made. The deck swaps one lesser copy
        // for the greater card and keeps its size.
        Assert.Equal(new[] {1, 1}, new[] {account.GetCardsCount(RulesData.LESSER), account.GetCardsCount(RulesData.GREATER)});
        Assert.Equal(new[] {1, 1}, new[] {deck.GetCount(RulesData.LESSER), deck.GetCount(RulesData.GREATER)});
        Assert.Equal(size, deck.GetSize());
    }

    [Fact]
    public void CraftIsRefusedWhenThePartsAreShort()
    {
        // Cleared before the lobby starts; the test then reads the account the lobby left in
        // ServerRequest.
        ServerRequest.account = null;
        StartGame("Lobby");
        Run("frames 3");
        AccountData account = ServerRequest.account;
        // One short of the cost, so the craft must be refused.
        account.cash[1] = GameParameters.craft1Cost - 1;
        int[] cash = (int[]) account.cash.Clone();
        int cards = account.cardsOwned.Values.Sum(card => card.count);

        Run("send LobbyUI OnCraftClick");
        Run("send CraftScreen OnCraftClick");
        Run("frames 5");

        // Nothing was spent, no card was added and the rewards screen did not open.
        Assert.Equal(cash, ServerRequest.account.cash);
        Assert.Equal(cards, ServerRequest.account.cardsOwned.Values.Sum(card => card.count));
        Assert.NotEqual("screenRewards", SingletonOneScene<LobbyUI>.Instance().GetCurrentScreenName());
    }

    // A human player's side of the match: LocalUser, keeping the events it is sent
    private class RecordingUser : LocalUser
    {
        public readonly List<AbstractEvent> events = new List<AbstractEvent>();

        public override void SendServerEvent(AbstractEvent e)
        {
            // Replaces sending with recording: the event only goes into the list.
            events.Add(e);
        }
    }

    /// <summary>
    /// Builds and starts a ServerGameLogic for mission 1 with a recording player side and AI side.
    /// A test reads units, cells and events through it and plays cards for the current unit.
    /// </summary>
    private class Match
    {
        public readonly ServerGameLogic logic;
        public readonly RecordingUser player = new RecordingUser(), ai = new RecordingUser();

        public Match(Stream level, Stream quests = null, Stream saved = null)
        {
            logic = new ServerGameLogic(new MissionData {id = 1, sceneName = "rules"}, false);
            // The player is registered with true and the AI with false, and registration is ended
            // before Init.
            logic.RegisterUser(player, true);
            logic.RegisterUser(ai, false);
            logic.EndRegistration();
            // Init gets level and quest streams for a new match, or only the saved stream when
            // resuming; Start follows it.
            logic.Init(level, quests, saved);
            logic.Start();
        }

        public ServerUnit Unit(int id)
        {
            return logic.GetLevel().FindUnit(id);
        }

        public CellData Cell(int i, int j)
        {
            return logic.GetLevel().map.GetCellData(i, j);
        }

        // As ServerRequest.LocalUpdate: the request crosses the Photon form, then runs on the game logic
        public AbstractResponse Run(AbstractGameOperation request)
        {
            // Stamps the logic's current turn index on the request before it is sent.
            request.unitTurnIndex = logic.UnitTurnIndex;
            // A new instance of the same type receives the parameters, so only what the serializer
            // carries reaches the game logic.
            var received = (AbstractGameOperation) Activator.CreateInstance(request.GetType());
            Serializer.FromData(request.ToClientRequest().Parameters, received);
            return received.Execute(logic);
        }

        // The current unit uses the first card of its hand with this id on the cell
        public AbstractResponse Use(int cardId, int i, int j)
        {
            // Card id 0 means the plain shot.
            return Play(cardId == 0 ? RulesData.SHOT : cardId, i, j, UseCardRequest.ACTION_USE);
        }

        /// <summary>
        /// With no facing given, moveDirection is -1, the same as Play's default.
        /// </summary>
        public AbstractResponse Move(int cardId, int i, int j, Direction facing = (Direction) (-1))
        {
            return Play(cardId, i, j, UseCardRequest.ACTION_MOVE, (int) facing);
        }

        private AbstractResponse Play(int cardId, int i, int j, byte action, int moveDirection = -1)
        {
            ServerUnit unit = logic.GetCurrentUnit();
            // The first card with this id in the current unit's hand, or -1 when the hand holds
            // none.
            int index = unit.GetHand().FindIndex(card => card.id == cardId);
            return Run(new UseCardRequest
            {
                action = action, cardIndex = index, cardId = cardId, targetCellI = i, targetCellJ = j, unitId = unit.id,
                moveDirection = moveDirection
            });
        }

        public byte[] Save()
        {
            var stream = new MemoryStream();
            // The whole logic state is written to memory and returned as bytes, for comparing and
            // resuming.
            logic.Save(new BinaryWriter(stream));
            return stream.ToArray();
        }
    }

    // The few rows of the data tables the rules tests play with, added through the tables' own AddItem
    private static class RulesData
    {
        public const int HERO = 9101, GRUNT = 9102, SENTRY = 9103, TROOPER = 9104;
        public const int SHOT = 9201, MOVE = 9202, OVERWATCH_GUN = 9203, BLAST = 9204, MOVE_B = 9205, DISARM = 9206, LESSER = 9207, GREATER = 9208;
        public const int HERO_DECK = 9301, ENEMY_DECK = 9302;
        public const int CHALLENGE = 9501;
        public const string REWARD = "rules_win";

        public static void Ensure()
        {
            // Each group is added only when a row of it is missing, so calling Ensure again adds
            // no duplicates.
            if (!CardsDB.Iterator().Any(card => card.id == SHOT))
            {
                // The shot: 10 damage at range 1 to 3 against one enemy unit.
                AddCard(SHOT, CardData.ActionType.Damage, new[] {10, 0, 0}, "max_range", 3, "min_range", 1,
                    "selection_type", (int) CardData.SelectionType.Unit, "target_type", (int) CardData.TargetType.Enemy, "effort", 1);
                AddCard(MOVE, CardData.ActionType.None, new int[0], "move_points", 1);
                AddCard(MOVE_B, CardData.ActionType.None, new int[0], "move_points", 1);
                // The sentry's overwatch gun: 8 damage up to range 2, with 2 shots of ammo.
                AddCard(OVERWATCH_GUN, CardData.ActionType.Damage, new[] {8, 100, 0}, "max_range", 2, "min_range", 1,
                    "selection_type", (int) CardData.SelectionType.Unit, "target_type", (int) CardData.TargetType.Enemy,
                    "equip_type", (int) CardData.EquipType.Active, "ammo_capacity", 2);
                // The grunt's death card: 3 damage within radius 1.
                AddCard(BLAST, CardData.ActionType.Damage, new[] {3, 0, 0}, "radius", 1);
                // LESSER and GREATER name each other, making the evolve pair the deck test uses.
                AddCard(LESSER, CardData.ActionType.None, new int[0], "move_points", 1, "rarity", 1, "greater_card_id", GREATER);
            AddCard(GREATER, CardData.ActionType.None, new int[0], "move_points", 2, "rarity", 1, "lesser_card_id", LESSER);
            AddCard(DISARM, CardData.ActionType.DestroyEquipment, new int[0], "max_range", 3, "min_range", 1,
                    "selection_type", (int) CardData.SelectionType.Unit, "target_type", (int) CardData.TargetType.Enemy);
            }
            if (!DecksHave(HERO_DECK))
            {
                // The hero's deck holds these ten cards in this order; the enemy deck is eight
                // shots.
                foreach (int card in new[] {SHOT, SHOT, MOVE, MOVE, DISARM, MOVE, MOVE_B, SHOT, MOVE, MOVE_B})
                {
                    AddDeckCard(HERO_DECK, card);
                }
                for (int k = 0; k < 8; k++)
                {
                    AddDeckCard(ENEMY_DECK, SHOT);
                }
            }
            if (UnitsDB.Iterator().All(unit => unit.id != HERO))
            {
                // The arguments are health, defence, player unit type, deck, death card and
                // equipped card.
                AddUnit(HERO, 30, 0, AccountData.PlayerUnits.Hero, HERO_DECK, 0, 0);
                AddUnit(GRUNT, 15, 1, AccountData.PlayerUnits.None, ENEMY_DECK, BLAST, 0);
                AddUnit(SENTRY, 20, 0, AccountData.PlayerUnits.None, ENEMY_DECK, 0, OVERWATCH_GUN);
                AddUnit(TROOPER, 10, 0, AccountData.PlayerUnits.None, ENEMY_DECK, 0, 0);
            }
            // A 50-credit reward under the name rules_win, added only when no reward row uses that
            // name.
            if (!RewardsDB.GetAllRewards().Values.Any(items => items.Any(item => item.questId == REWARD)))
            {
                AbstractDB<RewardsDB, RewardItemData>.Instance().AddItem(new ValuesMap
                {
                    {"id", 9601}, {"reward_name", REWARD}, {"reward_id", 9601}, {"type", (int) RewardType.Credits},
                    {"value", 50}, {"value_max", -1}, {"probability", -1}
                });
            }
        }

        private static void AddCard(int id, CardData.ActionType action, int[] parameters, params object[] columns)
        {
            // Base columns every card gets. The pairs that follow override or add to them; for
            // example, rarity 1 for LESSER replaces the 0.
            var map = new ValuesMap
            {
                {"id", id}, {"name", "rules_" + id}, {"rarity", 0}, {"effort", 0}, {"action_type", (int) action},
                {"action_parameters", parameters}
            };
            // Columns come as name, value pairs.
            for (int k = 0; k < columns.Length; k += 2)
            {
                map[(string) columns[k]] = columns[k + 1];
            }
            ((IDatabase) new CardsDB()).AddItem(map);
        }

        private static bool DecksHave(int deckId)
        {
            return DecksDB.Get(deckId) != null;
        }

        private static void AddDeckCard(int deckId, int cardId)
        {
            ((IDatabase) new DecksDB()).AddItem(new ValuesMap {{"deck_id", deckId}, {"card_id", cardId}, {"shuffle", false}});
        }

        private static void AddUnit(int id, int health, int defence, AccountData.PlayerUnits playerUnit, int deck, int deathCard,
            int equipedCard)
        {
            ((IDatabase) new UnitsDB()).AddItem(new ValuesMap
            {
                {"id", id}, {"unit_type", (int) ServerUnit.UnitType.Unit}, {"health", health}, {"move_points", 1},
                {"death_card", deathCard}, {"defence_points", defence}, {"visibility_range", 8}, {"name", "rules_" + id},
                {"player_unit_type", (int) playerUnit}, {"equiped_card", equipedCard}, {"size", 1}, {"default_prefab_id", 0},
                {"max_health_coeff1", 0.0}, {"max_health_coeff2", 0.0}, {"aggressive_behavior_type", 0}, {"equiped_card2", 0},
                {"unit_level", 1}, {"deck_id", deck}, {"ai_difficulty", 100}
            });
        }

        // A 7 x 7 board of open cells, with what the test puts on it, in the form of a level export
        public static MemoryStream Level(Action<LevelData> put)
        {
            var level = new LevelData(true);
            level.map.Build(7, 7);
            for (int i = 0; i < 7; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    // Every cell starts open, shootable and jumpable until Wall changes it.
                    level.map.AddCellData(new CellData {i = i, j = j, isShootable = true, canJumpOver = true});
                }
            }
            put(level);
            var stream = new MemoryStream();
            level.Save(stream);
            // Rewound so the reader starts at the first byte of the saved level.
            stream.Position = 0;
            return stream;
        }

        public static void Wall(LevelData level, params int[] cells)
        {
            // Cells come as i, j pairs: Wall(level, 2,1, 2,2, 2,3) blocks three cells of row 2.
            for (int k = 0; k < cells.Length; k += 2)
            {
                CellData cell = level.map.GetCellData(cells[k], cells[k + 1]);
                // The cell is busy for good and cannot be shot through.
                cell.alwaysBusy = true;
                cell.isBusy = true;
                cell.isShootable = false;
            }
        }

        public static ServerUnit Put(LevelData level, int id, int dataId, int team, int i, int j, Direction facing, int health = -1)
        {
            var unit = new ServerUnit(0, id, UnitsDB.Get(dataId), 1, level, team);
            unit.SetDirection(facing);
            unit.SetCell(level.map.GetCellData(i, j));
            // Health is overridden only when positive; the default -1 keeps the table value, 30
            // for the hero.
            if (health > 0)
            {
                unit.SetStats(health, -1, -1, -1, -1, -1, -1);
            }
            level.AddUnit(unit);
            return unit;
        }

        public static QuestCondition Condition(QuestCondition.Type type, int key, int value)
        {
            var condition = new QuestCondition {type = type};
            condition.parameters[key] = value;
            return condition;
        }

        public static QuestEffect Effect(QuestEffect.Type type, int key = -1, object value = null)
        {
            var effect = new QuestEffect {type = type};
            // The effect gets a parameter only when a key is given.
            if (key >= 0)
            {
                effect.parameters[key] = value;
            }
            return effect;
        }

        public static MemoryStream Quests(params QuestEvent[] events)
        {
            var quests = new QuestEventManager();
            foreach (QuestEvent e in events)
            {
                quests.AddEvent(e);
            }
            var stream = new MemoryStream();
            quests.Save(stream);
            // Rewound like the level stream, so Init reads the quests from the start.
            stream.Position = 0;
            return stream;
        }

        // Some requests are internal to the game: made by their name, as ServerRequest makes them
        public static AbstractGameOperation Request(string name, string field = null, object value = null)
        {
            // With throwOnError true, an unknown name throws at once instead of giving null.
            Type type = typeof(AbstractGameOperation).Assembly.GetType("SelroVan.GameOperations." + name, true);
            var request = (AbstractGameOperation) Activator.CreateInstance(type);
            if (field != null)
            {
                // An optional public field of the request is set by reflection.
                type.GetField(field).SetValue(request, value);
            }
            return request;
        }
    }
}
