/*
 * Grants defence only when a condition on the target holds at calculation time. OnCalculate reads
 * either the hand size or healthPercent and compares it strictly with the card's Value, then
 * stores Defence times _power in slot 4, or 0 if the condition fails or the target is missing.
 * OnUse applies only a positive stored amount to a live target, and plays the effect only in that
 * case.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class AddDefenceIfMoreLessParamAction : Action
    {
        public enum UnitParam
        {
            CardsNum,
            HealthPercent
        }

        public enum Operation
        {
            Less,
            More
        }

        public enum CardActionParam
        {
            Defence,
            Value
        }

        private enum AddDefenceParam
        {
            Defence = 4,
            MaxParam
        }

        /// <summary>
        /// Chosen by the constructor and fixed, so one instance always tests the same quantity in
        /// the same direction.
        /// </summary>
        private readonly UnitParam _unitParam;
        private readonly Operation _operation;

        public AddDefenceIfMoreLessParamAction(UnitParam unitParam, Operation operation)
        {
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

            int defence = _parameters[(int)AddDefenceParam.Defence];

            if (defence > 0)
            {
                unit.IncreaseDefence(defence);
                PlayEffectOn(unit);
            }
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            ServerUnit unit = _level.FindUnit(_target);

            int defence = 0;

            if (unit != null && IsConditionMet(unit))
            {
                defence = GetParameter((int)CardActionParam.Defence) * _power;
            }

            _parameters[(int)AddDefenceParam.Defence] = defence;
        }

        private bool IsConditionMet(ServerUnit unit)
        {
            // Example: Less with Value 3 is met for a hand of 2 but not for a hand of 3, since the
            // test is strict.
            int value = _unitParam == UnitParam.CardsNum
                ? unit.GetHand().Count
                : unit.healthPercent;

            int threshold = GetParameter((int)CardActionParam.Value);

            return _operation == Operation.Less ? value < threshold : value > threshold;
        }

        protected override int GetMaxParameter()
        {
            return (int)AddDefenceParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Defence;
        }
    }
}
