/*
 * Decides whether a trigger card reacts to another card's use, and holds the actions the reaction
 * produces. Setup loads two conditions from the trigger card's data and records whether the card
 * owner is the user or the target. CheckConditionAndCreateAction tests both conditions and, if
 * they pass, queues actions through ActionFactory. ApplyEffect then runs those actions and marks
 * the trigger as calculated, after which no more actions can be created. Only _actions and
 * _calculated carry Data codes, and SetupFromData binds those stored actions to a level. The
 * _power field is shared state: some conditions set it, and every action created afterwards
 * receives it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SelroVan.Actions;
using Action = SelroVan.Actions.Action;
using SelroVan.GameData;
using SelroVan.Areas;

namespace SelroVan.Triggers {
	[SendableClass]
	public class Trigger {
		public struct Condition {
			public enum CheckWhenType {
				WhenWeUse,
				WhenUseOnUs,
				WhenWeUseThis
			}

			public enum Type {
				None,
				AttackOnLesserDistance,
				AttackOnGreaterDistance,
				AttackOnRangeDistance,
				AlwaysTrue,
				WeaponType,
				Chance,
				HealthPercentLessEqual,
				HealthPercentGreaterEqual,
				HasDefence,
				WeaponHandType,
				IsMelee,
				IsAttack,
				IsOverwatch,
				UnitsNumLessEqual,
				UnitsNumGreaterEqual,
				CheckWeaponTag,
				IsRageFull,
				ForEachUnitNear,
				WeaponAmmoType,
				ForEachDefencePoint,
				HasEquipment
			}

			public enum UnitsKind {
				Allies,
				Enemies,
				AllyMainHero,
				EnemyMainHero,
				All
			}

			public Type type;
			public CheckWhenType checkWhenType;
			public int param1;
			public int param2;

			public void Clear() {
				type = Type.None;
				param1 = param2 = 0;
			}

			public bool IsWhenWeUse() {
				return checkWhenType == CheckWhenType.WhenWeUse;
			}

			public bool IsWhenUseOnUs() {
				return checkWhenType == CheckWhenType.WhenUseOnUs;
			}

			public bool IsWhenWeUseThis() {
				return checkWhenType == CheckWhenType.WhenWeUseThis;
			}
		}

		[Data(code = 0)]
		List<Action> _actions = new List<Action>();
		// calculated trigger has fields with already known data(simulator usage)
		[Data(code = 1)]
		bool _calculated = false;
		/// <summary>
		/// A condition whose type stays None passes, so a card that uses only one condition leaves
		/// the other as None.
		/// </summary>
		Condition _firstCondition = new Condition ();
		Condition _secondCondition = new Condition ();
		ServerUnit _user = null;
		CardData _userCard = null;
		CardData _card = null;
		ServerUnit _cardOwner;
		bool _isTarget = false;
		LevelData _level = null;
		int _power = 1;

		CardData.AdditionActionTargetType _triggerActionTargetType;
		/// <summary>
		/// Ensures that each trigger adds at most one action aimed at the card owner's own cell.
		/// </summary>
		bool _actionForSelfUseCreated = false;

		/// <summary>
		/// _isTarget is true when the card being used belongs to someone other than the trigger's
		/// owner. A ModifyParam trigger always targets Targets, whatever target type the card
		/// names.
		/// </summary>
		public void Setup(ServerUnit cardOwner, CardData card, ServerUnit user, CardData userCard) {
			_firstCondition.Clear ();
			_secondCondition.Clear ();

			_card = card;
			_cardOwner = cardOwner;
			_user = user;
			_userCard = userCard;
			_isTarget = _cardOwner != _user;
			_power = 1;

			GetParametersFromCard();

			_triggerActionTargetType = _card.triggerAction == CardData.ActionType.ModifyParam ?
				CardData.AdditionActionTargetType.Targets : _card.triggerActionTargetType;
		}

		public void SetupFromData(LevelData level) {
			_level = level;

			foreach (var action in _actions) {
				action.SetDataFromParameters (level);
			}
		}

		public bool CheckCondition(LevelData level, CellData targetCell) {
			_level = level;
			
			if (!_card.isTrigger) {
				return false;
			}

			return CheckCondition (_firstCondition, _user, _userCard, targetCell) && 
				CheckCondition (_secondCondition, _user, _userCard, targetCell);
		}

		public bool CheckConditionAndCreateAction(LevelData level, CardActionMutableData cardMutableData, CellData targetCell) {
			if (_calculated) {
				throw new Exception ("Dont' call this method for calculated trigger!");
			}

			_level = level;

			// A Self-only trigger that already added its action stops here and returns false.
			if (!_card.isTrigger || (_triggerActionTargetType == CardData.AdditionActionTargetType.Self &&
				_actionForSelfUseCreated)) {
				return false;
			}

			if (CheckCondition (_firstCondition, _user, _userCard, targetCell) &&
				CheckCondition (_secondCondition, _user, _userCard, targetCell)) {
				CellData cell = targetCell;

				// When the owner was the target, Targets and SelfAndTargets actions are aimed back
				// at the unit that used the card.
				if (_triggerActionTargetType == CardData.AdditionActionTargetType.Targets ||
						_triggerActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets) {
					if (_isTarget) {
						cell = _user.GetCell ();
					}
				}

				if (!_actionForSelfUseCreated) {
					// A self action is added for Self and SelfAndTargets, and also when the owners
					// uses the card on their own cell.
					if (_triggerActionTargetType == CardData.AdditionActionTargetType.Self ||
						_triggerActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets ||
						(_cardOwner == _user && _cardOwner.GetCell().Equals(cell))) {						
						CreateAndAddAction (_cardOwner.GetCell (), cardMutableData);
						_actionForSelfUseCreated = true;
					}
				}

				// A second action goes to the chosen cell only when that cell is not the owner's
				// own cell. The method returns true whenever both conditions pass, even if no
				// action was added.
				if (cell != _cardOwner.GetCell () && 
					_triggerActionTargetType != CardData.AdditionActionTargetType.Self) {
					CreateAndAddAction (cell, cardMutableData);
				}

				return true;
			}

			return false;
		}

		public void ApplyEffect(LevelData level) {
			_level = level;

			foreach (var action in _actions) {
				action.Use (_level);
			}

			// After this, CheckConditionAndCreateAction throws, so the actions created beforehand
			// are kept as they are.
			_calculated = true;
		}

		bool CheckCondition(Condition condition, ServerUnit user, CardData userCard, CellData targetCell) {
			// WhenWeUse and WhenWeUseThis fail when the owner is the target, and WhenUseOnUs fails
			// when the owner is the user. This filter applies even when the condition type is
			// None.
			if (((condition.IsWhenWeUse() || condition.IsWhenWeUseThis()) && _isTarget) || (condition.IsWhenUseOnUs() && !_isTarget)) {
				return false;
			}

			if (condition.type == Condition.Type.None) {
				return true;
			}

			// The target unit is looked up on the user's level, while the unit-count cases below
			// read _level, which the public callers set first.
			LevelData level = user.GetLevelData ();
			ServerUnit targetUnit = level.FindUnit (targetCell);
			if (targetUnit == null && _triggerActionTargetType == CardData.AdditionActionTargetType.Targets) {
				return false;
			}

			bool result = false;

			switch (condition.type) {
			case Condition.Type.AttackOnLesserDistance:
			case Condition.Type.AttackOnGreaterDistance:
			case Condition.Type.AttackOnRangeDistance:
				if (!userCard.IsWeapon()) {
					break;
				}

				// Distance is measured from the user's cell. For AttackOnRangeDistance with param1
				// 2 and param2 4, distances 2, 3 and 4 pass.
				int distance = GetDistance (user.GetCell (), targetCell);
				if ((condition.type == Condition.Type.AttackOnLesserDistance &&
					 distance <= condition.param1) ||
					(condition.type == Condition.Type.AttackOnGreaterDistance &&
					 distance >= condition.param1) ||
					(condition.type == Condition.Type.AttackOnRangeDistance &&
					 distance >= condition.param1 && distance <= condition.param2)) {
					result = true;
				}
				break;
			case Condition.Type.AlwaysTrue:
				result = true;
				break;
			case Condition.Type.WeaponType:
				result = userCard.weapon != null && userCard.weapon.id == condition.param1;
				break;
			case Condition.Type.Chance:
				// Passes when the roll from GameUtils.Random(100) is below param1.
				int rand = GameUtils.Random (100);
				result = rand < condition.param1;
				break;
			case Condition.Type.HealthPercentLessEqual:
			case Condition.Type.HealthPercentGreaterEqual:
				// A param2 of 0 checks the card owner's health, and any other value checks the
				// target's, failing when there is no target unit.
				if (condition.param2 != 0 && targetUnit == null) {
					break;
				}
				var health = condition.param2 == 0 ? _cardOwner.healthPercent : targetUnit.healthPercent;
				result = (condition.type == Condition.Type.HealthPercentLessEqual && health <= condition.param1) ||
					     (condition.type == Condition.Type.HealthPercentGreaterEqual && health >= condition.param1);
				break;
			case Condition.Type.HasDefence:
				// A nonzero param1 requires the target to have defence, and 0 requires it to have
				// none. HasEquipment below follows the same rule.
				result = targetUnit != null && ((targetUnit.HasDefence() && condition.param1 != 0) || (!targetUnit.HasDefence() && condition.param1 == 0));
				break;
			case Condition.Type.WeaponHandType:
				result = userCard.handType == (CardData.HandType)condition.param1 && userCard.IsWeapon();
				break;
			case Condition.Type.IsMelee:
				// A param1 of 1 passes melee weapons and 0 passes ranged ones. Other values never
				// pass.
				result = userCard.IsWeapon() && userCard.weapon != null
				&& ((userCard.weapon.attackRange == WeaponData.AttackRange.Melee && 
					condition.param1 == 1) || 
					(userCard.weapon.attackRange == WeaponData.AttackRange.Ranged &&
				condition.param1 == 0));
				break;
			case Condition.Type.IsAttack:
				result = userCard.IsWeapon();
				break;
			case Condition.Type.IsOverwatch:
				result = userCard.IsWeapon() && userCard.GetOverwatchPercent() > 0 && user.IsOverwatchUsed();
				break;
			case Condition.Type.UnitsNumLessEqual:
			case Condition.Type.UnitsNumGreaterEqual:
				int num = 0;
				foreach (var unit in _level.units) {
					// Counts living units on the owner's team with unit type param1, leaving out
					// the owner, and compares the count with param2.
					if (unit.IsDead() || unit.team != _cardOwner.team || unit == _cardOwner || unit.GetUnitType() != (ServerUnit.UnitType)condition.param1) {
						continue;
					}
					num++;
				}
				result = (condition.type == Condition.Type.UnitsNumLessEqual && num <= condition.param2) ||
					(condition.type == Condition.Type.UnitsNumGreaterEqual && num >= condition.param2);
				break;
			case Condition.Type.CheckWeaponTag:
				if (userCard.weapon != null) {
					// A tag parameter of 0 means that slot is unused, and the condition passes if
					// either used tag is on the weapon.
					var result1 = condition.param1 != 0 && userCard.weapon.HasTag((WeaponData.Tags)condition.param1);
					var result2 = condition.param2 != 0 && userCard.weapon.HasTag((WeaponData.Tags)condition.param2);
					result = result1 || result2;
				}
				break;
			case Condition.Type.IsRageFull:
				result = _cardOwner.IsRageFull();
				break;
			case Condition.Type.ForEachUnitNear:
				{
					int num2 = GetUnitsCountNearMe(condition.param2, (Condition.UnitsKind)condition.param1);
					if (num2 > 0) {
						result = true;
						// Actions created later get the number of nearby units as their power, for
						// example 3 adjacent enemies give power 3.
						_power = num2;
					}
				}
				break;
			case Condition.Type.WeaponAmmoType:
				result = userCard.IsWeapon() && userCard.weapon != null 
					&& userCard.weapon.ammoType == condition.param1;
				break;
			case Condition.Type.ForEachDefencePoint:
				result = _cardOwner.defencePoints > 0;
				// Here _power is set even when the condition fails. Setup is the only place that
				// resets it to 1.
				_power = _cardOwner.defencePoints;
				break;
			case Condition.Type.HasEquipment:
				result = targetUnit != null && ((targetUnit.HasEquipment() && condition.param1 != 0) || (!targetUnit.HasEquipment() && condition.param1 == 0));
				break;
			}

			return result;
		}

		/// <summary>
		/// Counts movable units in a round area around the card owner, with the radius raised to at
		/// least 1. The main-hero kinds stop at the first match, so they return only 0 or 1.
		/// </summary>
		int GetUnitsCountNearMe(int radius, Condition.UnitsKind kind) {
			if (radius < 1) {
				radius = 1;
			}

			int num = 0;
			int team = _cardOwner.team;
			Area area = AreaFactory.Create(CardData.AreaType.Round);
			area.Init(_cardOwner.GetCell().i, _cardOwner.GetCell().j, _cardOwner.direction, 
				1, radius, false);
			area.PrepareForIterate();
			int i, j;
			while (area.GetNextCell(out i, out j)) {
				var cell = _level.map.GetCellData(i, j);
				// Cells outside the map come back null and are skipped.
				if (cell == null) {
					continue;
				}

				ServerUnit occupant = cell.occupant;
				if (occupant == null || !occupant.IsMovable()) {
					continue;
				}

				bool isAlly = occupant.team == team;

				if (kind == Condition.UnitsKind.All || (kind == Condition.UnitsKind.Allies && isAlly) ||
					(kind == Condition.UnitsKind.Enemies && !isAlly)) {
					num++;
				} else if ((kind == Condition.UnitsKind.AllyMainHero && isAlly && occupant.IsMainHero()) ||
					(kind == Condition.UnitsKind.EnemyMainHero && !isAlly && occupant.IsMainHero())) {
					num++;
					break;
				}
			}

			return num;
		}

		/// <summary>
		/// Every action is created from the card owner's side, takes the current _power, and is
		/// kept until ApplyEffect uses it.
		/// </summary>
		void CreateAndAddAction(CellData targetCell, CardActionMutableData cardMutableData) {
			var action = ActionFactory.Create (_card.triggerAction, _level);
			action.SetData (_cardOwner, _card, Action.DataType.Trigger, targetCell, -1);
			action.SetCardActionMutableData (cardMutableData);
			action.SetPower (_power);

			_actions.Add (action);
		}

		/// <summary>
		/// Returns the larger axis difference between the two cells, so a diagonal step counts as
		/// one. From (2,3) to (5,4): dx 3, dy 1, giving 3. Either cell being null gives 0.
		/// </summary>
		int GetDistance(CellData src, CellData dst) {
			if (src == null || dst == null) {
				return 0;
			}

			int dx = Math.Abs (dst.i - src.i);
			int dy = Math.Abs (dst.j - src.j);

			return dx > dy ? dx : dy;
		}

		void GetParametersFromCard() {
			if (_card == null || !_card.isTrigger) {
				return;
			}

			// triggerParameters must hold at least four values: slots 0 and 1 feed the first
			// condition, and slots 2 and 3 feed the second.
			_firstCondition.type = _card.firstTriggerCondition;
			_firstCondition.checkWhenType = _card.firstTriggerCheckType;
			_firstCondition.param1 = _card.triggerParameters [0];
			_firstCondition.param2 = _card.triggerParameters [1];

			_secondCondition.type = _card.secondTriggerCondition;
			_secondCondition.checkWhenType = _card.secondTriggerCheckType;
			_secondCondition.param1 = _card.triggerParameters [2];
			_secondCondition.param2 = _card.triggerParameters [3];
		}

		/// <summary>
		/// Lists each stored action followed by the calculated flag.
		/// </summary>
		public override string ToString() {
			var sb = new StringBuilder ();
			sb.Append ("Trigger(");
			if (_actions != null && _actions.Count > 0) {
				sb.Append ("Actions[");
				foreach (var action in _actions) {
					sb.Append (action.ToString ()).Append (";");
				}
				sb.Append ("];");
			}
			sb.Append (" calculated: ").Append (_calculated).Append (";");

			sb.Append (")");
			return sb.ToString ();
		}
	}
}
