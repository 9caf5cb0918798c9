// Stand-in for NGUI 3 (Tasharen): UIRoot, the top of a UI hierarchy scaled to a fixed virtual height.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
    public int manualHeight = 720;

    public int activeHeight
    {
        get
        {
            return manualHeight;
        }
    }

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
