/*
 * Describes one card as loaded from game data: its identity and rarity, weapon and equipment kind,
 * range and area, a main action, an optional additional action, and a trigger with up to two
 * conditions, each action being a type plus int parameters. Instances are filled through
 * Serializer from a ValuesMap or a binary stream and written back the same way; the weapon
 * reference is set afterwards by CardsDB.Link(). The query methods classify the card (move, use,
 * equip, trigger, jump), read values out of actionParameters, and check targets against ServerUnit
 * teams and CellData occupancy.
 */
using System.IO;
using System.Text;
using SelroVan.Triggers;
using SelroVan.Utils;

namespace SelroVan.GameData
{
    public class CardData
    {
        public enum ActionType
        {
            None,
            Damage,
            Effort,
            Jump,
            Heal,
            ModifyParam,
            DropCardsFromHand,
            DrawCards,
            DestroyEquipment,
            StatusUnitStartTurn,
            StatusUnitUseCard,
            SpawnUnit,
            ChanceDamage,
            ChangeRage,
            AddActionPoints,
            Defence,
            AddHealthForEffort,
            EffortForDefence,
            DecreaseDefenceReceiveHealth,
            AddDefenceIfLessCards,
            AddDefenceIfMoreCards,
            AddDefenceIfLessHealthPercent,
            AddDefenceIfMoreHealthPercent,
            DrawCardsIfLessHealthPercent,
            DrawCardsIfMoreHealthPercent,
            DrawCardsIfLessEffort,
            DrawCardsIfMoreEffort,
            Reward,
            KillUnitsOfType
        }

        public enum AreaType
        {
            Round,
            Sector,
            Flamer,
            Line,
            RangedLine,
            Square
        }

        public enum AdditionActionTargetType
        {
            Targets,
            Self,
            SelfAndTargets
        }

        public enum HandType
        {
            OneHanded,      // fits either hand
            TwoHanded,
            LeftHanded,
            RightHanded
        }

        public enum Rarity
        {
            Common,
            UnCommon,
            Rare,
            Epic,
            Legendary
        }

        public enum SelectionType
        {
            Cell,
            Self,
            Unit,
            AllUnitsInArea
        }

        public enum TargetType
        {
            Any,
            Enemy,
            Ally,
            EmptyCell
        }

        public enum TargetsNum
        {
            One,
            All
        }

        public enum EquipType
        {
            None,
            Passive,        // stays in a slot, is not fired (armour, trigger items)
            Active,         // fired from its slot while it has ammo
            OnWeapon        // improvement put on the weapon of a slot
        }

        [Data(code = 0, name = "id")] public int id;
        [Data(code = 1, name = "name")] public string name;
        [Data(code = 2, name = "image_name", isOptional = true)] public string imageName;
        [Data(code = 3, name = "level", isOptional = true)] public int level;
        [Data(code = 4, name = "rarity")] public Rarity rarity;
        [Data(code = 5, name = "weapon_id", isOptional = true)] public int weaponId;
        [Data(code = 6, name = "hand_type", isOptional = true)] public HandType handType;
        [Data(code = 7, name = "equip_type", isOptional = true)] public EquipType equipType;
        [Data(code = 8, name = "armor_types", isOptional = true)] public int armorTypes;     // bit per AccountData.ArmorType, 0 = every armour

        [Data(code = 9, name = "effort")] public int effort;
        /// <summary>
        /// Defaults to 100 when the data leaves the value out.
        /// </summary>
        [Data(code = 10, name = "accuracy", isOptional = true)] public int accuracy = 100;
        [Data(code = 11, name = "min_range", isOptional = true)] public int minRange;
        [Data(code = 12, name = "max_range", isOptional = true)] public int maxRange;
        [Data(code = 13, name = "radius", isOptional = true)] public int radius;
        [Data(code = 14, name = "move_points", isOptional = true)] public int movePoints;
        [Data(code = 15, name = "ammo_capacity", isOptional = true)] public int ammoCapacity;
        [Data(code = 16, name = "amount_restriction", isOptional = true)] public int amountRestriction;
        [Data(code = 17, name = "lesser_card_id", isOptional = true)] public int lesserCardId;
        [Data(code = 18, name = "greater_card_id", isOptional = true)] public int greaterCardId;

        [Data(code = 19, name = "area_type", isOptional = true)] public AreaType areaType;
        [Data(code = 20, name = "selection_type", isOptional = true)] public SelectionType selectionType;
        [Data(code = 21, name = "target_type", isOptional = true)] public TargetType targetType;
        [Data(code = 22, name = "targets_num", isOptional = true)] public TargetsNum targetsNum;
        [Data(code = 23, name = "is_teleport", isOptional = true)] public bool isTeleport;

        [Data(code = 24, name = "action_type")] public ActionType actionType;
        [Data(code = 25, name = "action_parameters", isOptional = true)] public int[] actionParameters = new int[0];
        [Data(code = 26, name = "action_visual_effect", isOptional = true)] public int actionVisualEffect = -1;

        [Data(code = 27, name = "additional_action_type", isOptional = true)] public ActionType additionalActionType;
        [Data(code = 28, name = "additional_action_parameters", isOptional = true)] public int[] additionalActionParameters = new int[0];
        [Data(code = 29, name = "additional_action_visual_effect", isOptional = true)] public int additionalActionVisualEffect = -1;
        [Data(code = 30, name = "additional_action_target_type", isOptional = true)] public AdditionActionTargetType additionalActionTargetType;

        [Data(code = 31, name = "is_trigger", isOptional = true)] public bool isTrigger;
        [Data(code = 32, name = "is_not_droppable_trigger", isOptional = true)] public bool isNotDroppableTrigger;
        [Data(code = 33, name = "is_indestructible_equipment", isOptional = true)] public bool isIndestructibleEquipment;
        [Data(code = 34, name = "first_trigger_condition", isOptional = true)] public Trigger.Condition.Type firstTriggerCondition;
        [Data(code = 35, name = "second_trigger_condition", isOptional = true)] public Trigger.Condition.Type secondTriggerCondition;
        [Data(code = 36, name = "first_trigger_check_type", isOptional = true)] public Trigger.Condition.CheckWhenType firstTriggerCheckType;
        [Data(code = 37, name = "second_trigger_check_type", isOptional = true)] public Trigger.Condition.CheckWhenType secondTriggerCheckType;
        /// <summary>
        /// Four parameter slots by default, shared by the two trigger conditions.
        /// </summary>
        [Data(code = 38, name = "trigger_parameters", isOptional = true)] public int[] triggerParameters = new int[4];
        [Data(code = 39, name = "trigger_action", isOptional = true)] public ActionType triggerAction;
        [Data(code = 40, name = "trigger_action_parameters", isOptional = true)] public int[] triggerActionParameters = new int[0];
        [Data(code = 41, name = "trigger_action_visual_effect", isOptional = true)] public int triggerActionVisualEffect = -1;
        [Data(code = 42, name = "trigger_action_target_type", isOptional = true)] public AdditionActionTargetType triggerActionTargetType;
        // CraftGroupsDB id; 0: the card is not crafted
        [Data(code = 43, name = "craft_group", isOptional = true)] public int craftGroup;

        // set by CardsDB.Link()
        public WeaponData weapon;

        public CardData(ValuesMap map)
        {
            Serializer.SetData(this, map);
        }

        public CardData(BinaryReader reader)
        {
            Serializer.Load(this, reader);
        }

        public void WriteData(BinaryWriter writer)
        {
            Serializer.Save(this, writer);
        }

        #region ranges and values

        public int MinRange()
        {
            return minRange;
        }

        public int MaxRange()
        {
            return maxRange;
        }

        /// <summary>
        /// The first action parameter, for Damage and ChanceDamage cards only; every other card
        /// gives 0.
        /// </summary>
        public int GetDamage()
        {
            return HasDamage() ? GetActionParameter(0) : 0;
        }

        /// <summary>
        /// The second action parameter, for plain Damage cards only; ChanceDamage cards give 0.
        /// </summary>
        public int GetOverwatchPercent()
        {
            return actionType == ActionType.Damage ? GetActionParameter(1) : 0;
        }

        public int GetHandsCount()
        {
            return handType == HandType.TwoHanded ? 2 : 1;
        }

        public int GetSpawnUnitDataId()
        {
            return actionType == ActionType.SpawnUnit ? GetActionParameter(0) : 0;
        }

        /// <summary>
        /// A jump card returns its max range and ignores the unit. Any other card adds the unit's
        /// move points to its own: 2 on the card plus 3 on the unit gives 5, and a null unit adds
        /// nothing.
        /// </summary>
        public int GetMovePointsOrJumpRange(ServerUnit unit)
        {
            if (IsJump())
            {
                return MaxRange();
            }
            return movePoints + (unit != null ? unit.movePoints : 0);
        }

        /// <summary>
        /// Reads a null array or a missing index as 0, so short parameter lists are safe to query.
        /// </summary>
        private int GetActionParameter(int index)
        {
            return actionParameters != null && index < actionParameters.Length ? actionParameters[index] : 0;
        }

        #endregion

        #region kind of card

        public bool IsWeapon()
        {
            return weaponId != 0;
        }

        public bool HasDamage()
        {
            return actionType == ActionType.Damage || actionType == ActionType.ChanceDamage;
        }

        public bool HasAdditionalAction()
        {
            return additionalActionType != ActionType.None;
        }

        public bool IsJump()
        {
            return actionType == ActionType.Jump;
        }

        public bool IsTeleport()
        {
            return IsJump() && isTeleport;
        }

        /// <summary>
        /// A card counts as a move when it has no action and is neither equipment nor a trigger.
        /// </summary>
        public bool IsMove()
        {
            return actionType == ActionType.None && !IsEquip() && !isTrigger;
        }

        public bool CanBeUsedAsMove()
        {
            return movePoints > 0 || IsJump();
        }

        /// <summary>
        /// Needs an action other than Jump, and the card must be either not equipment or active
        /// equipment; Passive and OnWeapon cards never count as a use.
        /// </summary>
        public bool IsUse()
        {
            return actionType != ActionType.None && actionType != ActionType.Jump &&
                   (equipType == EquipType.None || equipType == EquipType.Active);
        }

        public bool IsEquip()
        {
            return equipType != EquipType.None;
        }

        public bool IsActiveEquip()
        {
            return equipType == EquipType.Active;
        }

        public bool IsEquipOnWeapon()
        {
            return equipType == EquipType.OnWeapon;
        }

        /// <summary>
        /// Example: a Passive card with a Damage action is equipment but not a use, so it is only
        /// equipment.
        /// </summary>
        public bool IsOnlyEquip()
        {
            return IsEquip() && !IsUse();
        }

        public bool IsThrowGrenade()
        {
            return weapon != null && weapon.HasTag(WeaponData.Tags.Grenade);
        }

        /// <summary>
        /// Needs a SpawnUnit action with a nonzero unit id whose UnitsDB entry is of type Pet; an
        /// id that UnitsDB cannot find gives false.
        /// </summary>
        public bool IsSpawnCompanion()
        {
            int unitDataId = GetSpawnUnitDataId();
            if (unitDataId == 0)
            {
                return false;
            }
            UnitData unit = UnitsDB.Get(unitDataId);
            return unit != null && unit.type == ServerUnit.UnitType.Pet;
        }

        public bool IsUpgradable()
        {
            return greaterCardId != 0;
        }

        public bool TriggerCanBeUsedFromHand()
        {
            return isTrigger && !IsEquip();
        }

        /// <summary>
        /// OnWeapon triggers fire from neither the hand nor equipment; non-equipment triggers use
        /// TriggerCanBeUsedFromHand.
        /// </summary>
        public bool TriggerCanBeUsedFromEquipment()
        {
            return isTrigger && IsEquip() && !IsEquipOnWeapon();
        }

        /// <summary>
        /// Bit n allows ArmorType n. Example: armorTypes 5 (bits 0 and 2) allows PowerArmor and
        /// Scout but not Terminator.
        /// </summary>
        public bool IsCompatibleArmorType(AccountData.ArmorType armorType)
        {
            return armorTypes == 0 || (armorTypes & (1 << (int)armorType)) != 0;
        }

        /// <summary>
        /// Walks down the lesserCardId chain and then up the greaterCardId chain from this card, so
        /// the result is true for this card itself and for any card in its upgrade line. Each walk
        /// stops at an id of 0.
        /// </summary>
        public bool IsOneOfLevelUpgrade(CardData card)
        {
            if (card == null)
            {
                return false;
            }
            for (CardData c = this; c != null; c = c.lesserCardId != 0 ? CardsDB.Get(c.lesserCardId) : null)
            {
                if (c.id == card.id) return true;
            }
            for (CardData c = this; c != null; c = c.greaterCardId != 0 ? CardsDB.Get(c.greaterCardId) : null)
            {
                if (c.id == card.id) return true;
            }
            return false;
        }

        #endregion

        #region targets

        /// <summary>
        /// Self selection also counts as targeting a unit.
        /// </summary>
        public bool IsUnitTargeted()
        {
            return selectionType == SelectionType.Unit || selectionType == SelectionType.Self;
        }

        public bool IsUseOnSelf()
        {
            return selectionType == SelectionType.Self;
        }

        public bool AffectAllTargets()
        {
            return targetsNum == TargetsNum.All || selectionType == SelectionType.AllUnitsInArea;
        }

        /// <summary>
        /// Damage cards need a shootability check unless they are grenades or target the user.
        /// </summary>
        public bool NeedCheckShootable()
        {
            return HasDamage() && !IsThrowGrenade() && selectionType != SelectionType.Self;
        }

        /// <summary>
        /// Empty-cell cards need a cell with no occupant that is not busy. An empty cell is valid
        /// only for cards that do not target units, and an occupied cell is passed on to the unit
        /// check.
        /// </summary>
        public bool IsValidTarget(ServerUnit user, CellData cell)
        {
            if (cell == null)
            {
                return false;
            }
            if (targetType == TargetType.EmptyCell)
            {
                return cell.occupant == null && !cell.isBusy;
            }
            if (cell.occupant == null)
            {
                return !IsUnitTargeted();
            }
            return IsValidTarget(user, cell.occupant);
        }

        /// <summary>
        /// With a null user, the Enemy and Ally checks both pass; Any accepts every unit, and
        /// EmptyCell rejects every unit.
        /// </summary>
        public bool IsValidTarget(ServerUnit user, ServerUnit target)
        {
            if (target == null)
            {
                return false;
            }
            switch (targetType)
            {
                case TargetType.Enemy:
                    return user == null || target.team != user.team;
                case TargetType.Ally:
                    return user == null || target.team == user.team;
                case TargetType.EmptyCell:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Looser than IsValidTarget: Enemy and Any cards accept every cell in the area, and Ally
        /// cards accept empty cells as well as allies.
        /// </summary>
        public bool IsValidRadiusTarget(ServerUnit user, CellData cell)
        {
            if (cell == null)
            {
                return false;
            }
            switch (targetType)
            {
                case TargetType.EmptyCell:
                    return cell.occupant == null && !cell.isBusy;
                case TargetType.Ally:
                    return cell.occupant == null || user == null || cell.occupant.team == user.team;
                default:
                    return true;
            }
        }

        #endregion

        public override string ToString()
        {
            StringBuilder result = new StringBuilder();
            result.Append("Card(id: ").Append(id);
            result.Append("; name: ").Append(name);
            result.Append("; action: ").Append(actionType);
            result.Append("; params: ").Append(ArrayUtils.ToString(actionParameters));
            result.Append(")");
            return result.ToString();
        }
    }
}
