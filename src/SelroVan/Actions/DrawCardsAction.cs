/*
 * Draws cards into a target's hand, optionally only when its health percent or effort is strictly
 * below or above the card's Value. OnCalculate stores the number to draw in slot 4. The server
 * then draws that many from the deck, writes their ids into the slots that start at 5, and
 * overwrites the count with how many were actually drawn. The client copies that many ids from the
 * same slots and adds them to the hand. GetMaxParameter reserves one slot per card to draw beyond
 * CardId.
 */
using System;
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DrawCardsAction : Action
    {
        public enum UnitParam
        {
            HealthPercent,
            Effort
        }

        public enum Operation
        {
            Less,
            More
        }

        public enum CardActionParam
        {
            CardsCount,
            Value
        }

        private enum DrawCardsParam
        {
            CardsCount = 4,
            CardId,
            /// <summary>
            /// MaxParam equals CardId, so the card id slots start right where the fixed slots end.
            /// </summary>
            MaxParam = CardId
        }

        /// <summary>
        /// Only the two-argument constructor sets this, so the parameterless form draws with no
        /// condition.
        /// </summary>
        private readonly bool _hasCondition;
        private readonly UnitParam _unitParam;
        private readonly Operation _operation;

        public DrawCardsAction()
        {
        }

        public DrawCardsAction(UnitParam unitParam, Operation operation)
        {
            _hasCondition = true;
            _unitParam = unitParam;
            _operation = operation;
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int count = _parameters[(int)DrawCardsParam.CardsCount];

            // A count of 0 or less returns before the effect plays.
            if (count <= 0)
            {
                return;
            }

            if (_level.isServerSide)
            {
                // the drawn cards are written into the parameters, the client adds the same cards
                int drawn = 0;

                for (int i = 0; i < count; i++)
                {
                    int cardId;

                    try
                    {
                        // A draw that throws ArgumentOutOfRangeException ends the loop, so fewer
                        // ids than requested may be recorded.
                        cardId = unit.GrabCardFromDeck();
                    }
                    catch (ArgumentOutOfRangeException)
                    {
                        break;
                    }

                    _parameters[(int)DrawCardsParam.CardId + drawn] = cardId;
                    drawn++;
                }

                _parameters[(int)DrawCardsParam.CardsCount] = drawn;
            }
            else
            {
                var cards = new int[count];

                Array.Copy(_parameters, (int)DrawCardsParam.CardId, cards, 0, count);

                unit.AddCards(cards);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            _parameters[(int)DrawCardsParam.CardsCount] = GetCardsToDrawCount();
        }

        private int GetCardsToDrawCount()
        {
            // Returns 0 when there is no level, no live target or the condition fails, so
            // GetMaxParameter then reserves no id slots.
            ServerUnit unit = _level != null ? _level.FindUnit(_target) : null;

            if (unit == null || unit.IsDead() || !IsConditionMet(unit))
            {
                return 0;
            }

            int count = GetParameter((int)CardActionParam.CardsCount) * _power;

            // GameUtils.Clamp limits the count to between 0 and the free hand space. For example,
            // if HAND_SIZE leaves 1 free slot, a request of 4 becomes 1.
            return GameUtils.Clamp(count, 0, ServerUnit.HAND_SIZE - unit.GetHand().Count);
        }

        private bool IsConditionMet(ServerUnit unit)
        {
            if (!_hasCondition)
            {
                return true;
            }

            int value = _unitParam == UnitParam.HealthPercent
                ? unit.healthPercent
                : unit.GetEffort();

            int threshold = GetParameter((int)CardActionParam.Value);

            return _operation == Operation.Less ? value < threshold : value > threshold;
        }

        protected override int GetMaxParameter()
        {
            return (int)DrawCardsParam.MaxParam + GetCardsToDrawCount();
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.CardsCount;
        }
    }
}
