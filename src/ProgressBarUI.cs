/*
 * Sets the fill sprite's clipped width from a percentage from 0 to 100, animating the change
 * through a SmoothValue on the same object when one exists, which reports intermediate values to
 * OnValueChange. CheckInit runs lazily so SetProgress also works before Awake.
 */
using System;
using UnityEngine;

public class ProgressBarUI : MonoBehaviour
{
    public UITiledSlicedSprite fill;
    private SmoothValue _smoothValue;
    private int _barWidth;

    private void Awake()
    {
        CheckInit();
    }

    private void CheckInit()
    {
        if (_smoothValue != null)
        {
            return;
        }

        _smoothValue = GetComponent<SmoothValue>();
        if (_smoothValue != null)
        {
            _smoothValue.Init(OnValueChange);
        }
    }

    public void SetProgress(float progress, bool force = false)
    {
        CheckInit();

        // The immediate path also resets the smoothing start so later animations begin from this
        // value.
        if (force || _smoothValue == null)
        {
            if (_smoothValue != null)
            {
                _smoothValue.SetStartValue(progress);
            }

            SetFillPercent(fill, progress);
        }
        else
        {
            // Restarts from the value shown now, so an interrupted animation doesn't jump.
            _smoothValue.SetStartValue(_smoothValue.GetCurrentValue());
            _smoothValue.SetTargetValue(progress);
        }
    }

    public void SetCustomFillDuration(float duration)
    {
        if (_smoothValue != null)
        {
            _smoothValue.duration = duration;
        } 
    }

    private void SetFillPercent(UITiledSlicedSprite bar, float percent)
    {
        if (bar == null || percent < 0)
        {
            return;
        }

        // The first width read is taken as the full bar; for example, width 200 at 37.5 percent
        // gives round(75.0) = 75.
        if (_barWidth == 0)
        {
            _barWidth = fill.width;
        }
        
        int fillWidth = (int)Math.Round((_barWidth * percent) / 100.0f);    
        bar.clippedWidth = fillWidth;
    }

    private void OnValueChange(float value)
    {
        SetFillPercent(fill, value);
    }
}
