// Stand-in for NGUI 3 (Tasharen): UIGrid, which lays its children out in rows of equal cells.
using System.Collections.Generic;
using UnityEngine;

public class UIGrid : UIWidgetContainer
{
    public enum Arrangement
    {
        Horizontal,
        Vertical,
    }

    public enum Sorting
    {
        None,
        Alphabetic,
        Horizontal,
        Vertical,
        Custom,
    }

    public delegate void OnReposition();

    public Arrangement arrangement = Arrangement.Horizontal;
    public Sorting sorting = Sorting.None;
    public int maxPerLine = 0;
    public float cellWidth = 200f;
    public float cellHeight = 200f;
    public bool animateSmoothly = false;
    public bool hideInactive = true;
    public bool keepWithinPanel = false;
    public OnReposition onReposition;

    [System.NonSerialized]
    private bool mReposition = false;

    public bool repositionNow
    {
        set
        {
            if (value)
            {
                mReposition = true;
                enabled = true;
            }
        }
    }

    protected virtual void Start()
    {
        bool smooth = animateSmoothly;
        animateSmoothly = false;
        Reposition();
        animateSmoothly = smooth;
        enabled = false;
    }

    protected virtual void Update()
    {
        if (mReposition)
        {
            Reposition();
        }
        enabled = false;
    }

    private static int SortByName(Transform a, Transform b)
    {
        // Names are compared ordinally here, while NGUI uses string.Compare, which is
        // culture-sensitive, so mixed-case or accented names can end up in a different order.
        return string.CompareOrdinal(a.name, b.name);
    }

    private static int SortHorizontal(Transform a, Transform b)
    {
        return a.localPosition.x.CompareTo(b.localPosition.x);
    }

    private static int SortVertical(Transform a, Transform b)
    {
        return b.localPosition.y.CompareTo(a.localPosition.y);
    }

    public List<Transform> GetChildList()
    {
        Transform myTrans = transform;
        List<Transform> list = new List<Transform>();
        for (int i = 0; i < myTrans.childCount; ++i)
        {
            Transform t = myTrans.GetChild(i);
            if (t == null)
            {
                continue;
            }
            if (hideInactive && !t.gameObject.activeSelf)
            {
                continue;
            }
            list.Add(t);
        }

        if (sorting == Sorting.Alphabetic || sorting == Sorting.Custom)
        {
            // Custom sorts by name in this stub, while NGUI hands the list to onCustomSort, or to
            // the virtual Sort method when no delegate is set.
            list.Sort(SortByName);
        }
        else if (sorting == Sorting.Horizontal)
        {
            list.Sort(SortHorizontal);
        }
        else if (sorting == Sorting.Vertical)
        {
            list.Sort(SortVertical);
        }
        return list;
    }

    public void Reposition()
    {
        mReposition = false;
        List<Transform> list = GetChildList();
        int x = 0;
        int y = 0;

        for (int i = 0; i < list.Count; ++i)
        {
            Transform t = list[i];
            float depth = t.localPosition.z;
            Vector3 pos = arrangement == Arrangement.Horizontal
                ? new Vector3(cellWidth * x, -cellHeight * y, depth)
                : new Vector3(cellWidth * y, -cellHeight * x, depth);

            if (animateSmoothly)
            {
                SpringPosition.Begin(t.gameObject, pos, 15f).updateScrollView = true;
            }
            else
            {
                t.localPosition = pos;
            }

            if (++x >= maxPerLine && maxPerLine > 0)
            {
                x = 0;
                ++y;
            }
        }

        if (keepWithinPanel)
        {
            UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
            if (panel != null)
            {
                panel.ConstrainTargetToBounds(transform, true);
            }
        }

        if (onReposition != null)
        {
            onReposition();
        }
    }
}
