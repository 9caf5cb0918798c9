/*
 * A decaying velocity. AddMove blends new movement in, Update shrinks the value by a damping
 * factor scaled to a 60 fps frame, and tiny values snap to zero.
 */
using System;
using UnityEngine;

public class Momentum
{
    private const float STOP_THRESHOLD = 0.0001f;
    private const float REFERENCE_FRAME_TIME = 1f / 60f;

    public Vector3 val;

    private readonly float _damping;

    public Momentum(float damping)
    {
        // Damping is kept in [0, 1]: 1 never decays, and 0 stops the motion on the first Update.
        _damping = Mathf.Clamp01(damping);
    }

    public void AddMove(Vector3 move)
    {
        // Halfway blend: val (0,0,0) and move (2,0,0) give (1,0,0).
        val = Vector3.Lerp(val, move, 0.5f);
    }

    public void Update(float deltaTime)
    {
        if (deltaTime <= 0f)
        {
            deltaTime = Time.deltaTime;
        }

        // Decay doesn't depend on frame rate. With damping 0.9, a 1/30 s step multiplies by 0.9^2
        // = 0.81, the same as two 1/60 s steps.
        val *= (float)Math.Pow(_damping, deltaTime / REFERENCE_FRAME_TIME);
        if (!IsMomentumLeft())
        {
            val = Vector3.zero;
        }
    }

    public bool IsMomentumLeft()
    {
        // A squared magnitude of 0.0001 means a speed of 0.01.
        return val.sqrMagnitude > STOP_THRESHOLD;
    }

    public void Reset()
    {
        val = Vector3.zero;
    }
}
