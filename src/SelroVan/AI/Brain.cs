/*
 * Picks the next game request for a computer-controlled unit each time it is asked. Think first
 * lets the unit's creep group become aggred, at once for aggressive units or when an enemy is
 * within visibility range and a bullet trace reaches it. Then an aggred, non-standing random
 * attacker runs a cached behaviour tree, and any other unit gets a fresh behaviour object chosen
 * by its behaviour type, whose Decide weighs its options. Aggro is recorded per group in the level
 * data, so one unit spotting an enemy changes how its whole group acts.
 */
using SelroVan.AI.BehaviourTrees;
using SelroVan.AI.New;
using SelroVan.GameData;
using SelroVan.GameOperations;

namespace SelroVan.AI
{
    public class Brain
    {
        public enum BehaviorType : byte
        {
            Default,    // waits until its group is aggred
            Agressive,  // its group is aggred from the start
            Standing    // never leaves its cell: defends, equips and reloads only
        }

        public enum AgressiveBehaviorType : byte
        {
            Default,
            DarkApostle,
            IronPriestRhino,
            RunePriestObelisk,
            Standing,
            RandomAttack
        }

        // AIDataDB row with the card the dark apostle plays first
        private const string DARK_APOSTLE_SPECIAL_CARD = "DarkApostleSpecialCard";
        /// <summary>
        /// Used when the AIDataDB row is missing or its text is not a whole number.
        /// </summary>
        private const int DEFAULT_DARK_APOSTLE_SPECIAL_CARD = 1;

        private readonly LevelData _level;
        /// <summary>
        /// Built on first use by GetRandomAttackTree and then shared by every random-attack unit
        /// this brain handles.
        /// </summary>
        private BehaviourTree _randomAttackTree;

        public Brain(LevelData level)
        {
            _level = level;
        }

        // The next request of the unit, or null when it ends its turn
        public AbstractGameOperation Think(ServerUnit unit)
        {
            if (unit == null || unit.IsDead() || unit.GetCell() == null)
            {
                return null;
            }

            // Runs before the behaviour is chosen, so a unit that spots an enemy this turn already
            // acts as aggred.
            CheckAggro(unit);

            if (unit.aiBehavior != BehaviorType.Standing &&
                unit.aiAgressiveBehavior == AgressiveBehaviorType.RandomAttack && _level.IsUnitAggred(unit))
            {
                UseCardRequest request = GetRandomAttackTree().Traverse(unit);
                if (request != null)
                {
                    // Ties the request to the acting unit; a null request from the tree is
                    // returned as is and ends the unit's turn.
                    request.unitId = unit.id;
                }
                return request;
            }

            Decision decision = CreateBehavior(unit).Decide(unit, _level);
            return decision != null ? decision.request : null;
        }

        private AbstractBehavior CreateBehavior(ServerUnit unit)
        {
            // The Standing behaviour type wins over whatever aggressive type is set on the unit.
            AgressiveBehaviorType type = unit.aiBehavior == BehaviorType.Standing
                ? AgressiveBehaviorType.Standing
                : unit.aiAgressiveBehavior;
            switch (type)
            {
                case AgressiveBehaviorType.DarkApostle:
                    return new DarkApostleBehavior(GetDarkApostleSpecialCard());
                case AgressiveBehaviorType.IronPriestRhino:
                    return new IronPriestRhinoBehavior();
                case AgressiveBehaviorType.RunePriestObelisk:
                    return new RunePriestObeliskBehavior();
                case AgressiveBehaviorType.Standing:
                    return new StandingBehavior();
                default:
                    // Default and RandomAttack units land here; they stand until their group is
                    // aggred, then use the aggressive behaviour.
                    return _level.IsUnitAggred(unit) ? (AbstractBehavior) new AgressiveBehavior() : new StandingBehavior();
            }
        }

        private void CheckAggro(ServerUnit unit)
        {
            if (_level.IsUnitAggred(unit))
            {
                return;
            }
            // An aggressive unit aggroes its whole group on its first turn without needing to see
            // anyone.
            if (unit.aiBehavior == BehaviorType.Agressive)
            {
                _level.AddAggredGroup(unit.creepGroup);
                return;
            }
            // A blind unit never triggers aggro itself; its group can still be aggred by another
            // member.
            if (unit.IsBlind())
            {
                return;
            }

            CellData cell = unit.GetCell();
            foreach (ServerUnit other in _level.units)
            {
                // Same filter as the enemy list in AbstractBehavior: living, placed, targetable
                // units of another team that the AI may interact with.
                if (other.team == unit.team || other.IsDead() || other.GetCell() == null || !other.IsTargetable() ||
                    !other.CanInteractWithAI())
                {
                    continue;
                }
                CellData otherCell = other.GetCell();
                // Needs both range and a clear line: an enemy 3 cells away with visibilityRange 5
                // still causes no aggro if the trace between the cells fails the shootable test.
                if (AIUtils.Distance(cell, otherCell) <= unit.visibilityRange &&
                    BulletTracer.Trace(cell.i, cell.j, otherCell.i, otherCell.j, _level.map.IsShootable))
                {
                    _level.AddAggredGroup(unit.creepGroup);
                    return;
                }
            }
        }

        private BehaviourTree GetRandomAttackTree()
        {
            if (_randomAttackTree == null)
            {
                // The first sequence stores effort, gathers attack cards and attacks a random
                // unit; if any of its nodes fails, the second sequence skips the turn.
                _randomAttackTree = new BehaviourTree()
                    .AddSequence(new StoreEffortVariable(), new GetAttackCardsNode(), new AttackRandomUnitNode())
                    .AddSequence(new SkipTurnNode());
            }
            return _randomAttackTree;
        }

        private static int GetDarkApostleSpecialCard()
        {
            int cardId;
            string value = AIDataDB.TryGetByStrId(DARK_APOSTLE_SPECIAL_CARD);
            // Parses the AIDataDB text as an int; a missing row or unparsable text gives the
            // default card id.
            return value != null && int.TryParse(value, out cardId) ? cardId : DEFAULT_DARK_APOSTLE_SPECIAL_CARD;
        }
    }
}
