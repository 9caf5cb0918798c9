using SelroVan.GameData;

namespace SelroVan.Actions
{
    // The target gives up its defence points and is healed for each of them.
    public class DecreaseDefenceReceiveHealthAction : Action
    {
        public enum CardActionParam
        {
            HealthPerDefencePoint,
            MaxDefencePoints
        }

        private enum DecreaseDefenceReceiveHealthParam
        {
            DefencePoints = 4,
            Health,
            MaxParam
        }

        public DecreaseDefenceReceiveHealthAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int defencePoints = _parameters[(int)DecreaseDefenceReceiveHealthParam.DefencePoints];

            if (defencePoints > 0)
            {
                unit.DecreaseDefence(defencePoints);
                unit.Heal(_parameters[(int)DecreaseDefenceReceiveHealthParam.Health], _user, _card);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            ServerUnit unit = _level.FindUnit(_target);

            int defencePoints = unit != null ? unit.defencePoints : 0;
            int maxDefencePoints = GetParameter((int)CardActionParam.MaxDefencePoints);

            if (maxDefencePoints > 0 && defencePoints > maxDefencePoints)
            {
                defencePoints = maxDefencePoints;
            }

            _parameters[(int)DecreaseDefenceReceiveHealthParam.DefencePoints] = defencePoints;
            _parameters[(int)DecreaseDefenceReceiveHealthParam.Health] =
                defencePoints * GetParameter((int)CardActionParam.HealthPerDefencePoint) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)DecreaseDefenceReceiveHealthParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.HealthPerDefencePoint;
        }
    }
}
