/*
 * Copies the unit's current effort into the "effort" int variable and always succeeds.
 */
namespace SelroVan.AI.BehaviourTrees
{
	public class StoreEffortVariable : AbstractNode
	{
		public override bool update(BehaviourTree.TraverseContext context)
		{
			context.intVariables["effort"] = context.unit.GetEffort();
			return true;
		}
	}
}
