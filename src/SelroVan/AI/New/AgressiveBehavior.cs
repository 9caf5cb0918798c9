/*
 * Builds an aggressive unit's turn by trying groups of options in a fixed order and returning once
 * a group yields anything. Outside the two named levels it may first skip the turn or pass with an
 * effort card. It then tries strong attacks, then broader attacks with movement, defence, AoE and
 * power-ups, and finally equip, reload, closing on enemies or discarding.
 */
using System.Collections.Generic;

namespace SelroVan.AI.New
{
    public class AgressiveBehavior : AbstractBehavior
    {
        public AgressiveBehavior() { }

        protected override List<Decision> CalculateDecisions()
        {
            BuildDangerousAreas();

            var result = new List<Decision>();

            // Only the two level names below count as PvE. PvE skips the skip-turn and effort
            // steps and passes 0 instead of 1 as the second argument of later attack and run
            // calls.
            bool isPve = false;
            
            if (ApplicationWrapper.loadedLevelName.Equals("0_01_jungle") 
                || ApplicationWrapper.loadedLevelName.Equals("1_01_jungle"))
            {
				isPve = true;
            }

            if (!isPve)
			{
				if (CanSkipTurn())
				{
					return result;
				}

				var effortCardDecision = CanSkipTurnByUseEffortCard(1f);

				// The effort-card decision is used only when it exists and either this roll under
				// 10 succeeds or the team is human.
				bool rnd = GameUtils.Random(100) < 10;

				//Player always pass turn with effort
				rnd |= _level.IsHuman(_unit.team);

				if (effortCardDecision != null && rnd)
				{
					result.Add(effortCardDecision);

					return result;
				}
			}

			float attackCoeff = _unit.GetActionsCount() > 1 
                ? MAIN_HERO_PVP_WEIGHT_INCREASE_COEFF : 1f;

            result.AddRange(AttackSomeone(attackCoeff, 0f, 0f, 0f));

            // A first pass with any decision weighing over 80, say 85, is returned alone;
            // otherwise its results are cleared and attacks are recomputed with other arguments.
            var hasGreatDesicion = false;

            foreach (var decision in result)
            {
                if (decision.weight > 80)
                {
                    hasGreatDesicion = true;
                    break;
                }
            }

            if (hasGreatDesicion) return result;

            result.Clear();

            // Humans always keep 0.1; for other units a roll under 50 sets the multiplier to 0.
            float rndMult = 0.1f;
            if (!IsHuman() && GameUtils.Random(100) < 50)
            {
                rndMult = 0f;
            }

            result.AddRange(AttackSomeone(attackCoeff, 
                                            isPve ? 0f : 1f, 
                                            rndMult, 1f));

            if (isPve && result.Count > 0) return result;

            // Movement toward an attack spot is added with at least two actions, or when no attack
            // was found.
            if (_unit.GetActionsCount() >= 2 || result.Count == 0)
            {
                result.AddRange(RunSomewhereToAttack(1f,
                                                        isPve ? 0f : 1f,
                                                        rndMult, 1f));
            }

            var defDecision = UseDefence(1.4f);

            if (defDecision != null) result.Add(defDecision);

			result.AddRange(UseAoeBuffsDebuffs(75f));

            bool useAoe = true;

            result.AddRange(RunToPowerUp(2f, useAoe));

            if (result.Count > 0) return result;

            var eqDecision = EquipSomething(2f);

            if (eqDecision != null) result.Add(eqDecision);

            var reloadDecision = ReloadSomething(2.1f);

            if (reloadDecision != null) result.Add(reloadDecision);

            int framesCount = 0;
            int regenFrames = 0;

            // GetCurrentAttackRage fills both counts that RunToEnemy takes as input.
            GetCurrentAttackRage(_unit, out framesCount, out regenFrames);

            result.AddRange(RunToEnemy(framesCount, regenFrames));

            if (result.Count > 0) return result;

            var discardDecision = DiscardSomeCards(1f);

            if (discardDecision != null) result.Add(discardDecision);

            return result;
        }
    }
}
