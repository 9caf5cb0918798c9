/*
 * Runs one use of a card by a unit as a state machine advanced each frame: target selection,
 * turning toward the target, camera framing, an optional QTE for rage, the attack and its effects,
 * applying the server's result, then rage effects, turning back and restoring the camera. A use
 * starts either from Prepare with a card chosen by the player, which sends the use request once a
 * target is picked, or from Prepare with a CardUsedEvent, which replays a use the server already
 * reported. The server's result arrives as a UseCardProcessor through OnServerResponse or the
 * event. UseCard applies it once, from the effects controller's hit callback or from UpdateUse.
 * Update stops doing anything once _isEnd is set.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Buffs;
using SelroVan.Events;
using SelroVan.Operations;
using SelroVan.Utils;

public  class UseCardLogic : AbstractLogic, QuickTimeEventManager.IListener
{
    /// <summary>
    /// Without a QTE a use passes MoveCamera, ReadyToUse, WaitUsedCardsAnimation, Using; with a QTE
    /// it goes MoveCamera, Using while the QTE runs, ReadyToUse, WaitUsedCardsAnimation, then Using
    /// again.
    /// </summary>
    public enum State
    {
        SelectTarget,
        RotateToTarget,
        MoveCamera,
        ReadyToUse,
        WaitUsedCardsAnimation,
        Using,
        RestoreCamera,
        ShowRageEffect,
        RestoreRotate,
        WaitRageBarAnimation,
    }

    /// <summary>
    /// While true, the use holds in WaitUsedCardsAnimation after the used-cards animation has
    /// ended.
    /// </summary>
    public bool            pauseAfterUsedCardsAnimation;

    private Weapon                _weapon;
    private UnitAnimation         _unitAnimation;
    /// <summary>
    /// Server result for this use; set in PrepareActions and set back to null by UseCard once
    /// applied, which lets UpdateUse tell whether it was consumed.
    /// </summary>
    private UseCardProcessor      _useCardProcessor;

    /// <summary>
    /// Set once a processor has arrived; ReadyToUse waits on it.
    /// </summary>
    private bool                  _paramsCalculated;
    /// <summary>
    /// Units hit by TakeDamage during this use; UpdateUse waits until none of them still plays a
    /// damage or death animation.
    /// </summary>
    private List<Unit>            _damagedUnits;
    private List<Unit>            _targets;
    private Cell                  _targetCell;
    private State                 _state;

    /// <summary>
    /// Keeps UpdateUse from framing the camera again once a best position or a camera track is in
    /// place.
    /// </summary>
    private bool                  _cameraInBestPosition;
    private SelectLogic           _select;

    private UseEffectsController  _effectsController;

    private bool                  _useQte;

    /// <summary>
    /// True only while the processor's Use runs, so damage it causes is recorded even when this is
    /// not the main logic.
    /// </summary>
    private bool                  _isProcessingUse;

    private bool                  _needRestoreRotate;
    private bool                  _needRestoreCamera;

    /// <summary>
    /// Set when UpdateUse first sees the camera busy with a track, so the camera is restored once
    /// that track ends.
    /// </summary>
    private bool                  _cameraTrackStarted;

    private Unit                  _enragedUnit;

    /// <summary>
    /// Last XRay decision from NeedXRay, kept so it still answers after the processor is released.
    /// </summary>
    private bool                 _xrayStarted;

    public UseCardLogic() : base()
    {
        _damagedUnits = new List<Unit>();
        _targets = new List<Unit>();
        _effectsController = new UseEffectsController();
    }

    /// <summary>
    /// Nothing else is set up when the base preparation already ended the logic. When NeedUseWeapon
    /// holds, UseWeapon is called with the card and _weapon is then taken from the unit instead of
    /// the weapon manager. Selection colors depend on whether the card targets allies, and jump and
    /// teleport cards change the range display flags.
    /// </summary>
    public override void Prepare(Unit unit, CardData card, int cardIndex, bool isMainLogic)
    {
        base.Prepare(unit, card, cardIndex, isMainLogic);
        if (IsEnd())
        {
            return;
        }
        
        _weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);

        if (NeedUseWeapon())
        {
            _unit.UseWeapon(_card);
            _weapon = _unit.GetWeapon(false);
        }

        _unitAnimation = _unit.GetAnimation();

        bool isAllyCard = card.targetType == CardData.TargetType.Ally;
        _state = State.SelectTarget;
        _select = SelectLogicFactory.Create(_card.selectionType);
        _select.Init(unit);
        _select.PrepareCellMaterials(Cell.Materials.TargetNormal, isAllyCard ? Cell.Materials.TargetAllyHover : Cell.Materials.TargetEnemyHover,
                                     Cell.Materials.TargetRange, isAllyCard ? Cell.Materials.TargetAllyRange : Cell.Materials.TargetEnemyRange);

        _select.PrepareShowRange(card, card.MinRange(), card.MaxRange(), true, true, !card.IsJump(), !card.IsTeleport());

        PrepareData();

        // используем QTE если есть ярость и карта наносит урон
        _useQte = unit.GetServerUnit().CanUseRage() && _card.HasDamage();

        // если нету QTE окна, то не используем QTE 
        _useQte = _useQte && SingletonOneScene<QuickTimeEventManager>.Instance() != null;
    }

    /// <summary>
    /// Replays a use reported by the server and does nothing if the unit, card or map is missing.
    /// The QTE rule gains the condition that the event carries a QTE percent, -1 meaning none.
    /// _prepareFromServerEvent is set before StartRotateToTarget so that no new use request is
    /// sent, and the event's processor is installed at once, so nothing waits for OnServerResponse.
    /// </summary>
    public override void Prepare(CardUsedEvent e, bool isMainLogic)
    {
        if (e == null)
        {
            return;
        }

        Unit unit = SingletonOneScene<GameLogic>.Instance().FindUnit(e.unitId);
        CardData card = CardsDB.Get(e.cardId);
        CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
        if (unit != null && card != null && map != null)
        {
            Prepare(unit, card, -1, isMainLogic);
            
            // используем QTE если есть ярость, карта наносит урон и QTE было запущено ранее
            _useQte = _unit.GetServerUnit().CanUseRage() && _card.HasDamage();

            // если нету QTE окна, то не используем QTE 
            _useQte = _useQte && SingletonOneScene<QuickTimeEventManager>.Instance() != null;
            _useQte = _useQte && (e.qtePercent != -1);

            _prepareFromServerEvent = true;

            _targetCell = map.GetCell(e.targetI, e.targetJ);
            _select.SetTargetCell(_targetCell);
            GrabTargets();

            // Cards usable on self fall back to the user when the target cell yields no targets.
            if (_targets.Count == 0 && card.IsUseOnSelf())
            {
                _targets.Add(unit);
            }

            if (isMainLogic)
            {
                FindBestCameraPosition();
            }

            StartRotateToTarget();

            if (unit.IsMovable())
            {
                // Only movable units add the card to the used-cards display; the third argument is
                // true for the other team.
                AddUsedCard(card, false, !SingletonOneScene<GameLogic>.Instance().IsOurTeam(unit.team), false);
            }
            PrepareActions(e.useCardProcessor);
        }
    }

    /// <summary>
    /// A use still in SelectTarget is being cancelled, so the weapon use begun in Prepare is ended
    /// here; later states end it in UpdateUse. Highlights and stats are shown again, XRay is
    /// switched off and the QTE listener is detached.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        if (_select != null)
        {
            _select.Clear();
        }

        if (CanBeCanceled() && NeedUseWeapon())
        {
            _unit.EndUseWeapon();
        }

        _effectsController.Clear();

        SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(true);
        SetUnitsStatsVisible(true, _useQte);
        SetXRayToUnits(false);

        if (SingletonOneScene<QuickTimeEventManager>.Instance() != null)
        {
            SingletonOneScene<QuickTimeEventManager>.Instance().SetListener(null);
        }

        _needRestoreRotate = false;
        _needRestoreCamera = false;

        _cameraInBestPosition = false;
        _cameraTrackStarted = false;

        _xrayStarted = false;
    }

    public override void Update()
    {
        if (_isEnd) // завершено использование карты
        {
            return;
        }

        switch (_state)
        {
            case State.SelectTarget:
                UpdateSelectTarget();
                break;
            case State.RotateToTarget:
                UpdateRotateToTarget();
                break;
            case State.MoveCamera:
                UpdateCameraMove();
                break;
            case State.ReadyToUse:
                UpdateReadyForUse();
                break;
            case State.WaitUsedCardsAnimation:
                UpdateUsedCardsAnimation();
                break;
            case State.Using:
                UpdateUse();
                break;
            case State.RestoreCamera:
                UpdateRestoreCamera();
                break;
            case State.ShowRageEffect:
                UpdateShowRageEffect();
                break;
            case State.RestoreRotate:
                UpdateRestoreRotate();
                break;
            case State.WaitRageBarAnimation:
                UpdateWaitRageBarAnimation();
                break;
        }
    }

    public override void OnEvent(GameLogic.Events eventId, object args)
    {
        switch (eventId)
        {
            case GameLogic.Events.HitSpawnBullet:
            case GameLogic.Events.Hit:
            case GameLogic.Events.HitCollider:
                // Hit events count only when raised by this logic's unit. The first such hit,
                // while a processor waits and effects are not prepared, sets up the effects
                // controller with UseCard as its callback, aimed at the targets or, with none, at
                // the target cell; every such hit is then forwarded.
                if ((Unit)args == _unit)
                {
                    if (_useCardProcessor != null && !_effectsController.isPrepared) // карта еще не использовалась, эффекты еще не созданы
                    {
                        // BulletsHit is the default and is the type used for HitSpawnBullet.
                        UseEffectsController.Type effectType = UseEffectsController.Type.BulletsHit;
                        if (eventId == GameLogic.Events.Hit)
                        {
                            effectType = UseEffectsController.Type.Hit;
                        }
                        else if (eventId == GameLogic.Events.HitCollider)
                        {
                            effectType = UseEffectsController.Type.ColliderHit;
                        }

                        if (_targets.Count != 0)
                        {
                            _effectsController.Init(effectType, _unit, _targets, UseCard, NeedXRay());
                        }
                        else
                        {
                            _effectsController.Init(effectType, _unit, new List<Cell> { _targetCell }, UseCard, NeedXRay());
                        }
                    }

                    _effectsController.OnHitEvent(eventId, null);
                }
                break;
            case GameLogic.Events.Death:
                break;
            case GameLogic.Events.TakeDamage:
                {
                    Unit damagedUnit = (Unit)args;
                    if (_isProcessingUse || _isMainLogic)
                    {
                        // A unit is listed only once however many TakeDamage events it gets.
                        if (damagedUnit != null && !_damagedUnits.Contains(damagedUnit))
                        {
                            _damagedUnits.Add(damagedUnit);
                        }
                    }
                }
                break;
            case GameLogic.Events.HitColliderInUnit:
                _effectsController.OnHitEvent(eventId, (Unit)args);
                break;
        }
    }

    /// <summary>
    /// Only target selection can be cancelled; once a target is chosen the use runs to its end.
    /// </summary>
    public override bool CanBeCanceled()
    {
        return _state == State.SelectTarget;
    }

    public override bool CanBeStopped()
    {
        return false;
    }

    /// <summary>
    /// Only a UseCard response is handled; its processor goes through the same path as a replayed
    /// event's.
    /// </summary>
    public override void OnServerResponse(AbstractResponse response)
    {
        switch (response.code)
        {
            case OperationCodes.UseCard:
                var useCardResponse = (UseCardResponse) response;

                PrepareActions(useCardResponse.useCardProcessor);
                break;

        }
    }

    public override void OnServerEvent(AbstractEvent e)
    {
    }

    /// <summary>
    /// Called by the QTE manager when the QTE ends. The use request is sent only now, with the
    /// final percent truncated to an int (73.9 is sent as 73), and the state goes to ReadyToUse to
    /// wait for the server's processor.
    /// </summary>
    public  void OnQuickTimeEventEnd(float finalPercent)
    {
        ServerRequest.UseCard(_cardIndex, _card != null ? _card.id : -1, _targetCell.i, _targetCell.j, false, (int)finalPercent, _unit.GetServerUnit().id, _unit.GetServerUnit().GetCardsIdsFromHand());
        SingletonCrossScene<AnalyticsHelper>.Instance().OnUseRage((int)finalPercent);

        _state = State.ReadyToUse;
    }

    public State GetCurrentState()
    {
        return _state;
    }

    public SelectLogic GetSelectLogic()
    {
        return _select;
    }

    /// <summary>
    /// Installs the processor and everything that depends on it: triggered cards are shown, camera
    /// parameters for a killing blow and XRay are set when the camera may animate, and the targets'
    /// XRay flag is applied. The damage side is computed only when XRay is needed, so _targets[0]
    /// is read only then.
    /// </summary>
    private void PrepareActions(UseCardProcessor useCardProcessor)
    {
        _useCardProcessor = useCardProcessor;
        _useCardProcessor.Setup(SingletonOneScene<GameLogic>.Instance().GetLevel());

        ParseTriggeredCards(_useCardProcessor);

        _paramsCalculated = true;

        if (CanAnimateCamera())
        {
            _cameraMovement.SetParamFoeDead(_useCardProcessor.TargetWillDie());

            int damageSide = NeedXRay() ? Utils.GetDamageSide(_unit, _targets[0]) : 0;
            _cameraMovement.SetParamXRayAndDamageSide(NeedXRay(), damageSide);
        }

        SetXRayToUnits(NeedXRay());
    }

    /// <summary>
    /// Trigger cards come as a flat list of pairs: [5, 12, 7, 3] means unit 5 triggers card 12 and
    /// unit 7 triggers card 3. Each is shown as a used card when the game UI exists, with the
    /// second argument true for cards that are not buffs.
    /// </summary>
    private void ParseTriggeredCards(UseCardProcessor useCardProcessor)
    {
        LevelData level = SingletonOneScene<GameLogic>.Instance().GetLevel();
        List<int> cards = useCardProcessor.GetTriggerCards();
        for (int i = 0; i < cards.Count; i += 2)
        {
            SelroVan.ServerUnit nextUnit = level.FindUnit(cards[i]);
            CardData nextCard = CardsDB.Get(cards[i + 1]);
            GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
            if (gameUi != null)
            {
                bool isOurTeam = SingletonOneScene<GameLogic>.Instance().IsOurTeam(nextUnit.team);
                AddUsedCard(nextCard, nextUnit.IsBuffCard(nextCard) == false, !isOurTeam, false);
            }
        }
    }

    /// <summary>
    /// Applies the processor at most once: it is nulled after Use, so later calls from the effects
    /// callback or from UpdateUse return at once.
    /// </summary>
    private void UseCard()
    {
        if (_useCardProcessor == null)
        {
            return;
        }

        _isProcessingUse = true;

        _useCardProcessor.Use();
        _useCardProcessor = null;

        _isProcessingUse = false;
    }

    private void UpdateSelectTarget()
    {
        if (_select == null)
        {
            _isEnd = true;
            return;
        }

        // The selection's Update returns false once a target is chosen, and only unit-based
        // selection types refresh _targets from it. A QTE use in PvP reserves time on the server
        // before its request is sent.
        if (!_select.Update())
        {
            _targetCell = _select.GetTarget();
            if (_card.selectionType == CardData.SelectionType.Unit || _card.selectionType == CardData.SelectionType.AllUnitsInArea)
            {
                GrabTargets();
            }

            if (_useQte && ServerRequest.isPvp)
            {
                ServerRequest.ReserveQteTime();
            }

            SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(false, _useQte);
            StartRotateToTarget();
        }
    }

    private void UpdateRotateToTarget()
    {
        // Waits for the unit to finish turning, then moves to MoveCamera.
        bool isRotate = _unit.IsRotate();
        if (!isRotate)
        {
            StartCameraMove();
        }
    }

    private void UpdateCameraMove()
    {
        // Waits until any running camera move ends, then calls PrepareForUse.
        if (_cameraMovement != null && _cameraMovement.IsMove())
        {
            // wait
        }
        else
        {
            PrepareForUse();
        }
    }

    private void UpdateReadyForUse()
    {
        // Waits for the server's processor before the used-cards animation starts.
        if (!_paramsCalculated)
        {
            return;
        }

        StartUsedCardsAnim();
    }

    private void UpdateUsedCardsAnimation()
    {
        GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
        // A missing game UI counts as a finished animation. With a QTE, Use already ran when the
        // QTE started, so the QTE manager is unpaused and the state returns to Using instead of
        // attacking again.
        if (gameUi == null || gameUi.IsUsedCardsAnimationEnd())
        {
            if (!pauseAfterUsedCardsAnimation)
            {
                if (_useQte)
                {
                    SingletonOneScene<QuickTimeEventManager>.Instance().Unpause();
                    _state = State.Using;
                }
                else
                {
                    Use();
                }
            }
        }
    }

    private void UpdateUse()
    {
        // Finishes the use once the attack animation is over, the camera is idle, restoring or not
        // animatable, and every damaged unit has stopped its damage or death animation. It also
        // follows a camera track started by Use: when the camera is first seen busy, a restore is
        // flagged, and when it is free again the camera is restored.
        bool validAnimation = _unitAnimation == null || !_unitAnimation.IsAttack();
        bool validCameraAnimation = _cameraMovement == null || !_cameraMovement.IsMove() || _cameraMovement.IsRestores() || !CanAnimateCamera();

        if (!validCameraAnimation && !_cameraTrackStarted)
        {
            _needRestoreCamera = true;
            _cameraTrackStarted = true;
            _cameraInBestPosition = true;
        }
        if (_cameraTrackStarted && validCameraAnimation)
        {
            RestoreCameraAfterUseCard();
        }

        if (CanAnimateCamera() && !_cameraInBestPosition && !_cameraMovement.IsMove())
        {
            FindBestCameraPosition();
        }

        for (int i = 0; i < _damagedUnits.Count; i++)
        {
            Unit damagedUnit = _damagedUnits[i];
            UnitAnimation damagedUnitAnimation = damagedUnit.GetAnimation();
            if (damagedUnitAnimation == null || !(damagedUnitAnimation.IsTakeDamage() || damagedUnitAnimation.IsDeath()))
            {
                // Removing at i and stepping i back keeps the next unit from being skipped.
                _damagedUnits.RemoveAt(i);
                --i;
            }
        }
        if (validAnimation && validCameraAnimation && _damagedUnits.Count == 0)
        {
            // If the processor was still present, this frame applies it and returns, so the units
            // it damages are waited for first. If it was already consumed, the weapon use ends,
            // the camera is restored and the state moves on.
            bool first = _useCardProcessor == null;
            UseCard();
            if (!first)
            {
                return;
            }

            if (NeedUseWeapon())
            {
                _unit.EndUseWeapon();
            }

            RestoreCameraAfterUseCard();

            _state = State.RestoreCamera;
        }

        _effectsController.Update();
    }

    private void UpdateRestoreCamera()
    {
        // Starts the rage effect step once the camera restore has finished.
        if (_cameraMovement == null || !_cameraMovement.IsMove())
        {
            StartShowRageEffect();
        }
    }

    private void UpdateShowRageEffect()
    {
        // Each pass plays the effect on the chosen enraged unit and then chooses again, so this
        // state repeats while a unit is still found enraged; rotation restore starts only when
        // none is found.
        if (_cameraMovement == null || !_cameraMovement.IsMove())
        {
            if (_enragedUnit != null)
            {
                SingletonOneScene<EffectsManager>.Instance().PlayRageEffectOnObject(_enragedUnit.gameObject);

                if (SingletonOneScene<GameLogic>.Instance().gameUi != null) 
                {
                    SingletonOneScene<GameLogic>.Instance().gameUi.ShowPopupRageFx(null);
                }
            }
            StartShowRageEffect();

            // если не требуется анимация ярости, сразу ждем анимацию фокуса ярости
            if (_enragedUnit == null)
            {
                StartRestoreRotate();
            }
        }
    }

    private void UpdateRestoreRotate()
    {
        bool isRotate = _unit.IsRotate();
        if (!isRotate)
        {
            if (_cameraMovement == null || !_cameraMovement.IsMove())
            {
                _state = State.WaitRageBarAnimation;
            }
        }
    }

    private void UpdateWaitRageBarAnimation()
    {
        if (SingletonOneScene<GameLogic>.Instance().gameUi == null ||
            SingletonOneScene<GameLogic>.Instance().gameUi.rageBar == null || 
            !SingletonOneScene<GameLogic>.Instance().gameUi.rageBar.IsVisible())
        {
            _isEnd = true;
        }
    }

    private void StartRotateToTarget()
    {
        // поворачиваем юнита
        if (NeedRotateToTarget())
        {
            Transform targetTransform = _targetCell.transform;
            Unit target = SingletonOneScene<GameLogic>.Instance().FindUnit(_targetCell);
            if (target != null)
            {
                targetTransform = target.transform;
            }

            _unit.Rotate(targetTransform, true, false);
            _needRestoreRotate = true;
        }

        _state = State.RotateToTarget;
        // The request is sent here only for a locally chosen use without a QTE; QTE uses send it
        // when the QTE ends and replayed uses never send it. Input stays locked until
        // StartRestoreRotate.
        if (!_prepareFromServerEvent && !_useQte)
        {
            ServerRequest.UseCard(_cardIndex, _card != null ? _card.id : -1, _targetCell.i, _targetCell.j, false, -1, _unit.GetServerUnit().id, _unit.GetServerUnit().GetCardsIdsFromHand());
        }

        if (_select != null)
        {
            _select.Clear();
        }
        SingletonOneScene<GameLogic>.Instance().SetUnitsHighlightVisible(false);
        SetLockInput(true);
    }

    private void StartCameraMove()
    {
        _state = State.MoveCamera;
    }

    private void PrepareForUse()
    {
        _select.Clear();
        // With a QTE the attack and the QTE start right away, before the used-cards animation;
        // without one the use waits in ReadyToUse for the server's result.
        if (_useQte)
        {
            Use();
        }
        else
        {
            _state = State.ReadyToUse;
        }
    }

    private void StartUsedCardsAnim()
    {
        GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
        if (gameUi != null)
        {
            gameUi.StartUsedCardsAnimation(_useQte);
        }
        _state = State.WaitUsedCardsAnimation;
    }

    private void Use()
    {
        // The attack angle stays zero when there is no target or the unit targets itself;
        // otherwise it is taken toward the first target.
        float attackAngle = 0.0f;
        if (_targets.Count > 0 && _unit != _targets[0])
        {
            attackAngle = Utils.GetAttackAngle(_unit, _targets[0]);
        }

        bool needMove = false;
        // анимация атаки 
        if (NeedUseWeapon())
        {
            WeaponFxHolder weaponFxHolder = _weapon.GetWeaponFx();
            if (weaponFxHolder != null && _targets.Count > 0)
            {
                weaponFxHolder.Target = _targets[0];
                weaponFxHolder.Unit = _unit;
            }

            _unitAnimation.SetAttackAngle(attackAngle);
            _unitAnimation.Attack();
        }

        foreach (Unit target in _targets)
        {
            needMove |= target.IsMovable();
        }

        _state = State.Using;

        if (CanAnimateCamera() && needMove)
        {
            bool foeDead = _useCardProcessor != null && _useCardProcessor.TargetWillDie();

            // Random.Range with ints excludes the upper bound, so the values 0 to 28 out of 0 to
            // 99 give a 29 in 100 chance of a camera track, and a QTE always gets one; this is
            // tried only when some target is movable.
            bool needCameraTrack = Random.Range(0, 100) <= 28 || _useQte;
            if (needCameraTrack)
            {
                _cameraMovement.StartTrackMove(new Unit[] { _unit, _targets[0] }, foeDead, _useQte, Utils.ConverAttackAngleForCamera(attackAngle));
                SetUnitsStatsVisible(false, _useQte);
            }
        }

        // запускаем окно QTE
        if (_useQte)
        {
            SingletonOneScene<QuickTimeEventManager>.Instance().SetListener(this);
            // The buff's value lengthens the QTE by a percent; without the buff the increase is 0.
            Buff buff = _unit.GetServerUnit().GetSpecialBuff(Buff.SpecialType.IncreaseQteDuration);
            float increaseDurationPercent = 0.0f;
            if (buff != null)
            {
                increaseDurationPercent = buff.GetValue();
            }

            SingletonOneScene<QuickTimeEventManager>.Instance().StartQte(increaseDurationPercent, _prepareFromServerEvent);

            // сразу сбрасываем ярость, так как процент мы получили 
            _unit.ResetRage();
        }
    }

    private void  StartShowRageEffect()
    {
        // Chooses the first enraged target, or else the user if it is enraged. A chosen unit that
        // is dead after its effort is spent is dropped and the choice is made again. The camera
        // moves to the chosen unit; with none the state is still set, and the next update moves on
        // to rotation restore.
        _enragedUnit = null;
        foreach (Unit target in _targets)
        {
            if (target.GetServerUnit().IsEnraged())
            {
                _enragedUnit = target;
                break;
            }
        }
        if (_enragedUnit == null && _unit.GetServerUnit().IsEnraged())
        {
            _enragedUnit = _unit;
        }

        if (_enragedUnit != null)
        {
            // ярость и так проиграется в конце анимации ярости, но переносим начало отсчета длительности, что бы было время зафокусить на ней камеру
            _enragedUnit.DecreaseEffort(_enragedUnit.GetEffort());

            if (_enragedUnit.IsDead())
            {
                _enragedUnit = null;
                StartShowRageEffect();
                return;
            }
        }

        if (_enragedUnit != null && _cameraMovement != null)
        {
            _cameraMovement.MoveTo(_enragedUnit.gameObject, false, true);
        }

        _state = State.ShowRageEffect;
    }

    private void StartRestoreRotate()
    {
        // A living unit that turned toward its target turns back to its own direction; the camera
        // then returns to the unit, input unlocks and the effects are cleared.
        if (_unit.IsDead() == false && NeedRotateToTarget())
        {
            Quaternion rotation = _unit.transform.rotation;
            Utils.SetDirection(ref rotation, _unit.GetDirection());
            _unit.Rotate(rotation, true, false);
        }

        if (CanAnimateCamera())
        {
            _cameraMovement.MoveTo(_unit.gameObject, false, true);
        }

        SetLockInput(false);

        if (_effectsController != null)
        {
            _effectsController.Clear();
        }

        _state = State.RestoreRotate;
    }

    private void PrepareData()
    {
        // Only resets _isEnd; Prepare calls it after the base preparation.
        _isEnd = false;
    }

    /// <summary>
    /// Picks whichever of the four axis directions has the smallest angle to the unit's forward,
    /// ties going to the earlier one in forward, left, right, back order: a forward turned 30
    /// degrees from Vector3.forward toward right gives Vector3.forward. A null unit gives the
    /// identity rotation.
    /// </summary>
    private Quaternion FindNearestDirection(Unit unit)
    {
        if (unit == null)
        {
            return Quaternion.identity;
        }

        Vector3 forward = unit.GetTransform().forward;
        Vector3 nearestDir = forward;
        float maxAngle = 9999.0f;

        float angle = 0.0f;
        Vector3[] directions = new Vector3[] { Vector3.forward, Vector3.left, Vector3.right, Vector3.back };
        foreach (Vector3 dir in directions)
        {
            angle = Vector3.Angle(forward, dir);
            if (angle < maxAngle)
            {
                nearestDir = dir;
                maxAngle = angle;
            }
        }

        return Quaternion.LookRotation(nearestDir);
    }

    private void FindBestCameraPosition()
    {
        if (_cameraMovement == null || _unit == null)
        {
            return;
        }

        // The transform is saved first so RestoreTransform can return to it. Self-targeting, or a
        // target on the unit's own cell, centres on the unit without setting the restore flags.
        _cameraMovement.SaveTransform();
        if ((_targets.Count > 0 && _unit == _targets[0])
            || _unit.cell == _targetCell)
        {
            _cameraMovement.MoveTo(_unit.gameObject, false, true);
            return;
        }

        // Otherwise the camera aims at the midpoint between the unit and the farthest target: a
        // unit at (0,0,0) with targets at (2,0,0) and (6,0,0) picks (6,0,0) and aims at (3,0,0);
        // with no targets the target cell is used.
        Vector3 p1 = _unit.GetTransform().position;
        Vector3 p2 = _targetCell.transform.position;
        if (_targets.Count > 0 && _unit != _targets[0])
        {
            Unit nearestTarget = _targets[0];
            float maxSqDistance = float.MinValue;
            foreach (Unit target in _targets)
            {
                float sqDist = (p1 - target.GetTransform().position).sqrMagnitude;
                if (sqDist > maxSqDistance)
                {
                    maxSqDistance = sqDist;
                    nearestTarget = target;
                }
            }

            p2 = nearestTarget.GetTransform().position;
        }

        Vector3 middle = (p1 + p2) / 2.0f;
        _cameraMovement.MoveTo(middle, false, true);

        _cameraInBestPosition = true;
        _needRestoreCamera = true;
    }

    private bool CanAnimateCamera()
    {
        // Replayed uses animate the camera only when they carry a QTE.
        return _cameraMovement != null && (!_prepareFromServerEvent || _useQte);
    }

    private bool NeedRotateToTarget()
    {
        // Once the unit has turned, _needRestoreRotate keeps this true so that StartRestoreRotate
        // turns it back.
        return (!_card.AffectAllTargets() && NeedUseWeapon() && _targetCell != _unit.cell) || _needRestoreRotate;
    }

    private void GrabTargets()
    {
        // Targets come from the selection when it lists any, else from the unit on the target
        // cell; with no selection or cell the list stays empty.
        _targets.Clear();
        if (_select == null || _targetCell == null)
        {
            return;
        }


        if (_select.GetTargets() != null)
        {
            _targets.AddRange(_select.GetTargets());
        }
        else
        {
            Unit target = SingletonOneScene<GameLogic>.Instance().FindUnit(_targetCell);
            if (target != null)
            {
                _targets.Add(target);
            }
        }
    }

    private bool NeedUseWeapon()
    {
        return _weapon != null && _weapon.HasAnimationType() && _unit.IsUsingWeapon();
    }

    private bool NeedXRay()
    {
        // Without a processor or a QTE the cached answer is returned, so the camera restore still
        // knows whether XRay was on after UseCard releases the processor. Otherwise XRay needs
        // damage dealt, and XRay support on the first target and on the weapon.
        if (_useCardProcessor == null || !_useQte)
        {
            return _xrayStarted;
        }

        bool needXRay = true;
        needXRay = needXRay && _useCardProcessor.IsDealAtLeastOneDamage();
        needXRay = needXRay && _targets.Count > 0 && _targets[0].IsSupportXRay();
        needXRay = needXRay && _weapon != null && _weapon.IsSupportXRay();

        _xrayStarted = needXRay;
        return needXRay;
    }

    private void SetXRayToUnits(bool val)
    {
        foreach (Unit target in _targets)
        {
            if (target.GetAnimation() != null)
            {
                target.GetAnimation().SetXRay(val);
            }
        }
    }

    private void RestoreCameraAfterUseCard()
    {

        // Runs only when framing or a camera track flagged a restore. It ends XRay and the QTE
        // screen effects and restores the saved camera transform, then clears both flags so that a
        // second call does nothing.
        if (!_needRestoreCamera)
        {
            return;
        }

        if (NeedXRay())
        {
            SingletonOneScene<XRayManager>.Instance().EndXRay();
        }

        if (_useQte)
        {
            SingletonOneScene<QuickTimeEventManager>.Instance().RestoreScreenEffects(NeedXRay());
        }

        if (_cameraMovement != null)
        {
            _cameraMovement.RestoreTransform(!NeedXRay());
        }
        _cameraTrackStarted = false;
        _needRestoreCamera = false;
    }
}
