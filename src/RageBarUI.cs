/*
 * Shows a rage meter as two clipped panels: firstFill jumps straight to each new value while fill
 * catches up through an optional SmoothValue, whose callback OnValueChange also moves the percent
 * label, toggles the full-meter effects and fires the max-reached callback. Show and Hide control
 * visibility, and with auto-hide the bar hides itself once the delay has passed and the smoothing
 * has ended.
 */
using System;
using UnityEngine;

public class RageBarUI : MonoBehaviour 
{
    public UILabel ragePercent;
    public UILabel ragePlus;
    private int oldRage;

    public UIPanel firstFill;
    public UIPanel fill;
    public GameObject[] onFillTurnOn;

    public float autoHideDelay;
    public GameObject rageFire;

    private bool _autoHide;
    private float _timer;
    private float _startClippingCenterY;
    private SmoothValue _smoothValue;

    private float _defaultDuration;
    private Action _onMaxPercentReachCallback;

    private bool _isSmallScreen = false;
    public float labelSmallScreenOffset = 0f;

    private void Awake()
    {
        if (fill != null)
        {
            // The fill panel's starting clip offset is the baseline for both panels.
            // SetRageProgress below runs before SmoothValue is fetched, so it sets fill directly.
            _startClippingCenterY = fill.clipOffset.y;
            SetFillPercent(firstFill, 0.0f);
            SetFillPercent(fill, 0.0f);
        }

        _isSmallScreen = ApplicationWrapper.IsSmallScreen;
        oldRage = 0;
        SetRageProgress(0.0f, false);
        gameObject.SetActive(false);

        _smoothValue = gameObject.GetComponent<SmoothValue>();
        if (_smoothValue != null)
        {
            _defaultDuration = _smoothValue.duration;
            _smoothValue.Init(OnValueChange);
        }
    }

	private void Update () 
    {
	    if (_autoHide)
	    {
	        _timer += RealTime.deltaTime;

            //hide
	        if (_timer > autoHideDelay)
	        {
                // Past the delay the check repeats every frame until the fill animation has ended.
                if (_smoothValue == null || _smoothValue.IsEnd() )
                {
                    Hide(true);
                }
	        }
	    }
	}

    public void SetRageProgress(float rage, bool force = false)
    {
        //important show first fill
        SetFillPercent(firstFill, rage);

        // With force or no SmoothValue the fill is set at once; force also moves SmoothValue's
        // start value to this rage.
        if (force || _smoothValue == null)
        {
            if (_smoothValue != null)
            {
                _smoothValue.SetStartValue(rage);
            }

            SetFillPercent(fill, rage);
        }
        else
        {
            _smoothValue.SetTargetValue(rage);
        }
    }

    private void ShowRagePlusEffect(float rage)
    {
        int r = (int)rage;
        int delta = r - oldRage;
        if (delta > 0)
        {
            ragePlus.text = string.Format("+{0}", delta);
            UIUtils.SetActive(ragePlus.gameObject, true);
            UIUtils.PlayTweens(ragePlus.gameObject, true, true);
        }
        oldRage = r;
    }

    public void SetCustomFillDuration(float duration)
    {
        if (_smoothValue != null)
        {
            _smoothValue.duration = duration;
        }
    }

    public void RestoreFillDuration()
    {
        if (_smoothValue != null)
        {
            _smoothValue.duration = _defaultDuration;
        }
    }

    public void Show(bool autoHide)
    {
        UIUtils.SetActive(gameObject, true);
        _autoHide = autoHide;
        _timer = 0.0f;

        //reset animation in case we hide/show it too fast
        UIUtils.ResetTween( gameObject, false );
    }

    public void Hide(bool withAnim = false)
    {
        if (withAnim)
        {
            // If no tween is played the bar is deactivated at once; otherwise it stays active
            // while the tween runs.
            withAnim =  UIUtils.PlayTweener(gameObject, false, true);
        }

        if (!withAnim)
        {
            UIUtils.SetActive(gameObject, false);
        }

        _autoHide = false;
    }

    public bool IsVisible()
    {
        UIPanel panel = gameObject.GetComponent<UIPanel>();
        // A panel faded to 0.01 alpha or below counts as hidden even while active.
        return panel != null ? panel.alpha > 0.01f && gameObject.activeSelf : gameObject.activeSelf;
    }

    public void OnHideFinish()
    {
        UIUtils.SetActive(gameObject, false);
    }

    public void OnRagePlusHide()
    {
        UIUtils.SetActive(ragePlus.gameObject, false);
    }

    public void SetRageFireVisible(bool visible)
    {
        if ( rageFire != null )
        {
            UIUtils.SetActive(rageFire, visible);
        }
    }

    public void SetOnMaxPercentReachCallback( Action onMaxPercentReach )
    {
        _onMaxPercentReachCallback = onMaxPercentReach;
    }

    private void SetFillPercent(UIPanel panel, float percent)
    {
        if (panel == null || percent < 0.0f)
        {
            return;
        }
        Vector4 reg = panel.baseClipRegion;
        // The clip window slides down by the region height, then back up in proportion: with
        // baseline 0 and height 200, 50% gives -100 and 100% gives 0.
        float yCoord = _startClippingCenterY - reg.w;
        yCoord = yCoord + reg.w * (percent / 100.0f);

        Vector2 offset = panel.clipOffset;
        offset.y = yCoord;
        panel.clipOffset = offset;
    }

    private void OnValueChange(float value)
    {
        SetFillPercent(fill, value);

        //change some effect
        bool enable = value >= 100.0f;
        foreach (var obj in onFillTurnOn)
        {
            UIUtils.SetActive( obj, enable );
        }

        //update percent
        if (ragePercent != null)
        {
            int intValue = (int)value;
            // The label shows only strictly between 0 and 100.
            UIUtils.SetActive( ragePercent.gameObject, intValue > 0 && intValue < 100, true );
            if (ragePercent.enabled)
            {
                UIUtils.UpdateCashLabel(ragePercent, (int)value );

                // The label tracks the fill edge, centred on it, never below the fill's bottom;
                // labelSmallScreenOffset is added only when the screen is not small.
                Vector3 pos = new Vector3(ragePercent.gameObject.transform.localPosition.x,
                    fill.clipOffset.y - 0.5f*ragePercent.height, 0.0f);

                if (pos.y < -fill.height)
                {
                    pos.y = -fill.height;
                }

                if(!_isSmallScreen)
                {
                    pos.y += labelSmallScreenOffset;
                }

                ragePercent.gameObject.transform.localPosition = pos - fill.gameObject.transform.localPosition;
            }
        }

        SetRageFireVisible(enable);

        if (enable && _onMaxPercentReachCallback != null)
        {
            _onMaxPercentReachCallback();
        }
    }
}
