/*
 * Adds action points to a live target: OnCalculate multiplies the card's ActionPoints value by
 * _power and stores it in slot 4, and OnUse later adds that stored amount.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class AddActionPointsAction : Action
    {
        public enum CardActionParam
        {
            ActionPoints
        }

        private enum AddActionPointsParam
        {
            ActionPoints = 4,
            MaxParam
        }

        public AddActionPointsAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            // A negative product is also passed to AddActionPoints, and the effect plays even when
            // the amount is 0.
            int points = _parameters[(int)AddActionPointsParam.ActionPoints];

            if (points != 0)
            {
                unit.AddActionPoints(points);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            // Example: ActionPoints 2 with _power 3 stores 6.
            _parameters[(int)AddActionPointsParam.ActionPoints] =
                GetParameter((int)CardActionParam.ActionPoints) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)AddActionPointsParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.ActionPoints;
        }
    }
}
