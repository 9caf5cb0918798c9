/*
 * Keeps a level's quest events, their named integer global parameters, the order in which events
 * completed, and per-account precalculated challenge rewards, and writes all of it to and reads it
 * from a versioned binary stream. Game events reach it through OnGameEvent, which either changes a
 * global parameter or passes the event to every quest event. It then gives any events activated
 * meanwhile one recheck with an empty event and tells the listener about each change. After a
 * mission, the stored reward and the precalculated rewards are split into card, cash and random
 * card lists per challenge. Load expects the field order that Save writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using SelroVan.GameData;
using SelroVan.GameEvents;
using SelroVan.Events;

namespace SelroVan.QuestEvents
{
    public class QuestEventManager : IGameEventsListener
    {
        /// <summary>
        /// Save always writes this number first. Load reads the stored number and skips the
        /// sections that older streams lack: parameters appear from version 9, completed events
        /// from 15, and precalculated rewards from 17.
        /// </summary>
        public const byte VERSION = 17;

        /// <summary>
        /// When null, Load neither deactivates finished challenges nor sets
        /// isVictoryChallengeCompletedOnInit.
        /// </summary>
        private readonly AccountData _userAccount;
        /// <summary>
        /// When null, OnGameEvent ignores every event, and Load skips effect replay and the special
        /// parameter lookup. The mission and precalculation methods need it set.
        /// </summary>
        private readonly LevelData _level;

        private readonly List<QuestEvent> _events;
        private List<QuestEvent> _eventsToRecheck; // events that have to be rechecked despite anything as soon as some global event occurs
        /// <summary>
        /// Holds the values that pair with _globalParameterNames: the value at index i belongs to
        /// the name at index i, and Load appends to both lists in pairs.
        /// </summary>
        private List<int> _globalParameters = new List<int>();
        private List<string> _globalParameterNames = new List<string>();

        private bool _wonMission;
        private bool _loseMission;
        private MissionCompletedEvent.Reward _reward;
        /// <summary>
        /// Holds indices into _events in completion order. OnEventComplete keeps each index in the
        /// list at most once.
        /// </summary>
        private List<int> _completedEvents;
        /// <summary>
        /// Holds the version read by the last Load, and stays 0 if Load was never called.
        /// </summary>
        private byte _version;
        /// <summary>
        /// Load sets this from the account for each victory challenge event, so when there are
        /// several such events the last one loaded decides.
        /// </summary>
        public bool isVictoryChallengeCompletedOnInit { get; private set; }

        /// <summary>
        /// GetCreepsLevelDelta looks this name up without regard to case; a missing parameter
        /// yields 0.
        /// </summary>
        public string CREEPS_LEVEL_DELTA = "CreepsLevelDelta";

        // used by skulls arena
        public string CREEPS_INDEX_MIN = "CreepsIndexMin";
        public string CREEPS_INDEX_MAX = "CreepsIndexMax";

        /// <summary>
        /// Maps account id to challenge id to the reward items resolved for that account. It is
        /// filled by Load, by the precalculation methods or by
        /// SetPrecalculatedChallengeRewarsdForUser, and written out by Save.
        /// </summary>
        private Dictionary<int,Dictionary<int, List<RewardItemData>>> _precalculatedChallengeRewards = new Dictionary<int, Dictionary<int, List<RewardItemData>>>();

        private IQuestListener _listener;

        public interface IQuestListener
        {
            /// <summary>
            /// Called once for every quest event whose OnGameEvent returns true, so one game event
            /// can cause several calls.
            /// </summary>
            void QuestChanged();
        }

        /// <summary>
        /// Both arguments are optional; the field comments say what a null account or a null level
        /// turns off.
        /// </summary>
        public QuestEventManager(AccountData userAccount = null, LevelData level = null)
        {
            _userAccount = userAccount;
            _level = level;
            _events = new List<QuestEvent>();
            _eventsToRecheck = new List<QuestEvent>();
            _completedEvents = new List<int>();
        }

        public void Load(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException("stream");

            BinaryReader br = new BinaryReader(stream);

            byte saveVersion = br.ReadByte();
            _version = saveVersion;

            int eventsCount = br.ReadInt32();

            for (int i = 0; i < eventsCount; ++i)
            {
                // Each event reads itself from the reader, so its format also depends on
                // saveVersion.
                var ev = new QuestEvent(br, saveVersion, _level);
                // An event whose challenge the account already finished is loaded inactive, so it
                // cannot complete again.
                if (_userAccount != null && _userAccount.IsChallengeCompleted(ev))
                    ev.isActive = false;
                if (_userAccount != null && ev.IsVictoryQuest() && ev.IsChallenge())
                    isVictoryChallengeCompletedOnInit = _userAccount.IsChallengeCompleted(ev.challengeId);

                AddEvent(ev);
            }

            // Parameter names and values are stored as pairs, which keeps the two lists aligned by
            // index.
            if (saveVersion > 8)
            {
                int parametersCount = br.ReadInt32();

                for( int i = 0; i < parametersCount; ++i )
                {
                    _globalParameterNames.Add(br.ReadString());
                    _globalParameters.Add(br.ReadInt32());
                }
            }

            if (saveVersion > 14)
            {
                int completedEventsCount = br.ReadInt32();
                _completedEvents.Clear();

                for( int i = 0; i < completedEventsCount; ++i)
                {
                    _completedEvents.Add(br.ReadInt32());
                }

                // With a level present, the effects of completed events are reapplied in the order
                // they were completed, so the level state matches the saved progress. Without a
                // level, only the list is restored.
                if ( _level != null )
                {
                    List<QuestEvent> completedQuests = GetOrderedCompletedEvents();
                    foreach (QuestEvent e in completedQuests)
                    {
                        List<QuestEffect> questEffects = e.GetEffects();
                        foreach (QuestEffect effect in questEffects)
                        {
                            effect.ApplyAfterLoading(_level);
                        }
                    }
                }
            }

            // The table is cleared even for streams older than 17, so no rewards from an earlier
            // Load survive.
            _precalculatedChallengeRewards.Clear();
            if( saveVersion >= 17 )
            {
                // Save writes one entry per reward item, not per challenge. A challenge with three
                // items therefore appears here as three (challengeId, item) pairs and is regrouped
                // into one list.
                int completedPrecalculatedUsersCount = br.ReadInt32();
                for (int i = 0; i < completedPrecalculatedUsersCount; ++i)
                {
                    int userId = br.ReadInt32();
                    // Dictionary.Add throws if the same account id occurs twice in the stream.
                    Dictionary<int, List<RewardItemData>> precalculatedChallengeRewards = new Dictionary<int, List<RewardItemData>>();
                    _precalculatedChallengeRewards.Add(userId, precalculatedChallengeRewards);

                    int completedPrecalculatedChallengesCount = br.ReadInt32();
                    // chId only counts the pairs; the real challenge id is read on the next line.
                    for (int chId = 0; chId < completedPrecalculatedChallengesCount; ++chId)
                    {
                        int challengeId = br.ReadInt32();
                        RewardItemData rewardItem = new RewardItemData();
                        rewardItem.Load(br);
                        
                        if( !precalculatedChallengeRewards.ContainsKey(challengeId))
                        {
                            precalculatedChallengeRewards.Add(challengeId, new List<RewardItemData>());
                        }
                        precalculatedChallengeRewards[challengeId].Add(rewardItem);
                    }
                }
            }

            // Runs last, so the parameter list is complete before the "Random" slot is looked up.
            ResolveSpecialGlobalParameters("Random", LevelData.SpecialParameters.Random);

        }

        /// <summary>
        /// Fills the parameter with this exact name from the level's special parameters, but only
        /// when it exists and is still 0, so a value restored from a stream is kept. On the server
        /// side the server logic supplies the value; otherwise ServerRequest does.
        /// </summary>
        private void ResolveSpecialGlobalParameters(string parameterName, LevelData.SpecialParameters p)
        {
            if (_level == null)
            {
                return;
            }
            int specialParameterIndex = _globalParameterNames.FindIndex(name => name == parameterName);
            if ( specialParameterIndex >= 0 && specialParameterIndex < _globalParameterNames.Count && _globalParameters[specialParameterIndex] == 0)
            {
                if (_level.isServerSide && _level.GetServerLogic() != null)
                {
                    _globalParameters[specialParameterIndex] = _level.GetServerLogic().GetLevelSpecialParameter(p);
                }
                else
                {
                    _globalParameters[specialParameterIndex] = ServerRequest.GetLevelSpecialParameter(p);
                }
            }
        }

        public int GetDifficultyLevel()
        {
            int difficultyLevel = 0;
            return difficultyLevel;
        }

        /// <summary>
        /// Writes the layout that Load reads for VERSION: events, then name/value parameter pairs,
        /// then completed indices, then precalculated rewards.
        /// </summary>
        public void Save(Stream stream)
        {
            if (stream == null)
                throw new ArgumentNullException();

            BinaryWriter bw = new BinaryWriter(stream);

            bw.Write(VERSION);

            //save events
            bw.Write(_events.Count);
            foreach (QuestEvent ev in _events)
                ev.Save(bw);

            //save global params
            bw.Write(_globalParameters.Count);
            for( int i = 0; i < _globalParameters.Count; ++i )
            {
                bw.Write(_globalParameterNames[i]);
                bw.Write(_globalParameters[i]);
            }

            // save completed events
            bw.Write(_completedEvents.Count);
            for( int i = 0; i < _completedEvents.Count; ++i )
            {
                bw.Write(_completedEvents[i]);
            }

            // save precalculated rewards 

            int usersCount = _precalculatedChallengeRewards.Count;
            bw.Write(usersCount);
            foreach( var userChallengesRewards in _precalculatedChallengeRewards )
            {
                int userId = userChallengesRewards.Key;
                bw.Write(userId);
                // Counts reward items across all of the user's challenges, matching the number of
                // pairs Load reads back.
                int challengesCount = 0;
                foreach( var challengeRewards in userChallengesRewards.Value)
                {
                    challengesCount += challengeRewards.Value.Count;
                }
                bw.Write(challengesCount);
                foreach( var challengeRewards in userChallengesRewards.Value)
                {
                    int challengeId = challengeRewards.Key;
                    foreach(RewardItemData rewardItem in challengeRewards.Value)
                    {
                        bw.Write(challengeId);
                        rewardItem.Save(bw);
                    }
                }
            }
        }


        /// <summary>
        /// Null events are ignored, so the indices used by SetEventActive and _completedEvents
        /// count only real events.
        /// </summary>
        public void AddEvent(QuestEvent questEvent)
        {
            if (questEvent == null)
                return;
            _events.Add(questEvent);
        }

        public void OnGameEvent(GameEvent e)
        {
            if (_level == null)
            {
                return;
            }
            //handling global param change - changing param and processing real 'param changed' event
            if (e.id == GameEventType.ChangeQuestGlobalParam)
            {
                // Adds val to the parameter instead of setting it; for example, value 3 with val
                // -1 gives 2. An index outside the list is ignored.
                GameQuestGlobalParameterEvent globalParamEvent = (GameQuestGlobalParameterEvent)e;
                if (globalParamEvent.paramIndex >= 0 && globalParamEvent.paramIndex < _globalParameters.Count)
                {
                    _globalParameters[globalParamEvent.paramIndex] += globalParamEvent.val;
                    Log.Debug("Param: " + _globalParameterNames[globalParamEvent.paramIndex] + " value " + _globalParameters[globalParamEvent.paramIndex]);

                    // Re-enters this method with a QuestGlobalParamChanged event that carries the
                    // new value, so quest events react to the change through the normal loop
                    // below.
                    OnGameEvent(new GameQuestGlobalParameterEvent(GameEventType.QuestGlobalParamChanged, globalParamEvent.paramIndex, this._globalParameters[globalParamEvent.paramIndex]));
                }
                // The change request itself is never passed to the quest events.
                return;
            }

            // processing all events
            foreach (var each in _events)
            {
                // The listener is told once for each quest event that reports a change.
                if (each.OnGameEvent(e))
                {
                    if (_listener != null)
                    {
                        _listener.QuestChanged();
                    }
                }
            }

            // rechecking events in _eventsToRecheck that were just activated
            if (_eventsToRecheck.Count > 0)
            {
                // Events activated since the last dispatch get an empty event, so conditions that
                // are already met can complete without waiting for another game event.
                e = new GameEvent(GameEventType.Empty);
                // Count is read on every pass, so events activated during this recheck are also
                // rechecked in the same pass.
                for (var i = 0; i < _eventsToRecheck.Count; i++)
                {
                    if (_eventsToRecheck[i].OnGameEvent(e))
                    {
                        if (_listener != null)
                        {
                            _listener.QuestChanged();
                        }
                    }
                }
                // Clearing the list afterwards gives each activation exactly one recheck.
                _eventsToRecheck.Clear();
            }
        }

        /// <summary>
        /// eventId is an index into _events, not a challenge id, and out-of-range ids are ignored.
        /// Deactivating an event does not remove it from the recheck list if it is already queued.
        /// </summary>
        public void SetEventActive(int eventId, bool activate)
        {
            if (eventId < 0 || eventId >= this._events.Count)
            {
                return;
            }
            this._events[eventId].isActive = activate;

            // adding event to recheck, so it may be completed right out of the box
            // when there are a lot of the same events, which quest id are in some range, this could be a way to pick random event from range
            if (activate)
            {
                _eventsToRecheck.Add(_events[eventId]);
            }
        }

        /// <summary>
        /// Moves the event's index to the end of _completedEvents; for example, [2, 5] becomes [5,
        /// 2] when event 2 completes again. Events this manager does not hold are ignored.
        /// </summary>
        public void OnEventComplete(QuestEvent questEvent)
        {
            if (!_events.Contains(questEvent))
            {
                return;
            }
            int questIndex = this._events.IndexOf(questEvent);
            this._completedEvents.Remove(questIndex);
            this._completedEvents.Add(questIndex);
        }

        public byte GetVersion()
        {
            return _version;
        }

        public AccountData GetUserAccount()
        {
            return _userAccount;
        }

        /// <summary>
        /// Returns the internal list itself, so changes made by callers affect this manager.
        /// </summary>
        public List<QuestEvent> GetEvents()
        {
            return _events;
        }


        // quests fully in order they were performed, allowing easy retrieval of last N performed quests
        public List<QuestEvent> GetOrderedCompletedEvents()
        {
            List<QuestEvent> completedEvents = new List<QuestEvent>();
            foreach( int questIndex in _completedEvents )
            {
                // Indices outside _events are skipped instead of failing.
                if( questIndex < 0 || questIndex >= _events.Count)
                {
                    continue;
                }
                completedEvents.Add( _events[questIndex] );
            }

            return completedEvents;
        }

        /// <summary>
        /// Returns the internal list itself, not a copy.
        /// </summary>
        public List<string> GetGlobalParameterNames()
        {
            return _globalParameterNames;
        }

        /// <summary>
        /// Matches names without regard to case. An unknown name yields 0, which a caller cannot
        /// tell apart from a stored 0.
        /// </summary>
        public int GetGlobalParameterValueByName(string globalParameterName)
        {
            int globalParameterIndex = _globalParameterNames.FindIndex(name => name.ToLower() == globalParameterName.ToLower());
            return globalParameterIndex < 0 ? 0 : _globalParameters[globalParameterIndex];
        }

        /// <summary>
        /// An index out of range yields 0.
        /// </summary>
        public int GetGlobalParameterValueByIndex(int globalParameterIndex)
        {
            if (globalParameterIndex < 0 || globalParameterIndex >= _globalParameters.Count)
            {
                return 0;
            }
            return _globalParameters[globalParameterIndex];
        }

        /// <summary>
        /// Matches names without regard to case; an unknown name is ignored and never added.
        /// </summary>
        public void SetGlobalParameterByName(string globalParameterName, int value)
        {
            int globalParameterIndex = _globalParameterNames.FindIndex(name => name.ToLower() == globalParameterName.ToLower());
            if (globalParameterIndex >= 0)
            {
                _globalParameters[globalParameterIndex] = value;
            }
        }

        public int GetCreepsLevelDelta()
        {
            return this.GetGlobalParameterValueByName(CREEPS_LEVEL_DELTA);
        }

        /// <summary>
        /// Returns the internal list itself, so writes by callers change the stored values.
        /// </summary>
        public List<int> GetGlobalParameters()
        {
            return _globalParameters;
        }

        public bool IsWonMission()
        {
            return _wonMission;
        }

        /// <summary>
        /// Marks the win and lets this manager's quest events react to MissionWon first, then
        /// passes the same event to the level.
        /// </summary>
        public void WonMission(int winnerTeam)
        {
            this._wonMission = true;
            GameEventWithValue e = new GameEventWithValue(GameEventType.MissionWon, winnerTeam);
            OnGameEvent(e);            
            _level.SendGameEvent(e);
        }

        public bool IsLoseMission()
        {
            return _loseMission;
        }

        /// <summary>
        /// Unlike WonMission, this sends the lose event only to the level, not through OnGameEvent
        /// to the quest events.
        /// </summary>
        public void LostMission()
        {
            this._loseMission = true;
            _level.SendGameEvent(new GameEvent(GameEventType.MissionLose));
        }

        public void SetListener( IQuestListener listener )
        {
            _listener = listener;
        }

        public void SetReward( MissionCompletedEvent.Reward reward )
        {
            this._reward = reward;
        }

        public MissionCompletedEvent.Reward GetReward()
        {
            return _reward;
        }

        /// <summary>
        /// The cards for one completed challenge sit in _reward.cards after the cards of every
        /// completed event that comes before it in _events. For example, if completed A gives 2
        /// cards, incomplete B gives 3, and the requested event gives 1, the offset is 2 and
        /// cards[2] is returned.
        /// </summary>
        public CardData[] GetCardRewardForQuestEvent(QuestEvent questEvent)
        {
            if( !questEvent.IsComplete() || !questEvent.IsChallenge() || questEvent.GetRewardCardsNum()==0)
            {
                return null;
            }
            if (_reward==null || _reward.cards == null || _reward.cards.Length == 0)
            {
                return null;
            }

            int cardIndex = 0;
            foreach (QuestEvent e in this._events)
            {
                if (e == questEvent)
                {
                    break;
                }
                if (!e.IsComplete())
                {
                    continue;
                }
                cardIndex += e.GetRewardCardsNum();
            }
            int pickedCardIndex = 0;
            CardData[] cardRewards = new CardData[questEvent.GetRewardCardsNum()];
            for (int i = cardIndex; i < cardIndex + cardRewards.Length; ++i)
            {
                cardRewards[pickedCardIndex++] = CardsDB.Get(_reward.cards[i]);
            }
            return cardRewards;
        }

        /// <summary>
        /// Adds the current account's precalculated cash items for this challenge into five slots
        /// chosen by GetCashIndex. Returns null unless at least one item had a nonzero value.
        /// </summary>
        public int[] GetCashRewardForQuestEvent(QuestEvent questEvent)
        {
            if (!questEvent.IsComplete() || !questEvent.IsChallenge() || _reward==null)
            {
                return null;
            }
            bool moneyReward = false;
            int[] cashRewards = new int[5];

            List<RewardItemData> precalculatedChallengeRewards = this.GetPrecalculatedChallengeRewarsdForUserAndChallenge(ServerRequest.account.id, questEvent.challengeId);
            foreach( RewardItemData rewardData in precalculatedChallengeRewards)
            {
                if (!rewardData.IsCash())
                {
                    continue;
                }
                cashRewards[rewardData.GetCashIndex()] += rewardData.value;
                moneyReward = moneyReward || rewardData.value != 0;
            }
            return moneyReward ? cashRewards : null;
        }

        /// <summary>
        /// Both lists are replaced only when the reward has cards; otherwise the caller's lists
        /// stay as they were passed.
        /// </summary>
        public void GetRewardCards( ref List<CardData> rewardCards, ref List<CardData> randomRewardCards )
        {
            if (_reward == null || _reward.cards == null || _reward.cards.Length == 0)
            {
                return;
            }

            rewardCards = new List<CardData>();
            randomRewardCards = new List<CardData>();

            // A working copy of the card ids. Each precalculated card removes one matching id, so
            // the ids left over are cards not tied to a completed challenge. For example, cards
            // [7, 7, 9] with one random precalculated 7 give random [7] and fixed [7, 9].
            List<int> rewardCardIds = new List<int>(_reward.cards);

            for(int j = 0; _reward.completedChallenges !=null && j < _reward.completedChallenges.Length; ++j)
            {
                List<RewardItemData> precalculatedChallengeRewards = this.GetPrecalculatedChallengeRewarsdForUserAndChallenge(ServerRequest.account.id, _reward.completedChallenges[j]);
                foreach( RewardItemData rewardData in precalculatedChallengeRewards)
                {
                    if (!rewardData.IsCard())
                    {
                        continue;
                    }
                    rewardCardIds.Remove(rewardData.value);
                    CardData card = CardsDB.Get(rewardData.value);
                    if (rewardData.IsPrecalculatedRandom())
                    {
                        randomRewardCards.Add(card);
                    }
                    else
                    {
                        rewardCards.Add(card);
                    }

                }
            }

            foreach( int cardId in rewardCardIds )
            {
                rewardCards.Add( CardsDB.Get( cardId ) );
            }
        }

        /// <summary>
        /// Asks every condition and effect of every quest event to run its own check; nothing is
        /// returned here.
        /// </summary>
        public void CheckForPossibleErrors()
        {
            foreach (QuestEvent e in _events)
            {
                foreach (QuestCondition c in e.GetConditions())
                {
                    c.ChechForPossibleErrors();
                }
                foreach (QuestEffect ef in e.GetEffects())
                {
                    ef.ChechForPossibleErrors();
                }
            }
        }

        /// <summary>
        /// Detected by a parameter named exactly "ArenaWave"; the match is case-sensitive.
        /// </summary>
        public bool IsArena()
        {
            return _globalParameterNames.Find(p => p == "ArenaWave") != null;
        }

        /// <summary>
        /// Detected by a parameter named exactly "Total_counter"; the match is case-sensitive.
        /// </summary>
        public bool IsSkullsArena()
        {
            return _globalParameterNames.Find(p => p == "Total_counter") != null;
        }

        

        public bool IsSupportDifficulty()
        {
            return false;
        }

        /// <summary>
        /// Rebuilds the reward table for every user the server logic reports that has account data.
        /// An account that appears under several entries is resolved only once.
        /// </summary>
        public void PrecalculateAllChallengeRewards()
        {
            _precalculatedChallengeRewards.Clear();
            var users = _level.GetServerLogic().GetUsers();
            foreach( KeyValuePair<int,AbstractUser> userEntry in users )
            {
                if (userEntry.Value.GetAccountData() != null && !_precalculatedChallengeRewards.ContainsKey(userEntry.Value.GetAccountData().id) )
                {
                    _precalculatedChallengeRewards.Add( userEntry.Value.GetAccountData().id, PrecalculateChallengeRewardsForUser(userEntry.Value.GetAccountData()) );
                }
            }
        }

        /// <summary>
        /// Random factors are resolved once per account here and stored, so later reward queries
        /// read the same items. Each challenge event needs a distinct challengeId, because
        /// Dictionary.Add throws on a repeated key.
        /// </summary>
        private Dictionary<int, List<RewardItemData> > PrecalculateChallengeRewardsForUser(AccountData account)
        {
            Dictionary<int, List<RewardItemData> > precalculatedRewards = new Dictionary<int, List<RewardItemData>>() ;
            foreach (QuestEvent questEvent in _events)
            {
                if ( questEvent.IsChallenge() )
                {
                    int challengeId= questEvent.challengeId;
                    List<RewardItemData> challengeRewards = new List<RewardItemData>();
                    precalculatedRewards.Add(challengeId, challengeRewards);

                    foreach( QuestEffect effect in questEvent.GetEffects())
                    {
                        if( effect.IsReward())
                        {
                            RewardItemData[] resolvedRewards = RewardManager.ResolveRandomFactors(effect.GetRewards(), account);
                            challengeRewards.AddRange(resolvedRewards);
                        }
                    }
                }
            }
            return precalculatedRewards;
        }

        /// <summary>
        /// The server's user map is keyed by team. Returns the stored table itself, or a new empty
        /// one when the team or its account is unknown.
        /// </summary>
        public Dictionary<int, List<RewardItemData> > GetPrecalculatedChallengeRewarsdForTeam(int team)
        {
            Dictionary<int, AbstractUser> userMap = _level.GetServerLogic().GetUsers();
            if( userMap.ContainsKey(team))
            {
                AccountData account = userMap[team].GetAccountData();
                if (account != null && this._precalculatedChallengeRewards.ContainsKey(account.id))
                {
                    return this._precalculatedChallengeRewards[account.id];
                }
            }
            return new Dictionary<int, List<RewardItemData>>();
        }

        /// <summary>
        /// Replaces any table already stored for the account; the given dictionary is stored, not
        /// copied.
        /// </summary>
        public void SetPrecalculatedChallengeRewarsdForUser( int accountId, Dictionary<int, List<RewardItemData> > precalculatedRewards )
        {
            if( _precalculatedChallengeRewards.ContainsKey(accountId))
            {
                _precalculatedChallengeRewards.Remove(accountId);
            }
            _precalculatedChallengeRewards.Add(accountId, precalculatedRewards);
        }

        /// <summary>
        /// Stores the table held by ServerRequest under the current account's id.
        /// </summary>
        public void PrecalculateChallengeRewards()
        {
            SetPrecalculatedChallengeRewarsdForUser(ServerRequest.account.id, ServerRequest.precalculatedChallengeRewards);
        }

        public Dictionary<int, List<RewardItemData> > GetPrecalculatedChallengeRewarsdForUser(int accountId)
        {
            return this._precalculatedChallengeRewards.ContainsKey(accountId) ? this._precalculatedChallengeRewards[accountId] : new Dictionary<int, List<RewardItemData>>() ;
        }

        /// <summary>
        /// Never returns null, which lets the reward methods above iterate without checks; a stored
        /// null list also comes back as an empty one.
        /// </summary>
        public List<RewardItemData> GetPrecalculatedChallengeRewarsdForUserAndChallenge(int accountId, int challengeId)
        {
            if( this._precalculatedChallengeRewards.ContainsKey(accountId))
            {
                Dictionary<int, List<RewardItemData> >  challengeRewards = this._precalculatedChallengeRewards[accountId];
                if( challengeRewards!= null)
                {
                    if (challengeRewards.ContainsKey(challengeId))
                    {
                        return (challengeRewards[challengeId] == null) ? new List<RewardItemData>() : challengeRewards[challengeId];
                    }
                }
            }
            return new List<RewardItemData>();
        }
    }
}
