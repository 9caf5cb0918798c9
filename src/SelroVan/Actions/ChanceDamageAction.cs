/*
 * Deals damage that lands only with a given percent chance. OnCalculate decides the hit and the
 * amount ahead of OnUse: slot 4 holds the damage, or int.MinValue on a miss, and slot 5 holds 1
 * when the hit would leave the target at zero health or less. TargetWillDie and
 * IsDealAtLeastOneDamage read these slots, and OnUse passes the stored damage to the target.
 */
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class ChanceDamageAction : Action
    {
        public enum CardActionParam
        {
            Damage,
            Chance,
            InPercents
        }

        private enum ChanceDamageParam
        {
            Damage = 4,
            TargetWillDie,
            MaxParam
        }

        public ChanceDamageAction()
        {
        }

        public override bool TargetWillDie()
        {
            return _parameters != null && _parameters[(int)ChanceDamageParam.TargetWillDie] == 1;
        }

        public override bool IsDealAtLeastOneDamage()
        {
            return _parameters != null && _parameters[(int)ChanceDamageParam.Damage] != int.MinValue;
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead() || !unit.IsTargetable())
            {
                return;
            }

            unit.Damage(_parameters[(int)ChanceDamageParam.Damage], _user, _card);

            // TakeDamage buffs and the UnitTakeDamage event follow only a hit on a target that
            // survives it.
            if (!unit.IsDead() && IsDealAtLeastOneDamage())
            {
                unit.CheckAndApplyBuffs(Buff.EventType.TakeDamage);
                _level.SendGameEvent(new GameUnitEvent(GameEventType.UnitTakeDamage, unit));
            }

            PlayEffectOn(unit);
        }

        protected override void OnSetData()
        {

        }

        protected override void OnCalculate()
        {
            ServerUnit target = _level.FindUnit(_target);

            int damage = GetParameter((int)CardActionParam.Damage);

            if (target != null && GetParameter((int)CardActionParam.InPercents) != 0)
            {
                // Example: with InPercents set, Damage 25 against maxHealth 80 gives 20.
                damage = target.maxHealth * damage / 100;
            }

            if (HasQtePercent())
            {
                // Example: 20 damage with _qtePercent 50 gives 30.
                damage += (int)(damage * (_qtePercent / 100f));
            }

            if (damage < 0)
            {
                damage = 0;
            }

            // A hit needs a target and GameUtils.Random(100) below Chance; a missing target always
            // misses.
            bool hit = target != null && GameUtils.Random(100) < GetParameter((int)CardActionParam.Chance);

            _parameters[(int)ChanceDamageParam.Damage] = hit ? damage : int.MinValue;
            _parameters[(int)ChanceDamageParam.TargetWillDie] = hit && target.health - damage <= 0 ? 1 : 0;
        }

        protected override int GetMaxParameter()
        {
            return (int)ChanceDamageParam.MaxParam;
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Damage;
        }
    }
}
