/*
 * Shows a countdown to a deadline in server time, and hides its container once the deadline passes
 * or the timer is turned off. Callers set the deadline and the flags. Each call to UpdateTime
 * compares the deadline with the current server time. When time runs out it clears the updating
 * flag, so later unforced calls return at once.
 */
using UnityEngine;

public class CooldownUI : MonoBehaviour
{
    public GameObject timeContainer;
    public UILabel timeLabel;
    public UISprite timeIcon;

    private bool _isUpdatingRestTime;
    private long _timeWhenIsOver;
    private bool _needShowRestTimer = true;

    public void SetTimeWhenIsOver (long t)
    {
        _timeWhenIsOver = t;
    }

    public long GetTimeWhenIsOver()
    {
        return _timeWhenIsOver;
    }

    public void SetIsUpdating (bool updating)
    {
        _isUpdatingRestTime = updating;
    }

    public void SetNeedShowRestTimer (bool needShow)
    {
        _needShowRestTimer = needShow;
    }

    public void UpdateTime (bool forceUpdate = false)
    {
        // Unforced calls do nothing once the countdown has stopped; forceUpdate refreshes the
        // display anyway.
        if (!forceUpdate && !_isUpdatingRestTime)
        {
            return;
        }

        long curTime = GameUtils.CurrentServerTime();
        // With a deadline of 1000 and a current time of 940, 60 is shown; at 1000 or later the
        // container is hidden.
        long restUpgradeTime = _timeWhenIsOver - curTime;
        if (restUpgradeTime > 0 && _needShowRestTimer)
        {
            UIUtils.SetActive(timeContainer);
            UIUtils.UpdateTimeLabel(timeLabel, timeIcon, restUpgradeTime);
            // A forced call that still finds time left turns unforced updates back on.
            _isUpdatingRestTime = true;
        }
        else
        {
            UIUtils.SetActive(timeContainer, false);
            _isUpdatingRestTime = false;
        }
    }
}
