/*
 * Base class for card-driven unit logic. Prepare binds a unit, card and slot index and registers
 * the instance as the unit's current logic, while subclasses supply the per-frame Update and the
 * handlers for game events, server responses and server events. Shared helpers record used cards
 * in the game UI, toggle unit stat display, lock camera input through the LogicProcessor, and move
 * the camera away and then back to the position captured at Prepare. IsEnd reports completion,
 * which ForceEnd can set early, and Clear undoes the used-card list and the unit binding.
 */
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.Operations;

public abstract class AbstractLogic
{
    protected Unit _unit;
    protected CardData _card;
    protected int _cardIndex;
    /// <summary>
    /// When true, SetUnitsStatsVisible does nothing unless it is called with force.
    /// </summary>
    protected bool _prepareFromServerEvent;

    /// <summary>
    /// Prepare sets this from whether the unit or card is null, so a logic missing either reports
    /// IsEnd at once; ForceEnd sets it true.
    /// </summary>
    protected bool _isEnd = false;
    /// <summary>
    /// Records whether AddUsedCard put anything in the game UI, so Clear only empties a used-card
    /// list that this logic filled.
    /// </summary>
    private bool _usedCardsAdded = false;

    protected bool _isMainLogic = false;

    protected CameraMovement _cameraMovement;

    protected bool _receivedGameEndedEvent = false;

    /// <summary>
    /// Camera root position captured at Prepare and restored by RevertCameraToStartPosition.
    /// </summary>
    private Vector3 _startCameraPosition;
    private bool _cameraGoToPosition = false;
    private bool _cameraLockPrevState = false;

    public virtual void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
    {
        // Detach the previously bound unit first, so it does not keep pointing at this logic after
        // rebinding.
        if (_unit != null)
            _unit.SetCurrentLogic(null);

        _unit = unit;
        _card = card;
        _cardIndex = cardIndex;
        _isMainLogic = isMainLogic;

        _cameraMovement = SingletonOneScene<GameLogic>.Instance().GetCameraMovement();
        if (_cameraMovement != null)
        {
            _startCameraPosition = _cameraMovement.rootTransform.transform.position;
        }

        _isEnd = _unit == null || _card == null;

        if (_unit != null)
            _unit.SetCurrentLogic(this);
    }

    public virtual void SetSlotIndex(int slotIndex, bool reaload)
    {

    }

    public abstract void Prepare(CardUsedEvent e, bool isMainLogic);

    public abstract void Update();

    public abstract void OnEvent(GameLogic.Events eventId, object args);

    public abstract bool CanBeCanceled();

    public abstract bool CanBeStopped();

    public abstract void OnServerResponse(AbstractResponse response);

    public abstract void OnServerEvent(AbstractEvent e);

    public virtual void Clear()
    {
        if (_usedCardsAdded)
        {
            SingletonOneScene<GameLogic>.Instance().gameUi.ClearUsedCards();
            _usedCardsAdded = false;
        }

        _receivedGameEndedEvent = false;

        if (_unit != null)
            _unit.SetCurrentLogic(null);       
    }

    public virtual void Stop()
    {
        
    }

    public bool IsEnd()
    {
        return _isEnd;
    }

    public void ForceEnd()
    {
        _isEnd = true;
    }

    public bool IsMainLogic()
    {
        return _isMainLogic;
    }

    public CardData GetCard()
    {
        return _card;
    }

    public void SetReceivedGameEndedEvent(bool received)
    {
        _receivedGameEndedEvent = received;
    }

    protected void AddUsedCard(CardData card, bool isTriggered, bool isEnemyCard, bool startAnimation = false)
    {
        if (card != null && SingletonOneScene<GameLogic>.Instance().gameUi != null)
        {
            SingletonOneScene<GameLogic>.Instance().gameUi.AddUsedCard(card, isTriggered, isEnemyCard);
            _usedCardsAdded = true;
            if (startAnimation)
            {
                SingletonOneScene<GameLogic>.Instance().gameUi.StartUsedCardsAnimation(false);
            }
        }
    }

    protected void SetUnitsStatsVisible(bool visible, bool force = false)
    {
        if (!_prepareFromServerEvent || force)
        {
            SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(visible);
        }
    }

    protected void MoveCameraToPosition(Vector3 position)
    {
        if (_cameraMovement != null)
        {
            _cameraMovement.MoveTo(position, false, true);
            _cameraGoToPosition = true;
        }
    }

    /// <summary>
    /// Polls the camera while a move started by MoveCameraToPosition runs. Once IsMove reports
    /// false, the flag latches false until the next move, so this returns false when there is no
    /// camera or no move was requested.
    /// </summary>
    protected bool IsCameraMoveToPosition()
    {
        if (_cameraMovement != null && _cameraGoToPosition)
        {
            _cameraGoToPosition = _cameraMovement.IsMove();
        }

        return _cameraGoToPosition;
    }

    protected void RevertCameraToStartPosition()
    {
        if (_cameraMovement != null)
        {
            _cameraMovement.MoveTo(_startCameraPosition, false, true);
        }
    }

    protected void SetLockInput(bool val)
    {
        LogicProcessor procesor = SingletonOneScene<GameLogic>.Instance().GetLogicProcessor();

        if (procesor != null)
        {
            // Passes this instance as the lock owner; without a LogicProcessor the call does
            // nothing.
            procesor.SetCameraInputLock(this, val);
        }
    }
}
