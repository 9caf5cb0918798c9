/*
 * Builds a plus shape of straight arms in all four directions from the centre, running from
 * max(minRange, 1) to maxRange cells out, plus the centre itself when minRange is 0. The unit's
 * facing is not used. For example, minRange 0 and maxRange 2 give 1 + 4 × 2 = 9 cells.
 */
namespace SelroVan.Areas
{
    public class AreaLine : Area
    {
        private static readonly ServerUnit.Direction[] Directions =
        {
            ServerUnit.Direction.Up,
            ServerUnit.Direction.Down,
            ServerUnit.Direction.Right,
            ServerUnit.Direction.Left
        };

        public AreaLine()
        {
        }

        protected override void BuildCells()
        {
            if (_minRange == 0 && _maxRange >= 0)
            {
                AddCell(_i, _j);
            }
            foreach (ServerUnit.Direction dir in Directions)
            {
                int di, dj;
                GetForward(dir, out di, out dj);
                // Distance starts at 1 or more, so the centre comes only from the check above,
                // which leaves it out whenever minRange is above 0.
                for (int distance = System.Math.Max(_minRange, 1); distance <= _maxRange; distance++)
                {
                    AddCell(_i + di * distance, _j + dj * distance);
                }
            }
        }
    }
}
