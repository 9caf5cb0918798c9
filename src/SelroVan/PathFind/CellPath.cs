using System.Collections;
using System.Collections.Generic;
using SelroVan.GameData;

namespace SelroVan.PathFind
{
    // Cells of a way, the start cell first; TotalCost is the number of steps (a jump costs its distance)
    public class CellPath : IEnumerable<CellData>
    {
        private readonly List<CellData> _cells;

        public int TotalCost { get; private set; }

        public CellPath(List<CellData> cells, int totalCost)
        {
            _cells = cells;
            TotalCost = totalCost;
        }

        public IEnumerator<CellData> GetEnumerator()
        {
            return _cells.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
