/*
 * Computes and then applies direct damage to one target unit. OnCalculate reads the card
 * parameters, adds any QTE bonus, halves the damage against active defence, splits it into one hit
 * per weapon attack, and stores each hit, the defence points to strip and a will-die flag in
 * _parameters. OnUse later reads those stored slots to strip defence, deal each hit, and fire the
 * take-damage buffs and event. OnCalculate must therefore run before OnUse, TargetWillDie or
 * IsDealAtLeastOneDamage.
 */
using SelroVan.Buffs;
using SelroVan.GameData;
using SelroVan.GameEvents;

namespace SelroVan.Actions
{
    public class DamageAction : Action
    {
        public enum CardActionParam
        {
            Damage,
            Overwatch,
            DefenceInteraction
        }

        /// <summary>
        /// These slots come after the card parameters, and DamagePerTarget starts two after
        /// DefenceInteraction. Per-hit values occupy Damage, Damage+1 and onward, one slot per hit,
        /// so GetMaxParameter adds the hit count to MaxParam.
        /// </summary>
        private enum DamageParam
        {
            DamagePerTarget = CardActionParam.DefenceInteraction + 2,
            TargetWillDie,
            RemovedDefencePoints,
            Damage,
            MaxParam
        }

        public DamageAction()
        {
        }

        public override bool TargetWillDie()
        {
            // Returns false while parameters are unallocated; otherwise it reads the 1 or 0 that
            // OnCalculate stored.
            return _parameters != null && _parameters[(int)DamageParam.TargetWillDie] == 1;
        }

        public override bool IsDealAtLeastOneDamage()
        {
            // A missed hit is stored as int.MinValue, so any other stored value, including 0,
            // counts as damage dealt.
            bool dealAtLeastOneDamage = false;
            int damagePerTarget = _parameters[(int)DamageParam.DamagePerTarget];
            for (int i = 0; i < damagePerTarget; i++)
            {
                dealAtLeastOneDamage |= _parameters[(int)DamageParam.Damage + i] != int.MinValue;
            }
            return dealAtLeastOneDamage;
        }

        protected override void OnUse()
        {
            ServerUnit unit = _level.FindUnit(_target);

            if (unit == null || unit.IsDead() || !unit.IsTargetable())
            {
                return;
            }

            // Defence is stripped before any hit lands, using the amount OnCalculate settled,
            // which is zero when every hit missed.
            int defencePointsToRemove = _parameters[(int)DamageParam.RemovedDefencePoints];

            if (defencePointsToRemove > 0)
            {
                unit.DecreaseDefence(defencePointsToRemove, true);
            }

            int damagePerTarget = _parameters[(int)DamageParam.DamagePerTarget];

            for (int i = 0; i < damagePerTarget; i++)
            {
                unit.Damage(_parameters[(int)DamageParam.Damage + i], _user, _card);
            }

            // Buffs and the take-damage event fire only if the unit survived and at least one hit
            // landed.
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
            int damagePerTarget = GetDamagePerTarget();
            int damage = GetParameter(CardActionParam.Damage);

            _parameters[(int)DamageParam.DamagePerTarget] = damagePerTarget;

            if (HasQtePercent())
            {
                // Example: damage 10 with a QTE percent of 50 becomes 10 + 5 = 15; the cast
                // truncates any fractional bonus.
                damage += (int)(damage * (_qtePercent / 100f));
            }

            ServerUnit target = _level.FindUnit(_target);

            int defenceInteraction = GetParameter(CardActionParam.DefenceInteraction);
            if (target != null)
            {
                int removedDefencePoints = 0;

                // active defence halves the damage
                if (target.HasDefence() &&
                    defenceInteraction != (int) CardAction.DefenceInteraction.No)
                {
                    // Any interaction other than No strips one point and DestroyAll strips all
                    // current points; either way damage is halved with integer division, so 15
                    // becomes 7.
                    removedDefencePoints = 1;

                    if (defenceInteraction == (int) CardAction.DefenceInteraction.DestroyAll)
                    {
                        removedDefencePoints = target.defencePoints;
                    }

                    damage = damage / 2;
                }

                _parameters[(int) DamageParam.RemovedDefencePoints] = removedDefencePoints;
            }

            // Damage is split evenly across hits, and the remainder goes to one hit picked by
            // GameUtils.Random. Example: 7 over 3 attacks gives 2 per hit with the extra 1 on one
            // hit; if that hit misses, the remainder is not given to another hit.
            int remainingDamage = damage % damagePerTarget;

            int remainingDamageIndex = 0;

            if (remainingDamage > 0)
            {
                remainingDamageIndex = GameUtils.Random(damagePerTarget);
            }

            damage = damage / damagePerTarget;

            if (damage < 0)
            {
                damage = 0;
            }

            bool unitDies = false;

            bool noUnitToDamage = true;

            if (target != null)
            {
                // Health is reduced on a local copy, so TargetWillDie can be predicted without
                // touching the unit; MissHit decides each miss here, and the miss is recorded as
                // int.MinValue.
                int targetHealth = target.health;

                for (int i = 0; i < damagePerTarget; i++)
                {
                    int damageToDeal = damage;
                    if (!MissHit(target))
                    {
                        if (remainingDamage != 0 && i == remainingDamageIndex)
                        {
                            damageToDeal = damageToDeal + remainingDamage;
                            remainingDamage = 0;
                        }

                        targetHealth -= damageToDeal;

                        noUnitToDamage = false;
                    }
                    else
                    {
                        damageToDeal = int.MinValue;
                    }
                    _parameters[(int)DamageParam.Damage + i] = damageToDeal;
                }

                unitDies = (targetHealth <= 0);
            }

            // When no hit landed, no defence is stripped.
            if (noUnitToDamage)
            {
                _parameters[(int) DamageParam.RemovedDefencePoints] = 0;
            }

            _parameters[(int) DamageParam.TargetWillDie] = unitDies ? 1 : 0;
        }

        protected override int GetMaxParameter()
        {
            return (int) DamageParam.MaxParam + GetDamagePerTarget();
        }

        protected override int GetParameterIndexForModifyByStatusPower()
        {
            return (int)CardActionParam.Damage;
        }

        private int GetDamagePerTarget()
        {
            // A weapon card hits once per weapon attack; additional actions and cards without a
            // weapon hit once.
            return _card.weapon != null && !IsAdditionalAction() ? (int)_card.weapon.attacks : 1;
        }
    }
}
