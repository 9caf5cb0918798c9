/*
 * Changes a live target's defence by the signed Defence value times _power, which OnCalculate
 * stores in slot 4 (for example 3 with _power 2 gives 6).
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class DefenceAction : Action
    {
        public enum CardActionParam
        {
            Defence
        }

        private enum DefenceParam
        {
            Defence = 4,
            MaxParam
        }

        public DefenceAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int defence = _parameters[(int)DefenceParam.Defence];

            // A positive amount increases defence, and a negative one decreases it by its
            // magnitude. At 0 neither happens, but the effect still plays.
            if (defence > 0)
            {
                unit.IncreaseDefence(defence);
            }
            else if (defence < 0)
            {
                unit.DecreaseDefence(-defence);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            _parameters[(int)DefenceParam.Defence] = GetParameter((int)CardActionParam.Defence) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)DefenceParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Defence;
        }
    }
}
