/*
 * Picks an attack for the AI unit from the card map stored under ContextAccessor.AttackCards.
 * Cards are tried in dictionary order, and each card's area is scanned from every front cell until
 * an enemy is found. On a hit, a UseCardRequest aimed at that enemy's cell goes into
 * traverseResult and the node succeeds; otherwise it fails.
 */
using System.Collections.Generic;

using SelroVan.Stats;

namespace SelroVan.AI.BehaviourTrees
{
	public class AttackRandomUnitNode : AbstractNode
	{
		public override bool update(BehaviourTree.TraverseContext context)
		{
			if (!context.data.ContainsKey(ContextAccessor.AttackCards))
			{
				return false;
			}
			var attackCards = context.data[ContextAccessor.AttackCards] as Dictionary<int, GameData.CardData>;
			if (attackCards == null)
			{
				return false;
			}

			foreach (var pair in attackCards)
			{
				var targetUnit = _attackRandomUnit(pair.Value, context);
				if (targetUnit != null)
				{
					var qtePercent = -1;
					if (context.unit.CanUseRage())
					{
						// qtePercent stays -1 when rage cannot be used; otherwise it is a multiple
						// of 25 based on GameUtils.RandomRange(1, 4).
						qtePercent = GameUtils.RandomRange(1, 4) * 25;
					}
					context.traverseResult = new GameOperations.UseCardRequest
					{
						action = (int) ServerPlayer.AttackAction.CARD,
						cardIndex = pair.Key,
						cardId = pair.Value.id,
						targetCellI = targetUnit.GetCell().i,
						targetCellJ = targetUnit.GetCell().j,
						qtePercent = qtePercent
					};
					return true;
				}
			}
			return false;
		}

		private ServerUnit _attackRandomUnit(GameData.CardData card, BehaviourTree.TraverseContext context)
		{
			var map = context.unit.GetLevelData().map;
			var areaData = Areas.AreaFactory.Create(card.areaType);
			var unitCell = context.unit.GetCell();
			var direction = context.unit.direction;
			var minRange = card.MinRange();
			var maxRange = card.MaxRange();
			var frontCells = context.unit.GetFrontCells(unitCell);
			foreach (var spawnPoint in frontCells)
			{
				// The area is re-initialised for each front cell, anchored there, facing the
				// unit's direction and limited by the card's range.
				areaData.Init(spawnPoint.i, spawnPoint.j, direction, minRange, maxRange, false);
				areaData.PrepareForIterate();
				int i, j;
				while (areaData.GetNextCell(out i, out j))
				{
					var cellData = map.GetCellData(i, j);
					if (cellData == null)
					{
						continue;
					}
					
					var unit = cellData.occupant;
					if (unit == null ||
					    unit == context.unit ||
					    !unit.IsTargetable() ||
					    unit.IsDead() ||
					    !unit.CanInteractWithAI())
					{
						continue;
					}
					// Line of fire is traced from the unit's own cell rather than from the spawn
					// point, with map.IsShootable deciding which cells let the shot through.
					if (!BulletTracer.Trace(unitCell.i, unitCell.j, cellData.i, cellData.j, map.IsShootable))
					{
						continue;
					}

					// Allies that pass every check are skipped, so the first enemy met in scan
					// order is chosen.
					if (unit.team != context.unit.team)
					{
						return unit;
					}
				}
			}
			return null;
		}
	}
}
