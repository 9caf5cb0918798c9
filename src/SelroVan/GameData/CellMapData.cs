
/*
 * Holds a two-dimensional grid of cell records, indexed by i and j. Build sizes the grid,
 * AddCellData places cells at their own coordinates, and the query methods read them back. Until a
 * Build call with positive sizes succeeds, the grid is null and every coordinate counts as off the
 * map.
 */
namespace SelroVan.GameData
{
    public class CellMapData
    {
        public int cellNumI;
        public int cellNumJ;

        private CellData[,] _map;

        public CellMapData()
        {
        }

        public void Build(int cellNumI, int cellNumJ)
        {
            // Non-positive sizes return early and leave any earlier grid and sizes unchanged.
            if (cellNumI <= 0 || cellNumJ <= 0)
            {
                return;
            }
            this.cellNumI = cellNumI;
            this.cellNumJ = cellNumJ;
            this._map = new CellData[cellNumI, cellNumJ];
        }

        public void AddCellData(CellData cell)
        {
            if (this.OutOfMap(cell))
            {
                return;
            }
            // A later cell with the same i and j replaces the earlier one.
            this._map[cell.i, cell.j] = cell;
        }

        public CellData GetCellData(int i, int j)
        {
            if (this.OutOfMap(i, j))
            {
                return null;
            }
            return this._map[i, j];
        }

        private bool OutOfMap(CellData cell)
        {
            return cell == null || this.OutOfMap(cell.i, cell.j);
        }

        public bool OutOfMap(int i, int j)
        {
            return this._map == null || i < 0 || i >= this.cellNumI || j < 0 || j >= this.cellNumJ;
        }

        /// <summary>
        /// Off-map coordinates and empty slots count as shootable. Only a stored cell whose
        /// isShootable is false blocks.
        /// </summary>
        public bool IsShootable(int i, int j)
        {
            if (this._map == null || this.OutOfMap(i, j))
            {
                return true;
            }
            CellData cellData = this._map[i, j];
            return cellData == null || cellData.isShootable;
        }

        public bool IsExistAndCanJumpOver(int i, int j)
        {
            // The && stops when IsExist is false, so the indexer is never read for an empty or
            // off-map slot.
            return this.IsExist(i, j) && this._map[i, j].canJumpOver;
        }

        public bool IsExist(int i, int j)
        {
            if (this._map == null || this.OutOfMap(i, j))
            {
                return false;
            }
            return this._map[i, j] != null;
        }
    }
}
