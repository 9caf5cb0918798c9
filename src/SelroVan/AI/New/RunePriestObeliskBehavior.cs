/*
 * Moves a unit step by step to one fixed cell and plays a special card from it, the same way
 * IronPriestRhinoBehavior does, but with its own cell, facing and card id. Each turn a weight-100
 * move from RunToTargetCell wins. The special card is tried only on the target cell and before any
 * card is used; otherwise a discard may be returned. Movement follows a found path trimmed by the
 * move card's range and, for walking, by occupancy.
 */
using System;
using System.Collections.Generic;

namespace SelroVan.AI.New
{
    public class RunePriestObeliskBehavior : AbstractBehavior
    {
        /// <summary>
        /// Fixed target coordinates, facing and card id; nothing in the class changes them.
        /// </summary>
        private int _targetCellI = 30;
        private int _targetCellJ = 8;
        private ServerUnit.Direction _targetDirection = ServerUnit.Direction.Right;
        private int _specialCardId = 356806;

        public RunePriestObeliskBehavior() { }

        protected override List<Decision> CalculateDecisions()
        {
            BuildDangerousAreas();

            var result = new List<Decision>();

            result.AddRange(RunToTargetCell());

            if (result.Count > 0) return result;

            // Both conditions must hold: standing exactly on the target cell and
            // _unit.HasUsedCards() returning false.
            if (IsInTargetCell() && !_unit.HasUsedCards())
            {
                var decision = UseSpecialCard(_specialCardId);

                if (decision != null)
                {
                    result.Add(decision);

                    return result;
                }
            }

            var discardDecision = DiscardSomeCards(1f);

            if (discardDecision != null) result.Add(discardDecision);

            return result;
        }

        private List<Decision> RunToTargetCell()
        {
            var result = new List<Decision>();

            if (IsInTargetCell())
            {
                return result;
            }

            var targetCell = _level.map.GetCellData(_targetCellI, _targetCellJ);

            // No target cell on the map throws, so the turn fails rather than falling back to
            // discarding.
            if (targetCell == null)
            {
                throw new Exception("Target cell " + _targetCellI + " " + _targetCellJ + " is null!");
            }

            var cardsDict = GetCardsForMoveDictionary();

            var movementCard = ChooseBestCardForMove(cardsDict);

            if (movementCard == null)
            {
                return result;
            }

            var moveDist = movementCard.GetMovePointsOrJumpRange(_unit);

            var path = PathFind.PathFinder.FindPath(
                                                _level, _unit, 
                                                _unit.GetCell(), targetCell, 
                                                false, -1, false);

            // A null result from the first search triggers a second search with the last flag
            // true; two nulls end with no move.
            if (path == null)
            {
                path = PathFind.PathFinder.FindPath(
                                                _level, _unit, 
                                                _unit.GetCell(), targetCell, 
                                                false, -1, true);
            }

            if (path == null) return result;

            var pathList = new List<GameData.CellData>();

            foreach (var c in path)
            {
                pathList.Add(c);
            }

            //Remove start cell
            pathList.RemoveAt(0);

            // Walking keeps only the cells before the first one the unit cannot occupy. Jumping
            // leaves the path whole and checks occupancy and the jump trace per cell below.
            if (!movementCard.IsJump())
            {
                var itr = 0;

                foreach (var c in pathList)
                {
                    if (!GameUtils.CanUnitOccupyCell(c, _unit))
                    {
                        pathList.RemoveRange(itr, pathList.Count - itr);

                        break;
                    }

                    itr++;
                }
            }

            // After this trim pathList.Count is at most moveDist, so the decrement below never
            // takes moveDist under zero.
            if (pathList.Count > moveDist)
            {
                pathList.RemoveRange(moveDist, pathList.Count - moveDist);
            }

            GameData.CellData goodCell = null;
            var goodDirection = _targetDirection;

            // Trace: range 4 and a 6-cell path become 4 cells; moveDist goes 3, 2, 1, 0, and the
            // fourth cell wins. A 3-cell path leaves moveDist at 1, so the third cell wins with
            // facing _targetDirection.
            foreach (var c in pathList)
            {
                moveDist--;

                if (movementCard.IsJump() &&
                    (!GameUtils.CanUnitOccupyCell(c, _unit) || 
                        !BulletTracer.TraceNullAndJumpOver(
                                                _unit.GetCell().i, 
                                                _unit.GetCell().j, 
                                                c.i, c.j, 
                                                _level.map.IsExistAndCanJumpOver)))
                {
                    continue;
                }

                if (moveDist >= 0)
                {
                    goodCell = c;
                }

                if (moveDist == 0)
                {
                    if (goodCell != null)
                    {
                        goodDirection = GameUtils.GetDirection(goodCell, targetCell);

                        // Stopping short with several actions left makes the unit face along its
                        // last step: previous path cell, or its current cell for the first path
                        // cell, toward goodCell.
                        if (_unit.GetActionsCount() > 1 && !ReferenceEquals(goodCell, targetCell))
                        {
                            var prevCell = _unit.GetCell();

                            if (pathList.Count > 1)
                            {
                                var index = pathList.IndexOf(goodCell);

                                if (index > 0)
                                {
                                    prevCell = pathList[index - 1];
                                }
                            }

                            if (prevCell != null)
                            {
                                goodDirection = GameUtils.GetDirection(prevCell, goodCell);
                            }
                        }

                        // The target cell itself always gets _targetDirection.
                        if (goodCell.Equals(targetCell)) goodDirection = _targetDirection;
                    }

                    break;
                }
            }

            // The move is added only if some cell was usable and GetBestMoveCardIndex returns a
            // non-negative index.
            if (goodCell != null)
            {
                var movementCardIndex = GetBestMoveCardIndex(movementCard, cardsDict);
                
                if (movementCardIndex >= 0)
                {
                    result.Add(CreateMoveToDecision(100f,
                                                    movementCardIndex, goodCell,
                                                    goodDirection, movementCard));
                }
            }

            return result;
        }

        private bool IsInTargetCell()
        {
            // Checks coordinates only.
            var currCell = _unit.GetCell();

            return currCell.i == _targetCellI && currCell.j == _targetCellJ;
        }
    }
}
