/*
 * Turn logic that first tries the unit's special card and returns it alone if one is produced.
 * Otherwise, once _level.IsUnitAggred is true, it uses the aggressive logic; before that it only
 * defends, equips, reloads and discards.
 */
using System.Collections.Generic;

namespace SelroVan.AI.New
{
    public class DarkApostleBehavior : AgressiveBehavior
    {
        /// <summary>
        /// Card id passed to UseSpecialCard each turn; the constructor always replaces the initial
        /// 1.
        /// </summary>
        private int _specialCardId = 1;

        public DarkApostleBehavior(int specialCardId)
        {
            _specialCardId = specialCardId;
        }

        protected override List<Decision> CalculateDecisions()
        {
            var result = new List<Decision>();

            var specialDecision = UseSpecialCard(_specialCardId);

            if (specialDecision != null)
            {
                result.Add(specialDecision);

                return result;
            }

            if (_level.IsUnitAggred(_unit))
            {
                // Only this branch runs BuildDangerousAreas, through the base call.
                result.AddRange(base.CalculateDecisions());
            }
            else
            {
                var defDecision = UseDefence(1.1f);

                if (defDecision != null) result.Add(defDecision);

                var eqDecision = EquipSomething(1.1f);

                if (eqDecision != null) result.Add(eqDecision);
                
                var reloadDecision = ReloadSomething(1.2f);

                if (reloadDecision != null) result.Add(reloadDecision);

                var discardDecision = DiscardSomeCards(1f);

                if (discardDecision != null) result.Add(discardDecision);
            }

            return result;
        }
    }
}
