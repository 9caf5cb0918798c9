// Stand-in for NGUI 3 (Tasharen): NGUITools, the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
    /// <summary>True when the object exists and is active in the hierarchy.</summary>
    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    /// <summary>True when the behaviour exists, is enabled and its object is active in the hierarchy.</summary>
    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    /// <summary>The component on the object or on its nearest parent that has one.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        return FindInParents<T>(go.transform);
    }

    /// <summary>The component on the transform's object or on its nearest parent that has one.</summary>
    public static T FindInParents<T>(Transform trans) where T : Component
    {
        for (Transform t = trans; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
            {
                return comp;
            }
        }
        return null;
    }

    /// <summary>The camera that draws the given layer: a UI camera first, then any camera on that layer.</summary>
    public static Camera FindCameraForLayer(int layer)
    {
        UICamera[] uiCameras = Object.FindObjectsOfType(typeof(UICamera)) as UICamera[];
        if (uiCameras != null)
        {
            foreach (UICamera uc in uiCameras)
            {
                Camera cam = uc != null ? uc.GetComponent<Camera>() : null;
                if (cam != null && cam.gameObject.layer == layer)
                {
                    return cam;
                }
            }
        }

        Camera[] cameras = Object.FindObjectsOfType(typeof(Camera)) as Camera[];
        if (cameras != null)
        {
            foreach (Camera cam in cameras)
            {
                if (cam != null && cam.gameObject.layer == layer)
                {
                    return cam;
                }
            }
        }

        if (uiCameras != null)
        {
            foreach (UICamera uc in uiCameras)
            {
                Camera cam = uc != null ? uc.GetComponent<Camera>() : null;
                if (cam != null)
                {
                    return cam;
                }
            }
        }
        return null;
    }

    /// <summary>Names from the root down to the object, joined with '/': "A/B/C".</summary>
    public static string GetHierarchy(GameObject obj)
    {
        if (obj == null)
        {
            return "";
        }
        string path = obj.name;
        Transform t = obj.transform.parent;
        while (t != null)
        {
            path = t.name + "/" + path;
            t = t.parent;
        }
        return path;
    }

    /// <summary>Tells the widgets above that a child changed; nothing is drawn, so nothing to do.</summary>
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}
