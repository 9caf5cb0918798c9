/*
 * Receives game events and applies them to the scene's quest objects and units. Activation,
 * deactivation and action-effect events are handled as they arrive. Every other event is queued,
 * and Update releases the queue only when the mission is not starting, the camera is still, no
 * game message is showing and the logic processor is idle. Quest objects are collected once in the
 * constructor, so only objects present in the scene then are ever matched. SetIsLoading switches
 * both loading flags together, which changes how activations behave while loading.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameEvents;

public class GameEventsHandler : IGameEventsListener {
    private GameLogic _gameLogic;
    private List<QuestObjects.QuestObject> _questObjects;
    /// <summary>
    /// Events waiting for Update, oldest first; only OnGameEvent adds to it.
    /// </summary>
    private List<GameEvent> _delayedGameEvents;
    // setting it true not to activate visual events (camera tracks, cinematic, etc...) while loading the game
    private bool _ignoreSpecialActivations = false;
    // setting it true to pass this fact to the game events (due to WP-7739)
    private bool _isLoading = false;

    public GameEventsHandler(GameLogic gameLogic) {
        _gameLogic = gameLogic;
        // collecting quest objects
        _questObjects = new List<QuestObjects.QuestObject>();
        // Snapshot of the quest objects found in the scene when the handler is built.
        QuestObjects.QuestObject[] questObjs = (QuestObjects.QuestObject[])GameObject.FindObjectsOfType(typeof(QuestObjects.QuestObject));
        _questObjects.AddRange(questObjs);

        _delayedGameEvents = new List<GameEvent>();
    }

    public void SetIsLoading(bool isLoading) {
        _ignoreSpecialActivations = isLoading;
        _isLoading = isLoading;
    }

    public List<QuestObjects.QuestObject> GetQuestObjects() {
        return _questObjects;
    }

    public void Update() {
        if (_gameLogic == null)
            return;

        if (_gameLogic.IsMissionStarting())
            return;

        CameraMovement cameraMovement = _gameLogic.GetCameraMovement();
        if (cameraMovement != null &&
            cameraMovement.IsMove())
            return;

        if (_gameLogic.gameUi != null &&
            _gameLogic.gameUi.IsShowsGameMessage())
            return;

        if (_gameLogic.LogicProcessorIsWorking())
            return;
        
        // Handles the head event, then removes it. The loop continues only while the event just
        // handled and the next one are both GameMessage. So a run of messages is released in one
        // call, and any other event is released one per call. Example: the queue [message,
        // message, other] handles both messages now and other on a later call.
        while (_delayedGameEvents.Count > 0)
        {
            GameEvent evt = _delayedGameEvents[0];
            HandleGameEvent(evt);
            _delayedGameEvents.RemoveAt(0);

            if (evt.id != GameEventType.GameMessage ||
                (_delayedGameEvents.Count > 0 &&
                _delayedGameEvents[0].id != GameEventType.GameMessage))
                break;
        }
    }

    // Is any quest object require activation while it is loading (like visual events)
    public void PrepareAfterLoading()
    {
        // We need that objects to be initialized because of subscriptions
        foreach (var questObject in _questObjects)
        {
            // some situations need of activating some object while it is loading
            if (NeedActivationAfterLoading(questObject))
            {
                // isLoading is set around the call so the object knows it is activated as part of
                // loading, then cleared again.
                questObject.isLoading = true;
                questObject.ActivateQuestObject(true);
                questObject.isLoading = false;
            }
        }
    }

    public bool IsFirstEventHidesUI()
    {
        // Looks only at the head of the queue; the result is true only when that event activates a
        // camera track whose hideUI is set.
        if (_delayedGameEvents.Count == 0) return false;

        bool result = false;
        var evt = _delayedGameEvents[0];
        if (evt.id == GameEventType.ActivateQuestObject)
        {
            var questObj = FindQuestObject((GameQuestObjectEvent)evt);
            var track = questObj as QuestObjects.Visual.PlayCameraTrack;
            if (track != null)
                result = track.hideUI;
        }

        return result;
    }

    public void OnGameEvent(GameEvent e)
    {
        switch (e.id)
        {
            // These three are handled immediately, even while the conditions checked in Update
            // would hold the queue back.
            case GameEventType.ActivateQuestObject:
            case GameEventType.DeactivateQuestObject:
            case GameEventType.PlayActionEffectOnUnit:
                HandleGameEvent(e);
                break;
            default:
                _delayedGameEvents.Add(e);
                break;
        }
    }

    private bool IsStaticObject(QuestObjects.QuestObject o)
    {
        // Camera tracks count as static, which makes their activation suppressed during loading.
        return o.GetType() == typeof(QuestObjects.Visual.PlayCameraTrack);
    }

    private bool NeedActivationAfterLoading(QuestObjects.QuestObject o)
    {
        return o.GetType() == typeof(QuestObjects.Visual.LavaQuestObject);
    }

    private void HandleGameEvent(GameEvent e)
    {
        switch (e.id)
        {
            case GameEventType.ActivateQuestObject:
            case GameEventType.DeactivateQuestObject:
                {
                    bool needActivate = (e.id == GameEventType.ActivateQuestObject);
                    int questObjectId = ((GameQuestObjectEvent)e).questObjectId;

                    // More than one quest object may share an id, so every match is processed.
                    foreach (var questObject in _questObjects)
                    {
                        if (questObject.questObjectId != questObjectId)
                            continue;

                        // During loading, a camera-track activation is suppressed. The break also
                        // ends the search, so any later objects with the same id are skipped as
                        // well.
                        if (needActivate && _ignoreSpecialActivations && IsStaticObject(questObject))
                            break;

                        // Passes the current loading state to the object before it activates or
                        // deactivates.
                        questObject.isLoading = _isLoading;
                        questObject.ActivateQuestObject(needActivate);
                    }
                }
                break;
            case GameEventType.PlayActionEffectOnUnit:
                OnPlayActionEffectOnUnit((PlayActionEffectOnUnitEvent)e);
                break;
        }
    }

    private QuestObjects.QuestObject FindQuestObject(GameQuestObjectEvent e)
    {
        return _questObjects.Find((obj) => obj.questObjectId == e.questObjectId);
    }

    private void OnPlayActionEffectOnUnit(PlayActionEffectOnUnitEvent e)
    {
        Unit u = _gameLogic.FindUnit(e.unit.id);
        if (u != null && e.action != null)
        {
            // A positive effect id plays that specific effect; zero or less falls back to the
            // default effect for the action type. The unit's HUD, if it has one, then refreshes
            // its effects.
            int effId = e.action.GetEffectId();
            if (effId > 0)
                EffectsManager.Instance().PlayEffectOnObject(effId, u.gameObject);
            else
                EffectsManager.Instance().PlayDefaultActionEffectOnObject(e.action.actionType, u.gameObject);

            if (u.GetHUD() != null)
                u.GetHUD().UpdateEffects();
        }
        else
            Debug.LogWarning("GameLogic: Wrong params in PlayActionEffectOnUnit");
    }
}
