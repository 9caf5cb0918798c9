namespace SelroVan.AI.BehaviourTrees
{
    // Keys of the values the nodes of a tree pass to each other
    public enum ContextAccessor
    {
        AttackCards
    }
}
