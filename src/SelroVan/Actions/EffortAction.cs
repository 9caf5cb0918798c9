/*
 * Changes a target unit's effort by the card's Effort value times _power, computed during
 * calculation and stored in slot 4. Use adds a positive amount, removes a negative one, and for
 * zero only plays the effect. Dead or missing targets are skipped entirely.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class EffortAction : Action
    {
        public enum CardActionParam
        {
            Effort
        }

        private enum EffortParam
        {
            Effort = 4,
            MaxParam
        }

        public EffortAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int effort = _parameters[(int)EffortParam.Effort];

            if (effort > 0)
            {
                unit.AddEffort(effort);
            }
            else if (effort < 0)
            {
                // The sign is flipped so DecreaseEffort gets a positive amount; a stored -3
                // removes 3.
                unit.DecreaseEffort(-effort);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            // For example, Effort -2 at _power 2 stores -4.
            _parameters[(int)EffortParam.Effort] = GetParameter((int)CardActionParam.Effort) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)EffortParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Effort;
        }
    }
}
