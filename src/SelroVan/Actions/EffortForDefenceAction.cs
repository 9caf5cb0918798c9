/*
 * Trades a target unit's defence points for effort in two steps. OnCalculate reads the target's
 * defence, caps it at the card's MaxDefencePoints when that is above zero, and stores the count
 * and its effort (count × EffortPerDefencePoint × power) in parameter slots 4 and 5. OnUse then
 * takes that many points off the target and passes the effort to ForDefence. A target that is
 * missing or dead at use gets nothing and no effect is played.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class EffortForDefenceAction : Action
    {
        public enum CardActionParam
        {
            EffortPerDefencePoint,
            MaxDefencePoints
        }

        private enum EffortForDefenceParam
        {
            DefencePoints = 4,
            Effort,
            MaxParam
        }

        public EffortForDefenceAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int defencePoints = _parameters[(int)EffortForDefenceParam.DefencePoints];

            if (defencePoints > 0)
            {
                unit.DecreaseDefence(defencePoints);
                ForDefence(unit, _parameters[(int)EffortForDefenceParam.Effort]);
            }

            PlayEffectOn(unit);
        }

        protected virtual void ForDefence(ServerUnit unit, int amount)
        {
            unit.AddEffort(amount);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            ServerUnit unit = _level.FindUnit(_target);

            int defencePoints = unit != null ? unit.defencePoints : 0;
            int maxDefencePoints = GetParameter((int)CardActionParam.MaxDefencePoints);

            // Example: defence 7, MaxDefencePoints 5, EffortPerDefencePoint 2 and power 1 give 5
            // points and 10 effort; a max of 0 means no cap.
            if (maxDefencePoints > 0 && defencePoints > maxDefencePoints)
            {
                defencePoints = maxDefencePoints;
            }

            _parameters[(int)EffortForDefenceParam.DefencePoints] = defencePoints;
            _parameters[(int)EffortForDefenceParam.Effort] =
                defencePoints * GetParameter((int)CardActionParam.EffortPerDefencePoint) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)EffortForDefenceParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.EffortPerDefencePoint;
        }
    }
}
