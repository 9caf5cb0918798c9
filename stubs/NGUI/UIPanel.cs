// Stand-in for NGUI 3 (Tasharen): UIPanel, a group of widgets with an optional clipping rectangle.
// Nothing is drawn; the clip region, offset, softness and alpha are kept.
using UnityEngine;

public class UIPanel : UIRect
{
    [SerializeField]
    private float mAlpha = 1f;

    [SerializeField]
    private UIDrawCall.Clipping mClipping = UIDrawCall.Clipping.None;

    [SerializeField]
    private Vector4 mClipRange = new Vector4(0f, 0f, 0f, 0f);

    [SerializeField]
    private Vector2 mClipOffset = Vector2.zero;

    [SerializeField]
    private Vector2 mClipSoftness = new Vector2(4f, 4f);

    public override float alpha
    {
        get
        {
            return mAlpha;
        }
        set
        {
            mAlpha = Mathf.Clamp01(value);
        }
    }

    public UIDrawCall.Clipping clipping
    {
        get
        {
            return mClipping;
        }
        set
        {
            mClipping = value;
        }
    }

    public Vector4 baseClipRegion
    {
        get
        {
            return mClipRange;
        }
        set
        {
            mClipRange = value;
        }
    }

    public Vector2 clipOffset
    {
        get
        {
            return mClipOffset;
        }
        set
        {
            mClipOffset = value;
        }
    }

    public Vector2 clipSoftness
    {
        get
        {
            return mClipSoftness;
        }
        set
        {
            mClipSoftness = value;
        }
    }

    public Vector4 finalClipRegion
    {
        get
        {
            // For an unclipped panel this stub still adds the offset and returns the stored size,
            // zero by default, while NGUI returns a region at the origin sized to the view.
            return new Vector4(mClipRange.x + mClipOffset.x, mClipRange.y + mClipOffset.y, mClipRange.z, mClipRange.w);
        }
    }

    public float width
    {
        get
        {
            // An unclipped panel reports the raw screen width here, while NGUI scales the screen
            // size by the UIRoot's pixel size adjustment.
            return mClipping != UIDrawCall.Clipping.None ? mClipRange.z : (float)Screen.width;
        }
    }

    public float height
    {
        get
        {
            return mClipping != UIDrawCall.Clipping.None ? mClipRange.w : (float)Screen.height;
        }
    }

    public virtual Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
    {
        Vector4 cr = finalClipRegion;
        float offsetX = cr.z * 0.5f;
        float offsetY = cr.w * 0.5f;
        Vector2 minArea = new Vector2(cr.x - offsetX, cr.y - offsetY);
        Vector2 maxArea = new Vector2(cr.x + offsetX, cr.y + offsetY);

        if (mClipping == UIDrawCall.Clipping.SoftClip)
        {
            minArea.x += mClipSoftness.x;
            minArea.y += mClipSoftness.y;
            maxArea.x -= mClipSoftness.x;
            maxArea.y -= mClipSoftness.y;
        }
        return NGUIMath.ConstrainRect(min, max, minArea, maxArea);
    }

    public bool ConstrainTargetToBounds(Transform target, bool immediate)
    {
        if (target == null || mClipping == UIDrawCall.Clipping.None)
        {
            return false;
        }

        Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(transform, target);
        Vector3 offset = CalculateConstrainOffset(bounds.min, bounds.max);
        if (offset.sqrMagnitude <= 0f)
        {
            return false;
        }

        if (immediate)
        {
            target.localPosition = target.localPosition + offset;
            SpringPosition sp = target.GetComponent<SpringPosition>();
            if (sp != null)
            {
                sp.enabled = false;
            }
        }
        else
        {
            SpringPosition sp = SpringPosition.Begin(target.gameObject, target.localPosition + offset, 13f);
            sp.ignoreTimeScale = true;
            sp.worldSpace = false;
        }
        return true;
    }
}
