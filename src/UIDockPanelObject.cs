/*
 * Describes a rectangular panel by its size and local position for a docking layout, exposes its
 * four edges, draws its outline in the Scene view, and can push a new size into an attached
 * UIPanel clip region and BoxCollider.
 */
using UnityEngine;

public class UIDockPanelObject : MonoBehaviour {

    [System.Flags]
    public enum Overlaps
    {
        None	= 0,
        Left	= 1,
        Top 	= 0,
        Right	= 0,
        Bottom	= 0
    }

    public enum AligmentDock
    {
        Top,
        TopLeft,
        TopRight,
        Left,
        Right,
        Bottom,
        BottomLeft,
        BottomRight,
        Fill
    }

    public enum StretchDock
    {
        None,
        Horizontal,
        Vertical
    }

    public Vector2 size; //Размер панели

    public AligmentDock dock; //Тип выравнивания
    public StretchDock stretch; //Местоположение центра при растяжке

    public bool CorrectUIPanel = false;
    public UIPanel panel;

    public bool CorrectBoxCollider = false;
    public BoxCollider boxCollider;

    public bool take; //Брать в расчет эту панель при проверки на наложения
    public bool useLocalScale = false;

    public Vector2 minSize = new Vector2 (100, 100);
    public Vector2 offset = new Vector2 (0, 0);

    /// <summary>
    /// Falls back to components on the same GameObject only when the inspector fields are left
    /// empty.
    /// </summary>
    void Awake ()
    {
        if (panel == null) panel = gameObject.GetComponent<UIPanel>();
        if (boxCollider == null) boxCollider = gameObject.GetComponent<BoxCollider>();
    }

    /// <summary>
    /// Right edge in parent space is half the width, optionally scaled, added to the centre: with x
    /// 10, width 100 and no scaling this is 60, and with localScale.x 2 it is 110.
    /// </summary>
    public float xMax
    {
        get {
            return transform.localPosition.x + (size.x/2) * (useLocalScale ? transform.localScale.x : 1);
        }
    }

    public float yMax
    {
        get {
            return transform.localPosition.y + (size.y/2) * (useLocalScale ? transform.localScale.y : 1);
        }
    }

    public float xMin
    {
        get {
            return transform.localPosition.x - (size.x/2) * (useLocalScale ? transform.localScale.x : 1);
        }
    }

    /// <summary>
    /// useLocalScale affects only these edge getters; SetSize writes the unscaled size to the panel
    /// and collider.
    /// </summary>
    public float yMin
    {
        get {
            return transform.localPosition.y - (size.y/2) * (useLocalScale ? transform.localScale.y : 1);
        }
    }

    void OnDrawGizmos ()
    {
        Gizmos.color = new Color(0, 0, 255);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube (transform.position, new Vector3(size.x, size.y, 1));
        // The second cube is fully transparent, so it covers the panel area without adding any
        // visible fill.
        Gizmos.color = Color.clear;
        Gizmos.DrawCube (transform.position, new Vector3(size.x, size.y, 0.01f));
    }

    void OnDrawGizmosSelected ()
    {
        Gizmos.color = new Color(255, 0, 0);
        Gizmos.matrix = transform.localToWorldMatrix;
        Gizmos.DrawWireCube (transform.position, new Vector3(size.x - 1, size.y - 1, 1));
        Gizmos.color = Color.clear;
        Gizmos.DrawCube (transform.position, new Vector3(size.x, size.y, 0.01f));
    }

    /// <summary>
    /// The size is stored even when neither correction flag is set; each target shrinks by 2 units
    /// per axis, so 200x100 gives a 198x98 clip region centred at 0 with its offset reset, and a
    /// 198x98 collider.
    /// </summary>
    public void SetSize (Vector2 size)
    {
        this.size = size;

        if (CorrectUIPanel && panel != null) {
            panel.baseClipRegion = new Vector4 (0, 0, size.x - 2, size.y - 2);
            panel.clipOffset = new Vector2 (0, 0);
        }

        if (CorrectBoxCollider && boxCollider != null) {
            boxCollider.size = new Vector3 (size.x - 2, size.y - 2);
        }
    }

    /// <summary>
    /// Only moves the transform; the edge getters read localPosition, so they reflect the new place
    /// at once.
    /// </summary>
    public void SetPosition (Vector3 position)
    {
        transform.localPosition = position;
    }
}
