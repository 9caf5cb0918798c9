/*
 * Builds a diamond of cells whose Manhattan distance |di| + |dj| from the centre lies within the
 * min and max range; the facing is not used. For example, min 1 and max 1 give the four direct
 * neighbours.
 */
namespace SelroVan.Areas
{
    public class AreaRound : Area
    {
        public AreaRound()
        {
        }

        protected override void BuildCells()
        {
            for (int di = -_maxRange; di <= _maxRange; di++)
            {
                for (int dj = -_maxRange; dj <= _maxRange; dj++)
                {
                    int distance = System.Math.Abs(di) + System.Math.Abs(dj);
                    if (distance >= _minRange && distance <= _maxRange)
                    {
                        AddCell(_i + di, _j + dj);
                    }
                }
            }
        }
    }
}
