/*
 * Always succeeds and leaves traverseResult null, so no card request is produced.
 */
namespace SelroVan.AI.BehaviourTrees
{
	public class SkipTurnNode : AbstractNode
	{
		public override bool update(BehaviourTree.TraverseContext context)
		{
			context.traverseResult = null;
			return true;
		}
	}
}
