/*
 * Sector shape built from ranged lines; lines farther from the middle line start at a greater
 * minimum range.
 */
namespace SelroVan.Areas
{
    public class AreaSector : AreaRangedLine
    {
        public AreaSector()
        {
        }

        protected virtual int GetStep()
        {
            return 1;
        }

        protected override int GetLinesCount()
        {
            int step = GetStep();

            if (step <= 0)
            {
                return _maxRange;
            }

            // Example: max range 5 with step 1 gives 5*2-1 = 9 lines, and step 2 gives
            // ceil(2.5)*2-1 = 5 lines. A non-positive step falls back to one line per range unit.
            return (int) System.Math.Ceiling(_maxRange / (float) step) * 2 - 1;
        }

        protected override int GetMinRange()
        {
            int baseMinRange = base.GetMinRange();

            int currentLine = GetCurrentLine();
            int lineCount = GetLinesCount();
            int middleLinePos = lineCount/2;
            int rangeDiff = (System.Math.Abs(currentLine - middleLinePos))*GetStep() + 1;

            return System.Math.Max(rangeDiff, baseMinRange);
        }
    }
}
