// Stand-in for NGUI 3 (Tasharen): UIRoot, the top of a UI hierarchy scaled to a fixed virtual height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    /// <summary>Virtual screen height the UI is laid out for.</summary>
    public int manualHeight = 720;

    public int activeHeight
    {
        get
        {
            return manualHeight;
        }
    }

    /// <summary>Virtual pixels per screen pixel: activeHeight / Screen.height (1 when they match).</summary>
    public float pixelSizeAdjustment
    {
        get
        {
            return GetPixelSizeAdjustment(Screen.height);
        }
    }

    public float GetPixelSizeAdjustment(int height)
    {
        if (height <= 0)
        {
            return 1f;
        }
        height = System.Math.Max(2, height);
        return (float)activeHeight / height;
    }
}
