/*
 * Lets the player choose which way a unit faces by clicking one of up to four arrow cells around
 * it. OnInit collects the neighbouring cells that exist, with their directions, in two parallel
 * lists and paints them as arrows. Update turns a click on one of them into the selected target
 * and repaints, and Clear removes the arrow materials.
 */
using System.Collections.Generic;
using SelroVan;

public class DirectionSelectLogic : SelectLogic
{
    /// <summary>
    /// _cells[k] and _directions[k] always describe the same arrow, because AddDirection adds to
    /// both lists or to neither.
    /// </summary>
    private readonly List<Cell> _cells = new List<Cell>();
    private readonly List<ServerUnit.Direction> _directions = new List<ServerUnit.Direction>();
    private Cell _target;

    protected override void OnInit()
    {
        _cells.Clear();
        _directions.Clear();
        _target = null;

        CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
        if (map == null || _unit == null || _unit.cell == null)
        {
            return;
        }

        // a big unit looks out of the cells next to its whole body
        Cell cell = _unit.cell;
        // Up and Right step past the unit by its size, while Down and Left step by one. A unit of
        // size 2 at i 3, j 4 gives Up (3, 6), Right (5, 4), Down (3, 3) and Left (2, 4); a size of
        // 0 or less counts as 1.
        int size = _unit.size > 0 ? _unit.size : 1;
        AddDirection(map.GetCell(cell.i, cell.j + size), ServerUnit.Direction.Up);
        AddDirection(map.GetCell(cell.i + size, cell.j), ServerUnit.Direction.Right);
        AddDirection(map.GetCell(cell.i, cell.j - 1), ServerUnit.Direction.Down);
        AddDirection(map.GetCell(cell.i - 1, cell.j), ServerUnit.Direction.Left);

        ShowArrows();
    }

    public override void Clear()
    {
        foreach (Cell cell in _cells)
        {
            cell.SetMaterial(Cell.Materials.None);
        }
    }

    public override bool Update()
    {
        if (!SingletonOneScene<InputManager>.Instance().IsClicked())
        {
            return false;
        }

        Cell cell = SingletonOneScene<GameLogic>.Instance().GetCellUnderCursor();
        if (cell == null || !_cells.Contains(cell))
        {
            return false;
        }

        _target = cell;
        ShowArrows();
        return true;
    }

    public override Cell GetTarget()
    {
        return _target;
    }

    public Cell[] GetDirections()
    {
        return _cells.ToArray();
    }

    /// <summary>
    /// Sets a target only when none was clicked: the arrow matching the unit's current facing, or
    /// else the first arrow. It does nothing when there are no arrows.
    /// </summary>
    public void EmergencyStop()
    {
        if (_target != null || _cells.Count == 0)
        {
            return;
        }

        int index = _unit != null ? _directions.IndexOf(_unit.GetDirection()) : -1;
        _target = _cells[index >= 0 ? index : 0];
    }

    private void AddDirection(Cell cell, ServerUnit.Direction direction)
    {
        if (cell == null)
        {
            return;
        }
        _cells.Add(cell);
        _directions.Add(direction);
    }

    private void ShowArrows()
    {
        for (int i = 0; i < _cells.Count; i++)
        {
            _cells[i].SetMaterial(GetArrowMaterial(_directions[i], _cells[i] == _target), true);
        }
    }

    private static Cell.Materials GetArrowMaterial(ServerUnit.Direction direction, bool selected)
    {
        switch (direction)
        {
            case ServerUnit.Direction.Up:
                return selected ? Cell.Materials.ArrowUpSelected : Cell.Materials.ArrowUp;
            case ServerUnit.Direction.Down:
                return selected ? Cell.Materials.ArrowDownSelected : Cell.Materials.ArrowDown;
            case ServerUnit.Direction.Right:
                return selected ? Cell.Materials.ArrowRightSelected : Cell.Materials.ArrowRight;
            default:
                return selected ? Cell.Materials.ArrowLeftSelected : Cell.Materials.ArrowLeft;
        }
    }
}
