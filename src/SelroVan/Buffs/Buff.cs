/*
 * A passive effect on a unit, driven by BuffData: an event type, a condition with a value, a use
 * type, an optional card, a special type and a per-turn use limit. Each CheckAndApply method
 * matches its event, tests its own conditions, and otherwise falls back to checks on the owner's
 * hand, health, defence or rage. When a check passes, Apply uses the card on the owner, inserts it
 * into the hand, or shuffles it into the deck. Applying happens only on the server side, for a
 * living owner, and up to useCount times between PrepareForTurn calls. Save and Load keep just the
 * buff id and that counter, so the owner is passed in on load.
 */
using System.IO;
using SelroVan.Events;
using SelroVan.GameData;
using SelroVan.GameOperations;
using SelroVan.Utils;

namespace SelroVan.Buffs
{
    public class Buff
    {
        public enum EventType
        {
            None,
            UnitTurn,
            UnitEndTurn,
            UnitUseCard,
            TakeDamage,
            DropCards,
            HandChanged,
            GainDefence,
            LoseDefence,
            RageChanged,
            RageAttack,
            KillUnits,
            SpawnUnit,
            TriggersUsed
        }

        public enum ConditionType
        {
            None,
            HandEmpty,
            HandCardsLessEqual,         // value: cards in hand
            HealthPercentLessEqual,     // value: percent
            HealthPercentGreaterEqual,  // value: percent
            HasDefence,
            NoDefence,
            RageFull,
            CardIsWeapon,               // UnitUseCard, KillUnits: the used card
            CardIsMove,                 // UnitUseCard: the card was used as a move
            KillWithRage,
            KillWithOverwatch,
            KilledUnitsGreaterEqual,    // value: killed enemies
            KilledMainHero,
            TriggersUsedGreaterEqual,   // value: triggers used by one card
            SpawnedUnitType             // value: ServerUnit.UnitType
        }

        public enum UseType
        {
            UseOnSelf,
            InsertCardToHand,
            InsertCardToDeck
        }

        public enum SpecialType
        {
            None,
            CantUseRageQte,
            IncreaseOverwatchPercent,
            IncreaseQteDuration
        }

        private BuffData _data;
        private CardData _card;
        private ServerUnit _owner;
        /// <summary>
        /// _usedThisTurn counts applications since the last PrepareForTurn. _applying blocks nested
        /// Apply calls while one is running.
        /// </summary>
        private int _usedThisTurn;
        private bool _applying;

        public Buff()
        {
        }

        public void Setup(BuffData data)
        {
            _data = data;
            // With null data the buff has no card, and IsEvent is false for every event, so it
            // never applies.
            _card = data != null ? CardsDB.Get(data.cardId) : null;
            _usedThisTurn = 0;
        }

        public void SetOwner(ServerUnit owner)
        {
            _owner = owner;
        }

        public void PrepareForTurn()
        {
            _usedThisTurn = 0;
        }

        public void CheckAndApply(EventType eventType)
        {
            if (!IsEvent(eventType) || !CheckOwnerCondition())
            {
                return;
            }

            Apply();
        }

        public void CheckAndApplyCardUsed(CardData card, int action)
        {
            // trigger cards of buffs are checked by UseCardProcessor (GetCard(EventType.UnitUseCard))
            if (!IsEvent(EventType.UnitUseCard) || card == null || (_card != null && _card.isTrigger))
            {
                return;
            }

            bool result;

            // CardIsWeapon needs a weapon card not used as a move, and CardIsMove matches any card
            // used as a move. Every other condition goes to CheckOwnerCondition, which returns
            // false for the kill, spawn and trigger conditions.
            switch (_data.conditionType)
            {
                case ConditionType.CardIsWeapon:
                    result = card.IsWeapon() && action != UseCardRequest.ACTION_MOVE;
                    break;
                case ConditionType.CardIsMove:
                    result = action == UseCardRequest.ACTION_MOVE;
                    break;
                default:
                    result = CheckOwnerCondition();
                    break;
            }

            if (result)
            {
                Apply();
            }
        }

        public void CheckAndApplyKillUnits(CardData card, ServerUnit[] killedUnits, bool killWithRage, bool overwatch)
        {
            if (!IsEvent(EventType.KillUnits) || killedUnits == null || _owner == null)
            {
                return;
            }

            int killedEnemies = 0;
            bool mainHeroKilled = false;

            foreach (var unit in killedUnits)
            {
                // The owner, its allies and non-targetable units are not counted: killing two
                // enemies and one ally counts 2.
                if (unit == null || unit == _owner || unit.team == _owner.team || !unit.IsTargetable())
                {
                    continue;
                }

                killedEnemies++;
                mainHeroKilled |= unit.IsMainHero();
            }

            // Without an enemy kill, nothing applies whatever the condition is.
            if (killedEnemies == 0)
            {
                return;
            }

            bool result;

            switch (_data.conditionType)
            {
                case ConditionType.KillWithRage:
                    result = killWithRage;
                    break;
                case ConditionType.KillWithOverwatch:
                    result = overwatch;
                    break;
                case ConditionType.KilledUnitsGreaterEqual:
                    // For example, value 2 applies when 2 or more enemies die at once.
                    result = killedEnemies >= _data.value;
                    break;
                case ConditionType.KilledMainHero:
                    result = mainHeroKilled;
                    break;
                case ConditionType.CardIsWeapon:
                    result = card != null && card.IsWeapon();
                    break;
                default:
                    result = CheckOwnerCondition();
                    break;
            }

            if (result)
            {
                Apply();
            }
        }

        public void CheckAndApplySpawnUnits(ServerUnit spawnedUnit)
        {
            if (!IsEvent(EventType.SpawnUnit) || spawnedUnit == null)
            {
                return;
            }

            // The unit type's int value is compared with the buff value.
            bool result = _data.conditionType == ConditionType.SpawnedUnitType
                ? (int)spawnedUnit.GetUnitType() == _data.value
                : CheckOwnerCondition();

            if (result)
            {
                Apply();
            }
        }

        public void CheckAndApplyTriggersUsed(int triggersNum)
        {
            if (!IsEvent(EventType.TriggersUsed) || triggersNum <= 0)
            {
                return;
            }

            // For example, value 3 applies when one card used 3 or more triggers.
            bool result = _data.conditionType == ConditionType.TriggersUsedGreaterEqual
                ? triggersNum >= _data.value
                : CheckOwnerCondition();

            if (result)
            {
                Apply();
            }
        }

        public CardData GetCard()
        {
            return _card;
        }

        public CardData GetCard(EventType eventType)
        {
            return IsEvent(eventType) ? _card : null;
        }

        public SpecialType GetSpecialType()
        {
            return _data != null ? _data.specialType : SpecialType.None;
        }

        public int GetValue()
        {
            return _data != null ? _data.value : 0;
        }

        public void Save(BinaryWriter writer)
        {
            // A buff with no data is saved as id 0, which Load turns back into no data. The id is
            // written before the counter, and Load reads them in that order.
            writer.Write(_data != null ? _data.id : 0);
            writer.Write(_usedThisTurn);
        }

        public void Load(BinaryReader reader, ServerUnit owner)
        {
            int buffId = reader.ReadInt32();

            Setup(buffId != 0 ? BuffsDB.Get(buffId) : null);

            // The counter is read after Setup because Setup resets it to 0.
            _usedThisTurn = reader.ReadInt32();

            SetOwner(owner);
        }

        public override string ToString()
        {
            if (_data == null)
            {
                return "Buff(none)";
            }

            return "Buff(id: " + _data.id + "; event: " + _data.eventType + "; condition: " + _data.conditionType +
                   "; use: " + _data.useType + "; special: " + _data.specialType + "; card: " + _data.cardId +
                   "; value: " + _data.value + ")";
        }

        private bool IsEvent(EventType eventType)
        {
            // EventType.None never matches, even for a buff whose data has that event.
            return _data != null && eventType != EventType.None && _data.eventType == eventType;
        }

        private bool CheckOwnerCondition()
        {
            if (_owner == null)
            {
                return false;
            }

            // Conditions not listed here return false, so they only ever pass through their
            // event-specific methods.
            switch (_data.conditionType)
            {
                case ConditionType.None:
                    return true;
                case ConditionType.HandEmpty:
                    return _owner.GetHand().Count == 0;
                case ConditionType.HandCardsLessEqual:
                    return _owner.GetHand().Count <= _data.value;
                case ConditionType.HealthPercentLessEqual:
                    // healthPercent is compared with the value directly: value 30 applies at 30
                    // percent health or less.
                    return _owner.healthPercent <= _data.value;
                case ConditionType.HealthPercentGreaterEqual:
                    return _owner.healthPercent >= _data.value;
                case ConditionType.HasDefence:
                    return _owner.HasDefence();
                case ConditionType.NoDefence:
                    return !_owner.HasDefence();
                case ConditionType.RageFull:
                    return _owner.IsRageFull();
            }

            return false;
        }

        private bool CanApply()
        {
            if (_applying || _card == null || _owner == null || _owner.IsDead())
            {
                return false;
            }

            // the effect is decided on the server side; the client gets its result as events
            LevelData level = _owner.GetLevelData();

            if (level == null || !level.isServerSide || level.GetServerLogic() == null)
            {
                return false;
            }

            // A useCount of 0 or less means unlimited uses; useCount 2 allows two applications
            // between PrepareForTurn calls.
            return _data.useCount <= 0 || _usedThisTurn < _data.useCount;
        }

        private void Apply()
        {
            if (!CanApply())
            {
                return;
            }

            _applying = true;
            // The counter rises before the use runs, so it counts even if the use throws; the
            // finally block always clears _applying.
            _usedThisTurn++;

            try
            {
                switch (_data.useType)
                {
                    case UseType.UseOnSelf:
                        UseCardOnOwner();
                        break;
                    case UseType.InsertCardToHand:
                        _owner.InsertCardToHand(_card.id);
                        break;
                    case UseType.InsertCardToDeck:
                        _owner.InsertToDeckShuffled(new CardData[] { _card });
                        break;
                }
            }
            finally
            {
                _applying = false;
            }
        }

        private void UseCardOnOwner()
        {
            // Trigger cards are never played from here, though the insert use types can still put
            // them in the hand or deck.
            if (_card.isTrigger)
            {
                return;
            }

            CellData cell = _owner.GetCell();

            if (cell == null)
            {
                return;
            }

            LevelData level = _owner.GetLevelData();

            var useCardProcessor = new UseCardProcessor();
            // The owner's own cell is the target of the use.
            useCardProcessor.Setup(_owner, _card, -1, cell, level, -1, false);
            useCardProcessor.Use();

            // The CardUsedEvent is queued only after the processor has run, with the owner's cell
            // and ACTION_USE.
            level.GetServerLogic().AddTriggeredEvent(new CardUsedEvent(_owner.id, _card.id, cell.i, cell.j,
                useCardProcessor, UseCardRequest.ACTION_USE, -1, -1, 0));
        }
    }
}
