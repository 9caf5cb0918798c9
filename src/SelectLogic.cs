/*
 * Drives the board highlighting used to choose a card's target. A concrete subclass is bound to a
 * unit with Init and configured with PrepareShowRange and PrepareCellMaterials. Its Update handles
 * input and returns whether the choice is still open, and GetTarget or GetTargets reports the
 * result. PrepareShowRange builds the card's Area from the unit's front cells before calling the
 * OnPrepaired hook, so subclasses can rely on _area and _card there. ShowRange paints either the
 * area cells that pass attack or move checks, or a step-limited flood fill, and records each
 * painted cell in _validCells. ShowSelected later uses that list to decide which cells to blank.
 * The factory maps a card's selection type to a subclass.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.Areas;

public abstract class SelectLogic
{
    protected Unit _unit;
    /// <summary>
    /// True while the range is painted. ShowRange compares the request against it, so repeated
    /// calls with the same flag do nothing.
    /// </summary>
    private bool _isShowRange;
    private bool _isShowExtendedRange;
    protected CardData _card;
    /// <summary>
    /// Enables range painting at all and is set by PrepareShowRange, while _isShowRange tracks what
    /// is currently painted.
    /// </summary>
    protected bool _showRange;
    protected bool _showExtendedRange;
    protected bool _showSelected;
    protected bool _isAttack;
    protected int _range;
    protected Area _area;
    /// <summary>
    /// Cells painted by ShowRange. ShowSelected checks it when unpainting a radius, so cells
    /// outside the range return to None.
    /// </summary>
    protected List<Cell> _validCells;
    /// <summary>
    /// Chooses between the per-cell area checks and the step-limited flood fill in ShowRange.
    /// </summary>
    bool _unobstructed;
    private bool _checkJump;
    /// <summary>
    /// Material used when hiding. PrepareCellMaterials does not set it.
    /// </summary>
    protected Cell.Materials _noneMaterial;
    protected Cell.Materials _normalMaterial;
    protected Cell.Materials _selectedMaterial;
    protected Cell.Materials _rangeMaterial;
    protected Cell.Materials _radiusMaterial;

    public void Init(Unit unit)
    {
        _unit = unit;
        // The list is created here, so Init must run before any ShowRange call adds to it.
        _validCells = new List<Cell>();
        OnInit();
    }

    public void PrepareShowRange(CardData card, int minRange, int maxRange, bool showSelected, bool unobstructed,
                                    bool isAttack, bool checkJump = true)
    {
        _card = card;
        _range = maxRange;
        _showSelected = showSelected;
        _showRange = true;
        _unobstructed = unobstructed;
        _isAttack = isAttack;
        _checkJump = checkJump;

        if (card != null)
        {
            // Init is called on the same area once per front cell, stopping at the first null
            // entry. The final flag is false only for the first cell.
            _area = AreaFactory.Create(_card.areaType);
            // init first position
            CellData[] cells = _unit.GetServerUnit().GetFrontCells();
            for (int i = 0; i < cells.Length; ++i)
            {
                if (cells[i] == null)
                    break;
                _area.Init(cells[i].i, cells[i].j, _unit.GetDirection(), minRange, maxRange, i != 0);
            }                
        }       
        // Runs last so subclasses see the card and area already set.
        OnPrepaired();
    }

    public void SetShowExtendedRange(bool val)
    {
        _showExtendedRange = val;
    }

    protected virtual void OnInit()
    {

    }

    protected virtual void OnPrepaired()
    {

    }

    public void PrepareCellMaterials(Cell.Materials normalMaterial, Cell.Materials selectedMaterial, 
        Cell.Materials rangeMaterial, Cell.Materials radiusMaterial)
    {
        _normalMaterial = normalMaterial;
        _selectedMaterial = selectedMaterial;
        _rangeMaterial = rangeMaterial;
        _radiusMaterial = radiusMaterial;
    }

    public abstract void Clear();
    public abstract bool Update();

    public abstract Cell GetTarget();
    public virtual void SetTargetCell(Cell cell)
    {

    }

    public virtual List<Unit> GetTargets()
    {
        return null;
    }

    protected void ShowRange(bool show)
    {
        // The extended range is toggled first and independently. The checks below only gate the
        // normal range.
        ShowExtendedRange(show);

        if (!_showRange)
            return;

        // Painting happens only on a change of state, so this can be called every update. A first
        // call with false does nothing.
        if (_isShowRange == show)
            return;

        CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
        LevelData level = SingletonOneScene<GameLogic>.Instance().GetLevel();
        if (map == null || _unit == null || _unit.cell == null)
            return;

        Cell.Materials material = show ? _rangeMaterial : _noneMaterial;
        if (_unobstructed)
        {
            // The unobstructed path needs the area that PrepareShowRange builds only for a
            // non-null card.
            if (_area == null)
                throw new Exception("No area for select logic");

            _area.PrepareForIterate();
            while (_area.GetNextCell(out int i, out int j))
            {
                Cell cell = map.GetCell(i, j);
                if (cell == null)
                    continue;

                if (_isAttack)
                {
                    // A cell is kept when it is empty (canAttack) or holds a targetable occupant
                    // (allowAttack). Either is enough to pass the check below.
                    bool canAttack = cell.data.occupant == null;
                    bool allowAttack = !canAttack && cell.data.occupant.IsTargetable();

                    // A mine of our own team makes the cell count as non-empty, but it is still
                    // allowed if the mine is targetable. Only the first matching mine is
                    // considered.
                    foreach (var mine in level.landMines)
                    {
                        if (mine.GetCell() == cell.data && SingletonOneScene<GameLogic>.Instance().IsOurTeam(mine.team))
                        {
                            canAttack = false;
                            if (mine.IsTargetable())
                                allowAttack = true;
                            break;
                        }
                    }

                    // EmptyCell cards keep only cells that are not busy, have no occupant and hold
                    // no own mine.
                    if (_card != null && _card.targetType == CardData.TargetType.EmptyCell)
                    {
                        if (cell.data.isBusy || cell.data.occupant != null || !canAttack)
                        {
                            canAttack = false;
                            allowAttack = false;
                        }
                    }

                    if (_card != null && _card.IsThrowGrenade())
                    {
                        // Grenade cells must be shootable. An empty but busy cell is rejected,
                        // while an occupied busy cell still passes.
                        if (!cell.data.isShootable || (cell.data.occupant == null && cell.data.isBusy))
                        {
                            canAttack = false;
                            allowAttack = false;
                        }
                    }

                    if (!canAttack && !allowAttack)
                        continue;
                }
                else
                {
                    // For movement the unit must be able to occupy the cell. A trace then runs
                    // from the unit's cell, using IsExistAndCanJumpOver when _checkJump is set and
                    // IsExist otherwise. Cells where the trace returns false are skipped.
                    if (!GameUtils.CanUnitOccupyCell(cell.data, _unit.GetServerUnit()))
                        continue;

                    bool canJump = false;
                    if (_checkJump)
                    {
                        canJump = !BulletTracer.TraceNullAndJumpOver(_unit.cell.i, _unit.cell.j, cell.i, cell.j, map.IsExistAndCanJumpOver);
                    }
                    else
                    {
                        canJump = !BulletTracer.TraceNullAndJumpOver(_unit.cell.i, _unit.cell.j, cell.i, cell.j, map.IsExist);
                    }

                    if (canJump)
                        continue;
                }

                // The shootability check applies to both the attack and the movement branch.
                if (!CanShootTarget(cell))
                    continue;

                cell.SetMaterial(material);            
                _validCells.Add(cell);
            }
        }
        else
        {
            // Without the unobstructed flag, range means walking distance from the unit's cell,
            // limited to _range steps.
            SetWalkMaterial(map, material, _unit.cell, _range);
        }

        // The state is recorded only after painting. The early return for a missing map or unit
        // leaves it unchanged, so a later call tries again.
        _isShowRange = show;
    }

    private void ShowExtendedRange(bool show)
    {
        if (!_showExtendedRange)
            return;

        if (_isShowExtendedRange == show)
            return;

        CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
        if (map == null || _unit == null || _unit.cell == null)
            return;

        Cell sourceCell = _unit.cell;
        LineOfSight lineOfSight = new LineOfSight();
        // Rows come from a LineOfSight built with 10 and placed around the unit's cell. Each line
        // gives a row offset and an inclusive column span.
        lineOfSight.Build(10);

        for (int line = 0; line < lineOfSight.GetLinesNum(); ++line)
        {
            int row = sourceCell.j + lineOfSight.GetYOffset(line);
            int columnStart = sourceCell.i + lineOfSight.GetXStartOffset(line);
            int columnEnd = sourceCell.i + lineOfSight.GetXEndOffset(line);

            for (int i = columnStart; i <= columnEnd; ++i)
            {
                Cell cell = map.GetCell(i, row);
                // Cells off the map, and cells that are busy, unshootable and not jump-over, are
                // left untouched. All others in the span are painted Walk3, or None when hiding,
                // with the unit's own cell flagged.
                bool blocked = cell == null || (cell.isBusy && !cell.isShootable && !cell.canJumpOver);

                if (blocked)
                    continue;

                cell.SetMaterial(show ? Cell.Materials.Walk3 : Cell.Materials.None, cell == sourceCell);
            }
        }

        _isShowExtendedRange = show;
    }

    /// <summary>
    /// Breadth-first flood fill over the four orthogonal neighbours, painting each reachable cell
    /// within range steps. processed marks cells already queued so none is queued twice. A cell the
    /// unit cannot occupy is neither painted nor expanded, so it blocks paths through it.
    /// </summary>
    private void SetWalkMaterial(CellMap map, Cell.Materials material, Cell sourceCell, int range)
    {
        List<Cell> processed = new List<Cell>();
        List<Cell> current = new List<Cell>();

        bool showSourceCell = true;
        current.Add(sourceCell);
        processed.Add(sourceCell);
        int numCells = 1; // see the comment below
        while (current.Count > 0)
        {
            Cell cell = current[0];
            current.RemoveAt(0);

            // This val was added to show (for example arty) that they can walk around other arty in all possible ways
            // Whithout this val this is only 3 out of 4 ways to walk
            if (numCells-- == 0)
            {
                // numCells counts the cells left in the current layer, including ones later
                // rejected. Trace with range 2 and four open neighbours: the source pops with
                // numCells 1 and leaves 0. The first neighbour pops at 0, so range drops to 1 and
                // numCells becomes 3, the rest of that layer. The next layer drops range to 0, and
                // those cells are painted but not expanded.
                range -= 1;
                numCells = current.Count;
            }

            // cell with some unit of my team doesn't block walk and may be showed -> don't check validity  
            if (!showSourceCell && !GameUtils.CanUnitOccupyCell(cell.data, _unit.GetServerUnit()))
                continue;

            // The source cell is always painted, skipping the occupancy check, and it is flagged
            // in the call.
            cell.SetMaterial(material, cell == sourceCell);
            _validCells.Add(cell);

            if (range == 0)
                continue;

            // Cleared after the source is handled, so only the source bypasses the occupancy
            // check.
            showSourceCell = false;

            {
                // Each neighbour is queued at most once. The other three directions repeat the
                // same step.
                Cell coveredCell = map.GetCell(cell.i + 1, cell.j + 0);
                if (coveredCell != null && !processed.Contains(coveredCell))
                {
                    current.Add(coveredCell);
                    processed.Add(coveredCell);
                }
            }
            {
                Cell coveredCell = map.GetCell(cell.i - 1, cell.j + 0);
                if (coveredCell != null && !processed.Contains(coveredCell))
                {
                    current.Add(coveredCell);
                    processed.Add(coveredCell);
                }
            }
            {
                Cell coveredCell = map.GetCell(cell.i + 0, cell.j + 1);
                if (coveredCell != null && !processed.Contains(coveredCell))
                {
                    current.Add(coveredCell);
                    processed.Add(coveredCell);
                }
            }
            {
                Cell coveredCell = map.GetCell(cell.i + 0, cell.j - 1);
                if (coveredCell != null && !processed.Contains(coveredCell))
                {
                    current.Add(coveredCell);
                    processed.Add(coveredCell);
                }
            }
        }
    }       

    protected void ShowNormal(Cell cell, bool show)
    {
        if (cell != null)
        {
            cell.SetMaterial(show ? _normalMaterial : _noneMaterial);
        }
    }

    protected void ShowSelected(Cell cell, bool selected)
    {
        // Does nothing unless selection display was requested in PrepareShowRange.
        if (!_showSelected || cell == null)
            return;

        cell.SetMaterial(selected ? _selectedMaterial : _normalMaterial);

        var radius = GetCardAffectRadius(_card);
        // For attack cards with a positive affect radius r, the square of side 2r+1 around the
        // cell is painted, except the centre. Radius 1 gives the 8 surrounding cells.
        if (radius > 0 && _isAttack)
        {
            CellMap map = SingletonOneScene<GameLogic>.Instance().Map();
            for (int i = -radius; i <= radius && map != null; ++i)
            {
                for (int j = -radius; j <= radius && map != null; ++j)
                {
                    if (i == 0 && j == 0)
                        continue;

                    Cell c = map.GetCell(cell.i + i, cell.j + j);
                    if (c == null)
                        continue;

                    c.SetMaterial(selected ? _radiusMaterial : _normalMaterial);

                    // On deselect, ring cells outside the painted range go to None instead of the
                    // normal material.
                    if (!selected && !_validCells.Contains(c))
                        c.SetMaterial(Cell.Materials.None);
                }
            }
        }
    }

    protected int GetCardAffectRadius(CardData card)
    {
        if (card == null)
            return 0;

        // A card that spawns a unit with a death card reports the death card's radius. A radius of
        // zero or below gives 0.
        if (card.GetSpawnUnitDataId() != 0)
        {
            UnitData unitData = UnitsDB.Get(card.GetSpawnUnitDataId());
            if (unitData.deathCard != 0)
                card = CardsDB.Get(unitData.deathCard);
        }

        int radius = 0;
        if (card.radius > 0)
        {
            radius = card.radius;
        }

        return radius;
    }

    protected bool CanShootTarget(Cell target)
    {
        // Returns true whenever the check cannot or need not run: no unit, no card, no target, a
        // card without the shootable flag, or no map.
        if (_unit == null || _card == null || target == null || !_card.NeedCheckShootable())
            return true;

        CellMap map = SingletonOneScene<GameLogic>.Instance().Map();

        if (map == null)
            return true;

        bool shootable = BulletTracer.Trace(_unit.cell.i, _unit.cell.j, target.i, target.j, map.IsShootable);
        return shootable;
    }

    protected void SetRangeMaterial(Cell.Materials mat)
    {
        // Hides the range, then shows it again with mat. The field is restored afterwards, but
        // because _isShowRange is now true, later ShowRange(true) calls do nothing and mat stays
        // until the range is hidden.
        ShowRange(false);
        Cell.Materials delit = _rangeMaterial;
        _rangeMaterial = mat;
        ShowRange(true);
        _rangeMaterial = delit;
    }
}

public class SelectLogicFactory
{
    public static SelectLogic Create(CardData.SelectionType type)
    {
        SelectLogic logic = null;
        // Self also uses UnitSelectLogic. Any other selection type returns null, so callers must
        // handle a null result.
        switch (type)
        {
            case CardData.SelectionType.Unit:
                logic = new UnitSelectLogic();
                break;
            case CardData.SelectionType.Cell:
                logic = new CellSelectLogic();
                break;
            case CardData.SelectionType.Self:
                logic = new UnitSelectLogic();
                break;
        }

        return logic;
    }

    public static SelectLogic CreateDirectionSelectLogic()
    {
        return new DirectionSelectLogic();
    }
}

/// <summary>
/// Reports the unit's own cell as the target, and its Update returns false at once.
/// </summary>
public class SelfSelectLogic : SelectLogic
{
    public override void Clear()
    {

    }

    public override bool Update()
    {
        return false;
    }

    public override Cell GetTarget()
    {
        return _unit.cell;
    }
}
