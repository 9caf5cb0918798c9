/*
 * Indexes every Cell found in the scene into a cellNumX by cellNumZ array, keyed by its position
 * divided by cellSize, and writes the indices back into each cell. The array is built once in
 * Awake. It then answers lookups by position or index, range tests and flag queries. Setup only
 * stores sizes and does not rebuild, so it matters only before Awake runs.
 */
using UnityEngine;

public class CellMap : MonoBehaviour 
{
    public float cellSize;
    public int cellNumX;
    public int cellNumZ;
    private Cell[,] _map;
    private Cell[] _cells;

    public int cellsCount = 0;

    public void Awake()
    {
        BuildMap();
        enabled = false;
    }

    public void OnLevelWasLoaded()
    {

    }

    public void Setup(int cellNumX, int cellNumZ, float cellSize)
    {
        this.cellNumX = cellNumX;
        this.cellNumZ = cellNumZ;
        this.cellSize = cellSize;
    }

    /// <summary>
    /// The cast truncates toward zero: with cellSize 1, x=3.7 gives i=3, but x=-0.4 also gives i=0,
    /// not -1.
    /// </summary>
    public Cell FindCell(Vector3 position)
    {
        var i = (int)(position.x / cellSize);
        var j = (int)(position.z / cellSize);

        if (OutOfMap(i, j))
            return null;

        return _map[i, j];
    }

    /// <summary>
    /// Builds a LineOfSight of the given radius on each call. Each line gives a row offset and an x
    /// span; the cell is in range when its row matches a line and its i lies inside that span,
    /// bounds included. Blocking flags are not consulted.
    /// </summary>
    public bool IsCellInRange(Cell start, int radius, Cell cell)
    {   
        if (start == null || cell == null)
            return false;

        LineOfSight line; 
        line = new LineOfSight();
        line.Build(radius);

        int startI = start.i;
        int startJ = start.j;

        int cellI = cell.i;
        int cellJ = cell.j;

        int linesNum = line.GetLinesNum();
        int j,xStrat,xEnd;
        bool isValid = false;

        for(int i = 0; i < linesNum && !isValid; i++)
        {
            j = startJ + line.GetYOffset(i);

            if (cellJ != j)
                continue;

            xStrat = startI + line.GetXStartOffset(i);
            xEnd = startI + line.GetXEndOffset(i);

            if (cellI >= xStrat && cellI <= xEnd)
                isValid = true;
        }

        return isValid;
    }

    /// <summary>
    /// A missing map, an index outside the map or an empty slot all count as shootable; only an
    /// existing cell with isShootable false blocks.
    /// </summary>
    public bool IsShootable( int i , int j )
    {
        if (_map == null || OutOfMap(i, j))
            return true;

        Cell c = _map[i, j];

        if (c == null || c.isShootable)
            return true;

        return false;

    }

    /// <summary>
    /// Unlike IsShootable, a missing cell here counts as not jumpable.
    /// </summary>
    public bool IsExistAndCanJumpOver(int i ,int j)
    {
        if(IsExist(i,j))
        {
            return _map[i, j].canJumpOver;
        }
        return false;
    }

    public bool IsExist(int i, int j)
    {
        if (_map == null || OutOfMap(i, j))
            return false;

        return _map[i,j] != null;
    }
    public Cell GetCell(int i, int j)
    {
        if (OutOfMap(i,j))
            return null;

        return _map[i, j];
    }

    /// <summary>
    /// The grid shows only when the preference is 1 and the level name does not contain p_arena.
    /// </summary>
    public void UpdateGrid()
    {
        var visibling = PlayerPrefs.GetInt("visible_grid", 0) == 1 && !Application.loadedLevelName.Contains("p_arena");
        for (var i = 0; i < _cells.Length; i++)
            _cells[i].VisibleGrid = visibling;
    }

    /// <summary>
    /// Cells outside the bounds are logged and skipped but still counted in cellsCount and
    /// refreshed by UpdateGrid. The byte cast means indices of 256 or more would wrap.
    /// </summary>
    private void BuildMap()
    {
        _map = new Cell[cellNumX, cellNumZ];
        _cells = Object.FindObjectsOfType(typeof(Cell)) as Cell[];
        foreach (var cell in _cells)
        {
            var i = (int)(cell.position.x / cellSize);
            var j = (int)(cell.position.z / cellSize);
            if (OutOfMap(i, j))
            {
                Debug.Log("Cell out of bound : " + cell.name);
                continue;
            }
            _map[i, j] = cell;
            cell.i = (byte)i;
            cell.j = (byte)j;
        }

        cellsCount = _cells.Length;
    }

    private bool OutOfMap(int i, int j)
    {
        return i < 0 || i >= cellNumX || j < 0 || j >= cellNumZ;
    }

    /// <summary>
    /// For a unit of size n above 1, returns the midpoint between the anchor cell and the cell n-1
    /// steps along both axes. For example, size 2 at (4,5) averages the positions of (4,5) and
    /// (5,6). There is no bounds check on that second index.
    /// </summary>
    public Vector3 CalculateUnitPosition(Unit unit, Cell cell)
    {
        if (unit.size > 1)
        {
            int add = unit.size - 1;
            var c = _map[cell.i + add, cell.j + add];
            return (cell.position + c.position) / 2;
        }
        return cell.position;
    }
}
