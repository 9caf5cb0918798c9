// Stand-in for NGUI 3 (Tasharen): UICenterOnChild, which centres the scroll view above it on the
// nearest child of its object after a scroll, then calls onFinished on the next frame.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
    public delegate void OnFinished();

    public delegate void OnCenterCallback(GameObject centeredObject);

    public OnFinished onFinished;

    public OnCenterCallback onCenter;

    [System.NonSerialized]
    private UIScrollView mScrollView;
    [System.NonSerialized]
    private GameObject mCenteredObject;
    [System.NonSerialized]
    private bool mFinishPending;

    public GameObject centeredObject
    {
        get
        {
            return mCenteredObject;
        }
    }

    private void Start()
    {
        Recenter();
    }

    private void OnEnable()
    {
        if (mScrollView != null)
        {
            mScrollView.centerOnChild = this;
            Recenter();
        }
    }

    private bool FindScrollView()
    {
        if (mScrollView == null)
        {
            mScrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
            if (mScrollView == null)
            {
                return false;
            }
            mScrollView.centerOnChild = this;
        }
        return true;
    }

    public void Recenter()
    {
        if (!FindScrollView())
        {
            return;
        }
        UIPanel panel = mScrollView.panel;
        if (panel == null)
        {
            return;
        }

        Transform panelTrans = panel.transform;
        Vector4 cr = panel.finalClipRegion;
        Vector3 center = new Vector3(cr.x, cr.y, 0f);

        Transform closest = null;
        float min = float.MaxValue;
        Transform trans = transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform t = trans.GetChild(i);
            if (!t.gameObject.activeInHierarchy)
            {
                continue;
            }
            Vector3 local = panelTrans.InverseTransformPoint(t.position);
            local.z = 0f;
            float sqr = (local - center).sqrMagnitude;
            if (sqr < min)
            {
                min = sqr;
                closest = t;
            }
        }
        if (closest != null)
        {
            CenterOn(closest);
        }
    }

    public void CenterOn(Transform target)
    {
        if (target == null || !FindScrollView())
        {
            return;
        }
        UIPanel panel = mScrollView.panel;
        if (panel == null)
        {
            return;
        }

        Vector4 cr = panel.finalClipRegion;
        Vector3 local = panel.transform.InverseTransformPoint(target.position);
        Vector3 offset = new Vector3(local.x - cr.x, local.y - cr.y, 0f);
        if (!mScrollView.canMoveHorizontally)
        {
            offset.x = 0f;
        }
        if (!mScrollView.canMoveVertically)
        {
            offset.y = 0f;
        }
        // The view is shifted at once here with Move, unlike NGUI's UICenterOnChild, which starts
        // a SpringPanel that moves the panel toward the target over time.
        mScrollView.Move(offset * -1f);

        mCenteredObject = target.gameObject;
        if (onCenter != null)
        {
            onCenter(mCenteredObject);
        }
        // the view springs there over the next frames: the callback comes once it is there
        mFinishPending = true;
    }

    private void Update()
    {
        if (mFinishPending)
        {
            // onFinished fires on the first Update after CenterOn in this stub, while in NGUI it
            // is the SpringPanel's onFinished and runs when the spring reaches the target.
            mFinishPending = false;
            if (onFinished != null)
            {
                onFinished();
            }
        }
    }
}
