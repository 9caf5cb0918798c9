/*
 * Links a ServerUnit game-state object to a Unity scene object and keeps the two in step. SetUnit
 * binds the server object, registers this component as its event listener, and pushes health,
 * team, cell, facing and equipment into sibling components. Most gameplay queries and actions are
 * forwarded to that ServerUnit, and the HUD is refreshed after cards, effects or defence change.
 * Rotations are staged in a SmoothMovement that Update advances each frame, while LateUpdate
 * aligns the shadow, highlight and target effect with the map cell under the unit. Server changes
 * come back through the listener callbacks, which update health, animation, HUD and floating text.
 */
using System;
using System.Collections.Generic;
using QuestObjects;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using SelroVan.Statuses;

/**
 * Сущьность юнита
 */
[RequireComponent(typeof(UnitParams))]
public class Unit : QuestObject, UnitAnimation.IListener, ServerUnit.UnitEventsListener
{
	public int prefabId;
	/// <summary>
	/// Used before a ServerUnit is bound: Barrel units count as immovable, and Turret units aim
	/// with their root transform rather than their weapon.
	/// </summary>
	public ServerUnit.UnitType type;
	/// <summary>
	/// Overwritten from the server data in SetUnit; IsEnemy and SetupInitialWeapons compare it
	/// against the local team.
	/// </summary>
	public int team;
	private Cell _cell;
	[HideInInspector]
	public int visibilityRange;
	public GameObject allyHead;
	public GameObject enemyHead;
	public Transform transformToRotate;

	private ServerUnit _unit;
	private Health _health;
	private UnitAnimation _animation;
	private WeaponHolder _weaponHolder;
	private UnitHUD _hud;
	private UnitColliders _colliders;
	private UnitAccessories _accessories;
	private SmoothMovement _rotator;
	private UnitXRayController _xRayController;

	/// <summary>
	/// True while _rotator is animating a turn; Update clears it when SmoothMovement reports
	/// completion.
	/// </summary>
	private bool _isRotate = false;
	/// <summary>
	/// Set by OnDeath and cleared by OnRevived; it gates hit animations and TakeDamage events in
	/// OnDamageReceived.
	/// </summary>
	private bool _isDead = false;
	/// <summary>
	/// When autoTakeDamage is false, OnDamageReceived skips the hit animation and OnDeath skips the
	/// death animation, leaving both to other code.
	/// </summary>
	[HideInInspector]
	public bool autoTakeDamage = true;

	/// <summary>
	/// Stays false until AddCards runs; until then GetHandSize estimates the hand from the deck
	/// instead of reading it.
	/// </summary>
	private bool _isHandInitialized = false;
	private GameObject _shadowPlane;
	private GameObject _mainTargetEffect;
	/// <summary>
	/// Vertical gap between the chest point and the target effect, captured once in
	/// SetMainTargetEffect and preserved every frame in LateUpdate.
	/// </summary>
	private float _mainTargetEffectOffset;
	private Action<int> _onDestroyCallback;
	private AbstractLogic _currentLogic = null;

	/// <summary>
	/// movePoints and id read _unit directly, so they need SetUnit first, while defencePoints,
	/// deckId and size return 0, 0 and 1 before a ServerUnit is bound.
	/// </summary>
	public int movePoints { get { return _unit.movePoints; } }
	/// <summary>
	/// Returns 0 when the unit has no death card.
	/// </summary>
	public int deathCard { get { return _unit.deathCard != null ? _unit.deathCard.id : 0; } }
	public int defencePoints { get { return (_unit != null) ? _unit.defencePoints : 0; } }
	public int id { get { return _unit.id; } }
	public Cell cell { get { return _cell; } }
	public int deckId { get { return (_unit != null) ? _unit.deckId : 0; } }
	public int size { get { return (_unit != null) ? _unit.size : 1; } }

	/// <summary>
	/// Caches the optional sibling components; any of them may be missing, so later code checks
	/// each one for null before use.
	/// </summary>
	void Awake()
	{
		_health = GetComponent<Health>();
		_animation = GetComponent<UnitAnimation>();
		if (_animation != null)
			_animation.SetListener(this);
		_weaponHolder = GetComponent<WeaponHolder>();
		if (_weaponHolder != null)
			_weaponHolder.SetOwner(this);
		_hud = GetComponent<UnitHUD>();
		_colliders = GetComponent<UnitColliders>();
		_accessories = GetComponent<UnitAccessories>();
		_xRayController = GetComponent<UnitXRayController>();

		// At this point _unit is still null, so IsMovable falls back to the type field and only
		// Barrel units get no rotator.
		if (IsMovable())
		{
			_rotator = new SmoothMovement();
			_rotator.SetUseSmooth(false);
		}

		Transform shadow = transform.FindChild("Shadow");
		_shadowPlane = (shadow != null) ? shadow.gameObject : null;

		// Starts with the current-unit marker and highlight hidden.
		SetIsCurrentUnit(false);
	}

	void Start()
	{
		// Immovable units disable the component, so neither Update nor LateUpdate runs for them.
		enabled = IsMovable();
	}

	public void Update()
	{
		// Checked again each frame because IsMovable switches to the server's answer once SetUnit
		// has run.
		if (!IsMovable())
		{
			enabled = false;
			return;
		}

		if (_rotator != null && _isRotate)
		{
			// SmoothMovement.Update returns whether the turn is still in progress. When it
			// finishes, the direction is reset to SHORTEST, undoing a CLOCKWISE setting made by a
			// back turn, and the turn animation is ended.
			_isRotate = _rotator.Update();
			if (!_isRotate)
			{
				_rotator.SetRotateDirection(SmoothMovement.RotateDirection.SHORTEST);
				if(_animation != null)
					_animation.EndTurn();
			}
		}
	}
	public void LateUpdate()
	{
		// Returns early when there is neither a shadow nor a highlight to align.
		if (_shadowPlane == null && (_hud == null || _hud.highlight == null))
			return;

		if (SingletonOneScene<GameLogic>.Instance() == null)
			return;

		var map = SingletonOneScene<GameLogic>.Instance().Map();
		if (map == null)
			return;

		// Looks up the cell under the root transform's current position rather than using _cell,
		// so the alignment follows the unit while it moves between cells.
		Cell cell = map.FindCell(GetTransform().position);
		if (cell == null)
			return;

		if (_shadowPlane != null)
			_shadowPlane.transform.rotation = cell.transform.rotation;
		if (_hud != null && _hud.highlight != null)
		{
			var highlight = _hud.highlight;
			// Keeps the highlight's yaw: the old euler angles are saved, the cell's tilt is
			// copied, then the highlight is spun around its own up axis by the saved y. With a yaw
			// of 90 on a sloped cell, it lies flat on the slope but still faces 90 degrees.
			var tmp = highlight.transform.eulerAngles;
			highlight.transform.rotation = cell.transform.rotation;
			highlight.transform.RotateAround(highlight.transform.position, highlight.transform.up, tmp.y);
		}
		if (_mainTargetEffect != null && _animation != null && _animation.chestPoint != null)
		{
			// Only the effect's height changes; it stays at chest height minus the stored offset.
			// With the chest at y=1.8 and an offset of 1.5, the effect sits at y=0.3 while its x
			// and z are left alone.
			Vector3 pos = _animation.chestPoint.transform.position;
			pos.y -= _mainTargetEffectOffset;
			Vector3 effectPos = _mainTargetEffect.transform.position;
			effectPos.y = pos.y;
			_mainTargetEffect.transform.position = effectPos;
		}
	}

	public void ApplyUserConfig(AccountData.MateConfig config)
	{
		_unit.ApplyUserConfig(config);
	}

	/**
	 * Сетим параметры
	 * @param ServerUnit unit
	 */
	public void SetUnit(ServerUnit unit)
	{
		// The listener is registered first so that callbacks raised during the following setup
		// reach this component.
		_unit = unit;
		_unit.SetListener(this);

		// The Health component is filled before SendHealthToAnimation reads the health percent.
		_health.SetHealth(unit.maxHealth, unit.health);
		SendHealthToAnimation();

		team = unit.team;
		questObjectId = unit.questObjectId;

		// When the server reports a cell, SetCell stores it, writes it back to the ServerUnit and
		// moves the transform onto it.
		CellData cellData = unit.GetCell();
		if (cellData != null)
		{
			var cell = SingletonOneScene<GameLogic>.Instance().Map().GetCell(cellData.i, cellData.j);
			SetCell(cell);
		}

		// Snaps to the server's facing immediately, with force set and no animation.
		Quaternion rot = Quaternion.identity;
		Utils.SetDirection(ref rot, GetDirection());
		Rotate(rot, false, true);

		if (_hud != null)
			_hud.UpdateAll();

		SelroVan.ServerUnit.EquipmentSlot[] equipment = GetEquipment();
		// Shows each weapon card already equipped on the server; the holder's flag is true only
		// for the slot at index 0, found by reference with Array.FindIndex.
		foreach (var equipSlot in equipment)
		{
			if (!equipSlot.HasCard())
				continue;

			if (_weaponHolder != null &&
				equipSlot.card.weapon != null)
			{
				_weaponHolder.EquipWeapon(equipSlot.card, (Array.FindIndex(equipment, (obj) => obj == equipSlot) == 0));
			}
		}

		// SetupInitialWeapons does nothing once the holder already has a weapon, so it only fills
		// units whose equipment gave none.
		SetupInitialWeapons();
	}

	/**
	 * Задаем ячейку
	 * @param Cell cell
	 */
	public void SetCell(Cell cell)
	{
		// Passing null also clears the server-side cell, but the transform is moved only when the
		// cell is non-null.
		_cell = cell;
		if (_unit != null)
			_unit.SetCell(cell == null ? null : cell.data);
		if (_cell != null)
			transform.position = SingletonOneScene<GameLogic>.Instance().Map().CalculateUnitPosition(this, _cell);
	}

	public Transform GetTransform()
	{
		// The parent, when present, is treated as the unit's root for positioning, rotation and
		// cell lookups.
		return (transform.parent == null) ? transform : transform.parent;
	}

	public UnitAnimation GetAnimation()
	{
		return _animation;
	}

	public Transform GetHitPoint()
	{
		return GetAnimation() ? GetAnimation().hitPoint : null;
	}

	public Transform GetChestPoint()
	{
		return GetAnimation() ? GetAnimation().chestPoint : null;
	}

	public Vector3 GetHitPointPosition(Unit target)
	{
		Transform point = target.GetHitPoint();
		if (point == null)
			point = target.GetChestPoint();
		// Falls back from the target's hit point to its chest point and then to its root position;
		// the points come from the target, not from this unit.
		return point != null ? point.position : target.GetTransform().position;
	}

	public void EnableEnemyHead(bool val)
	{
		// Shows exactly one of the two head objects: the enemy head when val is true, the ally
		// head otherwise.
		if (allyHead != null)
			allyHead.SetActive(!val);
		if (enemyHead != null)
			enemyHead.SetActive(val);
	}

	public void PrepareForTurn()
	{
		_unit.PrepareForTurn();
		// Re-enables the component so Update can drive rotations during this turn.
		enabled = true;
		if (_hud != null)
			_hud.UpdateEffects();
	}

	public void EndTurn()
	{
		// Only living units that are AI-controlled or on the enemy team get a popup. Any actions
		// left gives skip_turn, exactly zero actions with no cards used gives drop_cards, and
		// anything else gives end_turn. With two actions left, for example, the popup reads skip
		// turn.
		if (GetHealth() != null && ((IsControllerByAi() || IsEnemy()) &&!_isDead))
		{
			Health health = GetHealth();
			string text = "unit_popup_end_turn";

			if (GetActionsLeft() > 0)
				text = "unit_popup_skip_turn";
			else if (GetActionsLeft() == 0 && !HasUsedCards())
				text = "unit_popup_drop_cards";

			health.SpawnText(LocalizationUtils.LocalizeText(text));
			// Queues a 0.25 second timer action after the popup, before the server-side EndTurn
			// runs.
			SingletonOneScene<GameLogic>.Instance().GetLogicProcessor().AddGameAction(new TimerGameAction(0.25f));
		}

		_unit.EndTurn();

		if (_hud != null)
			_hud.UpdateEffects();
	}

	/**
	 * Получаем карту по индексу
	 * @param int cardIndex
	 * @return Card
	 */
	public CardData GetCardFromHand(int cardIndex)
	{
		return _unit.GetCard(cardIndex);
	}


	public CardData GetCardFromEquipment(int equipmentSlot)
	{
		return _unit.GetCardFromEquipment(equipmentSlot);
	}

	public bool IsEquiped(CardData card)
	{
		return _unit.IsEquipped(card);
	}

	/**
	 * Проверяем можно ли использовать карты
	 * @return bool
	 */
	public bool CanUseCards()
	{
		return _unit.CanUseCards();
	}

	/**
	 * Добавляет карты в руку
	 * @param int[] cards
	 */
	public void AddCards(int[] cards)
	{
		_unit.AddCards(cards);
		_isHandInitialized = true;
		if (_hud != null)
			_hud.UpdateCards();
	}

	/**
	 * Используем карту
	 * @param int index
	 * @param int action
	 */
	public void CardUsed(int cardIndex, int action)
	{
		_unit.CardUsed(cardIndex, action);
		if (_hud != null)
			_hud.UpdateCards();
	}

	/**
	 * Используем карту
	 * @param Card card
	 */
	public void UseWeapon(CardData card)
	{
		if (_weaponHolder != null)
		{
			_weaponHolder.UseWeapon(card);
		}
		else
		{
			Debug.LogError("WeaponHolder is null unit: " + name);
		}
	}

	public void EndUseWeapon()
	{
		if (_weaponHolder != null)
		{
			_weaponHolder.EndUseWeapon();
		}
		else
		{
			Debug.LogError("WeaponHolder is null unit: " + name);
		}
	}

	public Weapon GetWeapon(bool useAnimation = false)
	{
		Weapon weapon = null;

		if (useAnimation && _animation != null)
			weapon = _animation.GetWeapon();

		if (weapon == null)
			weapon = (_weaponHolder == null) ? null : _weaponHolder.GetUsedWeapon();

		return weapon;
	}

	public WeaponHolder GetWeaponHolder()
	{
		return _weaponHolder;
	}

	public List<CardData> GetHand()
	{
		return _unit.GetHand();
	}

	public void SetHand(int[] cardsIds)
	{
		_unit.SetHand(cardsIds);
	}

	public int GetHandSize()
	{
		// Before AddCards, the hand size is estimated as the deck's card count capped at 6. A
		// 4-card deck gives 4, and a unit with deckId 0 or less gives 6.
		if (_isHandInitialized)
			return GetHand().Count;

		if (deckId > 0)
		{
			DeckData deckData = DecksDB.Get(deckId);
			if (deckData.cards.Length < 6)
			{
				return deckData.cards.Length;
			}
		}

		return 6;
	}

	/**
	 * Получаем единицы снаряжения
	 * @return EquipmentSlot[]
	 */
	public ServerUnit.EquipmentSlot[] GetEquipment()
	{
		return _unit.GetEquipment();
	}

	public void Equip(CardData card, int equipSlotId)
	{
		// Server state is updated first, then the weapon model is shown.
		_unit.Equip(card, equipSlotId);
		EquipWeapon(card, equipSlotId);
	}

	public void EquipWeapon(CardData card, int equipSlotId)
	{
		if (_weaponHolder != null && card != null && card.weapon != null)
		{
			// Only weapon cards reach the holder; the flag is true only for slot 0.
			_weaponHolder.EquipWeapon(card, equipSlotId == 0);
		}
	}

	/// <summary>
	/// Returns true if the target slot already holds a card. For a two-handed card it also returns
	/// true when every other slot is busy. With two slots, a two-handed card going into an empty
	/// slot 0 needs removal only if slot 1 is busy, and a one-handed card going into an empty slot
	/// never does. equipSlotId must be a valid index into the equipment array.
	/// </summary>
	public bool NeedRemoveEquippedCardsToEquip(CardData card, int equipSlotId)
	{
		var equipment = GetEquipment();

		if (equipment[equipSlotId].HasCard())
			return true;

		bool result = false;

		if (card.handType == CardData.HandType.TwoHanded)
		{
			result = true;

			for (int i = 0; i < equipment.Length; ++i)
			{
				if (i == equipSlotId)
					continue;

				if (!equipment[i].IsBusy())
				{
					result = false;
					break;
				}
			}
		}

		return result;
	}

	/**
	 * Проверяем можно ли надеть слот
	 * @param CardData card
	 * @param int equipSlotId
	 * @return bool
	 */
	public bool CanEquip(CardData card, int equipSlotId)
	{
		return _unit.CanEquip(card, equipSlotId);
	}

	/**
	 * Проверяем можно ли надеть слот с заменой другого оружия
	 * @param CardData card
	 * @param int equipSlotId
	 * @return bool
	 */
	public bool CanEquipWithReplace(CardData card, int equipSlotId)
	{
		return _unit.CanEquipWithReplace(card, equipSlotId);
	}

	/**
	 * Используем карту для перезарядки
	 * @param CardData card
	 * @param int equipSlotId
	 */
	public void Reload(CardData card, int equipSlotId)
	{
		_unit.Reload(card, equipSlotId);
		ReloadWeaponMessage(card, equipSlotId);
	}

	/**
	 * Проверяем можно ли использовать карту для перезарядки
	 * @param CardData card
	 * @param int equipSlotId
	 */
	public bool CanReload(CardData card, int equipSlotId)
	{
		return _unit.CanReload(card, equipSlotId);
	}

	/**
	 * Срабатывает когда перезаряжаем оружие
	 */
	public void ReloadWeaponMessage(CardData card, int equipSlotId)
	{
	}

	/**
	 * Проверяем умер ли юнит
	 * @return bool
	 */
	public bool IsDead()
	{
		return _isDead;
	}

	/**
	 * Получаем здоровье
	 * @return Health
	 */
	public Health GetHealth()
	{
		return _health;
	}

	/**
	 * Получаем Худ
	 * @return UnitHUD
	 */
	public UnitHUD GetHUD()
	{
		return _hud;
	}

	/**
	 * Разварачиваем по текущему направлению
	 */
	public void RotateByCurrentDirection()
	{
		Quaternion rot = Quaternion.identity;
		Utils.SetDirection(ref rot, GetDirection());
		Rotate(rot, false, true);
	}

	/**
	 * Разварачиваем юнита в сторону трансформа
	 * @param Transform trans
	 * @param bool withAnim - анимация
	 */
	public void Rotate(Transform trans, bool withAnim, bool force = false)
	{
		if (trans == null)
			return;
		Rotate(trans.position, withAnim, force);
	}

	/**
	 * Разварачиваем юнита в сторону трансформа
	 * @param Vector3 position
	 * @param bool withAnim - анимация
	 */
	public void Rotate(Vector3 position, bool withAnim, bool force = false)
	{
		// Requests are ignored for immovable units and for units without a rotator.
		if (!IsMovable() || _rotator == null)
			return;

		Quaternion rot = CalculateRotationToTarget(position);

		Rotate(rot, withAnim, force);
	}

	/**
	 * Разварачиваем юнита
	 * @param Quaternion rotation
	 * @param bool withAnim - анимация
	 */
	public void Rotate(Quaternion rotation, bool withAnim, bool force = false)
	{
		Transform trans = GetTransformToRotate();

		// A forced rotation is applied at once. The animated path reads _animation and _rotator
		// without checks, so it expects both to exist.
		if (force)
		{
			trans.rotation = rotation;
		}
		else
		{

			UnitAnimation.TurnType turnType;
			float time = _animation.rotateTime;

			// A turn animation is considered only above 10 degrees, or above 30 for NecronWarrior
			// units, which also skip rotating altogether while jumping. At 20 degrees a regular
			// unit plays a turn, but a warrior does not.
			bool bRotate = Vector3.Angle(trans.forward, rotation * Vector3.forward) > 10;
			if (IsWarrior())
			{
				bRotate = Vector3.Angle(trans.forward, rotation * Vector3.forward) > 30;
				if (_animation.IsJump())
					return;
			}

			if (withAnim && _animation != null && bRotate)
			{
				// The animation supplies the turn type and duration, replacing rotateTime. Back
				// turns force clockwise rotation, which Update resets afterwards.
				_animation.GetTurnTypeAndTime(trans.rotation, rotation, out turnType, out time);
				_animation.Turn(turnType);

				if (turnType == UnitAnimation.TurnType.Back)
				{
					_rotator.SetRotateDirection(SmoothMovement.RotateDirection.CLOCKWISE);
				}
			}

			if (withAnim && !bRotate)
			{
				// Small corrections made with animation requested take 20% of rotateTime, so a
				// rotateTime of 0.5 gives 0.1 seconds. Without withAnim the full rotateTime is
				// used.
				time *= 0.2f;
			}

			// Only stages the turn; Update advances it each frame until SmoothMovement reports
			// completion.
			_rotator.Prepare(trans, trans.position, rotation, time, false);
			_isRotate = true;
		}
	}

	/**
	 * Получаем трансформ который нужно поворачивать
	 * @return Transform
	 */
	public Transform GetTransformToRotate()
	{
		// The inspector-assigned transformToRotate takes precedence over the root transform.
		return transformToRotate != null ? transformToRotate : GetTransform();
	}

	/**
	 * юнит сейчас в повороте?
	 * @return bool
	 */
	public bool IsRotate()
	{
		return _isRotate;
	}

	/**
	 * Немедленная смерть юнита. Вызывать ТОЛЬКО при смерти!
	 */
	public void ForceDeathAnim()
	{
		UnitAnimation animation = GetAnimation();
		if (animation == null)
			return;

		// Clears the damage weapon, then plays the hit animation followed by the death animation.
		animation.SetDamageWeapon(null);
		animation.TakeDamage();
		animation.Death();
	}

	/**
	 * Партиклы и трупики при смерти юнита
	 * При смерти сейчас удаляем юнита, но у многих юнитов могут быть анимации)
	 */
	public bool DontDestroyModelAfterDeath()
	{
		return _animation != null ? _animation.dontDestroyAfterDeath : false;
	}

	public void SetMainTargetEffect(GameObject effect)
	{
		_mainTargetEffect = effect;
		_mainTargetEffectOffset = 0f;
		if (_animation != null && _animation.chestPoint != null)
		{
			// The offset is measured once here; LateUpdate later keeps the effect at that distance
			// below the moving chest point.
			_mainTargetEffectOffset = _animation.chestPoint.position.y - _mainTargetEffect.transform.position.y;
		}
	}

	/**
	 * Отображаем подсветку
	 * @param bool visible
	 */
	public void SetHighlightVisible(bool visible)
	{
		if (_hud != null)
			_hud.SetHighlightVisible(visible);
	}

	/**
	 * Проверяем подсветку
	 */
	public bool IsHighlightVisible()
	{
		// Visibility is read from whether the highlight's renderer is enabled.
		return _hud != null && _hud.highlight != null && _hud.highlight.renderer.enabled;
	}

	public void SetIsCurrentUnit(bool val)
	{
		if (_hud == null)
			return;
		// The current-unit marker and the highlight are always switched together.
		_hud.SetIsCurrentUnit(val);
		_hud.SetHighlightVisible(val);
	}

	/**
	 * Проверяем юзал ли юнит карты
	 * @return bool
	 */
	public bool HasUsedCards()
	{
		return _unit.HasUsedCards();
	}

	/**
	 * После того как помер
	 * @return bool
	 */
	public bool IsAfterDeath()
	{
		// True only after OnDeath has run and the animation reports its after-death state.
		return _isDead && _animation != null && _animation.IsAfterDeath();
	}

	/**
	 * Количество оставшихся действий
	 * @return int
	 */
	public int GetActionsLeft()
	{
		// GetActionsLeft forwards to ServerUnit.GetActionsCount, while GetActionsCount forwards to
		// GetActionsPerTurn.
		return _unit.GetActionsCount();
	}

	public int GetActionsCount()
	{
		return _unit.GetActionsPerTurn();
	}

	public void DropCardFromHand(int cardIndex)
	{
		_unit.DropCardFromHand(cardIndex);
		if (_hud != null)
			_hud.UpdateCards();
	}

	/**
	 * Проверяем можем ли выбросить карту
	 * @return bool
	 */
	public bool CanDropCards()
	{
		return _unit.CanDropCards();
	}

	/**
	 * Выбрасываем карты
	 * @param int[] cardsToDrop - индексы карт
	 */
	public void DropCards(int[] cardsToDrop)
	{
		_unit.DropCards(cardsToDrop);
		if (_hud != null)
			_hud.UpdateCards();
	}

	public void AddEffort(int effort)
	{
		_unit.AddEffort(effort);
	}

	public int GetEffort()
	{
		return _unit.GetEffort();
	}

	public void DecreaseEffort(int value)
	{
		_unit.DecreaseEffort(value);
	}

	public bool IsMovable()
	{
		// Once a ServerUnit is bound it decides; before that, every type except Barrel counts as
		// movable.
		if (_unit != null)
			return _unit.IsMovable();

		return type != ServerUnit.UnitType.Barrel;
	}

	public bool CanInteractWithAI()
	{
		return _unit != null && _unit.CanInteractWithAI();
	}

	public bool IsMainHero()
	{
		return _unit != null && _unit.IsMainHero();
	}

	/**
	 * Юнит оружие не стреляет? Или заклинание не кастует?
	 **/
	public bool IsUsingWeapon()
	{
		return _unit != null && _unit.IsUsingWeapon();
	}

	public bool IsControllerByAi()
	{
		return _unit != null && _unit.IsControllerByAi();
	}

	public bool IsEnemy()
	{
		// Returns false when no GameLogic exists in the scene.
		return SingletonOneScene<GameLogic>.IsExists()
		       && !SingletonOneScene<GameLogic>.Instance().IsOurTeam(team);
	}

	public bool IsSupportXRay()
	{
		return _xRayController != null;
	}

	public ServerUnit.Direction GetDirection()
	{
		return _unit.direction;
	}

	public ServerUnit GetServerUnit()
	{
		return _unit;
	}

	public void SetDirection(ServerUnit.Direction direction)
	{
		_unit.SetDirection(direction);
	}

	public bool IsRageFull()
	{
		return _unit != null && _unit.IsRageFull();
	}

	public void ResetRage()
	{
		if (_unit != null)
			_unit.ResetRage();
	}

	public float GetRagePercent()
	{
		return (_unit != null) ? _unit.GetRagePercent() : 0f;
	}

	public void RemoveStatus(int statusId)
	{
		if (_unit != null)
			_unit.RemoveStatus(statusId);

		if (_hud != null)
			_hud.UpdateEffects();
	}

	public void GenerateBloodSplatters(Unit unit)
	{
		if (_colliders == null || unit == null)
			return;
	}

	/**
	 * Срабатывает когда чел попадает в область
	 * @param Collider collider
	 */
	void OnTriggerEnter(Collider collider)
	{
		// A weapon collider touching the unit raises HitColliderInUnit through GameLogic.
		if (collider.CompareTag("WeaponCollider"))
		{
			SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.HitColliderInUnit, this);
		}
	}

	/// <summary>
	/// Picks visible weapons from a card list when the holder has none. For deckId -1, a PvP
	/// opponent uses the opponent's deck and everyone else uses the account's active deck. For
	/// other ids, the lobby uses the server unit's non-empty deck; otherwise the deck database
	/// entry is used.
	/// </summary>
	private void SetupInitialWeapons()
	{
		if (_weaponHolder == null)
			return;

		if (_weaponHolder.HasWeapon())
			return;

		CardData[] cards;

		if (deckId == -1)
		{
			if (ServerRequest.isPvp && SingletonOneScene<GameLogic>.IsExists() && !SingletonOneScene<GameLogic>.Instance().IsOurTeam(team))
			{
				Debug.LogWarning("SetupInitialWeapons for enemy hero. ServerRequest.opponentData=" + ServerRequest.opponentData);
				int[] opponentDataDeck = ServerRequest.opponentData.deck;
				cards = new CardData[opponentDataDeck.Length];
				for (int i = 0; i < opponentDataDeck.Length; ++i)
					cards[i] = CardsDB.Get(opponentDataDeck[i]);
			}
			else
			{
				cards = ServerRequest.account.GetActiveDeck().ToCardsList();
			}
		}
		else
		{
			if (SingletonOneScene<LobbyLogic>.IsExists() && _unit != null && _unit.GetDeck() != null && _unit.GetDeck().Count > 0)
				cards = _unit.GetDeck().ToArray();
			else
				cards = DecksDB.Get(deckId).cards;
		}

		List<CardData> twoHandedWeapons = new List<CardData>();
		List<CardData> rangedWeapons = new List<CardData>();
		List<CardData> meleeWeapons = new List<CardData>();
		// Cards whose weapon model is two-handed go only into the two-handed list. All other
		// weapon cards are sorted into the ranged and melee lists by attack range.
		foreach (CardData card in cards)
		{
			if (!card.IsWeapon() || card.weapon == null)
				continue;

			Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);
			if (weapon != null && weapon.handType == Weapon.Hand.TwoHanded)
			{
				twoHandedWeapons.Add(card);
				continue;
			}
			if (card.weapon.attackRange == WeaponData.AttackRange.Ranged)
			{
				rangedWeapons.Add(card);
			}
			if (card.weapon.attackRange == WeaponData.AttackRange.Melee)
			{
				meleeWeapons.Add(card);
			}
		}

		// Each list is cut to its two best cards, with the first two possibly swapped.
		FindBestInitialWeapon(twoHandedWeapons, 2);
		FindBestInitialWeapon(rangedWeapons, 2);
		FindBestInitialWeapon(meleeWeapons, 2);

		// Random.Range(0, 100) yields 0 to 99, so each of these flags is true for 49 of the 100
		// values. Two-handed use is also forced when either one-handed list is empty.
		bool useTwoHand = UnityEngine.Random.Range(0, 100) > 50 || rangedWeapons.Count == 0 || meleeWeapons.Count == 0;
		bool isMeleeToSecondSlot = UnityEngine.Random.Range(0, 100) > 50;
		WeaponHolder holder = GetWeaponHolder();

		// twohand
		if (twoHandedWeapons.Count > 0 && useTwoHand)
			holder.EquipWeapon(twoHandedWeapons[0], false);
		// one hand
		else if (rangedWeapons.Count > 0 && meleeWeapons.Count > 0)
		{
			holder.EquipWeapon(meleeWeapons[0], isMeleeToSecondSlot);
			holder.EquipWeapon(rangedWeapons[0], !isMeleeToSecondSlot);
		}
		// only ranged
		else if (rangedWeapons.Count > 0)
		{
			holder.EquipWeapon(rangedWeapons[0], false);
			if (rangedWeapons.Count > 1)
			{
				holder.EquipWeapon(rangedWeapons[1], true);
			}
		}
		// only melee
		else if (meleeWeapons.Count > 0)
		{
			holder.EquipWeapon(meleeWeapons[0], false);
			if (meleeWeapons.Count > 1)
			{
				holder.EquipWeapon(meleeWeapons[1], true);
			}
		}
	}

	/// <summary>
	/// Changes the list in place. It sorts by rarity and then level, both descending, keeps the
	/// first cardsCount cards, and swaps the top two for 49 of the 100 random values. Rarities and
	/// levels 1/5, 3/2 and 3/4 sort to 3/4, 3/2, 1/5 and are then trimmed to 3/4 and 3/2.
	/// </summary>
	private void FindBestInitialWeapon(List<CardData> cards, int cardsCount)
	{
		if (cards == null || cards.Count == 0)
			return;

		cards.Sort(delegate(CardData firstCard, CardData secondCard)
			{
				int result = firstCard.rarity.CompareTo(secondCard.rarity);
				if (result == 0)
					result = firstCard.level.CompareTo(secondCard.level);
				return -result;
			});
		if (cards.Count > cardsCount)
			cards.RemoveRange(cardsCount, cards.Count - cardsCount);

		if (cards.Count > 1 && UnityEngine.Random.Range(0, 100) > 50)
		{
			CardData card = cards[0];
			cards[0] = cards[1];
			cards[1] = card;
		}
	}

	private bool IsDreadnought()
	{
		return GetAnimation() != null && GetAnimation().unitType == UnitAnimation.UnitType.ChaosDreadnought;
	}

	public bool IsWarrior()
	{
		return GetAnimation() != null && GetAnimation().unitType == UnitAnimation.UnitType.NecronWarrior;
	}

	private Quaternion CalculateRotationToTarget(Vector3 position)
	{
		Quaternion rot = Quaternion.identity;
		Weapon weapon = GetWeapon();
		// Turrets and units without a weapon aim with their root transform instead.
		if (type != ServerUnit.UnitType.Turret && weapon != null)
		{
			rot = Utils.GetRotation(weapon.transform, position); //это разворачиваемя только то оружие, которое используется
		}
		else
		{
			rot = Utils.GetRotation(GetTransform(), position);
		}

		return rot;
	}

	/**
	* сейчас воскрешение - Changeform. Появилась неясность со сменой сайда у юнитов из-за этого
	*/
	private bool IsChangeFromAction()
	{
		// Gates the floating stat-change texts shown by the listener callbacks below.
		return _unit != null && _unit.isChangeFromAction;
	}

	private void AddToDamageTextSpawner(DamageTextSpawner.SpawnText text)
	{
		if (GetHealth() != null)
			GetHealth().AddToDamageSpawner(text);
	}

	private void SendHealthToAnimation()
	{
		if (_animation != null && _unit != null)
			_animation.SetHealthPercent(_unit.healthPercent);
	}

	#region IListener implementation
	/**
	 * Когда юнит получает урон
	 * @param Card card */
	public void OnDamageReceived(int damage, ServerUnit user, CardData card)
	{
		// Reactivates the object first, so damage also reaches units that were hidden.
		gameObject.SetActive(true);

		if (!_isDead && _animation != null) {
			// The hit animation is told which weapon and which attacker side were involved. The
			// take-damage animation plays only when autoTakeDamage is set and the weapon is null
			// or has an animation damage type.
			Weapon weapon = SingletonOneScene<WeaponManager>.Instance().GetWeapon(card);
			_animation.SetDamageWeapon(weapon);

			Unit unit = null;
			if (user != null)
			{
				unit = SingletonOneScene<GameLogic>.Instance().FindUnit(user.id);
				_animation.SetDamageSide(unit);
			}

			if(_xRayController != null)
				_xRayController.SetDamagerAndWeapon(unit, weapon);

			if (autoTakeDamage)
			{
				if (weapon == null || weapon.HasAnimationDamageType())
					_animation.TakeDamage();
			}
		}

		if (!_isDead)
			SingletonOneScene<GameLogic>.Instance().SendEvent(GameLogic.Events.TakeDamage, this);

		// Health is reduced only for targetable units, and this reads _unit without a null check;
		// the animation then receives the new health percent either way.
		if (_health != null && _unit.IsTargetable())
			_health.Damage(damage, user, card);
		SendHealthToAnimation();

		if (user != null)
			GenerateBloodSplatters(SingletonOneScene<GameLogic>.Instance().FindUnit(user.id));
	}

	/**
	* Когда юнит лечится */
	public void OnHealReceived(int hp, ServerUnit user, CardData card)
	{
		if (_health != null)
		{
			_health.Heal(hp);
			SendHealthToAnimation();
		}
	}

	/**
	* Когда юнит помер */
	public void OnDeath()
	{
		// The death animation plays only when autoTakeDamage is set. Blood splatters are removed
		// and analytics are told about the death in every case.
		_isDead = true;
		if (_animation != null && autoTakeDamage)
			_animation.Death();

		if (_colliders != null) SkinnedBloodSplatters.Instance().RemoveBloodSplatters(_colliders);

		SingletonCrossScene<AnalyticsHelper>.Instance().OnUnitDied(this);
	}

	public void OnRevived()
	{
		// Clears the dead flag, resets the animation and restores health.
		_isDead = false;
		if (_animation != null)
			_animation.Reset();
		if (_health != null)
			_health.Restore();
	}

	/**
	 * Когда меняется защита*/
	public void OnDefenceChange(int defencePonits)
	{
		// A floating defence value appears only when IsChangeFromAction is true; the HUD refreshes
		// every time.
		if (IsChangeFromAction())
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Defence, defencePonits));

		if (_hud != null)
			_hud.UpdateDefence();
	}

	/**
	 * Когда меняется усилие*/
	public void OnEffortChanged(int value)
	{
		if (_hud != null)
			_hud.UpdateEffort();

		if (IsChangeFromAction())
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Effort, value));
	}

	/**
	 * Когда меняется очки действия*/
	public void OnActionPointsChanged(int value)
	{
		if (IsChangeFromAction())
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.ActionPoint, value));
	}

	/**
	 * Когда добавляются или изымаются карты*/
	public void OnHandChanged(int value)
	{
		if (IsChangeFromAction())
			AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.Cards, value));
	}

	/**
	 * Когда надевают аксессуары*/
	public void AccessoryAdded(int accesoryIndex)
	{
		// The index is cast straight to UnitAccessories.Type, so it must match that enum's values.
		UnitAccessories.Type accessoryType = (UnitAccessories.Type)accesoryIndex;

		if (_accessories != null)
			_accessories.EquipAccessory(accessoryType);
	}

	/**
	 * Когда меняется второе дыхание*/
	public void OnRageChanged(float ragePercent)
	{
		SingletonOneScene<GameLogic>.Instance().UpdateRageProgress(this);
	}

	/**
	 * Когда меняются характеристики юнита*/
	public void OnSetStats()
	{
		// Copies the server health into the Health component, refreshes the whole HUD and updates
		// the rage progress.
		if (GetHealth() != null && _unit != null)
			GetHealth().health = _unit.health;

		if (_hud != null)
			_hud.UpdateAll();

		SingletonOneScene<GameLogic>.Instance().UpdateRageProgress(this);
	}

	/**
	 * При сломанной единице амуниции*/
	public void OnEquipmentDestroyed()
	{
		AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.None, LocalizationUtils.LocalizeText("unit_popup_equipment_destroyed")));
	}

	public void OnStatusAdd(Status status)
	{
		// The status name is localized from the key "CardName_" followed by the status card's id.
		AddToDamageTextSpawner(new DamageTextSpawner.SpawnText(DamageTextSpawner.SpawnText.IconType.None, LocalizationUtils.LocalizeText("CardName_" + status.card.id)));
	}

	public void OnStatusRemove(Status status)
	{
		// When a status is removed, its localized name is shown wrapped in [s] tags.
		if (_health != null)
			_health.SpawnText("[s]" + LocalizationUtils.LocalizeText("CardName_" + status.card.id) + "[/s]");
	}

	public void OnStartDisappear()
	{
		// Disables every child projector and hides the shadow plane.
		Projector[] projecotors = GetComponentsInChildren<Projector>();
		foreach (Projector projector in projecotors)
		{
			projector.enabled = false;
		}
		if (_shadowPlane != null)
			_shadowPlane.SetActive(false);
	}

	public void OnStartXRay()
	{
		if (IsSupportXRay())
			_xRayController.StartXRay();
	}
	#endregion

	public void SetOnDestroyCallback(Action<int> action)
	{
		_onDestroyCallback = action;
	}

	void OnDestroy()
	{
		if (_onDestroyCallback != null)
		{
			// Passes questObjectId to the callback registered with SetOnDestroyCallback.
			_onDestroyCallback(questObjectId);
		}
	}

	public void SetCurrentLogic(AbstractLogic logic)
	{
		// HasCurrentsLogic reports whether any logic has been set here.
		_currentLogic = logic;
	}

	public bool HasCurrentsLogic()
	{
		return _currentLogic != null;
	}
}
