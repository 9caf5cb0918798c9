/*
 * Covers cells straight ahead of the facing, from the min range to maxRange, in one or more
 * parallel lines centred on the forward axis. Subclasses can override the line count and the start
 * distance. GetCurrentLine reports the line being built while BuildCells runs and 0 afterwards.
 */
namespace SelroVan.Areas
{
    public class AreaRangedLine : Area
    {
        private int _currentLine;

        public AreaRangedLine()
        {
        }

        protected virtual int GetLinesCount()
        {
            return 1;
        }

        protected virtual int GetMinRange()
        {
            return _minRange;
        }

        protected int GetCurrentLine()
        {
            return _currentLine;
        }

        protected override void BuildCells()
        {
            int forwardI, forwardJ;
            GetForward(_direction, out forwardI, out forwardJ);
            // The side axis is perpendicular to forward: facing Up (0, 1) gives side (1, 0), and
            // facing Right (1, 0) gives side (0, 1).
            int sideI = forwardJ != 0 ? 1 : 0;
            int sideJ = forwardI != 0 ? 1 : 0;

            int linesCount = GetLinesCount();
            // Offsets run from -linesCount / 2 upward: 3 lines give -1, 0, 1, while 2 lines give
            // -1, 0, so even counts lean to the negative side.
            int middleLine = linesCount / 2;
            for (_currentLine = 0; _currentLine < linesCount; _currentLine++)
            {
                int offset = _currentLine - middleLine;
                for (int distance = GetMinRange(); distance <= _maxRange; distance++)
                {
                    AddCell(_i + forwardI * distance + sideI * offset, _j + forwardJ * distance + sideJ * offset);
                }
            }
            _currentLine = 0;
        }
    }
}
