/*
 * Base for tree nodes; update returns whether the node succeeded.
 */
namespace SelroVan.AI.BehaviourTrees
{
    public abstract class AbstractNode
    {
        public abstract bool update(BehaviourTree.TraverseContext context);
    }
}
