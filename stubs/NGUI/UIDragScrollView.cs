// Stand-in for NGUI 3 (Tasharen): UIDragScrollView, which lets touches on its object drag the
// UIScrollView above it.
using UnityEngine;

public class UIDragScrollView : MonoBehaviour
{
    public UIScrollView scrollView;

    private UIScrollView FindScrollView()
    {
        if (scrollView == null)
        {
            scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
        return scrollView;
    }

    private void OnPress(bool pressed)
    {
        UIScrollView sv = FindScrollView();
        if (sv != null && enabled && NGUITools.GetActive(gameObject))
        {
            sv.Press(pressed);
        }
    }

    private void OnDrag(Vector2 delta)
    {
        UIScrollView sv = FindScrollView();
        if (sv != null && NGUITools.GetActive(this))
        {
            sv.Drag(delta);
        }
    }
}
