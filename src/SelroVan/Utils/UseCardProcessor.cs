/*
 * Resolves one card use by a unit against a target cell. It finds the affected cells and builds an
 * action for each, then collects trigger cards from the user's and the targets' hands, equipment
 * and buffs. It drops the fired trigger cards, applies custom parameter modifiers, and runs
 * triggers and actions in that order. The first Use computes all of this from the first Setup's
 * inputs. Later Uses rebuild the stored actions and triggers from their own data after the
 * level-only Setup restores unit, card and target from _parameters.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using SelroVan.Triggers;
using SelroVan;
using SelroVan.Actions;
using Action = SelroVan.Actions.Action;
using SelroVan.Areas;
using SelroVan.GameData;
using SelroVan.Buffs;

namespace SelroVan.Utils
{
    [SendableClass]
    public class UseCardProcessor
    {
        /// <summary>
        /// Slots of _parameters; MaxParam is the array length, not a slot.
        /// </summary>
        private enum Param
        {
            UnitId = 0,
            CardId = 1,
            TargetCellI = 2,
            TargetCellJ = 3,
            MaxParam = 4,
        }

        /// <summary>
        /// Actions in creation order: one main action per target, then one additional action per
        /// target, then one on the user's cell; trigger checks pair the leading main actions with
        /// targets by index.
        /// </summary>
        [Data(code = 0)]
		private List<Action> _actions = new List<Action>();
		/// <summary>
		/// Unit id, card id and target cell i and j, with -1 for any missing value; the level-only
		/// Setup reads unit, card and cell back from these.
		/// </summary>
		[Data(code = 1)]
        private int[] _parameters = new int[(int)Param.MaxParam];
        /// <summary>
        /// Set at the end of the first Use; after that, Use rebuilds actions and triggers from
        /// their stored data instead of recomputing targets.
        /// </summary>
        [Data(code = 2)]
        private bool _calculated = false;
        /// <summary>
        /// Not tagged with Data; the level-only Setup resets it to false, so DropTriggerCards runs
        /// again after each such Setup.
        /// </summary>
        private bool _triggerCardsDropped;
		
		[Data(code = 3)]
		private List<Trigger> _triggers = new List<Trigger>();
        /// <summary>
        /// Flat pairs of unit id then card id for trigger cards to remove after firing;
        /// _triggerCards holds the same kind of pairs for every fired trigger, droppable or not.
        /// </summary>
        [Data(code = 4)]
        private List<int> _triggerCardsForDrop = new List<int>();
        [Data(code = 5)]
		private List<int> _triggerCards = new List<int>();
        /// <summary>
        /// Triggers fired so far in the current CheckTriggerCards call; reset at its start and
        /// passed to CheckAndApplyTriggersUsed.
        /// </summary>
        private int _triggersUsedCounter;
        private List<int[]> _customModifierParameters = new List<int[]>();

        private ServerUnit _unit;
        private CardData _card;
        /// <summary>
        /// Equipment slot of the played card; -1 skips the weapon improvement check in
        /// CheckTriggerCards.
        /// </summary>
        private int _equipmentSlot;
        private CellData _target;
		private LevelData _level;
		private int _qtePercent;
        private bool _shouldCheckTriggerCards = true;
        /// <summary>
        /// Zero leaves each main action's power as it is; any other value is passed to SetPower.
        /// </summary>
        private int _actionsPower;

        public UseCardProcessor() { }

        /// <summary>
        /// First-use setup: stores the inputs and records their ids in _parameters; qtePercent and
        /// shouldCheckTriggerCards default to -1 and true.
        /// </summary>
        public void Setup(ServerUnit unit, CardData card, int cardIndex, CellData target, LevelData level, int qtePercent = -1, bool shouldCheckTriggerCards = true)
        {
            _unit = unit;
            _card = card;
            _equipmentSlot = ServerUnit.ConvertToEquipmentSlot(cardIndex);
            _target = target;
            _level = level;
            _qtePercent = qtePercent;
            _shouldCheckTriggerCards = shouldCheckTriggerCards;
            ConvertToParameters();
        }

        /// <summary>
        /// Replay setup: binds to a level, restores unit, card and target from _parameters, and
        /// re-arms DropTriggerCards.
        /// </summary>
        public void Setup(LevelData level)
        {
            _level = level;
            ConvertFromParameters(_level); 
            _triggerCardsDropped = false;
        }

        /// <summary>
        /// The order matters: triggers need the actions to exist, cards are dropped only after
        /// triggers are collected, modifiers change action data before any action runs, and
        /// triggers apply their effects before the actions inside UseActions. On the calculated
        /// path targets stays null; every step that reads it returns or takes another branch first.
        /// </summary>
        public void Use()
        {
            HashSet<CellData> targets = null;

            if (!_calculated)
            {
                targets = GetTargets(_unit, _card, _target, _level);
                ValidateTargets(targets);
            }

            CreateAndPrepareAllActions(targets);
            CreateAndPrepareTriggers(targets);
            DropTriggerCards();
            ApplyCustomModifierActions(targets);
            UseActions();

            _calculated = true;
        }

        /// <summary>
        /// Only unit-targeted cards are checked; they need at least one target cell with an
        /// occupant, and an empty set throws.
        /// </summary>
        private void ValidateTargets(IEnumerable<CellData> targets)
        {
            if (!_card.IsUnitTargeted())
            {
                return;
            }

            foreach (var target in targets)
            {
                if (target.occupant != null)
                {
                    return;
                }
            }

            throw new Exception("No targets found");
        }

        /// <summary>
        /// True if any created action reports its target will die; false when there are no actions.
        /// </summary>
        public bool TargetWillDie()
        {
            foreach (Action action in _actions)
            {
                if (action.TargetWillDie())
                {
                    return true;
                }
            }

            return false;
        }

		public List<int> GetTriggerCards()
		{
			return _triggerCards;
		}

        /// <summary>
        /// Each array becomes one ModifyParam pass over the main actions on the next first-run Use;
        /// null throws.
        /// </summary>
        public void AddCustomModifierParameters(int[] parameters)
        {
            if (parameters == null)
            {
                throw new Exception("Wrong parameters");
            }

            _customModifierParameters.Add(parameters);
        }

        public void SetActionsPower(int power)
        {
            if (_calculated)
            {
                throw new Exception("You should set actions power before calculations.");
            }
            
            _actionsPower = power;
        }

        /// <summary>
        /// Reports only the first action, the main action on the first target; throws if Use has
        /// not run yet.
        /// </summary>
        public bool IsDealAtLeastOneDamage()
        {
            if (!_calculated)
            {
                throw new Exception("You should call this function after use");
            }
            return _actions[0].IsDealAtLeastOneDamage();
        }

        /// <summary>
        /// Returns the target of a Damage action that has already run and dealt no damage;
        /// otherwise null.
        /// </summary>
        public CellData MissedTarget(Action action)
        {
            if (action.IsCalculated() && action.actionType == CardData.ActionType.Damage)
            {
                if (!action.IsDealAtLeastOneDamage())
                {
                    return action.GetTarget();
                }
            }
            return null;
        }

        #region private

        /// <summary>
        /// Main actions follow the enumeration order of targets, so _actions[k] belongs to the k-th
        /// target. Each gets its own CardActionMutableData built from the card's action type and
        /// parameters, which triggers and modifiers later change. Additional actions get no mutable
        /// data here.
        /// </summary>
        private void CreateAndPrepareAllActions(HashSet<CellData> targets)
        {
            if (!_calculated)
            {
                foreach (CellData target in targets)
                {
                    var mutableData = new CardActionMutableData(_card, _card.actionType, _card.actionParameters);

                    Action action = ActionFactory.Create(_card.actionType, _level);
                    action.SetData(_unit, _card, Action.DataType.Normal, target, _qtePercent);
                    action.SetCardActionMutableData(mutableData);

                    _actions.Add(action);

                    if (_actionsPower != 0)
                    {
                        action.SetPower(_actionsPower);
                    }
                }

                if (_card.HasAdditionalAction())
                {
                    // Targets and SelfAndTargets add one additional action per target.
                    // SelfAndTargets and Self add one more on the user's own cell, so
                    // SelfAndTargets yields both.
                    if (_card.additionalActionTargetType == CardData.AdditionActionTargetType.Targets ||
                        _card.additionalActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets)
                    {
                        foreach (CellData target in targets)
                        {
                            var action = ActionFactory.Create(_card.additionalActionType, _level);
                            action.SetData(_unit, _card, Action.DataType.Additional, target, _qtePercent);
                            _actions.Add(action);
                        }
                    }

                    if (_card.additionalActionTargetType == CardData.AdditionActionTargetType.SelfAndTargets ||
                        _card.additionalActionTargetType == CardData.AdditionActionTargetType.Self)
                    {
                        var action = ActionFactory.Create(_card.additionalActionType, _level);
                        action.SetData(_unit, _card, Action.DataType.Additional, _unit.GetCell(), _qtePercent);
                        _actions.Add(action);
                    }
                }
            }
            else
            {
                // Calculated path: stored actions rebuild their runtime data from their own
                // parameters against the current level.
                foreach (var action in _actions)
                {
                    action.SetDataFromParameters(_level);
                }
            }
        }

        private void UseActions()
        {
            // Triggers apply their effects before any action is used.
            foreach (var trigger in _triggers)
            {
                trigger.ApplyEffect(_level);
            }

            if (_actions.Count == 0)
            {
                return;
            }

            for (int i = 0; i < _actions.Count; ++i)
            {
                _actions[i].Use(_level);

                // After a miss, later actions on the same cell are removed, searching from index
                // max(Count/2, i+1). With 2 targets and per-target additional actions there are 4
                // actions, so a miss at i=0 searches from max(2,1)=2, where the additional actions
                // begin. j is stepped back after RemoveAt so the shifted element is not skipped,
                // and the outer loop re-reads Count.
                CellData missedTarget = MissedTarget(_actions[i]);

                if (missedTarget != null)
                {
                    int minId = Math.Max(_actions.Count / 2, (i + 1));

                    for (int j = minId; j < _actions.Count; ++j)
                    {
                        if (missedTarget.Equals(_actions[j].GetTarget()))
                        {
                            _actions.RemoveAt(j);
                            j--;
                        }
                    }
                }
            }
        }

        private void CreateAndPrepareTriggers(HashSet<CellData> targets)
        {
            // Skipped entirely when shouldCheckTriggerCards was false.
            if (!_shouldCheckTriggerCards)
            {
                return;
            }

            if (!_calculated)
            {
                CellData[] targetsArray = new CellData[targets.Count];
                targets.CopyTo(targetsArray);

                // First pass: the user's triggers, with the i-th target paired to the i-th action.
                CheckTriggerCards(_unit, targetsArray, _actions.ToArray(), true);

                // Second pass: each occupied target's unit checks its own triggers against the
                // user's cell, paired with the main action created for that target.
                targetsArray = new[] { _unit.GetCell() };
                Action[] actionsArray = new Action[1];

                // index follows the same enumeration of targets as CreateAndPrepareAllActions, so
                // _actions[index] is that target's main action. It advances even for empty cells
                // to keep that pairing.
                int index = -1;

                foreach (var target in targets)
                {
                    index++;

                    ServerUnit unit = _level.FindUnit(target);
                    if (unit == null)
                    {
                        continue;
                    }

                    actionsArray[0] = _actions[index];
                    CheckTriggerCards(unit, targetsArray, actionsArray, false);
                }
            }
            else
            {
                // Calculated path: stored triggers rebuild from their own data, and no trigger
                // cards are checked again.
                foreach (Trigger trigger in _triggers)
                {
                    trigger.SetupFromData(_level);
                }
            }
        }

        /// <summary>
        /// Checks one unit's trigger sources in this order: hand cards usable from hand, dropped
        /// after firing; the played card's weapon improvement; equipment usable from equipment,
        /// dropped only if IsOnlyEquip; the played card itself when this unit is the user; then
        /// buff triggers of the unit and of its owner.
        /// </summary>
        private void CheckTriggerCards(ServerUnit unit, CellData[] targets, Action[] actions, bool unitIsUser)
        {
            // Reset on each call so CheckAndApplyTriggersUsed sees only this unit's count.
            _triggersUsedCounter = 0;

            foreach (CardData card in unit.GetHand())
            {
                if (!card.isTrigger || !card.TriggerCanBeUsedFromHand())
                {
                    continue;
                }

                CheckTriggerCard(unit, card, targets, actions, true);    
               
            }

            if (_unit == unit && _equipmentSlot != -1)
            {
                var card = unit.GetEquipment()[_equipmentSlot].weaponImprovement;

                if (card != null)
                {
                    CheckTriggerCard(unit, card, targets, actions);
                }
            }

            foreach (var equipmentSlot in unit.GetEquipment())
            {
                if (!equipmentSlot.HasCard() || !equipmentSlot.card.TriggerCanBeUsedFromEquipment())
                {
                    continue;
                }

                CheckTriggerCard(unit, equipmentSlot.card, targets, actions, equipmentSlot.card.IsOnlyEquip());
            }

            if (unitIsUser && _unit == unit && _card.isTrigger)
            {
                CheckTriggerCard(unit, _card, targets, actions);
            }

            // Called before buff triggers are checked, so triggers fired from buffs are not part
            // of this count.
            unit.CheckAndApplyTriggersUsed(_triggersUsedCounter);

            var buffTriggerCards = unit.GetBuffsTriggerCards(Buff.EventType.UnitUseCard);

            foreach (var triggerCard in buffTriggerCards)
            {
                CheckTriggerCard(unit, triggerCard, targets, actions);
            }

            if (unit.CanHasOwner() && unit.owner != null)
            {
                buffTriggerCards = unit.owner.GetBuffsTriggerCards(Buff.EventType.UnitUseCard);

                // _unit is swapped to the owner while owner buff triggers are checked, because
                // CheckTriggerCard passes _unit to Trigger.Setup as the card user; it is restored
                // afterwards.
                var u = _unit;
                _unit = unit.owner;

                foreach (var triggerCard in buffTriggerCards)
                {
                    CheckTriggerCard(unit.owner, triggerCard, targets, actions);
                }

                _unit = u;
            }
        }

        /// <summary>
        /// Builds a trigger and tests its condition on each target paired with the action at the
        /// same index, so actions must be at least as long as targets. If any pair matches, the
        /// trigger is kept, counted and recorded by unit and card id. A droppable card with
        /// checkForDrop set is also queued for DropTriggerCards.
        /// </summary>
        private void CheckTriggerCard(ServerUnit unit, CardData card, CellData[] targets, Action[] actions, bool checkForDrop = false)
        {
            if (!card.isTrigger)
            {
                return;
            }

            Trigger trigger = new Trigger();
            trigger.Setup(unit, card, _unit, _card);
            bool result = false;

            for (int i = 0; i < targets.Length; ++i)
            {
                if (trigger.CheckConditionAndCreateAction(_level, actions[i].GetCardMutableData(), targets[i]))
                {
                    result = true;
                }
            }

            if (result)
            {
                _triggers.Add(trigger);

                if (!card.isNotDroppableTrigger && checkForDrop)
                {
                    _triggerCardsForDrop.Add(unit.id);
                    _triggerCardsForDrop.Add(card.id);
                }

				_triggerCards.Add(unit.id);
				_triggerCards.Add(card.id);

                _triggersUsedCounter++;
            }
        }

        /// <summary>
        /// Reads _triggerCardsForDrop as pairs of unit id and card id. Units no longer on the level
        /// are skipped. A card the unit has equipped is destroyed, and any other card is dropped
        /// from the hand by its index.
        /// </summary>
        private void DropTriggerCards()
        {
            if (_triggerCardsDropped)
            {
                return;
            }

			for (int i = 0; i < _triggerCardsForDrop.Count; i += 2)
			{
				ServerUnit unit = _level.FindUnit(_triggerCardsForDrop[i]);

				if (unit == null)
				{
					continue;
				}

				CardData card = CardsDB.Get(_triggerCardsForDrop[i + 1]);

                if (card.IsEquip() && unit.IsEquipped(card))
                {
                    unit.DestroyEquippedCard(card);
                }
                else
                {
                    unit.DropCardFromHand(unit.GetHand().IndexOf(card));
                }
			}

            _triggerCardsDropped = true;
        }

        /// <summary>
        /// Runs only on the first Use. One ModifyParam action, created without a level, is reused
        /// for every pass. Each parameter array is applied to the mutable data of _actions[0]
        /// through _actions[targets.Count-1], the main actions, before they are used. The list is
        /// cleared afterwards so passes are not repeated.
        /// </summary>
        private void ApplyCustomModifierActions(HashSet<CellData> targets)
        {
            if (_calculated)
            {
                return;
            }

            var action = ActionFactory.Create(SelroVan.GameData.CardData.ActionType.ModifyParam, null);

            foreach (int[] parameters in _customModifierParameters)
            {
                for (int i = 0; i < targets.Count; ++i)
                {
                    action.SetData(null, null, Action.DataType.Normal, null);
                    action.SetCardActionParameters(parameters);
                    action.SetCardActionMutableData(_actions[i].GetCardMutableData());
                    action.Use(_level);
                }
            }

            _customModifierParameters.Clear();
        }

        /// <summary>
        /// Every front cell is tried as an area origin. The target is in range if it, or any cell
        /// its occupant covers, lies inside one of these areas; otherwise this throws.
        /// AffectAllTargets cards also collect every map cell in each area except cells the user
        /// occupies. Damaging cards keep only cells BulletTracer reaches from the user's cell.
        /// </summary>
        private HashSet<CellData> GetTargets(ServerUnit unit, CardData card, CellData target, LevelData level)
        {
			if (unit == null || card == null || target == null || level == null)
			{
				throw new Exception("Wrong parameters !unit: " + (unit == null) + " card: " + (card == null) + " target: " + (target == null) + " level: " + (level == null));
			}

			var result = new HashSet<CellData>();

            bool find = false;
            Area area = AreaFactory.Create(card.areaType);
            var frontCells = unit.GetFrontCells();

            foreach (CellData cell in frontCells)
            {
                area.Init(cell.i, cell.j, unit.direction, card.MinRange(), card.MaxRange());
                if (!find)
                {
                    if (area.IsInside(target.i, target.j))
                    {
                        find = true;
                    }
                    else
                    {
                        if (target.occupant != null)
                        {
                            foreach (var occupedCell in target.occupant.GetOccupiedCells())
                            {
                                if (area.IsInside(occupedCell.i, occupedCell.j))
                                {
                                    find = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                if (card.AffectAllTargets())
                {
                    area.PrepareForIterate();
                    int i, j;
                    while (area.GetNextCell(out i, out j))
                    {
                        CellData c = level.map.GetCellData(i, j);

                        if (c == null || c.occupant == unit)
                        {
                            continue;
                        }

                        if (card.HasDamage() && !BulletTracer.Trace(unit.GetCell().i, unit.GetCell().j, c.i, c.j, level.map.IsShootable))
                        {
                            continue;
                        }

                        result.Add(c);
                    }
                }
            }

            if (!find)
            {
				throw new Exception("Target:" + target + " out of card range: " + card + " unit position: " + unit.GetCell() + "; unit_direction: " + unit.direction + "; mission: " + (level.GetServerLogic() != null && level.GetServerLogic().GetMission() != null ? level.GetServerLogic().GetMission().id : -1) + ";");
            }

			// A square of side 2*radius+1 is added around the target, or around each cell of a
			// unit-targeted card's occupant. Radius 1 around (4,4) covers (3,3) to (5,5), 9 cells,
			// with fewer at the map edge. Cells not among those centre cells also go to
			// actionTargets.
			HashSet<CellData> actionTargets = new HashSet<CellData>();
			
			CellData[] unitTargets = new CellData[] { target };

			if (card.IsUnitTargeted())
			{
				if (target.occupant == null)
				{
					throw new Exception(card.id + "No unit in cell for unit-targeted card.");
				}

                unitTargets = target.occupant.GetOccupiedCells();
            }

            foreach (var c in unitTargets)
            {
                for (int i = -card.radius; i <= +card.radius; ++i)
                {
                    for (int j = -card.radius; j <= +card.radius; ++j)
                    {
                        CellData cell = level.map.GetCellData(c.i + i, c.j + j);

                        if (cell != null)
                        {
                            result.Add(cell);

                            if (!Array.Exists(unitTargets, o => o.Equals(cell)))
                            {
                                actionTargets.Add(cell);
                            }
                        }
                    }
                }
			}
			
			// result is filtered with IsValidTarget and actionTargets with IsValidRadiusTarget,
			// then the two are merged. A splash cell that passes only the radius rule therefore
			// still ends up as a target.
			result.RemoveWhere(cell => !card.IsValidTarget(unit, cell));
			actionTargets.RemoveWhere(cell => !card.IsValidRadiusTarget(unit, cell));

			foreach (CellData target1 in actionTargets)
			{
				result.Add(target1);
			}

            // Collapses multi-cell units into one entry: when a cell's occupant covers more than
            // one cell, all of that unit's cells are removed from the list and the occupant's
            // GetCell is added once. i advances only for single cells, since the removal shrinks
            // the list beneath it.
            var list = new List<CellData>(result);
            result.Clear();

            for (int i = 0; i < list.Count; )
            {
                CellData target2 = list[i];

                if (target2.occupant != null && target2.occupant.GetOccupiedCells().Length > 1)
                {
                    foreach (var cell in target2.occupant.GetOccupiedCells())
                    {
                        list.Remove(cell);
                    }

                    result.Add(target2.occupant.GetCell());
                }
                else
                {
                    result.Add(target2);
                    i++;
                }
            }

            return result;
        }

        private void ConvertToParameters()
        {
            // Missing values become -1; unit 7 using card 12 on cell (3,5) gives [7, 12, 3, 5].
            _parameters[(int)Param.UnitId] = _unit != null ? _unit.id : -1;
            _parameters[(int)Param.CardId] = _card != null ? _card.id : -1;
            _parameters[(int)Param.TargetCellI] = _target != null ? _target.i : -1;
            _parameters[(int)Param.TargetCellJ] = _target != null ? _target.j : -1;
        }

        /// <summary>
        /// Reverse of ConvertToParameters; a card id of -1 restores a null card.
        /// </summary>
        private void ConvertFromParameters(LevelData level)
        {
            int value = _parameters[(int)Param.UnitId];
            _unit = level.FindUnit(value);

            value = _parameters[(int)Param.CardId];
            _card = value != -1 ? CardsDB.Get(value) : null;

            _target = level.map.GetCellData(_parameters[(int)Param.TargetCellI], _parameters[(int)Param.TargetCellJ]);
        }

        #endregion
        #region overrides

        /// <summary>
        /// Debug text listing actions, parameters, the calculated flag, triggers and both
        /// trigger-card id lists; empty action and trigger lists are left out.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("UseCardProcessor(");

            if (_actions != null && _actions.Count > 0)
            {
                sb.Append("Actions[");
                foreach (var action in _actions)
                {
                    sb.Append(action.ToString()).Append("; ");
                }
                sb.Append("];");
            }

            sb.Append(" params: ").Append(ArrayUtils.ToString(_parameters)).Append(";");
            sb.Append(" calculated: ").Append(_calculated).Append(";");

            if (_triggers != null && _triggers.Count > 0)
            {
                sb.Append(" Triggers[");
                foreach (var trigger in _triggers)
                {
                    sb.Append(trigger.ToString()).Append("; ");
                }
                sb.Append("];");
            }

			sb.Append(" _triggerCardsForDrop: ").Append(ArrayUtils.ToString(_triggerCardsForDrop)).Append("; ");
			sb.Append(" _triggerCards: ").Append(ArrayUtils.ToString(_triggerCards)).Append(";");

            sb.Append(")");

            return sb.ToString();
        }

        #endregion
    }
}
