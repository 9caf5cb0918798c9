/*
 * Builds AI decision trees from ordered node sequences and runs them for one unit, giving each
 * sequence its own fresh context.
 */
using System.Collections.Generic;
using SelroVan.GameOperations;

namespace SelroVan.AI.BehaviourTrees
{
    // A choice between sequences of nodes: the first sequence whose nodes all succeed gives the
    // request the unit plays (null: the unit does nothing more this turn)
    public class BehaviourTree
    {
        public class TraverseContext
        {
            public ServerUnit unit;
            /// <summary>
            /// Values one node stores for later nodes of the same sequence, keyed by accessor.
            /// </summary>
            public Dictionary<ContextAccessor, object> data = new Dictionary<ContextAccessor, object>();
            public Dictionary<string, int> intVariables = new Dictionary<string, int>();
            public UseCardRequest traverseResult;
        }

        private readonly List<AbstractNode[]> _sequences = new List<AbstractNode[]>();

        public BehaviourTree AddSequence(params AbstractNode[] nodes)
        {
            _sequences.Add(nodes);
            // Returns itself so sequences can be chained in one expression.
            return this;
        }

        public UseCardRequest Traverse(ServerUnit unit)
        {
            foreach (AbstractNode[] sequence in _sequences)
            {
                // A new context per sequence, so values written by a failed sequence never reach
                // the next one.
                TraverseContext context = new TraverseContext();
                context.unit = unit;
                bool success = true;
                foreach (AbstractNode node in sequence)
                {
                    if (!node.update(context))
                    {
                        success = false;
                        break;
                    }
                }
                if (success)
                {
                    // A sequence can succeed without any node setting a result, in which case this
                    // is null too.
                    return context.traverseResult;
                }
            }
            return null;
        }
    }
}
