/*
 * Grid helpers for the AI, which measure distance as Manhattan distance over the cells' i and j
 * indices.
 */
using System.Collections.Generic;

namespace SelroVan.AI
{
	public static class AIUtils
	{
		public static int GetCardDamage(GameData.CardData card)
		{
			// A null card counts as zero damage.
			return card == null ? 0 : card.GetDamage();
		}

		public static bool IsEnemyInRange(ServerUnit unit, ServerUnit enemy, int range)
		{
			if (unit == null ||
			    unit.GetCell() == null ||
			    enemy == null ||
			    enemy.GetCell() == null)
			{
				return false;
			}

			var unitCell = unit.GetCell();
			var enemyCell = enemy.GetCell();
			// Cells (2,3) and (5,1) give 3 + 2 = 5, which is in range for any range of 5 or more.
			var distance = System.Math.Abs(enemyCell.i - unitCell.i) +
				System.Math.Abs(enemyCell.j - unitCell.j);

			return distance <= range;
		}

		public static int Distance(GameData.CellData arg1, GameData.CellData arg2)
		{
			return System.Math.Abs(arg2.i - arg1.i) + System.Math.Abs(arg2.j - arg1.j);
		}

		public static GameData.CellData GetNearestFreeCell(ServerUnit unit, ServerUnit enemy)
		{
			if (unit == null ||
			    enemy == null ||
			    unit.GetCell() == null ||
			    enemy.GetCell() == null)
			{
				return null;
			}

			// A non-blocking enemy's own cell can be stepped into, so it is returned without
			// searching the neighbours.
			if (!enemy.IsBlockingCell())
			{
				return enemy.GetCell();
			}
			
			var unitCell = unit.GetCell();
			var enemyCell = enemy.GetCell();
			var freeCells = new List<GameData.CellData>();
			foreach (var neighbour in enemyCell.neighbours)
			{
				if (!neighbour.isBusy)
				{
					freeCells.Add(neighbour);
				}
			}

			// Strict less-than keeps the first neighbour among equal distances; if no neighbour is
			// free, null is returned.
			var minManhetten = int.MaxValue;
			GameData.CellData foundCell = null;
			foreach (var freeCell in freeCells)
			{
				var manhetten = Distance(unitCell, freeCell);
				if (manhetten < minManhetten)
				{
					minManhetten = manhetten;
					foundCell = freeCell;
				}
			}
			return foundCell;
		}
	}
}
