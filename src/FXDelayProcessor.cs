/*
 * Rate-limits an action by real time: Reset stamps a start time, then Check returns true once
 * Delay seconds have passed since that stamp and, by default, restarts the wait from that moment.
 */
using UnityEngine;

public class FXDelayProcessor
{
    public float LastSuccessTime { get; private set; }
    public float Delay { get; set; }

    public FXDelayProcessor(float delay)
    {
        this.Delay = delay;
        this.LastSuccessTime = -1f;
    }

    public bool Check(bool autoReset = true)
    {
        // A negative stamp means Reset has not been called yet, since the constructor sets it to
        // -1.
        if (LastSuccessTime < 0f)
        {
            throw new System.Exception("Reset was not called after object creation");
        }
        bool result = false;
        float currentTime = Time.realtimeSinceStartup;
        if (LastSuccessTime + Delay <= currentTime)
        {
            result = true;
            if (autoReset == true)
            {
                LastSuccessTime = currentTime;
            }
        }
        return result;
    }

    public void Reset()
    {
        LastSuccessTime = Time.realtimeSinceStartup;
    }
}
