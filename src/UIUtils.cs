/*
 * Static helpers for the NGUI interface. They activate objects and ask layouts to refresh, play
 * and reset tweens, measure and shift widget depths and sizes, and move scroll views so objects
 * are centred or fully inside the clip area. They also fill cash and time labels. Most helpers
 * return quietly on null input. The scroll helpers work in the panel's local space, compare
 * positions against the panel's final clip region, and call MoveRelative only when the offset is
 * non-zero.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class UIUtils
{
    #region activation

    /// <summary>
    /// State is switched only when it differs. On activation, parents are always marked changed and
    /// every grid below is asked to reposition, so newly shown lists lay themselves out again;
    /// updateChildren false skips that work.
    /// </summary>
    public static void SetActive(GameObject obj, bool active = true, bool updateChildren = true)
    {
        if (obj == null)
        {
            return;
        }

        if (obj.activeSelf != active)
        {
            obj.SetActive(active);
        }

        if (updateChildren && active)
        {
            NGUITools.MarkParentAsChanged(obj);
            foreach (UIGrid grid in obj.GetComponentsInChildren<UIGrid>())
            {
                grid.repositionNow = true;
            }
        }
    }

    #endregion

    #region tweens

    public static void PlayTweens(GameObject obj, bool forward = true, bool reset = true, bool includeChildren = true)
    {
        // Only tweeners on active objects are played, because GetTweeners is called with
        // includeInactive false.
        foreach (UITweener tweener in GetTweeners(obj, includeChildren, false))
        {
            PlayTweener(tweener, forward, reset);
        }
    }

    public static bool PlayTweener(UITweener tweener, bool forward, bool reset)
    {
        if (tweener == null)
        {
            return false;
        }

        tweener.Play(forward);
        // With reset, the tweener goes back to its start after Play, so it runs the full way
        // instead of continuing from its current factor.
        if (reset)
        {
            tweener.ResetToBeginning();
        }
        return true;
    }

    public static bool PlayTweener(GameObject obj, bool forward, bool reset)
    {
        return obj != null && PlayTweener(obj.GetComponent<UITweener>(), forward, reset);
    }

    public static void ResetTweens(GameObject obj, bool toBeginning = true, bool includeChildren = true)
    {
        // Unlike PlayTweens, this includes inactive children, so hidden parts are put back too.
        foreach (UITweener tweener in GetTweeners(obj, includeChildren, true))
        {
            ResetTweener(tweener, toBeginning);
        }
    }

    public static void ResetTween(GameObject obj, bool toBeginning)
    {
        if (obj != null)
        {
            ResetTweener(obj.GetComponent<UITweener>(), toBeginning);
        }
    }

    public static bool IsTweensPlay(GameObject obj)
    {
        // Counts as playing when any enabled tweener is found on the object or its active
        // descendants.
        foreach (UITweener tweener in GetTweeners(obj, true, false))
        {
            if (tweener.enabled)
            {
                return true;
            }
        }
        return false;
    }

    private static void ResetTweener(UITweener tweener, bool toBeginning)
    {
        if (tweener == null)
        {
            return;
        }

        // Factor 0 or 1 is sampled at once to apply that pose, and disabling the tweener stops it
        // from moving further.
        float factor = toBeginning ? 0f : 1f;
        tweener.tweenFactor = factor;
        tweener.Sample(factor, false);
        tweener.enabled = false;
    }

    private static UITweener[] GetTweeners(GameObject obj, bool includeChildren, bool includeInactive)
    {
        if (obj == null)
        {
            return new UITweener[0];
        }
        // Without children only the object's own tweeners count, and includeInactive has no effect
        // on them.
        return includeChildren ? obj.GetComponentsInChildren<UITweener>(includeInactive) : obj.GetComponents<UITweener>();
    }

    #endregion

    #region widgets and layout

    public static void IncreaseWidgetDepth(GameObject obj, int delta)
    {
        if (obj == null || delta == 0)
        {
            return;
        }

        // Inactive widgets are included, so depths stay in order with each other when hidden parts
        // are shown later.
        foreach (UIWidget widget in obj.GetComponentsInChildren<UIWidget>(true))
        {
            widget.depth += delta;
        }
    }

    /// <summary>
    /// The inclusive span of depths in use; depths 3, 5 and 10 give 10 - 3 + 1 = 8, and no widgets
    /// give 0.
    /// </summary>
    public static int GetDepthSize(GameObject obj)
    {
        if (obj == null)
        {
            return 0;
        }

        UIWidget[] widgets = obj.GetComponentsInChildren<UIWidget>(true);
        if (widgets.Length == 0)
        {
            return 0;
        }

        int min = int.MaxValue;
        int max = int.MinValue;
        foreach (UIWidget widget in widgets)
        {
            min = Math.Min(min, widget.depth);
            max = Math.Max(max, widget.depth);
        }
        return max - min + 1;
    }

    public static Vector2 GetWidgetWidthHeight(GameObject obj)
    {
        if (obj == null)
        {
            return Vector2.zero;
        }

        Vector2 size;
        UIWidget widget = obj.GetComponent<UIWidget>();
        // A widget reports its own size; otherwise the combined bounds of the widgets under the
        // object, measured in the object's own space, are used.
        if (widget != null)
        {
            size = widget.localSize;
        }
        else
        {
            Bounds bounds = NGUIMath.CalculateRelativeWidgetBounds(obj.transform, obj.transform);
            size = new Vector2(bounds.size.x, bounds.size.y);
        }

        // Only the object's own scale is applied, not its parents'; a 100 x 40 widget at scale 0.5
        // gives 50 x 20.
        Vector3 scale = obj.transform.localScale;
        return new Vector2(size.x * scale.x, size.y * scale.y);
    }

    /// <summary>
    /// Screen pixels times the root's pixel size adjustment, giving the size in UI units; with no
    /// UIRoot in the scene, the raw pixel size.
    /// </summary>
    public static Vector2 GetScreenSize()
    {
        float adjustment = 1f;
        UIRoot root = UnityEngine.Object.FindObjectOfType(typeof(UIRoot)) as UIRoot;
        if (root != null)
        {
            adjustment = root.pixelSizeAdjustment;
        }
        return new Vector2(Screen.width * adjustment, Screen.height * adjustment);
    }

    public static void SetFixedFontScaleRecursively(GameObject obj, float scale)
    {
        if (obj == null)
        {
            return;
        }

        foreach (UILabel label in obj.GetComponentsInChildren<UILabel>(true))
        {
            label.transform.localScale = new Vector3(scale, scale, 1f);
        }
    }

    public static void ClearCardsTextures(GameObject obj)
    {
        if (obj == null)
        {
            return;
        }

        foreach (Transform child in obj.GetComponentsInChildren<Transform>(true))
        {
            // Every object in the hierarchy, inactive ones included, gets the message; objects
            // with no receiver are skipped silently.
            child.gameObject.SendMessage("HideCardImage", null, SendMessageOptions.DontRequireReceiver);
        }
    }

    public static void ForceGridReposition(UIGrid grid)
    {
        if (grid == null)
        {
            return;
        }

        // Lays out immediately and clears the pending flag, so an earlier request, such as one
        // made by SetActive, doesn't cause a second pass.
        grid.Reposition();
        grid.repositionNow = false;
    }

    #endregion

    #region scroll views

    public static void CenterScrollViewOnObject(UIScrollView scrollView, GameObject obj)
    {
        if (scrollView == null || obj == null || scrollView.panel == null)
        {
            return;
        }

        UIPanel panel = scrollView.panel;
        Vector4 clip = panel.finalClipRegion;
        // The object's position in panel space is compared with the clip centre; with the clip
        // centre at x 0 and the object at x 120, the horizontal move is -120, which centres the
        // object. Axes the view can't scroll get 0.
        Vector3 local = panel.transform.InverseTransformPoint(obj.transform.position);

        Vector3 offset = new Vector3(
            scrollView.canMoveHorizontally ? clip.x - local.x : 0f,
            scrollView.canMoveVertically ? clip.y - local.y : 0f,
            0f);

        if (offset.x != 0f || offset.y != 0f)
        {
            scrollView.MoveRelative(offset);
        }
    }

    public static Transform GetScrollViewCenterObject(UIScrollView scrollView, Transform container)
    {
        if (scrollView == null || container == null || scrollView.panel == null)
        {
            return null;
        }

        UIPanel panel = scrollView.panel;
        Vector4 clip = panel.finalClipRegion;
        Vector3 center = new Vector3(clip.x, clip.y, 0f);

        Transform closest = null;
        float minDistance = float.MaxValue;
        // Only direct, active children are candidates. Distance is measured in the panel's x-y
        // plane to the clip centre, and on a tie the earlier child wins.
        for (int i = 0; i < container.childCount; i++)
        {
            Transform child = container.GetChild(i);
            if (!child.gameObject.activeInHierarchy)
            {
                continue;
            }

            Vector3 local = panel.transform.InverseTransformPoint(child.position);
            local.z = 0f;
            float distance = (local - center).sqrMagnitude;
            if (distance < minDistance)
            {
                minDistance = distance;
                closest = child;
            }
        }
        return closest;
    }

    public static void MakeObjectVisibleInScrollView(UIScrollView scrollView, GameObject obj, int padding)
    {
        if (obj == null)
        {
            return;
        }
        MakeObjectsVisibleInScrollView(scrollView, new List<GameObject> { obj }, padding);
    }

    public static void MakeObjectsVisibleInScrollView(UIScrollView scrollView, List<GameObject> objects, int padding)
    {
        if (scrollView == null || objects == null || scrollView.panel == null)
        {
            return;
        }

        UIPanel panel = scrollView.panel;
        // With no clipping there is no visible area to fit into.
        if (panel.clipping == UIDrawCall.Clipping.None)
        {
            return;
        }

        bool found = false;
        Bounds bounds = new Bounds();
        foreach (GameObject obj in objects)
        {
            if (obj == null)
            {
                continue;
            }

            Bounds objectBounds = NGUIMath.CalculateRelativeWidgetBounds(panel.transform, obj.transform);
            if (!found)
            {
                bounds = objectBounds;
                found = true;
            }
            else
            {
                // Grows one box around all non-null objects, in panel space.
                bounds.SetMinMax(Vector3.Min(bounds.min, objectBounds.min), Vector3.Max(bounds.max, objectBounds.max));
            }
        }
        if (!found)
        {
            return;
        }

        Vector4 clip = panel.finalClipRegion;
        Vector2 softness = panel.clipSoftness;
        // The visible area is the clip rectangle shrunk on each side by padding plus softness; a
        // clip centred at 0 that is 400 wide, with padding 10 and softness 5, gives x from -185 to
        // 185.
        float minX = clip.x - clip.z * 0.5f + padding + softness.x;
        float maxX = clip.x + clip.z * 0.5f - padding - softness.x;
        float minY = clip.y - clip.w * 0.5f + padding + softness.y;
        float maxY = clip.y + clip.w * 0.5f - padding - softness.y;

        Vector3 offset = Vector3.zero;
        if (scrollView.canMoveHorizontally)
        {
            offset.x = GetVisibleOffset(bounds.min.x, bounds.max.x, minX, maxX, true);
        }
        if (scrollView.canMoveVertically)
        {
            // the first part of a vertical list is at its top
            offset.y = GetVisibleOffset(bounds.min.y, bounds.max.y, minY, maxY, false);
        }

        if (offset.x != 0f || offset.y != 0f)
        {
            scrollView.MoveRelative(offset);
        }
    }

    /// <summary>
    /// Returns the shift that puts [min, max] inside [areaMin, areaMax]; area -185..185 and object
    /// 150..250 give 185 - 250 = -65. When the object is larger than the area, only one edge is
    /// aligned: the min edge if keepMinWhenTooBig, else the max edge.
    /// </summary>
    private static float GetVisibleOffset(float min, float max, float areaMin, float areaMax, bool keepMinWhenTooBig)
    {
        if (max - min > areaMax - areaMin)
        {
            return keepMinWhenTooBig ? areaMin - min : areaMax - max;
        }
        if (min < areaMin)
        {
            return areaMin - min;
        }
        if (max > areaMax)
        {
            return areaMax - max;
        }
        return 0f;
    }

    #endregion

    #region labels

    public static void UpdateCashLabel(UILabel label, int cash, bool withEffect = false, int cashIndex = -1)
    {
        if (label == null)
        {
            return;
        }

        SmoothValue smoothValue = label.GetComponent<SmoothValue>();
        // Without the effect, or when the label is hidden so no animation would be seen, the
        // number is set at once and any running animation is stopped.
        if (!withEffect || !label.gameObject.activeInHierarchy)
        {
            if (smoothValue != null)
            {
                smoothValue.Reset();
                smoothValue.enabled = false;
            }
            label.text = FormatCash(cash, cashIndex);
            return;
        }

        if (smoothValue == null)
        {
            smoothValue = label.gameObject.AddComponent<SmoothValue>();
        }
        // The callback is installed again on every call, so the latest cashIndex formats the
        // animated value.
        smoothValue.Init(value => label.text = FormatCash(Mathf.RoundToInt(value), cashIndex));

        // The start is taken from the number currently shown only when IsEnd is true; otherwise
        // only the target changes.
        if (smoothValue.IsEnd())
        {
            smoothValue.SetStartValue(ParseShownNumber(label.text));
        }
        smoothValue.SetTargetValue(cash);
    }

    public static void UpdateTimeLabel(UILabel label, UISprite icon, long timeLeft)
    {
        if (label != null)
        {
            label.text = CreateTimeLabel(timeLeft);
        }
        if (icon != null)
        {
            // The icon is shown only while time remains; passing false skips the layout refresh.
            SetActive(icon.gameObject, timeLeft > 0, false);
        }
    }

    public static string CreateTimeLabel(long time)
    {
        // Milliseconds are rounded up to whole seconds and negatives become 0. For example, 61001
        // ms gives 62 s, shown as 01:02, and 3600000 ms gives 1:00:00.
        long seconds = Math.Max(0L, (time + 999L) / 1000L);
        long hours = seconds / 3600L;
        long minutes = (seconds % 3600L) / 60L;
        seconds %= 60L;

        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}", hours, minutes, seconds);
        }
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    private static string FormatCash(int cash, int cashIndex)
    {
        return cashIndex >= 0 ? Utils.CashToString(cash, cashIndex) : cash.ToString();
    }

    /// <summary>
    /// Reads the first run of digits, with a minus sign counting only if it comes before that run;
    /// "-1,250" gives -1 because the comma ends the run. Text with no digits gives 0.
    /// </summary>
    private static int ParseShownNumber(string text)
    {
        int value = 0;
        bool negative = false;
        bool digits = false;
        foreach (char c in text ?? string.Empty)
        {
            if (c >= '0' && c <= '9')
            {
                value = value * 10 + (c - '0');
                digits = true;
            }
            else if (c == '-' && !digits)
            {
                negative = true;
            }
            else if (digits)
            {
                break;
            }
        }
        return negative ? -value : value;
    }

    #endregion
}
