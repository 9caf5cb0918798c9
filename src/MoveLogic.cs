/*
 * Drives one unit's move or jump card through a state machine that Update advances each frame. It
 * starts either from local play (Prepare with a unit and card) or from a server CardUsed event.
 * Locally, a chosen cell yields a path capped by the card's move points, a UseCard request is
 * sent, and the response starts a spline walk or a straight-line jump. Cell visits on the way may
 * interrupt the move. Afterwards it waits for animation and camera, raises EndMove, then picks or
 * receives a facing, and server confirmations let that rotation finish and end the logic.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan;
using static SelroVan.ServerUnit;
using SelroVan.PathFind;
using SelroVan.GameData;
using SelroVan.Events;
using SelroVan.Operations;
using IF;

public class MoveLogic : AbstractLogic
{
    public enum State
    {
        SelectCell,             // selecting a cell to move
        WaitingMoveConfirm,     // waiting for server confirmation of move request
        Move,                   // unit walking over cells
        WaitingJump,            // waiting for jump animation to start
        Jump,                   // jumping to destination cell
        WaitingAnimationFinish, // waiting for move/jump animation to end
        WaitingCameraTrackFinish,   // waiting for camera to stop tracking the unit
        SelectDirection,            // selecting unit direction
        RotateToDirection,          // rotation in progress
        WaitingRotationConfirm,     // waiting for rotation event confirmation from server
        WaitingRotationEvent,       // waiting for direction change event from server
    }

    private Transform _transform;
    private Cell _startCell;
    private Cell _endCell;
    private Cell _rotateCell;
    private Direction _rotateDirection;

    private CellPath _path;
    private List<Cell> _waypoints;
    private SimpleSpline _spline;

    private CellMap _map;
    private Vector3 _direction;
    private Vector3 _destination;
    private Cell _destinationCell;
    /// <summary>
    /// Straight-line distance left to the current waypoint or jump destination; dropping below zero
    /// marks arrival.
    /// </summary>
    private float _distance;
    private float _splineMoveSpeed;
    /// <summary>
    /// Distance travelled along the spline, advanced at _splineMoveSpeed and divided by the
    /// spline's total length to get the interpolation fraction.
    /// </summary>
    private float _passedSplineDistance;

    /// <summary>
    /// Index of the next waypoint to head for; BuildPath sets it to 1, so the walk never heads to
    /// the first entry.
    /// </summary>
    private int _currentIndex;
    /// <summary>
    /// Move or jump range from the card; it is passed to the path finder and also caps the waypoint
    /// list.
    /// </summary>
    private int _movePoints;

    private SelectLogic _select;

    private bool _isJump;
    private bool _isTeleport;

    /// <summary>
    /// _rotationConfirmed lets the final rotation end the logic. _rotationReceived records that the
    /// server's direction event arrived before the logic was ready to rotate.
    /// </summary>
    private bool _rotationConfirmed;
    private bool _rotationReceived;

    private bool _isInterrupted; // is logic handle interrupted (unit attack, end step, dammage etc...)

    public float moveSpeed = 3.0f;

    private State _state;

    /// <summary>
    /// When set, cell selection only adopts this cell as the move destination.
    /// </summary>
    private Cell _fixedMoveCell;
    /// <summary>
    /// Although typed as a Cell, it holds the only facing target accepted during direction
    /// selection, compared by i and j; null accepts any target.
    /// </summary>
    private Cell _fixedDirection;

    /// <summary>
    /// Set when the confirmed destination is the unit's own cell. Then no move request is sent, the
    /// facing is submitted with UseCardAsMove, and its UseCard response counts as rotation
    /// confirmation.
    /// </summary>
    private bool _didntMoved;
    /// <summary>
    /// Set when a triggered overwatch reports the unit will die; the logic then ends after the move
    /// without choosing a direction.
    /// </summary>
    private bool _killedByOverwatch;

    public MoveLogic(bool isJump = false, bool isTeleport = false)
    {
        _isJump = isJump;
        _isTeleport = isTeleport;
        _spline = new SimpleSpline ();
        // Tangents are not recalculated on each point added; SetupSpline calls RecalcTangents
        // itself after adding every point.
        _spline.autoCalc = false;

        _state = State.SelectCell;

        _isEnd = false;
    }

    /// <summary>
    /// Ends at once when already ended or when no map exists. Otherwise it records the start cell
    /// and range and creates a cell selector showing the reachable cells. For jumps, weapon use
    /// starts here and is ended in Clear.
    /// </summary>
    public override void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
    {
        base.Prepare(unit, card, cardIndex, isMainLogic);
        _map = SingletonOneScene<GameLogic>.Instance().Map();
        if (IsEnd() || _map == null)
        {
            EndMove();
            return;
        }

        _transform = unit.GetTransform();
        _endCell = null;
        _startCell = _unit.cell;

        _movePoints = _card.GetMovePointsOrJumpRange(_unit.GetServerUnit());

        _currentIndex = 0;
        _destination = Vector3.zero;
        _direction = Vector3.zero;

        _select = SelectLogicFactory.Create(CardData.SelectionType.Cell);
        _select.Init(unit);
        _select.PrepareCellMaterials(Cell.Materials.MoveNormal, Cell.Materials.MoveSelected, Cell.Materials.MoveNormal, Cell.Materials.None);
        _select.SetShowExtendedRange(true);
        _select.PrepareShowRange(card, 0, _movePoints, false, _isJump, false, !_isTeleport);

        if (_isJump)
        {
            _unit.UseWeapon(_card);
        }

        _isEnd = false;
    }

    /// <summary>
    /// Replays a move from a server event; the unit, card and map must all resolve, or nothing
    /// happens. With _prepareFromServerEvent set, no requests are sent later, and the path goes
    /// straight to the event's target with the walk starting immediately. A target equal to the
    /// unit's cell skips the walk and only moves the camera.
    /// </summary>
    public override void Prepare(CardUsedEvent e, bool isMainLogic)
    {
        switch (e.id)
        {
            case EventId.CardUsed:
                Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(e.unitId);
                CardData card = CardsDB.Get(e.cardId);
                CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
                if (unit != null && card != null && map != null)
                {
                    _prepareFromServerEvent = true;
                    Prepare(unit, card, -1, isMainLogic);
                    _unit.SetHighlightVisible(false);
                    SetUnitsStatsVisible(false);

                    CheckOverwatchKill(e.triggeredEvents);

                    _endCell = map.GetCell(e.targetI, e.targetJ);
                    if (_endCell == unit.cell)
                    {
                        EndMove();
                        MoveCameraToPosition(unit.GetTransform().position);
                    }
                    else
                    {
                        BuildPath();
                        StartMove();
                    }
                    
                    AddUsedCard(card, false, !SingletonOneScene<GameLogic>.Instance().IsOurTeam(unit.team), true);
                }
                break;

            default:
                Debug.LogError("Wrong server event id for prepare : " + e.id);
                break;
        }
    }

    /// <summary>
    /// Removes path and range highlights, and restores the unit highlight and stats that were
    /// hidden during the move.
    /// </summary>
    public override void Clear()
    {
        base.Clear();
        SetWaypointsMaterial(Cell.Materials.None);

        if (_select != null)
            _select.Clear();

        if (_isJump)
        {
            _unit.EndUseWeapon();
        }

        _unit.SetHighlightVisible(true);
        SetUnitsStatsVisible(true);

        _killedByOverwatch = false;
    }

    /// <summary>
    /// Acts only while the selector is a direction selector. It stops the selector and, if the
    /// selector's current target passes the same fixed-direction check as UpdateSelectDirection,
    /// applies that facing.
    /// </summary>
    public override void Stop()
    {
        if ( _select != null && _select is DirectionSelectLogic )
        {
            DirectionSelectLogic dirSelectLogic = _select as DirectionSelectLogic;
            dirSelectLogic.EmergencyStop();
            _rotateCell = _select.GetTarget();
            if (_rotateCell != null && _fixedDirection == null || (_rotateCell != null && _rotateCell.i == _fixedDirection.i && _rotateCell.j == _fixedDirection.j))
            {
                _rotateDirection = GameUtils.GetDirection(_unit.cell.data, _rotateCell.data);
                StartRotateToDirection();
            }
        }
    }

    public override void Update()
    {
        // Nothing runs after the logic has ended or while the camera is still travelling.
        // WaitingMoveConfirm and WaitingJump advance only through OnServerResponse and OnEvent.
        if (IsEnd())
            return;

        if (IsCameraMoveToPosition())
            return;
        
        switch(_state)
        {
            case State.SelectCell:
                UpdateSelectCell();
                break;
            case State.WaitingMoveConfirm:
                break;
            case State.WaitingRotationConfirm:
                UpdateWaitingForRotationConfirm();
                break;
            case State.Move:
                UpdateMove();
                break;
            case State.WaitingJump:
                break;
            case State.Jump:
                UpdateJump();
                break;
            case State.WaitingAnimationFinish:
                UpdateWaitingAnimationFinish();
                break;
            case State.WaitingCameraTrackFinish:
                UpdateWaitingCameraTrackFinish();
                break;
            case State.SelectDirection:
                UpdateSelectDirection();
                break;
            case State.RotateToDirection:
                UpdateRotateToDirection();
                break;
            case State.WaitingRotationEvent:
                UpdateWaitingRotationEvent();
                break;
        }
    }

    private void UpdateWaitingRotationEvent()
    {
    }

    private void UpdateWaitingForRotationConfirm()
    {
        if (_rotationConfirmed)
        {
            RotationEnded();
        }
    }

    public State GetCurrentState()
    {
        return _state;
    }

    public void SetFixedMoveCellAndDirection(Cell fixedMoveCell, Cell fixedDirection)
    {
        _fixedMoveCell = fixedMoveCell;
        _fixedDirection = fixedDirection;
        // Clearing the waypoints makes IsPathBuilded false until BuildPath runs again.
        if(_waypoints != null)
            _waypoints.Clear();
    }

    public bool IsPathBuilded()
    {
        if (_waypoints == null || _waypoints.Count == 0)
            return false;
        return true;
    }

    private void VisitTriggers(Cell currentCell, bool isLastStep = false)
    {
        SingletonOneScene<GameLogic>.Instance().VisitTriggers(_unit.GetServerUnit(), currentCell.data, isLastStep);
    }

    private bool VisitCell(Cell currentCell, bool isLastStep)
    {
        return SingletonOneScene<GameLogic>.Instance().VisitCell(_unit.GetServerUnit(), currentCell.data, isLastStep);
    }

    public override void OnEvent(GameLogic.Events eventId, object args)
    {
        switch (eventId)
        {
            // A Jump game event moves WaitingJump on to Jump, so the straight-line flight begins
            // only once it arrives.
            case GameLogic.Events.Jump:
                _state = State.Jump;
                break;
        }
    }

    public override bool CanBeCanceled()
    { 
        return _state == State.SelectCell; 
    }
    public override bool CanBeStopped() { return _state == State.SelectDirection; }

    /// <summary>
    /// Pins the end cell to where the unit actually stands, which after an interruption may be
    /// short of the chosen destination.
    /// </summary>
    public void EndMove()
    {
        _endCell = _unit.cell;
        _state = State.WaitingAnimationFinish;
    }

    public DirectionSelectLogic GetDirectionSelectLogic()
    {
        return _state == State.SelectDirection ? (DirectionSelectLogic)_select : null;
    }

    /// <summary>
    /// A direction-change response, or a UseCard response after a stay-in-place UseCardAsMove,
    /// confirms the rotation. Any other UseCard response is the move confirmation: it starts the
    /// walk if one is awaited, and its triggered events are scanned for a lethal overwatch.
    /// </summary>
    public override void OnServerResponse(AbstractResponse response)
    {
        if (response.code == OperationCodes.ChangeUnitDirection || (response.code == OperationCodes.UseCard && _didntMoved))
        {
            if (_prepareFromServerEvent)
            {
                StartRotateToDirection();
            }
            else
            {
                _rotationConfirmed = true;
            }
        }
        else if (response.code == OperationCodes.UseCard)
        {
            if (_state == State.WaitingMoveConfirm)
            {
                StartMove();
            }
            CheckOverwatchKill(response.triggeredEvents);
        }
    }

    /// <summary>
    /// The scan stops at the first overwatch whose card use will kill the target, so the flag ends
    /// true if any does and false otherwise. A null array leaves the flag unchanged.
    /// </summary>
    private void CheckOverwatchKill(AbstractGameEvent[] triggeredEvents)
    {
        if (triggeredEvents == null)
            return;
        
        foreach (AbstractGameEvent ev in triggeredEvents)
        {
            if (ev.id != EventId.OverwatchUsed)
                continue;
            OverwatchUsedEvent overwatchEvent = (OverwatchUsedEvent)ev;
            SelroVan.Utils.UseCardProcessor useCardProcessor = overwatchEvent.cardUsedEvent.useCardProcessor;
            _killedByOverwatch = useCardProcessor.TargetWillDie();
            if (_killedByOverwatch)
            {
                Log.Debug("Unit Killed by Overwatch");
                break;
            }
        }
    }

    private void RotationEnded()
    {
        _unit.SetDirection(_rotateDirection);
        _isEnd = true;
    }

    public override void OnServerEvent(AbstractEvent e)
    {
        // Stores the server's direction. If the logic is already waiting for it, rotation starts
        // now; otherwise the received flag makes UpdateWaitingCameraTrackFinish start it later.
        if (e.id == EventId.UnitChangedDirection)
        {
            _rotateDirection = ((UnitChangedDirectionEvent)e).direction;
            if(_state == State.WaitingRotationEvent)
            {
                StartRotateToDirection();
            }
            _rotationReceived = true;
            _rotationConfirmed = true;
        }
    }

    private void UpdateSelectCell()
    {
        if (_select == null)
        {
            EndMove();
            return;
        }

        // While the selector keeps selecting, each new target rebuilds the path; with a fixed move
        // cell set, only that cell is adopted.
        if (_select.Update())
        {
            Cell newEndCell = _select.GetTarget();
            if ((_endCell != newEndCell && _fixedMoveCell == null) 
                || (_endCell != newEndCell && newEndCell == _fixedMoveCell))
            {
                _endCell = newEndCell;
                BuildPath();
            }
        }
        else if (_waypoints != null && _waypoints.Count > 0)
        {
            // Selection has finished with a path, so unit controls are hidden and the unit either
            // stays in place or requests the move.
            SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false);
            // A single waypoint equal to the end cell means the unit chose its own cell. No move
            // request is sent; the logic goes straight to the end-of-move wait and later submits
            // the facing with UseCardAsMove.
            if (_waypoints.Count == 1 && _waypoints[0] == _endCell)
            {
                EndMove();
                _select.Clear();
                SetWaypointsMaterial(Cell.Materials.None);
                _unit.SetHighlightVisible(false);
                _endCell = _unit.cell;
                _didntMoved = true;
            }
            else
            {
                // The walk starts only when the UseCard response reaches OnServerResponse.
                _state = State.WaitingMoveConfirm;
                ServerRequest.UseCard(
                        _cardIndex,
                        (_card != null) ? _card.id : -1,
                        _endCell.i,
                        _endCell.j,
                        true,
                        -1,
                        _unit.GetServerUnit().id,
                        _unit.GetServerUnit().GetCardsIdsFromHand()
                );
            }
        }
    }

    private void UpdateMove()
    {
        // A zero direction means no segment is active yet, so the next waypoint is fetched; if
        // none remain, nothing moves this frame.
        if (_direction.Equals(Vector3.zero))
        {
            if (!NextWaypoint())
                return;
        }

        // _distance counts down at the adjusted moveSpeed while the spline fraction advances at
        // _splineMoveSpeed; SetupSpline tunes the two so they cover the path in about the same
        // time.
        float delta = moveSpeed * Time.deltaTime;

        _distance -= delta;
        _passedSplineDistance += _splineMoveSpeed * Time.deltaTime;

        // Arrival at the current waypoint. The overshoot is carried so the next segment starts
        // already shortened: _distance of -0.1 before a 1.0 segment leaves 0.9.
        if (_distance < 0f)
        {
            var overhead = Mathf.Abs(_distance);
            var prevCell = _unit.cell;
            _unit.SetCell(_destinationCell);

            // Captured before NextWaypoint replaces _destinationCell, so triggers are visited for
            // the cell just reached.
            var finalCell = _destinationCell;
            bool isLastWaypoint = false;

            //visit cell: open overwatches, pickup conquer point
            _isInterrupted = VisitCell(_destinationCell, IsLastWaypoint());
            // The last-step flag passed to VisitCell is true once _currentIndex has passed the
            // end. On interruption, the unit faces along the step it just took, from prevCell to
            // this cell, and the walk stops.
            if (_isInterrupted)
            {
                _unit.SetDirection(GameUtils.GetDirection(prevCell.data, _destinationCell.data));
                _unit.RotateByCurrentDirection();
            }
            if (!_isInterrupted && NextWaypoint())
            {
                _distance -= overhead;
                UpdateSplineMove();
            }
            else
            {
                // Either out of waypoints or interrupted, so the move ends here and the walk
                // animation stops.
                EndMove();
                if (_unit.GetAnimation() != null)
                {
                    _unit.GetAnimation().Walk(false);
                }
                isLastWaypoint = true;
            }

            VisitTriggers(finalCell, isLastWaypoint);
        }
        else
        {
            UpdateSplineMove();
        }

        if (_cameraMovement != null)
        {
            _cameraMovement.MoveTo(_transform.gameObject);
        }
    }

    /// <summary>
    /// A jump moves the transform in a straight line toward _destination. On arrival, every path
    /// cell gets its triggers visited, the last one with the arrival flag, before the destination
    /// cell is visited and the unit placed there.
    /// </summary>
    private void UpdateJump()
    {
        float delta = moveSpeed * Time.deltaTime;
        _distance -= delta;
        if (_distance < 0f)
        {
            //visit all cells : pickup conquer points
            //laster wp has triggers with execution on arrival (damage and killed and so)
            foreach (Cell cell in _waypoints)
                VisitTriggers(cell, cell == _waypoints[_waypoints.Count - 1]);

            //visit destination cell: open overwatches, pickup conquer point
            _isInterrupted = VisitCell(_endCell, true);
            _unit.SetCell(_endCell);
            _transform.position = _destination;
            if (_isInterrupted)
            {
                _unit.SetDirection(GameUtils.GetDirection(_startCell.data, _endCell.data));
                _unit.RotateByCurrentDirection();
            }
            // Warriors also snap to _rotateDirection without animation, with force set.
            if (_unit.IsWarrior())
            {
                ApplyUnitRotateDirection(false, true);
            }
            EndMove();
        }
        else
        {
            Vector3 p = _transform.position;
            p += _direction * delta;
            _transform.position = p;
        }

        if (_cameraMovement != null)
        {
            _cameraMovement.MoveTo(_transform.gameObject);
        }
    }


    /// <summary>
    /// Waits until no walk, jump, death or damage animation plays, then reports the end of the move
    /// and passes the current game action back before waiting for the camera.
    /// </summary>
    private void UpdateWaitingAnimationFinish()
    {
        UnitAnimation anim = _unit.GetAnimation();
        if (anim == null || (!anim.IsWalk() && !anim.IsJump() && !anim.IsDeath() && !anim.IsTakeDamage()))
        {
            //report move completion
            SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.EndMove);
            SingletonOneScene<GameLogic>.Instance().GetLogicProcessor().PassBackCurrentGameAction();

            _state = State.WaitingCameraTrackFinish;
        }
    }

    private void UpdateWaitingCameraTrackFinish()
    {
        if (_cameraMovement == null || !_cameraMovement.IsMove())
        {
            // Interruption, game end or a lethal overwatch ends the logic with no facing choice. A
            // replayed move rotates once the server's direction is known, and a local move opens
            // direction selection.
            if (_isInterrupted || _receivedGameEndedEvent || _killedByOverwatch)
            {
                _isEnd = true;
                return;
            }
            if (_prepareFromServerEvent)
            {
                if (_rotationReceived)
                {
                    StartRotateToDirection();
                }
                else
                {
                    _state = State.WaitingRotationEvent;
                }
            }
            else
                StartSelectDirection();
        }
    }

    private void UpdateSelectDirection()
    {
        if (_select.Update())
        {
            _rotateCell = _select.GetTarget();
            // A target is accepted when no fixed direction is set, or when its i and j match the
            // fixed one; the facing points from the unit's cell toward that target.
            if (_rotateCell != null && _fixedDirection == null || (_rotateCell != null && _rotateCell.i == _fixedDirection.i && _rotateCell.j == _fixedDirection.j))
            {
                _rotateDirection = GameUtils.GetDirection(_unit.cell.data, _rotateCell.data);
                StartRotateToDirection();
            }
        }
    }

    private void UpdateRotateToDirection()
    {
        // Once the turn animation stops, a replayed move or an already confirmed rotation ends the
        // logic; otherwise it waits for the server's confirmation.
        if (!_unit.IsRotate())
        {
            if (_prepareFromServerEvent || _rotationConfirmed)
            {
                RotationEnded();
            }
            else
            {
                _state = State.WaitingRotationConfirm;
            }
        }
    }

    /// <summary>
    /// The fraction of spline length passed gives the position. A point 0.0001 further along gives
    /// the look target, so the unit faces along its travel.
    /// </summary>
    private void UpdateSplineMove()
    {
        float passedPointsPercentage = _passedSplineDistance / _spline.GetTotalLength();
        _transform.position = _spline.InterpolateConstantSpeed(passedPointsPercentage);
        RotateTo(_spline.InterpolateConstantSpeed(passedPointsPercentage + 0.0001f));
    }

    /// <summary>
    /// Clears the selection highlights and hides the unit highlight and stats. Jumps branch off
    /// here, while walks get a spline through the waypoints.
    /// </summary>
    private void StartMove()
    {
        if (_select != null)
        {
            _select.Clear();
        }

        foreach (Cell cell in _waypoints)
        {
            cell.SetMaterial(Cell.Materials.None, false);
        }
        _unit.SetHighlightVisible(false);
        SetUnitsStatsVisible(false);

        if (_isJump)
        {
            StartJump();
            return;
        }

        moveSpeed = GetMoveSpeed(_unit);
        // The walk animation only plays when the speed is below the hasted AI default.
        if (moveSpeed < SingletonOneScene<AIHasteManager>.Instance().GetHastedAIDefaults().moveSpeed)
        {
            if(_unit.GetAnimation() != null)
            {
                _unit.GetAnimation().Walk(true);
            }
        }
        SetupSpline(_waypoints);
        _state = State.Move;
    }

    /// <summary>
    /// Targets the unit position on the last waypoint. Below the hasted speed, the speed is reset
    /// so the flight lasts the jump time, and the flight waits for the Jump event; a distance of 6
    /// with a jump time of 1.5 gives 4 per second. Otherwise the flight starts at once.
    /// </summary>
    private void StartJump()
    {

        _destination = _map.CalculateUnitPosition(_unit, _waypoints[_waypoints.Count - 1]);
        _direction = (_destination - _transform.position);
        _distance = _direction.magnitude;
        _direction.Normalize();

        moveSpeed = GetMoveSpeed(_unit);

        if (moveSpeed < SingletonOneScene<AIHasteManager>.Instance().GetHastedAIDefaults().moveSpeed)
        {
            moveSpeed = _distance / GetJumpTime(_unit);
            if(_unit.GetAnimation() != null)
            {
                _unit.GetAnimation().Jump();
            }
            _state = State.WaitingJump;
        }
        else
        {
            _state = State.Jump;
        }
        
        _unit.Rotate(_destination, true, false);
    }

    /// <summary>
    /// Replaces the cell selector with a direction selector bound to the same unit.
    /// </summary>
    private void StartSelectDirection()
    {
        _state = State.SelectDirection;
        _rotateCell = null;
        _select.Clear();
        _select = SelectLogicFactory.CreateDirectionSelectLogic();
        _select.Init(_unit);
    }

    /// <summary>
    /// Clears the selector and starts turning. A local move then informs the server: UseCardAsMove
    /// carries the destination and direction when the unit stayed in place, otherwise a plain
    /// direction change is sent.
    /// </summary>
    private void StartRotateToDirection()
    {
        _state = State.RotateToDirection;
        _select.Clear();
        ApplyUnitRotateDirection();
        if (!_prepareFromServerEvent)
        {
            if (_didntMoved)
            {
                ServerRequest.UseCardAsMove(
                    _cardIndex,
                    (_card != null) ? _card.id : -1,
                    _endCell.i,
                    _endCell.j,
                    _rotateDirection,
                    _unit.GetServerUnit().id,
                    _unit.GetServerUnit().GetCardsIdsFromHand()
                );
            }
            else
            {
                ServerRequest.SetUnitDirection(_rotateDirection);
            }
        }
    }

    private void ApplyUnitRotateDirection(bool withAnim = true, bool force = false)
    {
        //roate unit/warrior as in map editor
        Quaternion direction = _unit.transform.rotation; // desired direction to apply, calculate it from current one
        Utils.SetDirection(ref direction, _rotateDirection); // smart rotation to support different mesh rotation
        _unit.Rotate(direction, withAnim, force); // apply new rotation and has animation flag
    }

    /// <summary>
    /// Turns only around the vertical axis, since the look target's height is set to the unit's
    /// own, and never while a rotation animation runs.
    /// </summary>
    private void RotateTo(Vector3 position)
    {
        if(_unit.IsRotate())
        {
            return;
        }

        position.y = _transform.position.y;
        _transform.LookAt(position);
    }

    /// <summary>
    /// Resets direction and destination first, so a false return leaves _direction zero. Otherwise
    /// it aims at the unit position on the next waypoint, advances _currentIndex, and sets
    /// _distance to the segment's straight-line length with _direction normalised.
    /// </summary>
    private bool NextWaypoint()
    {
        _direction = Vector3.zero;
        _destination = Vector3.zero;

        if (_waypoints == null
            || _currentIndex >= _waypoints.Count)
        {
            return false;
        }

        _destinationCell = _waypoints[_currentIndex];
        _destination = _map.CalculateUnitPosition(_unit, _destinationCell);

        _currentIndex++;

        _direction = (_destination - _transform.position);
        _distance = _direction.magnitude;
        _direction.Normalize();

        return true;
    }

    /// <summary>
    /// True only after NextWaypoint has consumed the final waypoint, meaning the cell just targeted
    /// is the path's end.
    /// </summary>
    private bool IsLastWaypoint()
    {
        if (_waypoints == null || _currentIndex < _waypoints.Count)
            return false;

        return true;
    }

    private void BuildPath()
    {
        // Needs both start and end cells. The old path is repainted to MoveNormal before clearing,
        // and a null path leaves the list empty.
        if (_startCell == null || _endCell == null)
            return;

        _path = PathFinder.FindPath(SingletonOneScene<GameLogic>.Instance().GetLevel(), _unit.GetServerUnit(), _startCell.data, _endCell.data, _isJump, _movePoints, _isTeleport);

        if (_waypoints == null)
        {
            _waypoints = new List<Cell>();
        }
        else
        {
            SetWaypointsMaterial(Cell.Materials.MoveNormal);
            _waypoints.Clear();
        }

        if (_path == null)
            return;

        foreach (CellData cell in _path)
        {
            _waypoints.Add(_map.GetCell(cell.i, cell.j));
        }
        //remove part out of movePoints
        if (_waypoints.Count > _movePoints + 1)
        {
            // Keeps the first entry plus _movePoints steps: with 3 move points, a 6-entry path is
            // cut to 4.
            int index = _movePoints + 1;
            _waypoints.RemoveRange(index, _waypoints.Count - index);
        }

        SetWaypointsMaterial(Cell.Materials.MoveSelected);

        if (_waypoints.Count > 0)
            _currentIndex = 1;
        else
            _currentIndex = 0;
    }

    /// <summary>
    /// Entry 0 is left alone unless it is the only one. For jumps, intermediate cells never get
    /// MoveSelected and busy ones are skipped. The last entry shows MoveEnd while selected, and a
    /// lone entry gets MoveSelected or else None.
    /// </summary>
    private void SetWaypointsMaterial(Cell.Materials mat)
    {
        if (_waypoints == null)
            return;

        for (var i=0; i<_waypoints.Count; i++)
        {
            var cell = _waypoints[i];
            if(i != 0)
            {
                if (_isJump == false || (mat != Cell.Materials.MoveSelected && cell.isBusy == false))
                {
                    cell.SetMaterial(mat, false);
                }
            }
            if (i != 0 && i == _waypoints.Count - 1)
            {
                if (mat == Cell.Materials.MoveSelected)
                    cell.SetMaterial(Cell.Materials.MoveEnd, false);
                else
                    cell.SetMaterial(mat, false);
            }
            if (_waypoints.Count == 1)
            {
                if (mat != Cell.Materials.MoveSelected)
                    cell.SetMaterial(Cell.Materials.None, false);
                else
                    cell.SetMaterial(mat, true);
            }
        }
    }

    /// <summary>
    /// Spline points are the first cell, the midpoint of every consecutive pair, and the last cell.
    /// For example, waypoints A, B and C give A, mid AB, mid BC, C. Positions come from
    /// CalculateUnitPosition, not the raw cell positions.
    /// </summary>
    public void SetupSpline(List<Cell> waypoints)
    {
        if (waypoints == null || waypoints.Count == 0)
            return;

        _spline.Clear();
        _spline.AddPoint(_map.CalculateUnitPosition(_unit, waypoints[0]));
        for (var i=0; i<waypoints.Count-1; i++)
        {
            Vector3 a = _map.CalculateUnitPosition(_unit, waypoints[i]);
            Vector3 c = _map.CalculateUnitPosition(_unit, waypoints[i+1]);
            Vector3 direction = c-a;
            float distance = direction.magnitude / 2f;
            direction.Normalize();
            a += direction * distance;

            _spline.AddPoint(a);
        }
        _spline.AddPoint(_map.CalculateUnitPosition(_unit, waypoints[waypoints.Count - 1]));

        _spline.RecalcTangents();

        float totalLinearDistance = 0;
        for (var i=0; i<waypoints.Count-1; i++)
            totalLinearDistance += Vector3.Distance(waypoints[i].position, waypoints[i+1].position);

        moveSpeed = GetMoveSpeed(_unit);
        _splineMoveSpeed = moveSpeed;

        // The final moveSpeed reduces to totalLinearDistance / splineTime. A 4-unit linear path
        // with a 4.4-long spline at speed 2 takes 2.2 s, giving about 1.82, so the straight-line
        // countdown in UpdateMove lasts roughly as long as the spline traversal.
        float splineTime = _spline.GetTotalLength() / _splineMoveSpeed;
        float linearTime = totalLinearDistance / moveSpeed;

        moveSpeed = totalLinearDistance / (linearTime + (splineTime - linearTime));
        _passedSplineDistance = 0;
    }

    /// <summary>
    /// Falls back to 3 when there is no unit, no animation, or a non-positive animation speed.
    /// </summary>
    private static float GetMoveSpeed(Unit unit)
    {
        if (unit == null)
            return 3.0f;

        UnitAnimation anim = unit.GetAnimation();
        float moveSpeed = anim != null ? anim.moveSpeed : 3.0f;
        return moveSpeed > 0.0f ? moveSpeed : 3.0f;
    }

    /// <summary>
    /// Same fallback rule as GetMoveSpeed: 3 when the unit, animation or a positive jumpTime is
    /// missing.
    /// </summary>
    private static float GetJumpTime(Unit unit)
    {
        if (unit == null)
            return 3.0f;

        UnitAnimation anim = unit.GetAnimation();
        float jumpTime = anim != null ? anim.jumpTime : 3.0f;
        return jumpTime > 0.0f ? jumpTime : 3.0f;
    }
}
