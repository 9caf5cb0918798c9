// Stand-in for NGUI 3 (Tasharen): SpringPosition, springs the position towards a target each frame
// and disables itself (calling onFinished) once it is there.
using UnityEngine;

public class SpringPosition : MonoBehaviour
{
    public delegate void OnFinished();

    public static SpringPosition current;

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public bool worldSpace = false;
    public bool ignoreTimeScale = false;
    /// <summary>
    /// Ignored in this stub; in NGUI, setting this makes the spring update the parent scroll view's
    /// scrollbars while it moves.
    /// </summary>
    public bool updateScrollView = false;
    public OnFinished onFinished;

    [System.NonSerialized]
    private float mThreshold = 0f;

    private void OnEnable()
    {
        mThreshold = 0f;
    }

    private void Update()
    {
        float delta = ignoreTimeScale ? RealTime.deltaTime : Time.deltaTime;
        Transform t = transform;

        Vector3 pos = worldSpace ? t.position : t.localPosition;
        if (mThreshold == 0f)
        {
            mThreshold = (target - pos).sqrMagnitude * 0.00001f;
        }
        pos = NGUIMath.SpringLerp(pos, target, strength, delta);
        bool arrived = mThreshold >= (target - pos).sqrMagnitude;
        if (arrived)
        {
            pos = target;
        }

        if (worldSpace)
        {
            t.position = pos;
        }
        else
        {
            t.localPosition = pos;
        }

        if (arrived)
        {
            enabled = false;
            NotifyListeners();
        }
    }

    private void NotifyListeners()
    {
        SpringPosition before = current;
        current = this;
        try
        {
            if (onFinished != null)
            {
                onFinished();
            }
        }
        finally
        {
            current = before;
        }
    }

    public static SpringPosition Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPosition sp = go.GetComponent<SpringPosition>();
        if (sp == null)
        {
            sp = go.AddComponent<SpringPosition>();
        }
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;

        if (!sp.enabled)
        {
            sp.mThreshold = 0f;
            sp.enabled = true;
        }
        return sp;
    }
}
