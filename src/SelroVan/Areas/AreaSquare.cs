/*
 * Builds a square or square ring of cells whose distance max(|di|, |dj|) from the centre lies
 * within the min and max range. For example, min 1 and max 1 give the 8 surrounding cells, and min
 * 0 adds the centre for 9.
 */
namespace SelroVan.Areas
{
    public class AreaSquare : Area
    {
        public AreaSquare()
        {
        }

        protected override void BuildCells()
        {
            for (int di = -_maxRange; di <= _maxRange; di++)
            {
                for (int dj = -_maxRange; dj <= _maxRange; dj++)
                {
                    int distance = System.Math.Max(System.Math.Abs(di), System.Math.Abs(dj));
                    if (distance >= _minRange && distance <= _maxRange)
                    {
                        AddCell(_i + di, _j + dj);
                    }
                }
            }
        }
    }
}
