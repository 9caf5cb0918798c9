// Stand-in for NGUI 3 (Tasharen): TweenColor, tweens the colour of a widget, a light or the
// renderer's material.
using UnityEngine;

public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    public Color value
    {
        get
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                return widget.color;
            }
            Light light = GetComponent<Light>();
            if (light != null)
            {
                return light.color;
            }
            Renderer ren = GetComponent<Renderer>();
            if (ren != null && ren.material != null)
            {
                return ren.material.color;
            }
            return Color.black;
        }
        set
        {
            UIWidget widget = GetComponent<UIWidget>();
            if (widget != null)
            {
                widget.color = value;
                return;
            }
            Light light = GetComponent<Light>();
            if (light != null)
            {
                light.color = value;
                return;
            }
            Renderer ren = GetComponent<Renderer>();
            if (ren != null && ren.material != null)
            {
                ren.material.color = value;
            }
        }
    }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        value = new Color(
            Mathf.Lerp(from.r, to.r, factor),
            Mathf.Lerp(from.g, to.g, factor),
            Mathf.Lerp(from.b, to.b, factor),
            Mathf.Lerp(from.a, to.a, factor));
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
