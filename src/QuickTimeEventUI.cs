/*
 * Runs a timed tapping challenge: Prepare resets the meter to _minPercent and starts the timer,
 * OnClick raises it toward _maxPercent, and Update ends the round after the action duration and
 * reports the reached sector level to QuickTimeEventManager. The meter is split into equal
 * sectors, drawn at once or through an attached SmoothValue that calls back OnChangeValue with
 * interpolated values. After the report the UI waits in Pause until Unpause, stays for
 * afterQteDuration, then hides and disables itself.
 */
using UnityEngine;

public class QuickTimeEventUI : MonoBehaviour
{
    public UILabel percentLabel;
    public UILabel percentSectorReachedLabel;
    public GameObject clickButton;
    public UISprite[] percentSectors;
    public UISprite[] percentSectorsFull;
    public GameObject onClickEffect;
    public float defaultPercentPerClick = 3.0f;
    public float afterQteDuration = 2.0f;
    /// <summary>
    /// The meter lives in the raw range _minPercent.._maxPercent; ConvertPercent maps it onto
    /// 0..100 for sector math.
    /// </summary>
    private float _minPercent = 100.0f;
    private float _maxPercent = 200.0f;

    private State _state = State.None;
    private float _currentPercent;
    /// <summary>
    /// The meter value snapped down to the last fully reached sector boundary, in the same raw
    /// range.
    /// </summary>
    private float _currentSectorPercent;
    private float _actionDuration;
    private float _timer;

    private SmoothValue _smoothValue;
    private int[] _clicksPerSector;
    private System.Collections.Generic.Queue<GameObject> _onClickEffectsPool = new System.Collections.Generic.Queue<GameObject>();

    private void Awake()
    {
        _smoothValue = GetComponent<SmoothValue>();
        if (_smoothValue != null)
        {
            _smoothValue.Init(OnChangeValue);
        }

        //init effects pool
        if (onClickEffect != null)
        {
            // Ten effect instances are made once, parented under the click button at its origin,
            // and reused in rotation by OnClick.
            const int PoolSize = 10;
            for (int i = 0; i < PoolSize; i++)
            {
                var instance = (GameObject)Instantiate(onClickEffect);
                instance.SetActive(false);
                instance.transform.parent = clickButton.transform;
                instance.transform.localPosition = Vector3.zero;
                _onClickEffectsPool.Enqueue(instance);
            }
        }
    }

    private void Update()
    {
        if (_state == State.None)
        {
            // Reached after the Disappear delay or before any Prepare call; disabling the
            // component stops Update until Prepare enables it again.
            UIUtils.SetActive(gameObject, false);
            enabled = false;
            return;
        }

        switch (_state)
        {
            case State.QuickTimeEvent:
                _timer += RealTime.deltaTime;
                if (_timer > _actionDuration)
                {
                    UIUtils.SetActive(clickButton, false);
                    StartLabelAnimation();

                    // The timer is reset so the same field can count the Disappear delay after
                    // Unpause.
                    _timer = 0.0f;
                    _state = State.Pause;

                    //update play info
                    if (SingletonOneScene<QuickTimeEventManager>.Instance() != null)
                    {
                        // Only the snapped level is reported, on the 0..100 scale: with min 100,
                        // max 200 and four sectors, a meter at 160 has reached 150, reported as
                        // 50.
                        float percent = ConvertPercent(_currentSectorPercent);
                        SingletonOneScene<QuickTimeEventManager>.Instance().OnQuickTimeEventEnd(percent);
                    }
                }
                break;
            case State.Pause:
                break;
            case State.Disappear:
                _timer += RealTime.deltaTime;
                if (_timer > afterQteDuration)
                {
                    _state = State.None;
                }
                break;
        }
    }

    public void SetClicksPerSector(int[] clicksPerSector)
    {
        // A null array or one whose length differs from percentSectors leaves the previous setting
        // in place, since GetPercentForClick indexes it by sector.
        if (  clicksPerSector == null )
        {
            return;
        }

        if (  clicksPerSector.Length != percentSectors.Length )
        {
            Debug.LogError( "Clicks per sector length not equal sectors length" );
            return;
        }

        _clicksPerSector = clicksPerSector;
    }

    public void Prepare(float maxPercent, float actionDuration)
    {
        // Both values start at _minPercent, so the OnPercentChanged call below sees no change of
        // reached sector and starts no label animation.
        _currentPercent = _minPercent;
        _currentSectorPercent = _minPercent;
        _maxPercent = maxPercent;
        _actionDuration = actionDuration;
        _timer = 0.0f;

        if (_smoothValue != null)
        {
            _smoothValue.Reset();
            _smoothValue.SetStartValue(_currentPercent);
        }

        ResetLabelAnimation();
        OnPercentChanged();

        _state = State.QuickTimeEvent;

        UIUtils.SetActive(gameObject, true);
        UIUtils.SetActive(clickButton, true);
        enabled = true;

        //disable effects
        foreach (var effect in _onClickEffectsPool)
        {
            effect.SetActive(false);
        }
    }

    public void Unpause()
    {
        _state = State.Disappear;
    }

    public void OnClick()
    {
        float percentForClick = GetPercentForClick();

        _currentPercent+= percentForClick;
        // The step is added to the raw meter value, then clamped so it never leaves min..max.
        _currentPercent = Mathf.Clamp( _currentPercent, _minPercent, _maxPercent );
        OnPercentChanged();

        if(_onClickEffectsPool.Count > 0)
        {
            // Dequeue then re-enqueue rotates the pool, so each tap takes the least recently used
            // effect; toggling it off and on restarts it even mid-play.
            GameObject effect = _onClickEffectsPool.Dequeue();
            _onClickEffectsPool.Enqueue(effect);

            //play it again
            effect.SetActive(false);
            effect.SetActive(true);

            var player = effect.GetComponent<AnimationPlayer>();
            if (player != null)
            {
                player.PlayAnimation(0);
            }
        }
    }

    private void OnPercentChanged()
    {
        if (percentLabel != null)
        {
            percentLabel.text = ((int)_currentPercent).ToString();
        }

        if (_smoothValue != null)
        {
            _smoothValue.SetTargetValue(_currentPercent);
        }
        else
        {
            SetSectorPercent(_currentPercent);
        }

        //refresh reached percent
        float percentPerSector = 100.0f / percentSectors.Length;
        float sectorFill = ConvertPercent(_currentPercent) / percentPerSector;
        int oldReachedPercent = (int)_currentSectorPercent;
        // Example with four sectors of 25, min 100, max 200: a meter at 160 converts to 60,
        // sectorFill 2.4, floor 2, giving 100 + 2 * 25 * 100 / 100 = 150.
        _currentSectorPercent = _minPercent + Mathf.FloorToInt(sectorFill) * percentPerSector * (_maxPercent - _minPercent) / 100.0f;
        if (percentSectorReachedLabel != null)
        {
            percentSectorReachedLabel.text = ((int)_currentSectorPercent).ToString();
        }

        // Label tweens restart only when the whole-number reached level changes.
        if (oldReachedPercent != (int)_currentSectorPercent)
        {
            ResetLabelAnimation();
            StartLabelAnimation();
        }
    }

    private void ResetLabelAnimation()
    {
        if (percentLabel == null || percentSectorReachedLabel == null)
        {
            return;
        }

        UIUtils.ResetTweens(percentLabel.gameObject, true);
        UIUtils.ResetTweens(percentSectorReachedLabel.gameObject, true);
    }

    private void StartLabelAnimation()
    {
        if (percentLabel == null || percentSectorReachedLabel == null)
        {
            return;
        }

        UIUtils.PlayTweens(percentLabel.gameObject, true, true);
        UIUtils.PlayTweens(percentSectorReachedLabel.gameObject, true, true);
    }

    private float ConvertPercent(float percent)
    {
        // 175 in 100..200 gives 75; values outside the span clamp to 0 or 100.
        percent = (percent - _minPercent) / (_maxPercent - _minPercent)*100.0f;
        return Mathf.Clamp(percent, 0.0f, 100.0f);
    }

    private void SetSectorEnabled(GameObject obj, bool enable, bool withAnim)
    {
        if ( obj == null || obj.activeSelf == enable  )
        {
            return;    
        }

        // The appear tween plays only while this component is enabled; objects already in the
        // requested state are skipped so tweens do not replay.
        withAnim &= enabled;
        obj.SetActive(enable);
        if (withAnim)
        {
            UIUtils.PlayTweener(obj, true, true);
        }
    }

    private void SetSectorPercent(float percent)
    {
        // Each index is used in both sector arrays, so they must exist, be non-empty and match in
        // length.
        if (percentSectors == null || 
            percentSectors.Length == 0 || 
            percentSectorsFull == null ||
            percentSectorsFull.Length != percentSectors.Length)
        {
            return;
        }

        float percentPerSector = 100.0f/percentSectors.Length;

        //convert percent
        float sectorFill = ConvertPercent(percent)/percentPerSector;
        // sectorFill counts sectors in fractional units: at 1.5, sector 0 takes the full branch
        // and shows its overlay, and sector 1 gets fillAmount 0.5.
        for (int i = 0; i<percentSectors.Length; i++ )
        {
            float sectorStart = i;

            //first
            if (sectorFill > 0.0f && sectorFill < sectorStart + 1)
            {
                percentSectors[i].fillAmount = (sectorFill - sectorStart);
                SetSectorEnabled(percentSectorsFull[i].gameObject, false, false);
            }
            else if (sectorFill >= sectorStart + 1)
            {
                percentSectors[i].fillAmount = 1;
                SetSectorEnabled(percentSectorsFull[i].gameObject, true, true);
            }
            else
            {
                percentSectors[i].fillAmount = 0;
                SetSectorEnabled(percentSectorsFull[i].gameObject, false, false);
            }
        }
    }

    /// <summary>
    /// SmoothValue callback, so the sectors follow the smoothed meter while the labels show the
    /// target at once.
    /// </summary>
    private void OnChangeValue(float value)
    {
        SetSectorPercent(value);
    }

    private float GetPercentForClick()
    {
        if (_clicksPerSector == null)
        {
            return defaultPercentPerClick;
        }

        float percentPerSector = 100.0f / percentSectors.Length;

        // A full meter gives an index equal to the sector count, hence the clamp to the last
        // entry.
        int index = (int)(ConvertPercent(_currentPercent)/percentPerSector);
        index = Mathf.Clamp(index, 0,_clicksPerSector.Length-1 );

        float clicks = _clicksPerSector[index];
        // Counts of zero or less fall back to 10; four sectors with 5 clicks give 25 / 5 = 5 per
        // click.
        clicks = clicks > 0.0f ? clicks : 10.0f;

        //from percent per sector find percent per click
        return percentPerSector/(clicks);
    }

    private enum State
    {
        None,
        QuickTimeEvent,
        Pause,
        Disappear,
    }
}
