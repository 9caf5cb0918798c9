/*
 * Represents one square of a Unity grid: it mirrors walkability flags from a CellData object,
 * keeps links to adjacent cells and shows a highlight material on its renderer. SetData copies the
 * flags and registers the cell as the data's listener, after which the IListener setters keep them
 * in sync. Neighbour links are built with CanBeNeighbour and AddNeighbour, and on destroy the cell
 * removes itself from the lists of the cells it links to. SetMaterial picks a material from the
 * MaterialManager singleton and passes it to SetVisible, which hides busy cells unless told
 * otherwise.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

[ExecuteInEditMode]
public class Cell : MonoBehaviour, CellData.IListener
{
    /// <summary>
    /// Member order matters: SetMaterial treats every value from TargetNormal up to, but not
    /// including, TargetRange as a state in which busy cells stay visible, so inserting or moving
    /// members changes that set.
    /// </summary>
    public enum Materials
    {
        None,
        MoveNormal,
        MoveSelected,
        MoveEnd,
        TargetNormal,
        TargetSelected,
        TargetSelectedFriend,
        TargetRadius,
        TargetRadiusFriend,
        TargetAllyHover, TargetEnemyHover,
        TargetRange,
        ArrowUp,
        ArrowUpSelected,
        ArrowRight,
        ArrowRightSelected,
        ArrowDown,
        ArrowDownSelected,
        ArrowLeft,
        ArrowLeftSelected,
        ExtendedRange,
        TargetAllyRange, TargetEnemyRange, Walk3,
    }

    public enum Mask
    {
        OBSTACLE = 1 << 0,
    }

    /// <summary>
    /// Only the VisibleGrid setter changes this; it decides whether Materials.None leaves the cell
    /// drawn or hides it.
    /// </summary>
    private bool visibleGrid = false;

    public Vector3 position;//за {0,0} принимаем левый верхний угол
    public float size;
    /// <summary>
    /// OnDestroy allows this to be null, but AddNeighbour, RemoveNeighbour, IsNeighbour and
    /// OnDrawGizmosSelected use it directly.
    /// </summary>
    public List<Cell> neighbours;
    public bool isBusy;
    public bool isShootable = true;
    public bool canJumpOver = true;
    public int i;//координаты
    public int j;

    /// <summary>
    /// Called through the interface by CellData once SetData has made this cell its listener.
    /// </summary>
    void CellData.IListener.SetBusy(bool isBusy)
    {
        this.isBusy = isBusy;
    }

    void CellData.IListener.SetShootable(bool isShootable)
    {
        this.isShootable = isShootable;
    }

    void CellData.IListener.SetCanJumpOver(bool canJumpOver)
    {
        this.canJumpOver = canJumpOver;
    }

    public CellData data { get; private set; }
    public IEnumerable<Cell> GetAllNeighbours()
    {
        return neighbours;
    }

    /// <summary>
    /// Write-only; reapplying Materials.None makes the new setting take effect at once.
    /// </summary>
    public bool VisibleGrid
    {
        set
        {
            visibleGrid = value;
            SetMaterial(Materials.None);
        }
    }

	/// <summary>
	/// Caches the world position used by the neighbour and hit tests. Disabling the component stops
	/// Unity from calling its per-frame methods, and the cell stays hidden until SetMaterial shows
	/// it.
	/// </summary>
	public void Awake()
	{
        position = transform.position;
        enabled = false;
        SetVisible(false);
    }

    /// <summary>
    /// Only cells in this cell's own list are told to drop it; a cell that links here without being
    /// linked back keeps its reference.
    /// </summary>
    public void OnDestroy()
    {
        if (neighbours != null)
        {

            foreach (var cell in neighbours)
            {
                if (cell == null)
                    Log.Debug("Cell null neighbour " + name + " Apllication " + ApplicationWrapper.loadedLevelName);
                else
                    cell.RemoveNeighbour(this);
            }
        }
    }

    /// <summary>
    /// The flags are copied once here, and any later change on the data arrives through the
    /// listener setters. Assigning the listener replaces whatever listener the data had before.
    /// </summary>
    public void SetData(CellData data)
    {
        this.data = data;
        data.listener = this;
        isBusy = data.isBusy;
        isShootable = data.isShootable;
        canJumpOver = data.canJumpOver;
    }

    /// <summary>
    /// Null, self and duplicates are ignored. Duplicates are detected by grid coordinates, so the
    /// link is one-way and AddNeighbour must be called on both cells for a mutual link.
    /// </summary>
    public void AddNeighbour(Cell neighbour)
    {
        if (neighbour == null || neighbour == this)
            return;

        if (IsNeighbour(neighbour))
            return;

        neighbours.Add(neighbour);
    }

    public void RemoveNeighbour(Cell neighbour)
    {
        neighbours.Remove(neighbour);
    }

    /// <summary>
    /// Matches on i and j rather than on reference, so a different cell with the same coordinates
    /// counts as already present; cell must not be null.
    /// </summary>
    public bool IsNeighbour(Cell cell)
    {
        return neighbours.Find(obj => obj.i == cell.i && obj.j == cell.j) != null;
    }

    /// <summary>
    /// Accepts only cells offset by one size along x or z, with a fixed tolerance of 0.5 that does
    /// not scale with size. For example, with size 1 and this cell at (0,0,0), a cell at (0,0,1)
    /// passes flag1 and flag4, while a diagonal cell at (1,0,1) fails both flag1 and flag2 and is
    /// rejected. Diagonals are never neighbours.
    /// </summary>
    public bool CanBeNeighbour(Cell cell)
    {
        if (cell == null || cell == this)
            return false;

        float epsilon = 0.5f;

        bool finded = false;
        Vector3 cp = cell.position;
        bool flag1 = position.x <= (cp.x + epsilon) && position.x >= (cp.x - epsilon);
        bool flag2 = position.z <= (cp.z + epsilon) && position.z >= (cp.z - epsilon);
        bool flag3 = (position.z - size) < (cp.z + epsilon) && (position.z - size) > (cp.z - epsilon);
        bool flag4 = (position.z + size) < (cp.z + epsilon) && (position.z + size) > (cp.z - epsilon);
        bool flag7 = (position.x - size) < (cp.x + epsilon) && (position.x - size) > (cp.x - epsilon);
        bool flag8 = (position.x + size) < (cp.x + epsilon) && (position.x + size) > (cp.x - epsilon);

        finded = (flag1 && flag3) || (flag1 && flag4) || (flag2 && flag7) || (flag2 && flag8);

        return finded;
    }

    /// <summary>
    /// Tests a half-size square on the x-z plane and ignores y. The bounds are strict, so a point
    /// exactly on an edge is inside neither cell.
    /// </summary>
    public bool IsInside(Vector3 pos)
    {
        float sizeP = size * 0.5f;
        return (pos.x > (position.x - sizeP) && pos.x < (position.x + sizeP) &&
               (pos.z > (position.z - sizeP)) && (pos.z < (position.z + sizeP)));
    }

    /// <summary>
    /// Several members share a material: the hover and range variants reuse the TargetSelected,
    /// TargetSelectedFriend, TargetRadius and TargetRadiusFriend materials, and Walk3 reuses
    /// ExtendedRange.
    /// </summary>
    public void SetMaterial(Materials matId, bool alwaysShowBusy = false)
    {
        Material material = null;
        switch (matId)
        {
            case Materials.None:
                {
                    material = SingletonOneScene<MaterialManager>.Instance().cellGrid;
                    if (material == null)
                        SetVisible(false);
                }
                break;
            case Materials.MoveNormal: material = SingletonOneScene<MaterialManager>.Instance().cellMoveNormal; break;
            case Materials.MoveSelected: material = SingletonOneScene<MaterialManager>.Instance().cellMoveSelected; break;
            case Materials.MoveEnd: material = SingletonOneScene<MaterialManager>.Instance().cellMoveEnd; break;
            case Materials.TargetNormal: material = SingletonOneScene<MaterialManager>.Instance().cellTargetNormal; break;
            case Materials.TargetSelected: material = SingletonOneScene<MaterialManager>.Instance().cellTargetSelected; break;
            case Materials.TargetSelectedFriend: material = SingletonOneScene<MaterialManager>.Instance().cellTargetSelectedFriend; break;
            case Materials.TargetRadius: material = SingletonOneScene<MaterialManager>.Instance().cellTargetRadius; break;
            case Materials.TargetRadiusFriend: material = SingletonOneScene<MaterialManager>.Instance().cellTargetRadiusFriend; break;
            case Materials.TargetRange: material = SingletonOneScene<MaterialManager>.Instance().cellTargetRange; break;
            case Materials.ArrowUp: material = SingletonOneScene<MaterialManager>.Instance().cellArrowUp; break;
            case Materials.ArrowUpSelected: material = SingletonOneScene<MaterialManager>.Instance().cellArrowUpSelected; break;
            case Materials.ArrowRight: material = SingletonOneScene<MaterialManager>.Instance().cellArrowRight; break;
            case Materials.ArrowRightSelected: material = SingletonOneScene<MaterialManager>.Instance().cellArrowRightSelected; break;
            case Materials.ArrowDown: material = SingletonOneScene<MaterialManager>.Instance().cellArrowDown; break;
            case Materials.ArrowDownSelected: material = SingletonOneScene<MaterialManager>.Instance().cellArrowDownSelected; break;
            case Materials.ArrowLeft: material = SingletonOneScene<MaterialManager>.Instance().cellArrowLeft; break;
            case Materials.ArrowLeftSelected: material = SingletonOneScene<MaterialManager>.Instance().cellArrowLeftSelected; break;
            case Materials.ExtendedRange: material = SingletonOneScene<MaterialManager>.Instance().cellExtendedRange; break;
            case Materials.TargetAllyHover: material = SingletonOneScene<MaterialManager>.Instance().cellTargetSelectedFriend; break;
            case Materials.TargetEnemyHover: material = SingletonOneScene<MaterialManager>.Instance().cellTargetSelected; break;
            case Materials.TargetAllyRange: material = SingletonOneScene<MaterialManager>.Instance().cellTargetRadiusFriend; break;
            case Materials.TargetEnemyRange: material = SingletonOneScene<MaterialManager>.Instance().cellTargetRadius; break;
            case Materials.Walk3: material = SingletonOneScene<MaterialManager>.Instance().cellExtendedRange; break;
        }
        this.renderer.sharedMaterial = material;

        // A busy cell given TargetSelected falls in the target range and stays shown, but given
        // MoveNormal it is hidden unless alwaysShowBusy is true.
        if (!visibleGrid && matId == Materials.None)
            SetVisible(false);
        else
        {
            bool visible = (matId >= Materials.TargetNormal && matId < Materials.TargetRange);
            SetVisible(true, visible || alwaysShowBusy);
        }
    }

    /// <summary>
    /// Being busy overrides a request to show the cell unless showBusy is set; a request to hide
    /// always wins.
    /// </summary>
    void SetVisible(bool visible, bool showBusy = false)
    {
        if (!showBusy && isBusy)
            visible = false;

        this.renderer.enabled = visible;
    }

    /// <summary>
    /// Busy cells are drawn as a translucent red slab and free cells as a wire outline. Smaller,
    /// taller boxes mark cells that cannot be shot through (magenta) and cells that cannot be
    /// jumped over (yellow), so these markers stick out above the base slab.
    /// </summary>
    void OnDrawGizmos()
    {
        if (isBusy)
        {
            Gizmos.color = new Color(1.0f, 0.0f, 0.0f, 0.4f);
            var s = Vector3.one * size;
            s.y = 0.2f;
            Gizmos.DrawCube(position, s);
        }
        else
        {
            Gizmos.color = new Color(0.4f, 0.4f, 0.0f);
            var s = Vector3.one * size;
            s.y = 0.2f;

            Gizmos.DrawWireCube(position, s);
        }

        if (!isShootable)
        {
            Gizmos.color = Color.magenta;
            var s = Vector3.one * size * 0.5f;
            s.y = 0.5f;
            Gizmos.DrawCube(position, s);
        }

        if (!canJumpOver)
        {
            Gizmos.color = Color.yellow;
            var s = Vector3.one * size * 0.3f;
            s.y = 0.6f;
            Gizmos.DrawCube(position, s);
        }
    }

    /// <summary>
    /// When the cell is selected in the editor, a line is drawn to every linked neighbour, which
    /// shows one-way links.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
  
        foreach (var neighbour in neighbours)
            Gizmos.DrawLine(position, neighbour.position);
    }

}
