/*
 * Counts down from a start time plus a duration, writes the remainder as hh:mm:ss every frame, and
 * runs the optional callback once at zero before disabling itself until Show is called again.
 */
using System;
using UnityEngine;

public class UITimer : MonoBehaviour
{
    public UILabel label;
    private long _startTime;
    private int _timeLeft;
    private Action _callback;

    public void Show(long startTime, int timeLeft, Action callback = null)
    {
        _startTime = startTime;
        _timeLeft = timeLeft;
        _callback = callback;

        gameObject.SetActive(true);
        enabled = true;
    }

    public void Update()
    {
        // startTime must be in seconds to match CurrentTime()/1000; the remainder below is floored
        // at 0.
        int passedSeconds = (int)(GameUtils.CurrentTime()/1000 - _startTime);
        int secondsLeft = Math.Max(0, _timeLeft - passedSeconds);

        int hours = secondsLeft / 3600;
        int minutes = (secondsLeft % 3600) / 60;
        // With 3725 seconds left this gives 1 hour, 2 minutes and 5 seconds, shown as 01:02:05.
        int seconds = (secondsLeft % 3600) % 60;

        label.text = string.Format("{0:00}:{1:00}:{2:00}", hours, minutes, seconds);

        if (secondsLeft == 0)
        {
            if (_callback != null)
                _callback();
            enabled = false;
        }
    }

    public long GetStartTimer()
    {
        return _startTime;
    }
    public void SetText(string text)
    {
        label.text = text;
    }
}
