// Stand-in for NGUI 3 (Tasharen): TweenAlpha, tweens the alpha of a widget or panel (or of the
// renderer's material colour when there is neither).
using UnityEngine;

public class TweenAlpha : UITweener
{
    [Range(0f, 1f)]
    public float from = 1f;

    [Range(0f, 1f)]
    public float to = 1f;

    public float value
    {
        get
        {
            UIRect rect = GetComponent<UIRect>();
            if (rect != null)
            {
                return rect.alpha;
            }
            Renderer ren = GetComponent<Renderer>();
            if (ren != null && ren.material != null)
            {
                return ren.material.color.a;
            }
            return 1f;
        }
        set
        {
            UIRect rect = GetComponent<UIRect>();
            if (rect != null)
            {
                rect.alpha = value;
                return;
            }
            Renderer ren = GetComponent<Renderer>();
            if (ren != null && ren.material != null)
            {
                Color c = ren.material.color;
                c.a = value;
                ren.material.color = c;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = Mathf.Lerp(from, to, factor);
    }

    public override void SetStartToCurrentValue()
    {
        from = value;
    }

    public override void SetEndToCurrentValue()
    {
        to = value;
    }
}
