// Stand-in for NGUI 3 (Tasharen): NGUITools, the helpers the game calls.
using UnityEngine;

public static class NGUITools
{
    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    public static bool GetActive(Behaviour mb)
    {
        return mb != null && mb.enabled && mb.gameObject.activeInHierarchy;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null)
        {
            return null;
        }
        return FindInParents<T>(go.transform);
    }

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

    /// <summary>
    /// Does nothing in this stub; NGUI's version tells the UIRect components under go that their
    /// parent changed.
    /// </summary>
    public static void MarkParentAsChanged(GameObject go)
    {
    }
}
