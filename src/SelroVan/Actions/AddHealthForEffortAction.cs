/*
 * Heals a live target in proportion to the effort its user spent on their last action. OnCalculate
 * stores the effort in slot 4 and the healing in slot 5, and OnUse reads only the healing slot.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class AddHealthForEffortAction : Action
    {
        public enum CardActionParam
        {
            HealthPerEffortPoint
        }

        private enum AddHealthForEffortParam
        {
            Effort = 4,
            Health,
            MaxParam
        }

        public AddHealthForEffortAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int health = _parameters[(int)AddHealthForEffortParam.Health];

            if (health > 0)
            {
                unit.Heal(health, _user, _card);
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            // With no user the effort is 0, so the healing is 0 and OnUse applies nothing, though
            // the effect still plays.
            int effort = _user != null ? _user.GetEffortForLastAction() : 0;

            int healthPerPoint = GetParameter((int)CardActionParam.HealthPerEffortPoint);

            // A zero or negative rate is raised to 1, so each point of effort heals at least one
            // point per unit of _power.
            if (healthPerPoint <= 0)
            {
                healthPerPoint = 1;
            }

            _parameters[(int)AddHealthForEffortParam.Effort] = effort;
            // Example: effort 3, rate 2, _power 1 gives 6 health.
            _parameters[(int)AddHealthForEffortParam.Health] = effort * healthPerPoint * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)AddHealthForEffortParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.HealthPerEffortPoint;
        }
    }
}
