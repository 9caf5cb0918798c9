/*
 * Finds a unit's way between grid cells, and the cells it can walk to within a step budget.
 * FindPath handles the trivial, blocked-target and jump cases itself and otherwise calls FindWalk,
 * a best-first search that scores a cell by steps so far plus the Manhattan distance from
 * Distance. FindWalk and GetReachableCells both ask CanStand before entering a neighbour, and
 * every walking step costs 1.
 */
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.PathFind
{
    public static class PathFinder
    {
        // a jump goes straight to the target and costs the walking distance. maxCost < 0 means no limit.
        // ignoreOccupants lets the way go through cells taken by units (not through blocked cells).
        public static CellPath FindPath(LevelData level, ServerUnit unit, CellData from, CellData to, bool canJump,
            int maxCost, bool ignoreOccupants)
        {
            if (level == null || from == null || to == null)
            {
                return null;
            }

            // A same-cell request gets a one-cell path of cost 0 before the target is tested, so
            // it is returned even when CanStand would reject that cell.
            if (from == to)
            {
                return new CellPath(new List<CellData> {from}, 0);
            }

            // This test runs before any search, so a target nobody can stand on fails at once. For
            // jumps it is the only cell check: cells in between are never looked at.
            if (!CanStand(level, unit, to, ignoreOccupants))
            {
                return null;
            }

            if (canJump)
            {
                // For example, from (i 2, j 3) to (i 5, j 1) the jump costs 3 + 2 = 5, so it fails
                // with maxCost 4 and succeeds with maxCost -1.
                int cost = Distance(from, to);
                if (maxCost >= 0 && cost > maxCost)
                {
                    return null;
                }
                return new CellPath(new List<CellData> {from, to}, cost);
            }

            return FindWalk(level, unit, from, to, maxCost, ignoreOccupants);
        }

        /// <summary>
        /// Breadth-first search. Since each step costs 1, the first cost recorded for a cell is its
        /// lowest, and the result maps each reachable cell to that step count.
        /// </summary>
        public static Dictionary<CellData, int> GetReachableCells(LevelData level, ServerUnit unit, CellData from,
            int maxCost, bool ignoreOccupants)
        {
            var costs = new Dictionary<CellData, int>();
            if (from == null)
            {
                return costs;
            }

            var queue = new Queue<CellData>();
            costs[from] = 0;
            queue.Enqueue(from);
            while (queue.Count > 0)
            {
                CellData cell = queue.Dequeue();
                int cost = costs[cell];
                // Because && binds tighter than ||, this reads as (limit set and reached) or no
                // neighbours. Cells at exactly maxCost are kept but not expanded: with maxCost 2
                // the result holds cells at costs 1 and 2, and maxCost 0 gives an empty map.
                if (maxCost >= 0 && cost >= maxCost || cell.neighbours == null)
                {
                    continue;
                }
                foreach (CellData next in cell.neighbours)
                {
                    if (next == null || costs.ContainsKey(next) || !CanStand(level, unit, next, ignoreOccupants))
                    {
                        continue;
                    }
                    costs[next] = cost + 1;
                    queue.Enqueue(next);
                }
            }
            costs.Remove(from);
            return costs;
        }

        public static bool CanStand(LevelData level, ServerUnit unit, CellData cell, bool ignoreOccupants)
        {
            if (cell == null)
            {
                return false;
            }

            // A unit of size above 1 stands on every cell from GetOccupiedCells, so all of them
            // must pass, and a null entry fails the whole check.
            CellData[] cells = unit != null && unit.size > 1 ? unit.GetOccupiedCells(cell) : new[] {cell};
            foreach (CellData c in cells)
            {
                if (c == null)
                {
                    return false;
                }
                if (c.occupant != null)
                {
                    if (c.occupant == unit || ignoreOccupants)
                    {
                        continue;
                    }
                    return false;
                }
                if (c.isBusy || c.alwaysBusy)
                {
                    return false;
                }
            }
            return true;
        }

        private static CellPath FindWalk(LevelData level, ServerUnit unit, CellData from, CellData to, int maxCost,
            bool ignoreOccupants)
        {
            // cost holds the best known step count per cell and cameFrom the parent links that
            // BuildPath follows. Cells in closed have been expanded and are never reopened.
            var open = new List<CellData> {from};
            var cost = new Dictionary<CellData, int> {{from, 0}};
            var cameFrom = new Dictionary<CellData, CellData>();
            var closed = new HashSet<CellData>();

            while (open.Count > 0)
            {
                // the open cell with the lowest cost plus estimate; on a tie, the nearer to the target
                int bestIndex = 0;
                int bestScore = int.MaxValue;
                int bestEstimate = int.MaxValue;
                for (int k = 0; k < open.Count; k++)
                {
                    // For example, a cell at cost 2 with estimate 3 and one at cost 3 with
                    // estimate 2 both score 5, and the second wins the tie.
                    int estimate = Distance(open[k], to);
                    int score = cost[open[k]] + estimate;
                    if (score < bestScore || score == bestScore && estimate < bestEstimate)
                    {
                        bestScore = score;
                        bestEstimate = estimate;
                        bestIndex = k;
                    }
                }

                CellData cell = open[bestIndex];
                open.RemoveAt(bestIndex);
                if (cell == to)
                {
                    return BuildPath(cameFrom, to, cost[to]);
                }
                closed.Add(cell);

                if (cell.neighbours == null)
                {
                    continue;
                }
                int nextCost = cost[cell] + 1;
                // With maxCost 3, a cell at cost 3 is still picked but adds no neighbours. A
                // target further away therefore empties the open list, and null is returned.
                if (maxCost >= 0 && nextCost > maxCost)
                {
                    continue;
                }
                foreach (CellData next in cell.neighbours)
                {
                    if (next == null || closed.Contains(next) || !CanStand(level, unit, next, ignoreOccupants))
                    {
                        continue;
                    }
                    int known;
                    // A cheaper way to a cell already in open only rewrites its cost and parent.
                    // The next scan reads the new score, so the cell is never added twice.
                    if (cost.TryGetValue(next, out known))
                    {
                        if (nextCost >= known)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        open.Add(next);
                    }
                    cost[next] = nextCost;
                    cameFrom[next] = cell;
                }
            }
            return null;
        }

        private static CellPath BuildPath(Dictionary<CellData, CellData> cameFrom, CellData to, int totalCost)
        {
            // Follows parent links back from the target until it reaches from, which has no entry,
            // then reverses the list: to, b, a, from is gathered and returned as from, a, b, to.
            var cells = new List<CellData> {to};
            CellData cell = to;
            while (cameFrom.TryGetValue(cell, out cell))
            {
                cells.Add(cell);
            }
            cells.Reverse();
            return new CellPath(cells, totalCost);
        }

        private static int Distance(CellData a, CellData b)
        {
            return System.Math.Abs(a.i - b.i) + System.Math.Abs(a.j - b.j);
        }
    }
}
