/*
 * Lets the player pick one cell from the shown range by clicking. The first accepted click
 * highlights a cell as the target, and a second click on that same cell ends selection; GetTarget
 * then returns the cell.
 */
using IF;
using UnityEngine;
using System;

internal class CellSelectLogic : SelectLogic
{
    private Cell _target;
    
    protected override void OnPrepaired()
    {
        if (_isAttack)
        {
            SetRangeMaterial(Cell.Materials.TargetNormal);
        }
    }

    public override void Clear()
    {
        ShowSelected(_target, false);
        ShowRange(false);
        _target = null;
    }

    /// <summary>
    /// Returns true while selection continues. Clicks outside _validCells, or on cells
    /// CanTargetCell rejects, are ignored. A click on a different valid cell moves the highlight
    /// without finishing.
    /// </summary>
    public override bool Update()
    {
        // show cell selection range
        ShowRange(true);

        if (!SingletonOneScene<InputManager>.Instance().IsClicked())
            return true;

        bool finishedSelecting = false;
        Cell cell = SingletonOneScene<GameLogic>.Instance().GetCellUnderCursor();
        bool isInRange = cell != null && _validCells.Contains(cell);
        if (isInRange && CanTargetCell(cell))
        {
            if (cell != _target)
            {
                ShowSelected(_target, false);
                ShowSelected(cell, true);
                _target = cell;
            }
            else
            {
                finishedSelecting = true;
            }
        }

        return !finishedSelecting;
    }

    public override Cell GetTarget()
    {
        return _target;
    }

    private bool CanTargetCell(Cell cell)
    {
        if (cell == null)
            return false;

        bool canTarget = false;

        if (_isAttack)
        {
            canTarget = _card.IsValidTarget(_unit.GetServerUnit(), cell.data);
        }
        else
        {
            // For movement, a cell qualifies if it is empty or held by this unit itself, and only
            // while the game allows the unit to move.
            canTarget = (!cell.isBusy || cell.data.occupant == _unit.GetServerUnit())
                 && SingletonOneScene<GameLogic>.Instance().IsUnitAbleToMove();
        }

        return canTarget;
    }
}
