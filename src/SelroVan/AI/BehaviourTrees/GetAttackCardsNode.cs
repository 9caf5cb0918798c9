/*
 * Collects usable weapon cards into a map keyed by slot index: hand cards use their hand position
 * from 0, and active equipped weapons with ammo use keys from 6. The map is stored under
 * ContextAccessor.AttackCards, and the node succeeds only if at least one card was found.
 */
using System.Collections.Generic;

namespace SelroVan.AI.BehaviourTrees
{
	public class GetAttackCardsNode : AbstractNode
	{
		public override bool update(BehaviourTree.TraverseContext context)
		{
			var attackCards = new Dictionary<int, GameData.CardData>();
			var index = 0;
			context.unit.GetHand().ForEach(card =>
			{
				if (card.IsUse() && card.IsWeapon())
				{
					attackCards[index] = card;
				}
				++index;
			});

			index = 6;
			System.Array.ForEach(context.unit.GetEquipment(), slot =>
			{
				if (slot.HasCard() && slot.HasAmmo() && slot.card.IsActiveEquip() && slot.card.IsWeapon())
				{
					attackCards[index] = slot.card;
				}
				++index;
			});

			if (attackCards.Count > 0)
			{
				context.data[ContextAccessor.AttackCards] = attackCards;
				return true;
			}
			return false;
		}
	}
}
