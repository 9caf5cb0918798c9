/*
 * Gives a unit that never moves or attacks its turn: after building dangerous areas it adds each
 * non-null decision, with defence and equip weighted 1.1, reload 1.2 and discard 1.
 */
using System.Collections.Generic;

namespace SelroVan.AI.New
{
    public class StandingBehavior : AbstractBehavior
    {
        public StandingBehavior() { }

        protected override List<Decision> CalculateDecisions()
        {
            BuildDangerousAreas();

            var result = new List<Decision>();

            var defDecision = UseDefence(1.1f);

            if (defDecision != null) result.Add(defDecision);

            var eqDecision = EquipSomething(1.1f);

            if (eqDecision != null) result.Add(eqDecision);
            
            var reloadDecision = ReloadSomething(1.2f);

            if (reloadDecision != null) result.Add(reloadDecision);

            var discardDecision = DiscardSomeCards(1f);

            if (discardDecision != null) result.Add(discardDecision);

            return result;
        }
    }
}
