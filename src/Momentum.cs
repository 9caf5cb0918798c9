using System;
using UnityEngine;

/// <summary>
/// The drift left after a drag: the moves of the drag are averaged, and once it is released
/// the last move keeps going, slowing down by damping (the share kept per 1/60 s).
/// </summary>
public class Momentum
{
    private const float STOP_THRESHOLD = 0.0001f;
    private const float REFERENCE_FRAME_TIME = 1f / 60f;

    public Vector3 val;

    private readonly float _damping;

    public Momentum(float damping)
    {
        _damping = Mathf.Clamp01(damping);
    }

    public void AddMove(Vector3 move)
    {
        val = Vector3.Lerp(val, move, 0.5f);
    }

    /// <summary>
    /// Slows the drift down for the time passed (0 means this frame's time).
    /// </summary>
    public void Update(float deltaTime)
    {
        if (deltaTime <= 0f)
        {
            deltaTime = Time.deltaTime;
        }

        val *= (float)Math.Pow(_damping, deltaTime / REFERENCE_FRAME_TIME);
        if (!IsMomentumLeft())
        {
            val = Vector3.zero;
        }
    }

    public bool IsMomentumLeft()
    {
        return val.sqrMagnitude > STOP_THRESHOLD;
    }

    public void Reset()
    {
        val = Vector3.zero;
    }
}
