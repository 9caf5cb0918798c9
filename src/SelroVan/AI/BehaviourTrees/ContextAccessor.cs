/*
 * Keys naming the values nodes share through a traverse context.
 */
namespace SelroVan.AI.BehaviourTrees
{
    public enum ContextAccessor
    {
        AttackCards
    }
}
