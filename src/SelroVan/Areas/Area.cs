/*
 * Base for shapes of grid cells around a centre (i, j) with a facing and a range. Init stores the
 * inputs, clamps a negative min range to 0, has the subclass add cells through AddCell, and
 * rewinds the iterator. Cells are kept twice: in insertion order in two parallel lists for
 * GetNextCell, and as packed keys in a set for IsInside and for rejecting duplicates.
 */
using System.Collections.Generic;

namespace SelroVan.Areas
{
    public abstract class Area
    {
        protected int _i;
        protected int _j;
        protected ServerUnit.Direction _direction;
        protected int _minRange;
        protected int _maxRange;

        private readonly List<int> _cellsI = new List<int>();
        private readonly List<int> _cellsJ = new List<int>();
        /// <summary>
        /// _cells holds the same cells as the two lists, and the two lists always have equal
        /// length.
        /// </summary>
        private readonly HashSet<long> _cells = new HashSet<long>();
        private int _iterator;

        public virtual void Init(int i, int j, ServerUnit.Direction dir, int minRange, int maxRange, bool append = false)
        {
            // With append, earlier cells are kept so several shapes can be merged; cells already
            // present are not added again.
            if (!append)
            {
                _cellsI.Clear();
                _cellsJ.Clear();
                _cells.Clear();
            }

            _i = i;
            _j = j;
            _direction = dir;
            _minRange = minRange < 0 ? 0 : minRange;
            _maxRange = maxRange;

            BuildCells();
            PrepareForIterate();
        }

        public void PrepareForIterate()
        {
            _iterator = 0;
        }

        /// <summary>
        /// Returns cells in insertion order; after the last one it gives -1, -1 and false until
        /// PrepareForIterate rewinds. The single shared cursor allows only one pass at a time.
        /// </summary>
        public bool GetNextCell(out int i, out int j)
        {
            if (_iterator >= _cellsI.Count)
            {
                i = -1;
                j = -1;
                return false;
            }

            i = _cellsI[_iterator];
            j = _cellsJ[_iterator];
            _iterator++;
            return true;
        }

        public bool IsInside(int i, int j)
        {
            return _cells.Contains(Key(i, j));
        }

        protected abstract void BuildCells();

        protected void AddCell(int i, int j)
        {
            // HashSet.Add returns false for a cell already in the set, which keeps repeats out of
            // the ordered lists.
            if (_cells.Add(Key(i, j)))
            {
                _cellsI.Add(i);
                _cellsJ.Add(j);
            }
        }

        // Unit vector of the facing: Up and Down go along j, Right and Left along i
        protected static void GetForward(ServerUnit.Direction dir, out int di, out int dj)
        {
            switch (dir)
            {
                case ServerUnit.Direction.Up:
                    di = 0;
                    dj = 1;
                    break;
                case ServerUnit.Direction.Down:
                    di = 0;
                    dj = -1;
                    break;
                case ServerUnit.Direction.Right:
                    di = 1;
                    dj = 0;
                    break;
                default:
                    di = -1;
                    dj = 0;
                    break;
            }
        }

        private static long Key(int i, int j)
        {
            // i goes into the high 32 bits and j, cast to uint, into the low 32 bits, so a
            // negative j cannot sign-extend over i. For example, (1, -1) gives 0x00000001FFFFFFFF,
            // and distinct pairs give distinct keys.
            return ((long) i << 32) ^ (uint) j;
        }
    }
}
