/*
 * Lets the player pick a unit as a card's target. OnPrepaired collects the candidate units inside
 * the card's area and hands them to the game UI. For cards that affect all targets, it switches to
 * a mode where clicking any cell in the area selects them all. Update shows the range and the
 * candidates and turns clicks into a chosen unit. A second click on the same unit, or the same
 * index from the UI through UnitSelected, confirms the choice. Each selection rebuilds
 * _allTargets, the units the card will hit, including those inside its radius.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class UnitSelectLogic : SelectLogic 
{
    private Unit _target;
    private List<Unit> _targets;
    /// <summary>
    /// Units affected by the current choice, rebuilt by UpdateAllTargets and returned by
    /// GetTargets.
    /// </summary>
    List<Unit> _allTargets;
    /// <summary>
    /// Set once the current target is confirmed. From then on Update returns false.
    /// </summary>
    bool _targetSelected;
    bool _showTargets;
    CellMap _map;
    /// <summary>
    /// True only for all-target cards that found at least one candidate.
    /// </summary>
    bool _canSelectAnyCell;
    
    public UnitSelectLogic()
    {

    }

    public override void Clear()
    {
        // Deselects before dropping _target so its cells are repainted. The lists are created in
        // OnPrepaired, so Clear assumes preparation has run.
        SetSelected(_target, false);
        _target = null;

        ShowRange(false);
        ShowTargets(false);

        _targets.Clear();
        _allTargets.Clear();
    }

    protected override void OnPrepaired()
    {
        // Needs a non-null card, because _area and _card are used here unchecked.
        _map = SingletonOneScene<GameLogic>.Instance().Map();
        _targets = new List<Unit>();
        _allTargets = new List<Unit>();

        _area.PrepareForIterate();

        GameLogic gameLogic = SingletonOneScene<GameLogic>.Instance();
        var cellMapData = gameLogic.GetLevel().map;
        while (_area.GetNextCell(out int i, out int j))
        {
            CellData cellData = cellMapData.GetCellData(i, j);

            if (cellData == null || cellData.occupant == null || !cellData.occupant.IsTargetable())
                continue;

            Unit u = gameLogic.FindUnit(cellData.occupant.id);

            // A unit occupying several area cells is listed once.
            if (_targets.Contains(u))
                continue;

            CellData targetCellData = null;
            // The attack check runs only for cards that need a shootable check. IsValidTarget then
            // filters every candidate.
            if (_card.NeedCheckShootable() && !GameUtils.CanAttack(_unit.GetServerUnit(), _unit.cell.data, u.GetServerUnit(), _card, _unit.GetDirection(), ref targetCellData))
                continue;

            if (!_card.IsValidTarget(_unit.GetServerUnit(), u.GetServerUnit()))
                continue;

            _targets.Add(u);
        }

        SingletonOneScene<GameLogic>.Instance().gameUi.SetTargets(_targets.ToArray(), this);

        if (_card.AffectAllTargets())
        {
            // With candidates, the range is repainted in the normal material. With none, it keeps
            // the range material and any-cell selection stays off.
            SetRangeMaterial(_targets.Count > 0 ? _normalMaterial : _rangeMaterial);
            _canSelectAnyCell = _targets.Count > 0;
        }
    }

    public override bool Update()
    {
        // Called on every update, but both calls only paint on a change of state.
        ShowRange(true);
        ShowTargets(true);

        if (_targetSelected)
            return false;

        if (!SingletonOneScene<InputManager>.Instance().IsClicked())
            return true;

        Unit unit = null;
        // A self-usable card whose candidates include our own unit picks that unit on any click.
        if (_card.IsUseOnSelf() && _targets.Exists(t => (t == _unit)))
        {
            unit = _unit;
        }
        else
        {
            unit = SingletonOneScene<GameLogic>.Instance().GetUnitUnderCursor();
        }

        if (unit == null)
        {
            Cell selectedCell = SingletonOneScene<GameLogic>.Instance().GetCellUnderCursor();
            if (selectedCell != null)
            {
                unit = SingletonOneScene<GameLogic>.Instance().FindUnit(selectedCell);
                // In any-cell mode, an empty cell inside the area maps to the first candidate, and
                // SetTarget then selects all of them.
                if (_canSelectAnyCell && unit == null && _area.IsInside(selectedCell.i, selectedCell.j))
                    unit = _targets[0];
            }
        }
        // Clicking a unit that is not a candidate is ignored and keeps the current selection.
        if ((unit != null) && !_targets.Contains(unit))
            return true;
           
        // A second click on the already selected unit confirms it.
        if (unit == _target && unit != null)
        {
            _targetSelected = true;
            return false;
        }

        // Reaching this point with a null unit, after a click on nothing, clears the selection.
        SetTarget(unit);

        return true;
    }

    private void SetTarget(Unit target)
    {
        if (target == _target)
            return;

        if (_target != null)
            SetSelected(_target, false);
                
        _target = target;

        if (_target != null)
            SetSelected(_target, true);

        if (_canSelectAnyCell)
            SingletonOneScene<GameLogic>.Instance().gameUi.SelectAllTargets();
        else
        {
            // IndexOf gives -1 when the selection was cleared.
            int targetIndex = _targets.IndexOf(_target);
            SingletonOneScene<GameLogic>.Instance().gameUi.TargetSelected(targetIndex);
        }
    }

    public override void SetTargetCell(Cell cell)
    {
        // Rebuilds _allTargets for a candidate on the given cell without changing _target or the
        // highlight.
        if (cell == null)
            return;
        Unit target = SingletonOneScene<GameLogic>.Instance().FindUnit(cell);
        if (target == null || !_targets.Contains(target))
            return;

        UpdateAllTargets(target);
    }

    public override Cell GetTarget()
    {          
        return _target != null ? _target.cell : null;
    }

    public override List<Unit> GetTargets()
    {
        // Only results with more than one unit are reported. With one, callers get null and use
        // GetTarget. This is the live list, so Clear empties it.
        return _allTargets.Count > 1 ? _allTargets : null;
    }

    private void SetSelected(Unit unit, bool selected)
    {
        if (unit == null)
            return;

        if (_canSelectAnyCell)
        {
            // Selecting and deselecting all targets
            foreach (var target in _targets)
            {
                foreach (CellData cell in target.GetServerUnit().GetOccupiedCells())
                {
                    ShowSelected(_map.GetCell(cell.i, cell.j), selected);
                }
            }
            // The range is also repainted, with the radius material on select and the normal
            // material on deselect.
            SetRangeMaterial(selected ? _radiusMaterial : _normalMaterial);
        }
        else
        {
            foreach (CellData cell in unit.GetServerUnit().GetOccupiedCells())
            {
                ShowSelected(_map.GetCell(cell.i, cell.j), selected);
            }
        }

        // Only a selection refreshes the affected units. A deselect leaves the previous list in
        // place.
        if (selected)
            UpdateAllTargets(unit);
    }

    private void UpdateAllTargets(Unit selectedUnit)
    {
        if (selectedUnit == null)
            return;

        _allTargets.Clear();

        if (_card.AffectAllTargets())
        {
            _allTargets.AddRange(_targets);
        }
        else
        {
            _allTargets.Add(selectedUnit);
        }

        // Units within the card's radius of any cell the selected unit occupies are added if
        // IsValidRadiusTarget accepts their cell. Radius 1 on a one-cell unit scans a 3 by 3
        // block. This uses the card's own radius, not the death-card radius used for highlighting.
        if (_card.radius > 0)
        {
            CellData[] targetPositions = selectedUnit.GetServerUnit().GetOccupiedCells();

            foreach (CellData pos in targetPositions)
            {
                for (int i = -_card.radius; i <= _card.radius; ++i)
                {
                    for (int j = -_card.radius; j <= _card.radius; ++j)
                    {
                        Cell cell = _map.GetCell(pos.i + i, pos.j + j);
                        if (cell == null)
                            continue;

                        Unit u = SingletonOneScene<GameLogic>.Instance().FindUnit(cell);
                        if (u == null || _allTargets.Contains(u))
                            continue;

                        if (!_card.IsValidRadiusTarget(_unit.GetServerUnit(), cell.data))
                            continue;

                        _allTargets.Add(u);
                    }
                }
            }
        }
    }

    private void ShowTargets(bool show)
    {
        // Paints only on a change of state, like ShowRange.
        if (_showTargets == show)
            return;

        foreach (Unit u in _targets)
        {
            foreach (CellData cellData in u.GetServerUnit().GetOccupiedCells())
            {
                ShowNormal(_map.GetCell(cellData.i, cellData.j), show);
            }
        }

        _showTargets = show;
    }

    public void UnitSelected(int targetIndex)
    {
        // targetIndex indexes _targets, in the order handed to the UI in OnPrepaired. Choosing the
        // current target again confirms it.
        Unit target = _targets[targetIndex];
        if (_target == target)
        {
            _targetSelected = true;
            return;
        }

        SetTarget(target);
        SingletonOneScene<GameLogic>.Instance().CenterCameraOnObject(target.gameObject);
    }
}
