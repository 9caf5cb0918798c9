/*
 * Heals a target by a point amount fixed during calculation. The amount starts as the card's
 * Health times _power and is raised by the QTE percent when one is present. If InPercents is set
 * it becomes a share of the target's max health, and it is floored at 0. Use heals only a living
 * target and only with a positive amount, passing the user and card along.
 */
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class HealAction : Action
    {
        public enum CardActionParam
        {
            Health,
            InPercents
        }

        private enum HealParam
        {
            Health = 4,
            MaxParam
        }

        public HealAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead())
            {
                return;
            }

            int health = _parameters[(int)HealParam.Health];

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
            int health = GetParameter((int)CardActionParam.Health) * _power;

            if (HasQtePercent())
            {
                // For example, 20 health with _qtePercent 50 adds 10 to give 30; the added part is
                // truncated to an int.
                health += (int)(health * (_qtePercent / 100f));
            }

            ServerUnit target = _level.FindUnit(_target);

            // percents are resolved here, so that the client heals by the same points
            if (target != null && GetParameter((int)CardActionParam.InPercents) != 0)
            {
                // The value is treated as a percent here: 30 on a unit with maxHealth 200 gives 60
                // points, and integer division rounds down. Without a target, the raw value is
                // kept.
                health = target.maxHealth * health / 100;
            }

            if (health < 0)
            {
                health = 0;
            }

            _parameters[(int)HealParam.Health] = health;
        }

        protected override int GetMaxParameter()
        {
            return (int)HealParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Health;
        }
    }
}
