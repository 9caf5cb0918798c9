namespace SelroVan.AI.BehaviourTrees
{
    // A step of a behaviour tree; false stops the sequence it is in
    public abstract class AbstractNode
    {
        public abstract bool update(BehaviourTree.TraverseContext context);
    }
}
