/*
 * Moves a float from a start value toward a target over time and passes each new value to the
 * callback set with Init. SetTargetValue starts a run from idle, optionally after a delay. Update
 * then moves either at a constant rate that covers start-to-target in duration seconds, or at
 * fixedVelocity, clamps at the target, returns to idle and disables itself. Setting a new target
 * while a run is active only changes the destination.
 */
using System;
using UnityEngine;

public class SmoothValue : MonoBehaviour
{
    public float duration = 1f;
    public float delay = 0f;
    public float fixedVelocity = 1f;
    public bool useFixedVelocity = false;
    private float _startValue;
    private float _targetValue;
    private float _currentValue;
    private float _delayTimer;
    private Action<float> _onValueChange;

    private enum State
    {
        None,
        Delay,
        Update,
    }
    /// <summary>
    /// None means idle. The component is also disabled after a run finishes in this state.
    /// </summary>
    private State _state = State.None;

    void Update()
    {
        float deltaTime = RealTime.deltaTime;

        switch (_state)
        {
            case State.Delay:
                _delayTimer += deltaTime;
                // The check is strictly greater than delay. On leaving the delay, the current
                // value is set to the start value, which fires the callback.
                if (_delayTimer > delay)
                {
                    _delayTimer = 0f;
                    SetCurrentValue(_startValue);
                    _state = State.Update;
                }
                break;

            case State.Update:
                // The run finishes when the current value reaches the target, or when start equals
                // target and there is nothing to travel.
                if (Mathf.Abs(_currentValue - _targetValue) > float.Epsilon 
                    && Mathf.Abs(_startValue - _targetValue) > float.Epsilon)
                {
                    float velocity = 1.0f;
                    if (!useFixedVelocity)
                    {
                        // The rate comes from start and target, not from the current value. For
                        // example, start 0, target 10 and duration 2 give 5 per second, which is
                        // about 0.083 per frame at 60 fps.
                        velocity = _targetValue - _startValue;
                        // A zero or negative duration is treated as one second.
                        velocity /= duration > 0 ? duration : 1f;
                    }
                    else
                    {
                        // Direction is measured from the current value, so it flips if the target
                        // moves behind the current value.
                        velocity = fixedVelocity * Mathf.Sign(_targetValue - _currentValue);
                    }

                    float newValue = _currentValue;
                    newValue += velocity * deltaTime;

                    // Clamping stops the last step from overshooting the target.
                    if ((velocity > 0 && newValue > _targetValue) || (velocity < 0 && newValue < _targetValue))
                    {
                        newValue = _targetValue;
                    }
                    SetCurrentValue(newValue);
                }
                else
                {
                    SetCurrentValue(_targetValue);
                    // Moving the start up to the target means the next SetTargetValue animates
                    // from here.
                    _startValue = _targetValue;
                    _state = State.None;
                    enabled = false;
                }
                break;
        }
    }

    public void Init(Action<float> onValueChange)
    {
        _onValueChange = onValueChange;
    }

    public void SetStartValue(float startValue)
    {
        _startValue = startValue;
        SetCurrentValue(_startValue);
    }

    public void SetTargetValue(float targetValue)
    {
        _targetValue = targetValue;
        // Only an idle run starts over. A run in progress keeps its state and just picks up the
        // new target.
        if (_state == State.None)
        {
            if (delay > float.Epsilon)
            {                
                _delayTimer = 0f;
                _state = State.Delay;
            }
            else
            {
                SetCurrentValue(_startValue);
                _state = State.Update;
            }
            // This is needed because finishing a run sets enabled to false.
            enabled = true;
        }
    }

    public float GetTargetValue()
    {
        return _targetValue;
    }

    /// <summary>
    /// Reset leaves _state, enabled and the callback unchanged, and does not fire the callback.
    /// </summary>
    public void Reset()
    {
        _startValue = 0f;
        _targetValue = 0f;
        _currentValue = 0f;
        _delayTimer = 0f;
    }

    public bool IsEnd()
    {
        return _state == State.None;
    }

    private void OnValueChange(float value)
    {
        if (_onValueChange != null)
        {
            _onValueChange(value);
        }
    }

    private void SetCurrentValue(float value)
    {
        _currentValue = value;
        OnValueChange(_currentValue);
    }

    public float GetCurrentValue()
    {
        return _currentValue;
    }
}
