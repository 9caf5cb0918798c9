/*
 * Runs one match: one user per team, a board and quests built from a level export or a saved game,
 * and a turn loop in which the Brain plays every unit that is not a human's. Level events come in
 * through OnGameEvent. Deaths are queued there and settled by ProcessDeaths before anything is
 * sent. Spawns, kills and death cards collect in _delayedEvents and ride on the next outgoing
 * event as its triggered events. A mission end only sets flags; SendMissionEndEvents builds and
 * sends the rewards after the event that caused it. Calls go RegisterUser, EndRegistration or
 * Init, Start, then PassTurn and operations.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.Actions;
using SelroVan.AI;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.GameOperations;
using SelroVan.QuestEvents;
using SelroVan.Statuses;
using SelroVan.Utils;

namespace SelroVan
{
    // The users (one per team) get the events of the match; the operations of the current unit's
    // human player come through AbstractGameOperation, the other units are played here by the AI.
    public class ServerGameLogic : IGameEventsListener
    {
        /// <summary>
        /// Written as one byte after the board and quests in Save. LoadSavedGame throws on any
        /// other value, so Init falls back to a fresh start from the level export.
        /// </summary>
        public const byte SAVE_VERSION = 1;

        // a unit can't use more cards in one turn than this (buffs may add action points)
        private const int MAX_AI_ACTIONS_PER_TURN = 10;
        /// <summary>
        /// Caps how many turns one RunTurns call hands out without stopping at a human's unit. A
        /// board where no human unit ever gets a turn then ends with a logged error instead of an
        /// endless loop.
        /// </summary>
        private const int MAX_SERVER_TURNS_IN_A_ROW = 1000;

        /// <summary>
        /// Drawn once per match, saved and restored with the game, and returned as the level's RND
        /// special parameter, so quests reading it see the same value after a reload.
        /// </summary>
        public int randomNumber;
        /// <summary>
        /// This class only ever clears it: at every turn start and after a direction change.
        /// </summary>
        public bool canUnitTurn;

        public bool IsPvpGame { get; private set; }
        /// <summary>
        /// Incremented once per StartTurn and saved with the game. Each AI request is stamped with
        /// it before it runs, and each turn event carries it.
        /// </summary>
        public int UnitTurnIndex { get; private set; }

        private readonly MissionData _mission;
        /// <summary>
        /// Both dictionaries are keyed by team number, which is the order of registration (0, 1,
        /// 2…). A team missing from _teamsHumanity counts as not human.
        /// </summary>
        private readonly Dictionary<int, AbstractUser> _users = new Dictionary<int, AbstractUser>();
        private readonly Dictionary<int, bool> _teamsHumanity = new Dictionary<int, bool>();
        private bool _registrationEnded;

        private LevelData _level;
        private Brain _brain;

        /// <summary>
        /// Events produced by spawns, unit deaths, quest kills and AddTriggeredEvent callers. They
        /// wait here until they are attached as triggeredEvents to an outgoing event; SendToUsers
        /// and ClearDelayedEvents empty the list.
        /// </summary>
        private readonly List<AbstractGameEvent> _delayedEvents = new List<AbstractGameEvent>();
        /// <summary>
        /// Units that died in the match, kept until ClearDelayedEvents(true) or a hero revive
        /// removes them. _pendingDeaths holds reported deaths not yet handled, and
        /// _processingDeaths stops ProcessDeaths from running inside itself.
        /// </summary>
        private readonly List<ServerUnit> _diedUnits = new List<ServerUnit>();
        private readonly List<ServerUnit> _pendingDeaths = new List<ServerUnit>();
        private bool _processingDeaths;

        /// <summary>
        /// The units of the current round in acting order; _roundIndex points at the next one to
        /// try.
        /// </summary>
        private List<ServerUnit> _roundOrder = new List<ServerUnit>();
        private int _roundIndex;
        private ServerUnit _currentUnit;
        /// <summary>
        /// Per unit id, the cell the unit stood on when oozes were last considered. Turn starts,
        /// spawns, revives and SetLevel reset it to the unit's current cell, so only a move onto
        /// another cell is charged by CheckAndApplyOozes.
        /// </summary>
        private readonly Dictionary<int, CellData> _oozeCheckedCells = new Dictionary<int, CellData>();

        private bool _started;
        /// <summary>
        /// Set from the saved "started" flag, so the next Start resumes the saved turn instead of
        /// spawning the player units again.
        /// </summary>
        private bool _resumedFromSave;
        private bool _gameOver;
        private bool _aborted;
        private bool _aiIsActing;
        /// <summary>
        /// Stays true until a no-revive quest kill hits a human team's main hero. It decides
        /// whether a dead hero keeps his cells on the board and whether ReviveHero does anything.
        /// </summary>
        private bool _heroCanRevive = true;
        private readonly List<int> _collectedRewards = new List<int>();
        /// <summary>
        /// Set together by EndMission and read once by SendMissionEndEvents; _winnerTeam counts
        /// only in PvP, and is -1 for a loss.
        /// </summary>
        private bool _missionEndPending;
        private bool _missionWon;
        private int _winnerTeam;

        public ServerGameLogic(MissionData mission, bool isPvp)
        {
            _mission = mission;
            IsPvpGame = isPvp;
            randomNumber = 1 + GameUtils.Random(1000);
        }

        #region Users

        // Teams are given in the order of registration: the first user plays team 0
        public void RegisterUser(AbstractUser user, bool isHuman)
        {
            // Teams are numbered by registration order, so a user added after the list is closed
            // would get a team the board was never set up for.
            if (_registrationEnded)
            {
                throw new Exception("ServerGameLogic: users can't be registered after EndRegistration");
            }
            // Keys are added as 0, 1, 2… with no gaps, so the count is the next free team: the
            // third user gets team 2.
            int team = _users.Count;
            _users[team] = user;
            _teamsHumanity[team] = isHuman;
        }

        public void EndRegistration()
        {
            _registrationEnded = true;
        }

        public Dictionary<int, AbstractUser> GetUsers()
        {
            return _users;
        }

        public Dictionary<int, bool> GetTeamsHumanity()
        {
            // A copy, unlike GetUsers, which hands out the live dictionary.
            return new Dictionary<int, bool>(_teamsHumanity);
        }

        public bool IsHumanTeam(int team)
        {
            bool isHuman;
            // An unregistered team reads as not human.
            return _teamsHumanity.TryGetValue(team, out isHuman) && isHuman;
        }

        #endregion

        #region Queries

        public MissionData GetMission()
        {
            return _mission;
        }

        public LevelData GetLevel()
        {
            return _level;
        }

        public ServerUnit GetCurrentUnit()
        {
            return _currentUnit;
        }

        public List<ServerUnit> GetDiedUnits()
        {
            return _diedUnits;
        }

        public int GetLevelSpecialParameter(LevelData.SpecialParameters p)
        {
            // Only RND is answered here; every other special parameter reads 0.
            if (p == LevelData.SpecialParameters.RND)
            {
                return randomNumber;
            }
            return 0;
        }

        public Dictionary<int, List<RewardItemData>> GetPrecalculatedChallengeRewards()
        {
            // Gives an empty dictionary when there is no level or no quests yet, so callers never
            // get null.
            if (_level == null || _level.questEventManager == null)
            {
                return new Dictionary<int, List<RewardItemData>>();
            }
            return _level.questEventManager.GetPrecalculatedChallengeRewarsdForTeam(GetFirstHumanTeam());
        }

        #endregion

        #region Init and save

        // levelExport: the LevelData form of the level; questEvents: the QuestEventManager form of its
        // quests (may be null); savedGame: a stream written by Save (may be null), which replaces both.
        public void Init(Stream levelExport, Stream questEvents, Stream savedGame)
        {
            // Init closes registration too, because the quests below are built with the first
            // human team's account.
            _registrationEnded = true;

            if (savedGame != null)
            {
                // LoadSavedGame reads every value before it changes any field of this object, so
                // when it throws, the fields keep their old state and the mission is built anew
                // from levelExport.
                try
                {
                    LoadSavedGame(savedGame);
                    return;
                }
                catch (Exception e)
                {
                    Log.Error("ServerGameLogic: the saved game can't be restored, the mission starts anew", e);
                }
            }

            // The level export is required only when there is no save, or when the save can't be
            // read.
            if (levelExport == null)
            {
                throw new ArgumentNullException("levelExport");
            }

            LevelData level = CreateLevel();
            level.Load(levelExport);
            // A unit whose deck is set to shuffle gets its deck set again from its id; other units
            // keep the deck order from the export.
            foreach (ServerUnit unit in level.units)
            {
                // the export keeps a deck as it was written; a shuffled deck is shuffled for each match
                DeckData deck = unit.deckId > 0 ? DecksDB.Get(unit.deckId) : null;
                if (deck != null && deck.isShuffle)
                {
                    unit.SetDeck(unit.deckId);
                }
            }

            // The quests are built with the first human team's account, which is null if that team
            // has no registered user.
            QuestEventManager questEventManager = new QuestEventManager(GetMainAccount(), level);
            level.questEventManager = questEventManager;
            if (questEvents != null)
            {
                questEventManager.Load(questEvents);
            }

            // SetLevel comes before the challenge rewards are worked out, and the quests are
            // loaded before that, so the rewards are computed from the full quest set on the final
            // level.
            SetLevel(level);
            questEventManager.PrecalculateAllChallengeRewards();
        }

        // The form of a saved game: the LevelData form of the board, the QuestEventManager form of the
        // quests, then the state of the match (turn order, flags). A client can rebuild its replica
        // from the first two parts the same way it reads the level export and the quests.
        public void Save(BinaryWriter writer)
        {
            // Save has no board to write before Init, and Start does nothing without one.
            if (_level == null)
            {
                throw new Exception("ServerGameLogic: nothing to save before Init");
            }

            // The writer is flushed before the level and quests write straight to its stream, and
            // again at the end, so the three parts land in this order: board, quests, match state.
            // LoadSavedGame reads them back in the same order.
            writer.Flush();
            _level.Save(writer.BaseStream);
            _level.questEventManager.Save(writer.BaseStream);

            writer.Write(SAVE_VERSION);
            writer.Write(randomNumber);
            writer.Write(UnitTurnIndex);
            writer.Write(_started);
            writer.Write(_gameOver);
            // -1 stands for "no unit is acting"; LoadSavedGame turns it back into null.
            writer.Write(_currentUnit != null ? _currentUnit.id : -1);
            // The round order is saved as a count followed by unit ids. On load, ids that match no
            // unit are dropped.
            writer.Write(_roundOrder.Count);
            foreach (ServerUnit unit in _roundOrder)
            {
                writer.Write(unit.id);
            }
            writer.Write(_roundIndex);
            writer.Write(_heroCanRevive);
            writer.Write(_collectedRewards.Count);
            foreach (int rewardId in _collectedRewards)
            {
                writer.Write(rewardId);
            }
            writer.Flush();
        }

        private void LoadSavedGame(Stream stream)
        {
            LevelData level = CreateLevel();
            level.Load(stream);
            QuestEventManager questEventManager = new QuestEventManager(GetMainAccount(), level);
            level.questEventManager = questEventManager;
            questEventManager.Load(stream);

            // The reader wraps the same stream after the board and the quests have read their
            // parts. This works only if each Load leaves the stream right after its own part.
            BinaryReader reader = new BinaryReader(stream);
            byte version = reader.ReadByte();
            if (version != SAVE_VERSION)
            {
                throw new Exception("ServerGameLogic: unsupported saved game version " + version);
            }
            int savedRandomNumber = reader.ReadInt32();
            int unitTurnIndex = reader.ReadInt32();
            bool started = reader.ReadBoolean();
            bool gameOver = reader.ReadBoolean();
            int currentUnitId = reader.ReadInt32();
            List<ServerUnit> roundOrder = new List<ServerUnit>();
            int roundCount = reader.ReadInt32();
            for (int k = 0; k < roundCount; k++)
            {
                ServerUnit unit = level.FindUnit(reader.ReadInt32());
                if (unit != null)
                {
                    roundOrder.Add(unit);
                }
            }
            // Clamped because dropped ids shorten the list. A saved index 5 with 3 units found
            // becomes 3, and NextTurnUnit then starts a new round at once.
            int roundIndex = Math.Min(reader.ReadInt32(), roundOrder.Count);
            bool heroCanRevive = reader.ReadBoolean();
            List<int> collectedRewards = new List<int>();
            int rewardsCount = reader.ReadInt32();
            for (int k = 0; k < rewardsCount; k++)
            {
                collectedRewards.Add(reader.ReadInt32());
            }

            SetLevel(level);
            randomNumber = savedRandomNumber;
            UnitTurnIndex = unitTurnIndex;
            // A game saved after Start resumes the saved turn. A game saved before Start leaves
            // this false, so Start spawns as in a fresh match. _started itself stays false either
            // way, so Start can run.
            _resumedFromSave = started;
            _gameOver = gameOver;
            // A current unit that is missing from the restored board becomes null; ResumeTurn then
            // moves on to the next unit.
            _currentUnit = currentUnitId >= 0 ? level.FindUnit(currentUnitId) : null;
            _roundOrder = roundOrder;
            _roundIndex = roundIndex;
            _heroCanRevive = heroCanRevive;
            _collectedRewards.Clear();
            _collectedRewards.AddRange(collectedRewards);
        }

        private LevelData CreateLevel()
        {
            LevelData level = new LevelData(true, this);
            // This object listens to its own level, so the unit deaths, damage, spawns, kills and
            // mission results the level reports come back through OnGameEvent.
            level.AddGameEventsListener(this);
            return level;
        }

        /// <summary>
        /// Each level gets a new Brain. The ooze cells are seeded with every unit's current cell,
        /// so no unit pays for the cell it starts or reloads on.
        /// </summary>
        private void SetLevel(LevelData level)
        {
            _level = level;
            _brain = new Brain(level);
            foreach (ServerUnit unit in level.units)
            {
                _oozeCheckedCells[unit.id] = unit.GetCell();
            }
        }

        #endregion

        #region Lifecycle

        public void Start()
        {
            // Start runs at most once and never after AbortGame; without a level there is nothing
            // to start.
            if (_level == null || _started || _aborted)
            {
                return;
            }
            _started = true;

            if (_resumedFromSave)
            {
                _resumedFromSave = false;
                ResumeTurn();
                return;
            }

            // Player spawns come first: each human team's hero and mates are placed before any
            // creep spawner with spawnOnStart runs. Player spawners in the list are skipped here
            // because they were just handled.
            SpawnPlayerUnits();
            foreach (SpawnerData spawner in _level.spawners.ToArray())
            {
                if (spawner.spawnOnStart && !spawner.isPlayerSpawn)
                {
                    SpawnFromSpawner(spawner);
                }
            }
            // Deaths caused by the spawns are settled before the first turn. This also runs
            // CheckPlayersHaveUnits, so a human team left with no unit loses before any turn is
            // played.
            ProcessDeaths();
            RunTurns(false);
        }

        /// <summary>
        /// After this, OnGameEvent ignores everything, Start does nothing, and the level no longer
        /// reports to this object. Queued deaths and events are dropped without being sent.
        /// </summary>
        public void AbortGame()
        {
            _aborted = true;
            _gameOver = true;
            _currentUnit = null;
            _pendingDeaths.Clear();
            _delayedEvents.Clear();
            _diedUnits.Clear();
            if (_level != null)
            {
                _level.RemoveGameEventsListener(this);
            }
        }

        // the team that leaves a PvP match loses it
        public void LeaveGame(int team)
        {
            // Only an unfinished PvP match with quests gets a result and end events. In PvE,
            // leaving just aborts and no mission-end event is sent.
            if (IsPvpGame && !_gameOver && _level != null && _level.questEventManager != null)
            {
                OtherTeamWins(team);
                SendMissionEndEvents();
            }
            AbortGame();
        }

        // in PvP the other human team wins the mission
        private void OtherTeamWins(int team)
        {
            // Walks the registered teams in the dictionary's enumeration order and reports the
            // first team other than the given one as the winner to the quests. With two teams,
            // that is the opponent.
            foreach (int other in _teamsHumanity.Keys)
            {
                if (other != team && _level.questEventManager != null)
                {
                    _level.questEventManager.WonMission(other);
                    break;
                }
            }
        }

        public void EndArenaGame()
        {
            if (_level == null || _gameOver || _level.questEventManager == null)
            {
                return;
            }
            // The arena match counts as a win for the lowest human team, and the end events are
            // sent at once.
            _level.questEventManager.WonMission(GetFirstHumanTeam());
            SendMissionEndEvents();
        }

        public void ReviveHero()
        {
            // Nothing happens without a board, after a won mission, or once a no-revive kill has
            // blocked reviving. A lost mission can still be taken back.
            if (_level == null || (_gameOver && _missionWon) || !_heroCanRevive)
            {
                return;
            }
            // Only a dead main hero of a human team that still holds a cell can come back;
            // OnUnitDied keeps those cells while _heroCanRevive is true.
            ServerUnit hero = _level.units.Find(unit => unit.IsMainHero() && IsHumanTeam(unit.team) && unit.IsDead());
            if (hero == null || hero.GetCell() == null)
            {
                return;
            }
            hero.Revive();
            _diedUnits.Remove(hero);
            // The hero's ooze cell is reset, so standing up again on an ooze is not charged as a
            // step onto it.
            _oozeCheckedCells[hero.id] = hero.GetCell();
            // the loss his death made is taken back: the mission goes on from the turn it stopped in
            if (_gameOver)
            {
                _gameOver = false;
                // If the hero was the acting unit, his turn simply goes on. Otherwise the
                // interrupted turn is closed and the loop continues to the next unit.
                if (_currentUnit != hero)
                {
                    FinishTurn();
                    RunTurns(false);
                }
            }
        }

        #endregion

        #region Turns

        public void ChangeUnitDirecton(ServerUnit.Direction direction)
        {
            // Only the acting unit is turned; with no turn in progress, just the flag is cleared.
            if (_currentUnit != null)
            {
                _currentUnit.SetDirection(direction);
            }
            canUnitTurn = false;
        }

        public void PassTurn(bool afk)
        {
            // Ignored before Start, after the mission is over, and when no unit is acting.
            if (!_started || _gameOver || _currentUnit == null)
            {
                return;
            }
            FinishTurn();
            RunTurns(afk);
        }

        // A PvP player asks for more time for a rage quick-time event; turns played here have no timer to extend
        public void PlayerReserverQteTime()
        {
        }

        private void RunTurns(bool afk)
        {
            // Hands out turns until a human player's unit gets one, since that turn waits for the
            // player's operations. The loop also stops when the mission ends, a human team has no
            // units, or no unit can act.
            for (int k = 0; k < MAX_SERVER_TURNS_IN_A_ROW; k++)
            {
                if (_gameOver || !CheckPlayersHaveUnits())
                {
                    return;
                }

                ServerUnit unit = NextTurnUnit();
                if (unit == null)
                {
                    return;
                }

                StartTurn(unit, afk);
                // The AFK mark goes only on the first turn started after an AFK pass.
                afk = false;
                if (_gameOver)
                {
                    return;
                }
                // A unit killed while its turn was being set up (by statuses or its own grenades)
                // skips straight to FinishTurn.
                if (!unit.IsDead())
                {
                    if (!IsPlayedByServer(unit))
                    {
                        return;
                    }
                    PlayAiTurn(unit);
                    if (_gameOver)
                    {
                        return;
                    }
                }
                FinishTurn();
            }
            Log.Error("ServerGameLogic: no unit of a player got the turn in " + MAX_SERVER_TURNS_IN_A_ROW + " turns");
        }

        /// <summary>
        /// Sends the saved unit's turn event again, with no drawn cards and no effort change, and
        /// without PrepareForTurn, so the effects of a turn start are not applied twice.
        /// </summary>
        private void ResumeTurn()
        {
            if (_gameOver)
            {
                return;
            }
            ServerUnit unit = _currentUnit;
            // A saved acting unit that is dead or off the board gives its turn up, and the loop
            // continues from the saved round.
            if (unit == null || unit.IsDead() || unit.GetCell() == null)
            {
                _currentUnit = null;
                RunTurns(false);
                return;
            }

            SendToUsers(CreateTurnEvent(unit, new int[0], 0, false));
            if (IsPlayedByServer(unit))
            {
                PlayAiTurn(unit);
                if (!_gameOver)
                {
                    FinishTurn();
                    RunTurns(false);
                }
            }
        }

        private void StartTurn(ServerUnit unit, bool afk)
        {
            // The unit becomes the acting one before anything else, so AI operations, ooze checks
            // and events during the turn start see it as current.
            _currentUnit = unit;
            UnitTurnIndex++;
            canUnitTurn = false;
            _oozeCheckedCells[unit.id] = unit.GetCell();

            int effort = unit.GetEffort();
            unit.PrepareForTurn();
            // The effort is measured before and after PrepareForTurn so the event carries only the
            // change: 3 before and 5 after gives 2.
            int effortChange = unit.GetEffort() - effort;
            int[] cardsDrawn = unit.FillHand();

            // A copy of the unit list is walked, so changes to the units during interactions don't
            // upset the loop. Each of this unit's living, placed units that reacts on its
            // spawner's turn interacts with it.
            foreach (ServerUnit grenade in _level.units.ToArray())
            {
                if (grenade.IsReactsOnSpawnerTurn() && grenade.owner == unit && !grenade.IsDead() && grenade.GetCell() != null)
                {
                    grenade.Interact(unit);
                }
            }
            CheckAndApplyStatuses(Status.Type.UnitStartTurn, unit);

            // The turn event goes out last and carries every event queued during the turn start.
            SendToUsers(CreateTurnEvent(unit, cardsDrawn, effortChange, afk));
        }

        private UnitTurnEvent CreateTurnEvent(ServerUnit unit, int[] cardsDrawn, int effortChange, bool afk)
        {
            UnitTurnEvent e = new UnitTurnEvent();
            e.unitId = unit.id;
            e.cardsDrawed = cardsDrawn;
            e.effortChange = effortChange;
            e.isAFK = afk;
            e.unitTurnIndex = UnitTurnIndex;
            e.currentTurn = _level.currentTurn;
            return e;
        }

        private void FinishTurn()
        {
            ServerUnit unit = _currentUnit;
            // A dead unit gets no EndTurn. The pass event is sent even with no acting unit.
            if (unit != null && !unit.IsDead())
            {
                unit.EndTurn();
            }
            _currentUnit = null;
            SendToUsers(new UnitPassedTurnEvent());
        }

        // A round gives one turn to each unit that acts, the teams taking turns one unit at a time.
        // Units spawned or revived during a round act from the next one.
        private ServerUnit NextTurnUnit()
        {
            // The first pass finishes the current round. The second builds one fresh round and
            // tries it, so null means that not even a new round has a unit that can act. Each
            // round built here increments the level's turn counter.
            for (int rounds = 0; rounds < 2; rounds++)
            {
                while (_roundIndex < _roundOrder.Count)
                {
                    ServerUnit unit = _roundOrder[_roundIndex++];
                    if (CanTakeTurn(unit))
                    {
                        return unit;
                    }
                }
                BuildRound();
            }
            return null;
        }

        private void BuildRound()
        {
            // The round counter is the level's currentTurn, which every turn event carries.
            _level.currentTurn++;
            _roundIndex = 0;
            _roundOrder = new List<ServerUnit>();

            // Units that can act are grouped by team. The SortedDictionary makes lower team
            // numbers go first within each slot.
            SortedDictionary<int, List<ServerUnit>> teams = new SortedDictionary<int, List<ServerUnit>>();
            foreach (ServerUnit unit in _level.units)
            {
                if (!CanTakeTurn(unit))
                {
                    continue;
                }
                List<ServerUnit> team;
                if (!teams.TryGetValue(unit.team, out team))
                {
                    team = new List<ServerUnit>();
                    teams[unit.team] = team;
                }
                team.Add(unit);
            }

            // Interleaves the teams, one unit each per slot, until every list runs out. Team 0 [A,
            // B] and team 1 [X, Y, Z] give A, X, B, Y, Z.
            for (int k = 0; ; k++)
            {
                bool any = false;
                foreach (List<ServerUnit> team in teams.Values)
                {
                    if (k < team.Count)
                    {
                        _roundOrder.Add(team[k]);
                        any = true;
                    }
                }
                if (!any)
                {
                    break;
                }
            }
        }

        private bool CanTakeTurn(ServerUnit unit)
        {
            // The level check matters because a unit removed from the level can still be listed in
            // the current round.
            return unit != null && !unit.IsDead() && unit.IsMovable() && unit.GetCell() != null &&
                   _level.units.Contains(unit);
        }

        private bool IsPlayedByServer(ServerUnit unit)
        {
            // The server plays every non-human team and any unit of a human team that is under AI
            // control.
            return !IsHumanTeam(unit.team) || unit.IsControllerByAi();
        }

        private bool CheckPlayersHaveUnits()
        {
            // Before Start, no team is checked, so units dying during setup can't end the mission
            // early; the result only reports whether it is still running.
            if (!_started || _gameOver)
            {
                return !_gameOver;
            }
            foreach (KeyValuePair<int, bool> team in _teamsHumanity)
            {
                if (!team.Value)
                {
                    continue;
                }
                // A human team stays in the game while it has a living, movable unit on a cell
                // that is not under AI control; units under AI control don't count.
                bool hasUnits = _level.units.Exists(unit => unit.team == team.Key && !unit.IsDead() &&
                                                            unit.IsMovable() && !unit.IsControllerByAi() &&
                                                            unit.GetCell() != null);
                if (hasUnits)
                {
                    continue;
                }
                if (IsPvpGame)
                {
                    OtherTeamWins(team.Key);
                }
                else if (_level.questEventManager != null)
                {
                    _level.questEventManager.LostMission();
                }
                // The loss is recorded only if the mission hasn't already ended, because
                // EndMission ignores every call after the first.
                EndMission(false, -1);
                return false;
            }
            return true;
        }

        private void PlayAiTurn(ServerUnit unit)
        {
            // While the flag is set, BroadcastUserEvent sends to every human team, including the
            // acting unit's. The finally block clears it even if the loop throws.
            _aiIsActing = true;
            try
            {
                for (int k = 0; k < MAX_AI_ACTIONS_PER_TURN; k++)
                {
                    // The loop stops when the mission ends, the turn passes to another unit, the
                    // unit dies, or it can no longer use cards; the brain returning null also ends
                    // it.
                    if (_gameOver || _currentUnit != unit || unit.IsDead() || !unit.CanUseCards())
                    {
                        break;
                    }
                    try
                    {
                        AbstractGameOperation request = _brain.Think(unit);
                        if (request == null)
                        {
                            break;
                        }
                        // Each request is stamped with the current turn, so it runs as an
                        // operation of this turn.
                        request.unitTurnIndex = UnitTurnIndex;
                        request.Execute(this);
                    }
                    catch (Exception e)
                    {
                        // the unit ends its turn; the events queued so far go with the next event
                        Log.Error("ServerGameLogic: the AI of unit " + unit.id + " failed", e);
                        break;
                    }
                }
            }
            finally
            {
                _aiIsActing = false;
            }
        }

        #endregion

        #region Per-action checks

        public void CheckAndApplyOverwatch(ServerUnit unit)
        {
            if (unit == null || unit.IsDead() || _level == null)
            {
                return;
            }
            // Enemies are taken from a copy of the unit list. Each living, placed enemy that is
            // using a weapon may fire at the unit, and the loop stops as soon as the unit dies.
            foreach (ServerUnit enemy in _level.units.ToArray())
            {
                if (enemy.team == unit.team || enemy.IsDead() || enemy.GetCell() == null || !enemy.IsUsingWeapon())
                {
                    continue;
                }
                enemy.CheckAndApplyOverwatch(unit);
                if (unit.IsDead())
                {
                    break;
                }
            }
        }

        // The unit pays for an ooze when it comes onto it; standing in it is paid at the end of the turn
        public void CheckAndApplyOozes(ServerUnit unit)
        {
            if (unit == null || unit.IsDead())
            {
                return;
            }
            CellData cell = unit.GetCell();
            CellData checkedCell;
            // Example: a unit recorded on cell A steps to B. B differs from A, so it pays and B is
            // recorded. A second call on B charges nothing, and a unit off the board records null
            // and pays nothing.
            _oozeCheckedCells.TryGetValue(unit.id, out checkedCell);
            _oozeCheckedCells[unit.id] = cell;
            if (cell != null && cell != checkedCell)
            {
                unit.CheckAndApplyOozes();
            }
        }

        public void CheckAndApplyStatuses(Status.Type type, ServerUnit unit)
        {
            if (unit != null)
            {
                // A null unit is ignored.
                unit.CheckAndApplyStatuses(type);
            }
        }

        #endregion

        #region Events

        public void AddTriggeredEvent(AbstractGameEvent e)
        {
            // Null events are dropped so they never show up among triggered events.
            if (e != null)
            {
                _delayedEvents.Add(e);
            }
        }

        public void BroadcastUserEvent(AbstractGameEvent e)
        {
            if (e == null)
            {
                return;
            }
            // Deaths are settled first, so their events are part of what goes out now.
            ProcessDeaths();
            // Queued events are attached only if the event has no triggered events of its own, and
            // they are not cleared here; ClearDelayedEvents does that.
            if (e.triggeredEvents == null && _delayedEvents.Count > 0)
            {
                e.triggeredEvents = _delayedEvents.ToArray();
            }

            AbstractUser actingUser = null;
            // During a human's turn the acting user is skipped, since the broadcast tells the
            // other teams what that user did. During AI play every human team gets it.
            if (!_aiIsActing && _currentUnit != null)
            {
                _users.TryGetValue(_currentUnit.team, out actingUser);
            }
            foreach (KeyValuePair<int, AbstractUser> user in _users)
            {
                if (IsHumanTeam(user.Key) && user.Value != actingUser)
                {
                    user.Value.SendServerEvent(e);
                }
            }
            SendMissionEndEvents();
        }

        public AbstractGameEvent[] ProcessDelayedEvents()
        {
            // Gives a copy of the queue after settling deaths. Nothing is cleared, so the same
            // events are returned until ClearDelayedEvents.
            ProcessDeaths();
            return _delayedEvents.ToArray();
        }

        public void ClearDelayedEvents(bool clearDiedUnits)
        {
            // Passing true also forgets the units that died.
            _delayedEvents.Clear();
            if (clearDiedUnits)
            {
                _diedUnits.Clear();
            }
            SendMissionEndEvents();
        }

        private void SendToUsers(AbstractGameEvent e)
        {
            ProcessDeaths();
            // Queued events go after the event's own triggered events and are then cleared, so
            // each is sent once.
            if (_delayedEvents.Count > 0)
            {
                List<AbstractGameEvent> triggered = new List<AbstractGameEvent>();
                if (e.triggeredEvents != null)
                {
                    triggered.AddRange(e.triggeredEvents);
                }
                triggered.AddRange(_delayedEvents);
                _delayedEvents.Clear();
                e.triggeredEvents = triggered.ToArray();
            }
            // Every human team gets the server's own events; AI teams get nothing.
            foreach (KeyValuePair<int, AbstractUser> user in _users)
            {
                if (IsHumanTeam(user.Key))
                {
                    user.Value.SendServerEvent(e);
                }
            }
            SendMissionEndEvents();
        }

        public void OnGameEvent(GameEvent e)
        {
            if (_aborted)
            {
                return;
            }
            switch (e.id)
            {
                case GameEventType.UnitDied:
                {
                    ServerUnit unit = ((GameUnitEvent) e).unit;
                    // A death is queued at most once until ProcessDeaths handles it.
                    if (unit != null && !_pendingDeaths.Contains(unit))
                    {
                        _pendingDeaths.Add(unit);
                    }
                }
                break;

                case GameEventType.UnitTakeDamage:
                {
                    ServerUnit unit = ((GameUnitEvent) e).unit;
                    if (unit != null)
                    {
                        // A damaged unit's creep group becomes aggressive.
                        _level.AddAggredGroup(unit.creepGroup);
                    }
                }
                break;

                case GameEventType.SpawnUnits:
                {
                    int questObjectId = ((GameQuestObjectEvent) e).questObjectId;
                    // The spawner is found by its quest object id; an unknown id is logged and
                    // nothing spawns.
                    SpawnerData spawner = _level.spawners.Find(s => s.questObjectId == questObjectId);
                    if (spawner == null)
                    {
                        Log.Error("ServerGameLogic: no spawner with quest object id " + questObjectId);
                    }
                    else
                    {
                        SpawnFromSpawner(spawner);
                    }
                }
                break;

                case GameEventType.KillUnitsInTriggerZone:
                case GameEventType.KillUnitsInTriggerZoneNoRevive:
                case GameEventType.KillUnitsInTriggerZoneInstantly:
                    // The plain, NoRevive and Instantly kinds all kill the units; KillUnits tells
                    // them apart only for reviving.
                    KillUnits(GetUnitsInZone(((GameQuestObjectEvent) e).questObjectId), e.id);
                    break;

                case GameEventType.KillUnitsWithQuestObjectId:
                case GameEventType.KillUnitsWithQuestObjectIdNoRevive:
                case GameEventType.KillUnitsWithQuestObjectIdInstantly:
                    KillUnits(GetUnitsWithQuestObjectId(((GameQuestObjectEvent) e).questObjectId), e.id);
                    break;

                case GameEventType.DamageUnitsInTriggerZone:
                {
                    GameQuestObjectEvent questEvent = (GameQuestObjectEvent) e;
                    foreach (ServerUnit unit in GetUnitsInZone(questEvent.questObjectId))
                    {
                        // Quest damage has no source and no card, and only living units are
                        // picked.
                        unit.Damage(questEvent.value, null, null);
                    }
                }
                break;

                case GameEventType.DamageUnitsWithQuestObjectId:
                {
                    GameQuestObjectEvent questEvent = (GameQuestObjectEvent) e;
                    foreach (ServerUnit unit in GetUnitsWithQuestObjectId(questEvent.questObjectId))
                    {
                        unit.Damage(questEvent.value, null, null);
                    }
                }
                break;

                case GameEventType.InsertCardInDeckInTriggerZone:
                case GameEventType.InsertCardInDeckWithObjectId:
                {
                    GameQuestObjectEvent questEvent = (GameQuestObjectEvent) e;
                    // A card id of zero or less adds no card.
                    if (questEvent.value <= 0)
                    {
                        break;
                    }
                    // The two event kinds differ only in how the units are found: by the trigger
                    // zone with that quest object id, or by the units' own quest object id.
                    List<ServerUnit> units = e.id == GameEventType.InsertCardInDeckInTriggerZone
                        ? GetUnitsInZone(questEvent.questObjectId)
                        : GetUnitsWithQuestObjectId(questEvent.questObjectId);
                    foreach (ServerUnit unit in units)
                    {
                        unit.InsertCardToHand(questEvent.value);
                    }
                }
                break;

                case GameEventType.RewardCollected:
                {
                    GameRewardEvent rewardEvent = (GameRewardEvent) e;
                    // The reward id is recorded for CreateReward; ids of zero or less are ignored.
                    if (rewardEvent.rewardId > 0)
                    {
                        _collectedRewards.Add(rewardEvent.rewardId);
                    }
                }
                break;

                case GameEventType.MissionWon:
                {
                    GameEventWithValue wonEvent = e as GameEventWithValue;
                    // A won event with a value names the winning team; otherwise the lowest human
                    // team wins.
                    EndMission(true, wonEvent != null ? wonEvent.value : GetFirstHumanTeam());
                }
                break;

                case GameEventType.MissionLose:
                    EndMission(false, -1);
                    break;
            }
        }

        #endregion

        #region Deaths and kills

        private void ProcessDeaths()
        {
            // A nested call returns at once. Deaths reported while one is handled, for example by
            // a death card, join the queue and are handled by the same loop in the order they
            // came.
            if (_processingDeaths || _level == null)
            {
                return;
            }
            _processingDeaths = true;
            try
            {
                while (_pendingDeaths.Count > 0)
                {
                    ServerUnit unit = _pendingDeaths[0];
                    _pendingDeaths.RemoveAt(0);
                    OnUnitDied(unit);
                }
            }
            finally
            {
                _processingDeaths = false;
            }
            // After every pass, even one with nothing queued, the human teams are checked for
            // units left.
            CheckPlayersHaveUnits();
        }

        private void OnUnitDied(ServerUnit unit)
        {
            if (!_diedUnits.Contains(unit))
            {
                // The unit is listed before its death card runs, and only once.
                _diedUnits.Add(unit);
            }

            // The death card runs before the unit is removed, while the unit still holds its cell.
            UseDeathCard(unit);

            // A human team's main hero keeps his cells on the board while reviving is allowed,
            // which is what ReviveHero needs.
            bool keepCells = unit.IsMainHero() && IsHumanTeam(unit.team) && _heroCanRevive;
            _level.RemoveDeadUnit(unit, keepCells);
            _level.AddAggredGroup(unit.creepGroup);
        }

        private void UseDeathCard(ServerUnit unit)
        {
            CardData card = unit.deathCard;
            CellData cell = unit.GetCell();
            // A unit with no death card, or with no cell to use it on, dies with no UnitDiedEvent.
            if (card == null || cell == null)
            {
                return;
            }

            CardUsedEvent cardUsedEvent = new CardUsedEvent(unit.id, card.id, cell.i, cell.j, null,
                UseCardRequest.ACTION_USE, -1, -1, 0);
            // The events the card triggers are moved out of the queue into its CardUsedEvent. With
            // 2 events queued before and 5 after, events 2 to 4 move. The UnitDiedEvent that wraps
            // it takes their place.
            int firstTriggered = _delayedEvents.Count;
            try
            {
                cardUsedEvent.useCardProcessor = UseCardRequest.UseCard(unit, card, -1, cell, this, -1, true, false,
                    false, GetDeathCardModifier(unit));
            }
            catch (Exception e)
            {
                // On failure no UnitDiedEvent is queued, and any events the card queued before
                // failing stay in the queue.
                Log.Error("ServerGameLogic: death card " + card.id + " of unit " + unit.id + " can't be used", e);
                return;
            }

            if (_delayedEvents.Count > firstTriggered)
            {
                cardUsedEvent.triggeredEvents = _delayedEvents.GetRange(firstTriggered, _delayedEvents.Count - firstTriggered).ToArray();
                _delayedEvents.RemoveRange(firstTriggered, _delayedEvents.Count - firstTriggered);
            }
            AddTriggeredEvent(new UnitDiedEvent(cardUsedEvent));
        }

        private static int[] GetDeathCardModifier(ServerUnit unit)
        {
            // With no modifier, the card keeps its own parameters.
            if (unit.deathCardModifierVal == 0)
            {
                return null;
            }
            // An action of the card's type is created only to ask which parameter status power
            // changes. The modifier replaces that parameter, whose ParamName is its index plus
            // one: index 0 gives ParamName 1.
            Actions.Action action = ActionFactory.Create(unit.deathCard.actionType, null);
            int paramIndex = action.GetParameterIndexForStatusPower();
            if (paramIndex == -1)
            {
                return null;
            }
            return ModifyParamAction.CreateParameters((ModifyParamAction.ParamName) (paramIndex + 1),
                ModifyParamAction.ModifierType.Replace, unit.deathCardModifierVal);
        }

        // A quest kills units: the client gets their ids to play the kill when its own quests get there
        private void KillUnits(List<ServerUnit> units, GameEventType type)
        {
            // Only the plain kinds allow reviving. The NoRevive and Instantly kinds stop any
            // revive when they hit a human team's main hero.
            bool noRevive = type != GameEventType.KillUnitsInTriggerZone && type != GameEventType.KillUnitsWithQuestObjectId;
            List<int> ids = new List<int>();
            foreach (ServerUnit unit in units)
            {
                ids.Add(unit.id);
                if (noRevive && unit.IsMainHero() && IsHumanTeam(unit.team))
                {
                    _heroCanRevive = false;
                }
            }
            // The event listing the ids is queued before anyone is killed, so it comes ahead of
            // whatever the kills add to the queue.
            AddTriggeredEvent(new KillUnitsEvent(ids.ToArray(), true));
            foreach (ServerUnit unit in units)
            {
                unit.Kill(null);
            }
        }

        private List<ServerUnit> GetUnitsInZone(int questObjectId)
        {
            // An unknown zone gives no units; only living units of the zone are picked.
            TriggerZoneData zone = _level.triggerZones.Find(z => z.questObjectId == questObjectId);
            if (zone == null)
            {
                return new List<ServerUnit>();
            }
            return zone.GetUnitsInZone().FindAll(unit => !unit.IsDead());
        }

        private List<ServerUnit> GetUnitsWithQuestObjectId(int questObjectId)
        {
            return _level.units.FindAll(unit => unit.questObjectId == questObjectId && !unit.IsDead());
        }

        #endregion

        #region Spawns

        private void SpawnPlayerUnits()
        {
            foreach (KeyValuePair<int, AbstractUser> user in _users)
            {
                if (!IsHumanTeam(user.Key))
                {
                    continue;
                }
                AccountData account = user.Value.GetAccountData();
                int team = user.Key;
                // A team with no account, or whose main hero is already on the board, gets no
                // spawn. That makes a repeated call from a player spawner spawn only for teams
                // that have no hero yet.
                if (account == null || _level.units.Exists(unit => unit.team == team && unit.IsMainHero()))
                {
                    continue;
                }
                // The spawner of the team's own player spawn is used first, then any player
                // spawner.
                SpawnerData spawner = _level.spawners.Find(s => s.isPlayerSpawn && s.team == team) ??
                                      _level.spawners.Find(s => s.isPlayerSpawn);
                if (spawner == null)
                {
                    Log.Error("ServerGameLogic: the level has no player spawner for team " + team);
                    continue;
                }

                SpawnPlayerUnit(spawner, team, account, AccountData.PlayerUnits.Hero, 0);
                if (_mission != null && _mission.noMates)
                {
                    continue;
                }
                // Example: with 2 mate slots and a forced mate, the forced mate takes one slot and
                // only the first chosen mate type fills the other. Non-mate entries in the
                // selection are skipped.
                int matesCount = GameUtils.GetMissionMatesCount(_mission);
                if (_mission != null && _mission.forcedMateId > 0)
                {
                    SpawnPlayerUnit(spawner, team, account, AccountData.PlayerUnits.None, _mission.forcedMateId);
                    matesCount--;
                }
                foreach (AccountData.PlayerUnits mate in account.selectedMates ?? new AccountData.PlayerUnits[0])
                {
                    if (matesCount <= 0)
                    {
                        break;
                    }
                    if (AccountData.IsMateType(mate))
                    {
                        SpawnPlayerUnit(spawner, team, account, mate, 0);
                        matesCount--;
                    }
                }
            }
        }

        // playerUnit None with unitDataId: a mate the mission gives instead of a chosen one
        private void SpawnPlayerUnit(SpawnerData spawner, int team, AccountData account,
            AccountData.PlayerUnits playerUnit, int unitDataId)
        {
            // A forced mate's unit data comes from its id; otherwise it comes from the account's
            // unit of that type. Unknown data spawns nothing.
            UnitData data = UnitsDB.Get(unitDataId > 0 ? unitDataId : account.GetPlayerUnitDataId(playerUnit));
            if (data == null)
            {
                return;
            }

            // The hero and a forced mate use the account's level, a chosen mate its own level.
            // Only the hero gets the player deck id.
            int unitLevel = account.level;
            int deckId = ServerUnit.DECK_FROM_LIST_ID;
            if (playerUnit == AccountData.PlayerUnits.Hero)
            {
                deckId = ServerUnit.PLAYER_DECK_ID;
            }
            else if (AccountData.IsMateType(playerUnit))
            {
                unitLevel = account.GetMateData(playerUnit).level;
            }

            ServerUnit unit = new ServerUnit(spawner.unitsQuestObjectId, _level.GetNextUnitId(), data, unitLevel, _level,
                team, deckId);
            // A free cell is looked for before the deck and upgrades are set up. With no free cell
            // the unit is never placed and the error is logged.
            int cellIndex = FindSpawnCell(spawner, unit);
            if (cellIndex < 0)
            {
                Log.Error("ServerGameLogic: no free cell of the player spawner for unit " + data.id);
                return;
            }

            if (playerUnit == AccountData.PlayerUnits.Hero)
            {
                unit.SetCustomDeck(GetHeroDeck(account));
            }
            ApplyUpgrades(unit, account, playerUnit);

            // A forced mate takes its type from its unit data. Types from Hero up keep their own
            // index, lower ones use MATE_1's.
            AccountData.PlayerUnits unitType = playerUnit != AccountData.PlayerUnits.None ? playerUnit : data.playerUnitType;
            int unitIndex = unitType >= AccountData.PlayerUnits.Hero ? (int) unitType : (int) AccountData.PlayerUnits.MATE_1;
            PlaceSpawnedUnit(spawner, unit, cellIndex, unitIndex, unitLevel);
        }

        private static CardData[] GetHeroDeck(AccountData account)
        {
            AccountData.AccountDeck deck = account.GetActiveDeck();
            CardData[] cards = deck != null ? deck.ToCardsList() : null;
            // The account's active deck is used if it has cards. Otherwise the free deck of the
            // selected armor (PowerArmor when none is selected) is used, and failing that, an
            // empty deck.
            if (cards != null && cards.Length > 0)
            {
                return cards;
            }
            AccountData.ArmorType armor = account.selectedArmor != AccountData.ArmorType.None
                ? account.selectedArmor
                : AccountData.ArmorType.PowerArmor;
            DeckData freeDeck = DecksDB.Get(GameParameters.GetArmorFreeDeckId(armor));
            return freeDeck != null ? freeDeck.cards : new CardData[0];
        }

        public static void ApplyUpgrades(ServerUnit unit, AccountData account, AccountData.PlayerUnits playerUnit)
        {
            // The targets are the mate's own upgrade target, then the selected armor (the enum's
            // value read as a target), then HeroGenetic. The hero gets the last two, and other
            // unit types get none.
            List<UpgradeData.TargetType> targets = new List<UpgradeData.TargetType>();
            if (AccountData.IsMateType(playerUnit))
            {
                targets.Add(AccountData.MateToTarget(AccountData.PlayerUnitToMate(playerUnit)));
            }
            if (playerUnit == AccountData.PlayerUnits.Hero || AccountData.IsMateType(playerUnit))
            {
                if (account.selectedArmor != AccountData.ArmorType.None)
                {
                    targets.Add((UpgradeData.TargetType) (int) account.selectedArmor);
                }
                targets.Add(UpgradeData.TargetType.HeroGenetic);
            }

            foreach (UpgradeData upgrade in UpgradesDB.Iterator())
            {
                if (!account.IsUpgradeSelected(upgrade.id))
                {
                    continue;
                }
                // Each selected upgrade is applied at most once, for the first target it is valid
                // for.
                foreach (UpgradeData.TargetType target in targets)
                {
                    if (upgrade.IsValidFor(unit, target))
                    {
                        upgrade.Apply(unit);
                        break;
                    }
                }
            }
        }

        private void SpawnFromSpawner(SpawnerData spawner)
        {
            // A player spawner re-runs the player spawn, which only spawns for teams that have no
            // hero yet.
            if (spawner.isPlayerSpawn)
            {
                SpawnPlayerUnits();
                return;
            }
            if (spawner.units.Count == 0)
            {
                return;
            }

            // A count of zero means one unit per cell. An unknown unit still uses up one of the
            // count, and the spawn stops at the first unit with no free cell.
            int count = spawner.spawnUnitsCount > 0 ? spawner.spawnUnitsCount : spawner.cells.Count;
            for (int k = 0; k < count; k++)
            {
                int unitIndex = PickSpawnUnitIndex(spawner);
                UnitData data = UnitsDB.Get(spawner.units[unitIndex]);
                if (data == null)
                {
                    continue;
                }
                int unitLevel = GetCreepLevel(unitIndex < spawner.unitsLevel.Count ? spawner.unitsLevel[unitIndex] : 0);
                ServerUnit unit = new ServerUnit(spawner.unitsQuestObjectId, _level.GetNextUnitId(), data, unitLevel,
                    _level, spawner.team);
                int cellIndex = FindSpawnCell(spawner, unit);
                if (cellIndex < 0)
                {
                    break;
                }
                // Creeps of one spawner share a creep group. An aggressive spawner makes the group
                // aggressive right away, and damage to any one of them does the same later.
                unit.creepGroup = GameUtils.GetCreepGroup(spawner.id);
                unit.aiBehavior = spawner.aiBehavior;
                if (spawner.aiBehavior == Brain.BehaviorType.Agressive)
                {
                    _level.AddAggredGroup(unit.creepGroup);
                }
                PlaceSpawnedUnit(spawner, unit, cellIndex, unitIndex, unitLevel);
            }
        }

        private void PlaceSpawnedUnit(SpawnerData spawner, ServerUnit unit, int cellIndex, int unitIndex, int unitLevel)
        {
            CellData cell = spawner.cells[cellIndex];
            unit.spawnerUnitIndex = unitIndex;
            // A cell with no listed direction leaves the unit facing as it was.
            if (cellIndex < spawner.directions.Count)
            {
                unit.SetDirection(spawner.directions[cellIndex]);
            }
            unit.SetCell(cell);
            _level.AddUnit(unit);
            // The unit's ooze cell is its spawn cell, so it doesn't pay for an ooze it spawns on.
            _oozeCheckedCells[unit.id] = cell;

            // The spawn is queued and goes out with the next event sent.
            AddTriggeredEvent(new SpawnEvent(unit.id, unit.deckId, unitLevel, spawner.id, cellIndex, unitIndex, cell.i,
                cell.j));
        }

        private int FindSpawnCell(SpawnerData spawner, ServerUnit unit)
        {
            // The spawner's cells are tried in their listed order, and the first one the unit can
            // stand on is used; -1 means that none is free.
            for (int k = 0; k < spawner.cells.Count; k++)
            {
                if (PathFind.PathFinder.CanStand(_level, unit, spawner.cells[k], false))
                {
                    return k;
                }
            }
            return -1;
        }

        private int PickSpawnUnitIndex(SpawnerData spawner)
        {
            int first = 0;
            int last = spawner.units.Count - 1;
            QuestEventManager quests = _level.questEventManager;
            if (quests != null)
            {
                // When the quests set a positive maximum index, only the spawner's units from the
                // minimum to the maximum index can be picked.
                int indexMax = quests.GetGlobalParameterValueByName(quests.CREEPS_INDEX_MAX);
                if (indexMax > 0)
                {
                    first = GameUtils.Clamp(quests.GetGlobalParameterValueByName(quests.CREEPS_INDEX_MIN), 0, last);
                    last = GameUtils.Clamp(indexMax, first, last);
                }
            }

            int totalWeight = 0;
            for (int k = first; k <= last; k++)
            {
                totalWeight += GetSpawnWeight(spawner, k);
            }
            // When every weight in range is zero, each unit in range is equally likely.
            if (totalWeight <= 0)
            {
                return first + GameUtils.Random(last - first + 1);
            }
            // Example: weights [3, 0, 1] give a total of 4. Rolls 0 to 2 pick unit 0, and roll 3
            // passes unit 1 with weight 0 and picks unit 2.
            int roll = GameUtils.Random(totalWeight);
            for (int k = first; k <= last; k++)
            {
                roll -= GetSpawnWeight(spawner, k);
                if (roll < 0)
                {
                    return k;
                }
            }
            return last;
        }

        private static int GetSpawnWeight(SpawnerData spawner, int index)
        {
            // Units past the end of the weight list weigh 1, and negative weights count as 0.
            return index < spawner.unitsWeight.Count ? Math.Max(0, spawner.unitsWeight[index]) : 1;
        }

        private int GetCreepLevel(int spawnerLevel)
        {
            int unitLevel = spawnerLevel;
            // A spawner level above zero is used as given. Otherwise, when the mission sets a
            // minimum, a level is drawn from the mission's creep level range.
            if (unitLevel <= 0 && _mission != null && _mission.minCreepsLevel > 0)
            {
                unitLevel = GameUtils.RandomRange(_mission.minCreepsLevel,
                    Math.Max(_mission.minCreepsLevel, _mission.maxCreepsLevel) + 1);
            }
            if (_level.questEventManager != null)
            {
                unitLevel += _level.questEventManager.GetCreepsLevelDelta();
            }
            // The quests' delta is added last, and the result is at least 1: level 3 with a delta
            // of -5 gives 1.
            return Math.Max(1, unitLevel);
        }

        #endregion

        #region Mission end

        // The quests' work on the event that ended the mission goes on after this: the rewards are
        // worked out when the end is told (after the events that led to it)
        private void EndMission(bool won, int winnerTeam)
        {
            // The first result stands; any later win or loss is ignored.
            if (_gameOver)
            {
                return;
            }
            _gameOver = true;
            _missionEndPending = true;
            _missionWon = won;
            _winnerTeam = winnerTeam;
        }

        private void SendMissionEndEvents()
        {
            // Runs at the end of every send and goes on only once per ended mission.
            if (!_missionEndPending)
            {
                return;
            }
            _missionEndPending = false;

            foreach (KeyValuePair<int, AbstractUser> user in _users)
            {
                if (!IsHumanTeam(user.Key))
                {
                    continue;
                }
                // In PvE a win counts for every human team, in PvP only for the winning team.
                // Losers get an empty reward, and the winner's reward is added to the account
                // here.
                bool teamWon = _missionWon && (!IsPvpGame || _winnerTeam == user.Key);
                AccountData account = user.Value.GetAccountData();
                MissionCompletedEvent.Reward reward = new MissionCompletedEvent.Reward();
                if (teamWon && account != null)
                {
                    reward = CreateReward(account);
                    ApplyReward(account, reward);
                }
                user.Value.SendServerEvent(new MissionCompletedEvent(reward));
            }
        }

        private MissionCompletedEvent.Reward CreateReward(AccountData account)
        {
            int[] cash = new int[AccountData.CASH_COUNT];
            List<int> cards = new List<int>();
            List<int> challenges = new List<int>();
            int xp = 0;

            QuestEventManager quests = _level.questEventManager;
            if (quests != null)
            {
                List<QuestEvent> completed = quests.GetOrderedCompletedEvents();
                // in the order of the quests, as the client counts the reward cards
                foreach (QuestEvent questEvent in quests.GetEvents())
                {
                    // Skipped: quest events that are not challenges, challenges neither complete
                    // nor among the ordered completed events, and challenge ids already counted
                    // (including those added by reward items).
                    if (!questEvent.IsChallenge() || !questEvent.IsComplete() && !completed.Contains(questEvent) ||
                        challenges.Contains(questEvent.challengeId))
                    {
                        continue;
                    }
                    // A challenge gives 1 xp the first time the account completes it. A repeat
                    // counts only if the challenge is reusable, and gives its items but no xp.
                    bool firstTime = !account.IsChallengeCompleted(questEvent.challengeId);
                    if (!firstTime && !questEvent.IsReusable())
                    {
                        continue;
                    }
                    challenges.Add(questEvent.challengeId);
                    if (firstTime)
                    {
                        xp++;
                    }

                    List<RewardItemData> items =
                        quests.GetPrecalculatedChallengeRewarsdForUserAndChallenge(account.id, questEvent.challengeId);
                    // The precalculated rewards are used; only when there are none are the quest's
                    // own rewards resolved now.
                    if (items.Count == 0 && questEvent.GetRewards() != null)
                    {
                        items = new List<RewardItemData>(RewardManager.ResolveRandomFactors(questEvent.GetRewards(), account));
                    }
                    AddRewardItems(items, account, cash, cards, challenges);
                }
            }

            // Rewards picked up during the match are added after the challenges.
            foreach (int rewardId in _collectedRewards)
            {
                AddRewardItems(RewardManager.ResolveRandomFactors(RewardsDB.TryGetRewards(rewardId), account), account,
                    cash, cards, challenges);
            }

            List<int> unlockedMissions = new List<int>();
            foreach (MissionData mission in MissionsDB.Iterator())
            {
                // A mission is unlocked only if it needs a challenge from this reward, is not yet
                // available, and has both of its requirements met, counting this match's
                // challenges. A requirement of zero or less counts as met.
                if (!challenges.Contains(mission.requiredChallenge) && !challenges.Contains(mission.requiredChallenge2))
                {
                    continue;
                }
                if (!account.IsMissionAvailable(mission) &&
                    IsRequirementMet(account, challenges, mission.requiredChallenge) &&
                    IsRequirementMet(account, challenges, mission.requiredChallenge2))
                {
                    unlockedMissions.Add(mission.id);
                }
            }

            MissionCompletedEvent.Reward reward = new MissionCompletedEvent.Reward();
            reward.xp = xp;
            reward.cash = cash;
            reward.cards = cards.ToArray();
            reward.completedChallenges = challenges.ToArray();
            reward.unlockedMissions = unlockedMissions.ToArray();
            return reward;
        }

        private static bool IsRequirementMet(AccountData account, List<int> newChallenges, int challengeId)
        {
            return challengeId <= 0 || account.IsChallengeCompleted(challengeId) || newChallenges.Contains(challengeId);
        }

        private static void AddRewardItems(IEnumerable<RewardItemData> items, AccountData account, int[] cash,
            List<int> cards, List<int> challenges)
        {
            // Cash goes into the slot of its cash index and card items add a card id. A random
            // card by rarity uses the item value as its craft level, and challenge items join the
            // challenge list.
            foreach (RewardItemData item in items)
            {
                if (item.IsCash())
                {
                    cash[item.GetCashIndex()] += item.value;
                }
                else if (item.IsCard())
                {
                    cards.Add(item.GetCard(account));
                }
                else if (item.type == RewardType.RandomCardByRarity)
                {
                    cards.Add(AccountUtils.CreateCard((AccountUtils.CraftLevel) item.value, account, false));
                }
                else if (item.IsChallengeCompleted())
                {
                    if (!challenges.Contains(item.value))
                    {
                        challenges.Add(item.value);
                    }
                }
                else if (item.IsMate())
                {
                    // A mate item is added to the account's extra mates as the reward is built,
                    // and only once.
                    if (!account.extraMates.Contains(item.value))
                    {
                        account.extraMates.Add(item.value);
                    }
                }
            }
        }

        private static void ApplyReward(AccountData account, MissionCompletedEvent.Reward reward)
        {
            if (reward.cash != null)
            {
                account.AddCash(reward.cash, AccountUtils.CashOperationType.CompleteMission);
            }
            if (reward.cards != null)
            {
                foreach (int cardId in reward.cards)
                {
                    AccountUtils.AddAccountCard(account, cardId, 1);
                }
            }
            if (reward.completedChallenges != null)
            {
                foreach (int challengeId in reward.completedChallenges)
                {
                    if (!account.completedChallenges.Contains(challengeId))
                    {
                        account.completedChallenges.Add(challengeId);
                    }
                }
            }

            // Each level reached spends its xp. Example: experience 9 + 1 with 10 needed gives one
            // level and 0 left. The loop stops at the maximum level or when a level needs no
            // positive xp.
            account.heroExperience += reward.xp;
            while (!account.IsHeroReachedMaxLevel())
            {
                int toNextLevel = OperationsCalculator.GetHeroXpToNextLevel(account.level);
                if (toNextLevel <= 0 || account.heroExperience < toNextLevel)
                {
                    break;
                }
                account.heroExperience -= toNextLevel;
                account.level++;
            }
        }

        #endregion

        private int GetFirstHumanTeam()
        {
            // The lowest-numbered human team, or 0 when there is none.
            int first = -1;
            foreach (KeyValuePair<int, bool> team in _teamsHumanity)
            {
                if (team.Value && (first == -1 || team.Key < first))
                {
                    first = team.Key;
                }
            }
            return first == -1 ? 0 : first;
        }

        private AccountData GetMainAccount()
        {
            AbstractUser user;
            // Null when the first human team has no registered user.
            return _users.TryGetValue(GetFirstHumanTeam(), out user) ? user.GetAccountData() : null;
        }
    }
}
