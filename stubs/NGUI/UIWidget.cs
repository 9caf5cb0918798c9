// Stand-in for NGUI 3 (Tasharen): UIWidget, the base of every drawable element.
// Nothing is drawn; the widget keeps its colour, alpha, size and depth.
using UnityEngine;

public class UIWidget : UIRect
{
    [SerializeField]
    protected Color mColor = Color.white;

    [SerializeField]
    protected int mWidth = 100;

    [SerializeField]
    protected int mHeight = 100;

    [SerializeField]
    protected int mDepth = 0;

    public Color color
    {
        get
        {
            return mColor;
        }
        set
        {
            mColor = value;
        }
    }

    public override float alpha
    {
        get
        {
            return mColor.a;
        }
        set
        {
            Color c = mColor;
            c.a = value;
            mColor = c;
        }
    }

    public int width
    {
        get
        {
            return mWidth;
        }
        set
        {
            mWidth = value;
        }
    }

    public int height
    {
        get
        {
            return mHeight;
        }
        set
        {
            mHeight = value;
        }
    }

    public int depth
    {
        get
        {
            return mDepth;
        }
        set
        {
            mDepth = value;
        }
    }

    public Vector2 localSize
    {
        get
        {
            return new Vector2(mWidth, mHeight);
        }
    }

    public Vector3[] localCorners
    {
        get
        {
            // Corners are centred on the transform here, as for a centre pivot, while NGUI offsets
            // them by the widget's pivot, so a top-left widget spans right and down from its
            // position.
            float x = mWidth * 0.5f;
            float y = mHeight * 0.5f;
            return new Vector3[]
            {
                new Vector3(-x, -y, 0f),
                new Vector3(-x, y, 0f),
                new Vector3(x, y, 0f),
                new Vector3(x, -y, 0f),
            };
        }
    }

    public Vector3[] worldCorners
    {
        get
        {
            Vector3[] corners = localCorners;
            for (int i = 0; i < corners.Length; ++i)
            {
                corners[i] = LocalToWorld(transform, corners[i]);
            }
            return corners;
        }
    }

    private static Vector3 LocalToWorld(Transform t, Vector3 point)
    {
        for (; t != null; t = t.parent)
        {
            point = t.localRotation * Vector3.Scale(t.localScale, point) + t.localPosition;
        }
        return point;
    }
}
