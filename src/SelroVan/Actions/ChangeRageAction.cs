/*
 * Changes the rage of a live main hero by Rage times _power, which OnCalculate stores in slot 4.
 * OnUse calls AddRage with a positive amount; a negative amount is added to the current rage
 * percent instead.
 */
using SelroVan.Buffs;
using SelroVan.GameData;

namespace SelroVan.Actions
{
    public class ChangeRageAction : Action
    {
        public enum CardActionParam
        {
            Rage
        }

        private enum ChangeRageParam
        {
            Rage = 4,
            MaxParam
        }

        public ChangeRageAction()
        {
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead() || !unit.IsMainHero())
            {
                return;
            }

            int rage = _parameters[(int)ChangeRageParam.Rage];

            if (rage > 0)
            {
                unit.AddRage(rage);
            }
            else if (rage < 0)
            {
                float newRage = unit.GetRagePercent() + rage;

                // Example: rage percent 30 with -50 gives -20, so rage is reset; with -10 it gives
                // 20, which is written through the fourth SetStats argument, and RageChanged buffs
                // are checked afterwards.
                if (newRage <= 0f)
                {
                    unit.ResetRage();
                }
                else
                {
                    unit.SetStats(-1, -1, -1, (int)newRage, -1, -1, -1);
                    unit.CheckAndApplyBuffs(Buff.EventType.RageChanged);
                }
            }

            // The effect plays even when the amount is 0.
            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            _parameters[(int)ChangeRageParam.Rage] = GetParameter((int)CardActionParam.Rage) * _power;
        }

        protected override int GetMaxParameter()
        {
            return (int)ChangeRageParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Rage;
        }
    }
}
