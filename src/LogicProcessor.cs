/*
 * Plays back server-driven card actions and game events on the client by turning them into queued
 * game actions that run frame by frame. The Add overloads build move, use, equip/reload and kill
 * logic objects into _logics and queue UpdateFuncGameAction wrappers that drive UpdateLogics.
 * Triggered events are either queued as deferred calls, parked in pending collections until a
 * matching game event or Death arrives, or forwarded to GameLogic. Update retries deferred kill
 * events, removes dead units once every logic has ended, ticks the GameEventsHandler and then
 * walks the action queue from the front. The first entry of _logics is the current logic that
 * receives server responses, events, Clear and Stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan.GameData;
using SelroVan.GameEvents;

public class LogicProcessor
{
    /// <summary>
    /// Active logics. Index 0 is what GetLogic returns, so it alone receives server responses,
    /// Clear and Stop.
    /// </summary>
    private List<AbstractLogic> _logics = new List<AbstractLogic>();
    /// <summary>
    /// Card-used events carried by UnitDied triggered events, keyed by unit id. They are replayed
    /// as non-main logic when OnEvent gets Death for that unit, and a later entry for the same id
    /// overwrites an earlier one.
    /// </summary>
    private Dictionary<int, SelroVan.Events.CardUsedEvent> _diedUnitsEvents = new Dictionary<int, SelroVan.Events.CardUsedEvent>();
    /// <summary>
    /// SpawnedUnit events waiting for the SpawnedUnit game event with the same unit id, which
    /// forwards them to GameLogic.
    /// </summary>
    private Dictionary<int, SelroVan.Events.SpawnedUnitEvent> _spawnedUnitsEvents = new Dictionary<int, SelroVan.Events.SpawnedUnitEvent>();
    /// <summary>
    /// Spawn events waiting for a SpawnUnits game event from their spawner.
    /// </summary>
    private List<SelroVan.Events.SpawnEvent> _spawnedUnits = new List<SelroVan.Events.SpawnEvent>();
    /// <summary>
    /// Kill events flagged forGameEvent, consumed oldest-first, one per kill game event, by
    /// ProcessKillUnitsGameEvent.
    /// </summary>
    private List<SelroVan.Events.KillUnitsEvent> _killedUnitsEvents = new List<SelroVan.Events.KillUnitsEvent>();
    /// <summary>
    /// Kill events that failed validation, rechecked at the start of every Update.
    /// </summary>
    private List<SelroVan.Events.KillUnitsEvent> _invalidKilledUnitsEvents = new List<SelroVan.Events.KillUnitsEvent>();
    /// <summary>
    /// Units whose death came in as a game event. They are removed from GameLogic only once every
    /// logic has ended.
    /// </summary>
    private List<Unit> _unitsToRemove = new List<Unit>();
    /// <summary>
    /// The card index and unit of the last locally started action, which OnServerResponse needs for
    /// UseCard responses.
    /// </summary>
    private int _cardIndex;
    private Unit _unit;
    /// <summary>
    /// Ordered action queue. A running non-parallel action at the front blocks the rest, and
    /// alwaysLast entries are kept at the tail by AddGameAction.
    /// </summary>
    private List<AbstractGameAction> _gameActions = new List<AbstractGameAction>();
    private GameEventsHandler _gameEventsHandler;
    /// <summary>
    /// True while loading, so delayed game events are handled at once instead of being queued.
    /// </summary>
    private bool _ignoreGameEventsDelay;
    /// <summary>
    /// Camera lock state from before the first lock, restored when an unlock is applied.
    /// </summary>
    private bool _cameraInputLockPrevState;
    /// <summary>
    /// Set by the first lock so that repeated lock requests cannot overwrite the saved state until
    /// an unlock is applied.
    /// </summary>
    private bool _cameraInputLockWasSet;
    /// <summary>
    /// Unlock requests only raise this flag, and UpdateLogics applies the unlock after removing
    /// ended logics.
    /// </summary>
    private bool _needUnlcokCameraInput;

    public LogicProcessor()
    {
        // GameLogic.Instance() must already exist when the processor is built.
        _gameEventsHandler = new GameEventsHandler(GameLogic.Instance());
    }

    /// <summary>
    /// Starts a locally initiated card action. The logic is prepared with the final argument true,
    /// and the unit and card index are recorded for the UseCard server response.
    /// </summary>
    public void Add(Unit unit, CardData card, int cardIndex, int slotIndex, int action)
    {       
        var logic = CreateLogic(card, action);

        logic.Prepare(unit, card, cardIndex, true);
        // The second argument tells the logic whether this is the UseFov action.
        logic.SetSlotIndex(slotIndex, action == (int)PlayerActions.UseFov);

        _logics.Add(logic);

        _unit = unit;
        _cardIndex = cardIndex;

        // Goes through AddGameAction so it lands before any trailing alwaysLast actions.
        AddGameAction(new UpdateFuncGameAction(UpdateLogics));
    }

    /// <summary>
    /// Replays a card use reported by the server. Only Move, Use, Reload and UseFov create a logic;
    /// other actions only have their triggered events parsed. Non-main logics join _logics without
    /// their own update action, so they advance only while another UpdateLogics action runs.
    /// </summary>
    public void Add(SelroVan.Events.CardUsedEvent cardUsedEvent, bool isMainLogic, bool callFromGameAction = false)
    {
        // If we have gameActions in workflow we should add this action after they'll finish
        if (!callFromGameAction && _gameActions.Count > 0 && isMainLogic)
        {
            // The deferred call re-enters with callFromGameAction true, so when the queue reaches
            // it, it runs instead of being deferred again.
            AddGameAction(new CallFuncGameAction(() => Add(cardUsedEvent, true, true)));
            return;
        }

        var card = CardsDB.Get(cardUsedEvent.cardId);
        switch (cardUsedEvent.action)
        {
            case (int)PlayerActions.Move:
            case (int)PlayerActions.Use:
            case (int)PlayerActions.Reload:
            case (int)PlayerActions.UseFov:
                var logic = CreateLogic(card, cardUsedEvent.action);

                logic.Prepare(cardUsedEvent, isMainLogic);

                _logics.Add(logic);

                if (isMainLogic)
                {
                    // From a queued call the update action is inserted at index 1, right after the
                    // front entry, so it runs ahead of the rest of the queue. Otherwise it goes to
                    // the tail before any alwaysLast entries.
                    AddGameAction(new UpdateFuncGameAction(UpdateLogics), callFromGameAction ? 1 : -1);
                }
                break;
        }

        // Triggered events are parsed for every action, including those that created no logic.
        ParseTriggeredEvents(cardUsedEvent.triggeredEvents);
    }

    public void Add(SelroVan.Events.UnitTurnEvent unitTurnEvent)
    {
        ParseTriggeredEvents(unitTurnEvent.triggeredEvents);
    }

    public void AddGameAction(AbstractGameAction gameAction, int insertPosition = -1)
    {
        // With -1, the loop walks back over trailing alwaysLast entries so the new action lands
        // just before them. Example: [A, B(last), C(last)] gives position 1 and the result [A, X,
        // B, C]. If no entry is alwaysLast, the action is appended. An explicit position is used
        // as is.
        if (gameAction == null) throw new ArgumentNullException();

        if (insertPosition == -1 && _gameActions.Count != 0)
        {
            for (var i = _gameActions.Count - 1; i >= 0; i--)
            {
                if (!_gameActions[i].alwaysLast) break;
                insertPosition = i;
            }
        }
		if (insertPosition == -1 || _gameActions.Count == 0) 			
            _gameActions.Add(gameAction);			        
        else 			
            _gameActions.Insert(insertPosition, gameAction);
    }

    /// <summary>
    /// Returns true only when this call empties the queue. If the queue was already empty it
    /// returns false.
    /// </summary>
    public bool Update()
    {
        // Valid entries are removed, so the index stays put, and garbage counts entries still
        // invalid. Example: for [bad, good, bad], index 0 raises garbage to 1, the good entry is
        // removed leaving [bad, bad], index 1 raises garbage to 2, and the loop ends.
        var garbage = 0;
        while (_invalidKilledUnitsEvents.Count > 0 && garbage < _invalidKilledUnitsEvents.Count)
        {
            var killUnitsEvent = _invalidKilledUnitsEvents[garbage];

            if (KillUnitsLogic.IsEventValid(killUnitsEvent))
            {
                // isValidated true skips a second validation, and the logic runs as main logic.
                AddKillUnitsLogic(killUnitsEvent, true, true, false, -1, true);
                _invalidKilledUnitsEvents.Remove(killUnitsEvent);
            }
            else
            {
                garbage++;
            }
        }

        // Dead units are cleared before the handler and the queue run this frame.
        UpdateRemoveUnits();

        _gameEventsHandler.Update();

        if (_gameActions.Count == 0) return false;

        // An action whose Update returns false is finished and removed without advancing i, so the
        // next action runs in the same frame. A still-running parallel action lets the scan
        // continue; after it, non-parallel actions are skipped and only parallel ones update.
        // Example: [P1 running, N, P2] updates P1 and P2 and skips N. An alwaysLast entry after a
        // running parallel ends the scan.
        var i = 0;
        var paralellFound = false;
        var passableParallelFound = false;

		while (_gameActions.Count > 0 && i < _gameActions.Count) {
            var action = _gameActions[i];

            if (paralellFound && action.alwaysLast)
            {
                break;
            }

            if (passableParallelFound && !action.isParallel)
            {
                i++;
            }
            else if (!action.Update())
            {
				_gameActions.Remove(action);
			}
            else if (action.isParallel)
            {
                i++;
                paralellFound = true;
                passableParallelFound = true;
            }
            else
            {
                break;
			}
		}

        return _gameActions.Count <= 0;
    }

    public void Clear()
    {
        // Only the front logic gets its own Clear call before the whole list is emptied.
        GetLogic().Clear();
        _logics.Clear();
    }

    public void Stop()
    {
        // Only the front logic is stopped.
        GetLogic().Stop();
    }

    public GameEventsHandler GetGameEventsHandler()
    {
        return _gameEventsHandler;
    }

    public AbstractLogic GetLogic()
    {
        return HasLogic() ? _logics[0] : null;
    }

    public bool HasLogic()
    {
        return _logics.Count > 0;
    }

    public bool IsWorking()
    {
        return HasLogic() || HasGameActions();
    }

    public bool CanBeCanceled()
    {
        return HasLogic() && GetLogic().CanBeCanceled();
    }

    public bool CanBeStopped()
    {
        return HasLogic() && GetLogic().CanBeStopped();
    }
    
    public bool HasGameActions()
    {
        return _gameActions.Count > 0;
    }

    public bool HasLogicThatWaitingForUnitChangeDirectionEvent()
    {
        if (!HasLogic())
            return false;
        
        // The exact-type match skips subclasses of MoveLogic, and only the first match is checked.
        var moveLogic = _logics.Find(logic => logic.GetType().Equals(typeof(MoveLogic)));
        return moveLogic != null && ((MoveLogic)moveLogic).GetCurrentState() == MoveLogic.State.WaitingRotationEvent;
    }

    public void ForceEndLogicThatWaitingForUnitChangeDirectionEvent()
    {
        if (!HasLogic())
            return;

        var moveLogic = _logics.Find(logic => logic.GetType().Equals(typeof(MoveLogic)));
        if (moveLogic != null && ((MoveLogic)moveLogic).GetCurrentState() == MoveLogic.State.WaitingRotationEvent)
        {
            // A move logic is force-ended only while it waits for the rotation event.
            moveLogic.ForceEnd();
        }
    }

    public void SetCameraInputLock(AbstractLogic logic, bool lockInput)
	{
		// Lock requests save the current camera lock state only on the first lock, and later locks
		// are ignored until an unlock has been applied. Unlock requests are deferred to
		// UpdateLogics.
		if (logic == null)
		{
			Log.Error("Trying lock camera not from working logic, or logic is null");
			return;
		} 
        var cameraMovement = GameLogic.Instance().GetCameraMovement();

        // Without camera movement, both locking and unlocking requests are dropped here.
        if (cameraMovement == null || (_cameraInputLockWasSet && lockInput))
            return;
			
        if (lockInput)
        {
            _needUnlcokCameraInput = false;
            _cameraInputLockWasSet = true;
            _cameraInputLockPrevState = cameraMovement.IsInputLocked();
            SetCameraInputLock(lockInput);
        }
        else
        {
			_needUnlcokCameraInput = true;
        }
	}

    public void SetIsLoading(bool isLoading)
    {
        _gameEventsHandler.SetIsLoading(isLoading);
        // While loading, game event delays are ignored as well, so events apply immediately.
        _ignoreGameEventsDelay = isLoading;
    }

    public void PrepareAfterLoading()
    {
        _gameEventsHandler.PrepareAfterLoading();
    }

    public void PassBackCurrentGameAction()
    {
        // Marks the front action alwaysLast and bubbles it back past consecutive passable actions,
        // stopping at the first non-passable one. Example: [A, P1, P2, N] becomes [P1, P2, A, N].
        // With fewer than two actions nothing changes, not even the flag.
        if (_gameActions.Count <= 1)
            return;
        _gameActions[0].alwaysLast = true;
        for (var i = 0; i < _gameActions.Count - 1; i++)
        {
            if (_gameActions[i + 1].isPassable)
            {
                var tmp = _gameActions[i + 1];
                _gameActions[i + 1] = _gameActions[i];
                _gameActions[i] = tmp;
            }
            else
            {
                break;
            }
                
        }
    }

    public void OnServerResponse(SelroVan.Operations.AbstractResponse response)
    {
        if (!HasLogic())
            return;

        var code = response.code;
        if (code == SelroVan.Operations.OperationCodes.UseCard)
        {
            var useCardResponse = (SelroVan.Operations.UseCardResponse)response;
            // The card is read from the recorded slot before CardUsed applies the server's
            // actions, and its id is what SendUnitUseCard receives.
            var card = _unit.GetServerUnit().GetCard(_cardIndex);
            _unit.CardUsed(_cardIndex, useCardResponse.actions);
            // Triggered events are queued before the front logic sees the response.
            ParseTriggeredEvents(response.triggeredEvents);
            _unit.GetServerUnit().SendUnitUseCard(card.id, useCardResponse.actions);
        }

        if (code == SelroVan.Operations.OperationCodes.ChangeUnitDirection)
        {
            ParseTriggeredEvents(response.triggeredEvents);
        }

        // Every response code reaches the front logic after the handling above.
        GetLogic().OnServerResponse(response);
    }

    public void OnServerEvent(SelroVan.Events.AbstractEvent e)
    {
        if (HasLogic())
            GetLogic().OnServerEvent(e);
    }

    public void OnGameEvent(SelroVan.GameEvents.GameEvent e)
    {
        // Delayed events become parallel, passable call actions, so they don't block the queue and
        // PassBackCurrentGameAction can move the front past them.
        if (e.delay > 0 && !_ignoreGameEventsDelay)
        {
            var gameAction = new CallFuncGameAction(() => HandleGameEvent(e), e.delay);
            gameAction.isParallel = true;
            gameAction.SetPassable(true);

            AddGameAction(gameAction);
        }
        else
        {
            HandleGameEvent(e);
        }
    }

    public void OnEvent(GameLogic.Events eventId, object args)
    {
        switch (eventId)
        {
            case GameLogic.Events.Death:
                var unitId = (int) args;
                if (_diedUnitsEvents.ContainsKey(unitId))
                {
                    // The stored card use is replayed as non-main logic, so it gets no update
                    // action of its own.
                    var cardUsedEvent = _diedUnitsEvents[unitId];
                    _diedUnitsEvents.Remove(unitId);

                    const bool isMainLogic = false;
                    Add(cardUsedEvent, isMainLogic);
                }
                break;
            case GameLogic.Events.EndMove:
				break;
        }

        // Every logic gets the event, including one just added for a death.
        foreach (var logic in _logics)
        {
            logic.OnEvent(eventId, args);
        }
    }

    private void HandleGameEvent(GameEvent e)
    {
        // Local handling comes first, and every event is then also passed to _gameEventsHandler at
        // the end.
        switch (e.id)
        {
            case GameEventType.UnitDied:
                var unitId = ((GameUnitEvent)e).unit.id;
                var unit = GameLogic.Instance().FindUnit(unitId);
                if (unit != null)
                {
                    // Removal waits for UpdateRemoveUnits so that running logics keep their unit.
                    _unitsToRemove.Add(unit);
                }
                else
                {
                    Log.Error("GameLogic: Can't find unit with id " + unitId);
                }
                break;
            case GameEventType.SpawnUnits:
                var spawnUnitsEvent = new List<SelroVan.Events.SpawnEvent>();

                var spawnerQuestObjectId = ((GameQuestObjectEvent)e).questObjectId;
                var level = GameLogic.Instance().GetLevel();
                // The spawner is matched by quest object id, and pending spawn events are then
                // matched by spawner.id and moved out of the pending list.
                var spawner = level.spawners.Find(obj => obj.questObjectId == spawnerQuestObjectId);

                foreach (var spawnEvent in _spawnedUnits)
                {
                    if (spawnEvent.spawnerId == spawner.id)
                        spawnUnitsEvent.Add(spawnEvent);
                }

                foreach (var spawnEvent in spawnUnitsEvent)
                {
                    _spawnedUnits.Remove(spawnEvent);
                }

                if (spawnUnitsEvent.Count == 0)
                {
                    // With no pending spawn events, a spawner with no free cell is treated as
                    // having nothing to spawn; only a free cell causes the exception.
                    var emptyCellExist = spawner.cells.Exists(obj => !obj.isBusy);
                    if (emptyCellExist)
                    {
                        throw new Exception("GameEvent for Spawner " + spawnerQuestObjectId + " can't find spawned units");
                    }
                }
                else
                {
                    var spawnAction = new SpawnerSpawnUnitsGameAction(spawnUnitsEvent);
                    // A delayed spawn runs alongside the other actions instead of blocking them.
                    spawnAction.isParallel = e.delay > 0;
                    AddGameAction(spawnAction);
                }
                break;
            case GameEventType.SpawnedUnit:
                var spawnedUnitId = ((GameUnitSpawnEvent)e).unitId;
                // The matching SpawnedUnit triggered event must have been parsed earlier, or the
                // dictionary indexer throws.
                var spawnedUnitEvent = _spawnedUnitsEvents[spawnedUnitId];
                _spawnedUnitsEvents.Remove(spawnedUnitId);
                SendEventToGameLogic(spawnedUnitEvent);
                break;
            case GameEventType.GameMessage:
                // Consecutive GameMessage events are merged into a GameMessageGameAction that is
                // already the last entry of the queue.
                if (_gameActions.Count > 0 && _gameActions[_gameActions.Count - 1].GetType() == typeof (GameMessageGameAction))
                {
                    var messageGameAction = (GameMessageGameAction)_gameActions[_gameActions.Count - 1];
                    messageGameAction.AddMessage(e);
                }
                else
                {
                    var messageGameAction = new GameMessageGameAction(e);
                    AddGameAction(messageGameAction);
                }
                break;
            case GameEventType.GamePopupMessage:
            case GameEventType.GameCurrentWaveMessage:
                // Popup and wave messages always get their own action.
                var messageGameAction1 = new GameMessageGameAction(e);
                AddGameAction(messageGameAction1);
                break;
            case GameEventType.RewardCollected:
                var rewardId = ((GameRewardEvent)e).rewardId;
                GameLogic.Instance().gameUi.ShowRewardPopupMessage(rewardId);
                break;
            case GameEventType.ChallengeComplete:
                var id = ((GameRewardEvent)e).challengeId;
                var messageEvent = new GameRewardMessageEvent(-1, id);
                var messageGameAction2 = new GameMessageGameAction(messageEvent);
                // Position 0 makes the challenge message the front action, ahead of everything
                // already queued.
                AddGameAction(messageGameAction2, 0);
                break;
            case GameEventType.KillUnitsInTriggerZone:
            case GameEventType.KillUnitsWithQuestObjectId:
            case GameEventType.KillUnitsWithQuestObjectIdNoRevive:
            case GameEventType.KillUnitsInTriggerZoneNoRevive:
            case GameEventType.KillUnitsInTriggerZoneInstantly:
            case GameEventType.KillUnitsWithQuestObjectIdInstantly:
                ProcessKillUnitsGameEvent(e);
                break;
            case GameEventType.DamageUnitsWithQuestObjectId:
                ProcessDamageUnitsWithQuestObjectId((GameQuestObjectEvent) e);
                break;
            case GameEventType.DamageUnitsInTriggerZone:
                ProcessDamageUnitsInTriggerZone((GameQuestObjectEvent) e);
                break;
            case SelroVan.GameEvents.GameEventType.MissionWon:
            case SelroVan.GameEvents.GameEventType.MissionLose:
                foreach (AbstractLogic logic in _logics)
                {
                    if (logic != null)
                    {
                        logic.SetReceivedGameEndedEvent(true);
                    }
                }
                break;
        }

        _gameEventsHandler.OnGameEvent(e);
    }

    /// <summary>
    /// Nothing is removed while any logic is still running, and an empty logic list lets removal
    /// proceed. Units still playing death and still active stay queued.
    /// </summary>
    private void UpdateRemoveUnits()
    {
        foreach (var logic in _logics)
        {
            if (!logic.IsEnd()) return;
        }

        for (var i = 0; i < _unitsToRemove.Count; ++i)
        {
            var unit = _unitsToRemove[i];
            if (unit.IsAfterDeath() || !unit.gameObject.activeSelf)
            {
                _unitsToRemove.RemoveAt(i);
                GameLogic.Instance().RemoveUnit(unit);
                // Steps back to recheck the entry that shifted into this index.
                i--;
            }
        }
    }

    private AbstractLogic CreateLogic(CardData card, int action)
    {
        // Checks run in priority order. A jump card always gives MoveLogic; a move action or move
        // card does so only if it can be used as a move. UseFov always gives EquipOrReloadLogic.
        // Any other pairing throws, for example Reload on a non-equip card that is not
        // move-usable.
        if (((action == (int) PlayerActions.Move || card.IsMove()) && card.CanBeUsedAsMove()) || card.IsJump())
        {
            return new MoveLogic(card.IsJump(), card.IsTeleport());
        }

        if (action == (int) PlayerActions.Use)
        {
            if (card.IsUse() || card.IsActiveEquip())
            {
                return new UseCardLogic();
            }
        }

        if (action == (int)PlayerActions.Reload && card.IsEquip())
        {
            return new EquipOrReloadLogic();
        }

        if (action == (int)PlayerActions.UseFov)
        {
            return new EquipOrReloadLogic();
        }
        throw new Exception("Can't create logic");
    }

    private void ParseTriggeredEvents(SelroVan.Events.AbstractGameEvent[] triggeredEvents)
    {
        // A null array is ignored.
        if (triggeredEvents == null)
            return;
        
        foreach (var e in triggeredEvents)
        {
            switch (e.id)
            {
                case SelroVan.Events.EventId.CardUsed:
                    var cardUsedEvent = (SelroVan.Events.CardUsedEvent)e;
                    // Nested card uses are queued as calls, so they replay in order when reached.
                    AddGameAction(new CallFuncGameAction(() => Add(cardUsedEvent, true, true)));
                    break;
                case SelroVan.Events.EventId.UnitDied:
                    var unitDiedEvent = (SelroVan.Events.UnitDiedEvent) e;
                    var unitId = unitDiedEvent.cardUsedEvent.unitId;
                    _diedUnitsEvents[unitId] = unitDiedEvent.cardUsedEvent;
                    break;
                case SelroVan.Events.EventId.SpawnedUnit:
                    var spawnedUnitEvent = (SelroVan.Events.SpawnedUnitEvent)e;
                    _spawnedUnitsEvents[spawnedUnitEvent.unitId] = spawnedUnitEvent;
                    break;
                case SelroVan.Events.EventId.Spawn:
                    var level = GameLogic.Instance().GetLevel();
                    // The spawner is taken by list index with spawnerId, unlike HandleGameEvent,
                    // which compares spawner.id.
                    var spawner = level.spawners[((SelroVan.Events.SpawnEvent)e).spawnerId];
                    var spawnerScene = GameLogic.Instance().FindSpawner(spawner.questObjectId);
                    // The event is forwarded at once only when no logic runs, the mission is not
                    // starting and the spawner spawns on start. Otherwise it waits for a
                    // SpawnUnits game event.
                    if (!HasLogic() && !GameLogic.Instance().IsMissionStarting() && spawnerScene.spawnOnStart)
                    {
                        SendEventToGameLogic(e);
                    }
                    else
                    {
                        _spawnedUnits.Add((SelroVan.Events.SpawnEvent)e);
                    }
                    break;
                case SelroVan.Events.EventId.OverwatchUsed:
                    var overwatchUsedEvent = ((SelroVan.Events.OverwatchUsedEvent) e);
                    var cardUsedEvent1 = overwatchUsedEvent.cardUsedEvent;

                    // The overwatch popup is queued ahead of the replayed card use, so it shows
                    // first.
                    AddGameAction(new CallFuncGameAction(() =>
                    {
                        if (GameLogic.Instance().gameUi != null)
                        {
                            GameLogic.Instance().gameUi.ShowPopupOverwatchFx(null);
                        }
                    }));

                    AddGameAction(new CallFuncGameAction(() => Add(cardUsedEvent1, true, true)));

                    var unit = GameLogic.Instance().FindUnit(cardUsedEvent1.unitId);
                    // Ammo is set at parse time, before the queued replay runs.
                    unit.GetEquipment()[overwatchUsedEvent.equipSlotIndex].ammoCapacity = overwatchUsedEvent.currentAmmoCapacity;
                    break;
                case SelroVan.Events.EventId.KillUnits:
                    var killUnitsEvent = (SelroVan.Events.KillUnitsEvent) e;
                    // Kill events tied to a game event wait for it; the others are queued as kill
                    // logic.
                    if (killUnitsEvent.forGameEvent)
                        _killedUnitsEvents.Add(killUnitsEvent);
                    else
                        AddGameAction(new CallFuncGameAction(() => AddKillUnitsLogic(killUnitsEvent, true)));

                    break;
                default:
                    UnityEngine.Debug.LogWarning("Sending forced triggered event: " + e.id);
                    // Unknown ids are forwarded with force true.
                    SendEventToGameLogic(e, true);
                    break;
            }
        }
    }

    private void SendEventToGameLogic(SelroVan.Events.AbstractEvent e, bool force = false)
    {
        GameLogic.Instance().OnServerEvent(e, force);
    }
    
    private bool UpdateLogics()
    {
        // Returning false makes Update drop the wrapping action.
        if (!HasLogic())
            return false;

        // Update logics
        foreach (var logic in _logics)
        {
            logic.Update();
        }

        // While units await removal, the action stays alive and ended logics stay in place, so
        // UpdateRemoveUnits can see every logic ended and remove the units first.
        if (_unitsToRemove.Count > 0)
            return true;

        for (var i = 0; i < _logics.Count; i++)
        {
            var logic = _logics[i];
            if (logic.IsEnd())
            {
                logic.Clear();
                _logics.RemoveAt(i);
                i--;
            }
        }

        // The deferred unlock restores the state saved at the first lock and resets the lock
        // bookkeeping.
        if (_needUnlcokCameraInput)
        {
            _cameraInputLockWasSet = false;
            _needUnlcokCameraInput = false;
            SetCameraInputLock(_cameraInputLockPrevState || false);
            _cameraInputLockPrevState = false;
        }

        // Several UpdateFuncGameAction entries may exist, and each keeps updating the shared list
        // while any logic remains.
        return _logics.Count != 0;
    }

    private void AddKillUnitsLogic(SelroVan.Events.KillUnitsEvent killUnitEvent, bool callFromAction, bool isMainLogic = true, bool needRestoreCameraPosition = false, int weaponId = -1, bool isValidated = false)
    {
        // Every caller here passes true.
        if (!callFromAction)
            throw new Exception("You should call Add(KillUnitEvent) only from gameAction");

        if (isValidated || KillUnitsLogic.IsEventValid(killUnitEvent))
        {
            var killUnitsLogic = new KillUnitsLogic();
            killUnitsLogic.Prepare(killUnitEvent, isMainLogic);
            killUnitsLogic.SetDamageWeaponId(weaponId);
            killUnitsLogic.needRestoreCameraPosition = needRestoreCameraPosition;

            _logics.Add(killUnitsLogic);

            // Inserted at index 1, right after the front action. It is parallel when not main
            // logic, so it doesn't block.
            var gameAction = new UpdateFuncGameAction(UpdateLogics);
            gameAction.isParallel = !isMainLogic;
            AddGameAction(gameAction, 1);
        }
        else
        {
            // Invalid events wait in _invalidKilledUnitsEvents until Update finds them valid.
            _invalidKilledUnitsEvents.Add(killUnitEvent);
        }
    }

    private void ProcessKillUnitsGameEvent(GameEvent e)
    {
        // Each kill game event takes the oldest pending forGameEvent kill. If none is pending, the
        // game event does nothing here.
        if (_killedUnitsEvents.Count == 0)
            return;
        
        var killUnitsEvent = _killedUnitsEvents[0];
        _killedUnitsEvents.RemoveAt(0);

        // NoRevive and Instantly variants stop the main hero from reviving if any listed unit is
        // the main hero.
        if (e.id == GameEventType.KillUnitsInTriggerZoneNoRevive || e.id == GameEventType.KillUnitsInTriggerZoneInstantly ||
            e.id == GameEventType.KillUnitsWithQuestObjectIdNoRevive || e.id == GameEventType.KillUnitsWithQuestObjectIdInstantly)
        {
            foreach (var unitsId in killUnitsEvent.unitIds)
            {
                var unit = GameLogic.Instance().FindUnit(unitsId);
                if (unit.IsMainHero())
                {
                    GameLogic.Instance().SetMainHeroCanRevive(false);
                    break;
                }
            }
        }

        // Instantly variants kill each unit on its server unit and hide it at once, with no logic
        // or queue.
        if (e.id == GameEventType.KillUnitsInTriggerZoneInstantly || e.id == GameEventType.KillUnitsWithQuestObjectIdInstantly)
        {
            foreach (var unitsId in killUnitsEvent.unitIds)
            {
                var unit = GameLogic.Instance().FindUnit(unitsId);
                var serverUnit = unit.GetServerUnit();
                serverUnit.Kill(serverUnit);
                unit.gameObject.SetActive(false);
            }
            return;
        }
        bool hasDelay = e.delay > 0;
        var killUnitsGameEvent = (GameQuestObjectEvent)e;
        // A delayed kill becomes parallel non-main logic. The event value is passed as the weapon
        // id, and the camera position is restored afterwards.
        var gameAction = new CallFuncGameAction(() => AddKillUnitsLogic(killUnitsEvent, true, !hasDelay, true, killUnitsGameEvent.value));
        gameAction.isParallel = hasDelay;
        AddGameAction(gameAction);
    }

    private void ProcessDamageUnitsWithQuestObjectId(GameQuestObjectEvent e)
    {
        // Matching happens when the action runs, not when the event arrives, and dead units are
        // skipped.
        var callFuncAction = new CallFuncGameAction(() =>
        {
            var level = GameLogic.Instance().GetLevel();
            foreach (var unit in level.units.Where(u => u.questObjectId == e.questObjectId && !u.IsDead()))
            {
                unit.Damage(e.value, null, null);
            }
        });

        // Passable and parallel, so it neither blocks the queue nor stops
        // PassBackCurrentGameAction.
        callFuncAction.SetPassable(true);
        callFuncAction.isParallel = true;

        AddGameAction(callFuncAction);
    }

    private void ProcessDamageUnitsInTriggerZone(GameQuestObjectEvent e)
    {
        // The zone and its units are resolved when the action runs.
        var callFuncAction = new CallFuncGameAction(() =>
        {
            var level = GameLogic.Instance().GetLevel();
            var zone = level.triggerZones.Find(zone1 => zone1.questObjectId == e.questObjectId);
            var units = zone.GetUnitsInZone();
            foreach (var unit in units)
            {
                unit.Damage(e.value, null, null);
            }
        });

        callFuncAction.SetPassable(true);
        callFuncAction.isParallel = true;

        AddGameAction(callFuncAction);
    }

    /// <summary>
    /// Applies the lock directly, without the bookkeeping of the public overload.
    /// </summary>
    private void SetCameraInputLock(bool lockInput)
    {
        var cameraMovement = GameLogic.Instance().GetCameraMovement();
        if (cameraMovement == null)
            return;
        cameraMovement.SetLockInput(lockInput);
    }
}
