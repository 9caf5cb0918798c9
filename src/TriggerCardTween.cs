/*
 * Plays a three-stage card move. The card tweens from startPosition/startScale to the center pose,
 * holds there for inCenterDelay seconds, then tweens to the end pose passed to Begin. Begin resets
 * the state and enables the component, and Update polls the TweenPosition and TweenScale
 * components to detect the end of each tween. IsEnd reports completion, and the component then
 * disables itself.
 */
using UnityEngine;

public class TriggerCardTween : MonoBehaviour
{
    public Vector3 startPosition;
    public Vector3 startScale;
    public Vector3 centerPosition;
    public Vector3 centerScale;
    public float animTime;

    public float inCenterDelay;
    private Vector3 _endPosition;
    private Vector3 _endScale;

    private float _timer;

    private TweenPosition _tweenPosition;
    private TweenScale _tweenScale;

    private enum State
    {
        FirstTween,
        CenterDelay,
        LastTween,
    }
    private State _state;

    /// <summary>
    /// This starts true, so a component that was never begun reports finished and switches itself
    /// off on its first Update.
    /// </summary>
    private bool _isEnd = true;

    void Awake()
    {
        _tweenPosition = gameObject.GetComponent<TweenPosition>();
        _tweenScale = gameObject.GetComponent<TweenScale>();
        // The component stays off until Begin enables it.
        enabled = false;
    }

    void Update()
    {
        if (_isEnd)
        {
            enabled = false;
            return;
        }

        switch (_state)
        {
            case State.FirstTween:
                if (TweenEnded())
                {
                    _state = State.CenterDelay;
                }
                break;
            case State.CenterDelay:
                _timer += RealTime.deltaTime;
                // The timer uses RealTime.deltaTime, and the check is strictly greater than
                // inCenterDelay.
                if (_timer > inCenterDelay)
                {
                    // The second tween explicitly starts from the center pose, so the card snaps
                    // there even if the first tween stopped short.
                    StartTween(centerPosition, centerScale, _endPosition, _endScale);
                    _state = State.LastTween;
                }
                break;
            case State.LastTween:
                if (TweenEnded())
                {
                    _isEnd = true;
                }
                break;
        }
    }

    public bool IsEnd()
    {
        return _isEnd;
    }

    public void Begin(Vector3 endPosition, Vector3 endScale)
    {
        _endPosition = endPosition;
        _endScale = endScale;
        StartTween(startPosition, startScale, centerPosition, centerScale);
        _state = State.FirstTween;
        _timer = 0f;
        _isEnd = false;
        enabled = true;
    }

    private bool TweenEnded()
    {
        // With |=, the stage ends as soon as either tween is missing or disabled. Both tweens use
        // animTime, so they normally finish together.
        bool ret = _tweenPosition == null || !_tweenPosition.enabled;
        ret |= _tweenScale == null || !_tweenScale.enabled;
        return ret;
    }

    private void StartTween(Vector3 fromPosition, Vector3 fromScale, Vector3 toPosition, Vector3 toScale)
    {
        // The transform is set to the from values before Begin, so both tweens start from these
        // values.
        transform.localPosition = fromPosition;
        transform.localScale = fromScale;
        _tweenPosition = TweenPosition.Begin(gameObject, animTime, toPosition);
        _tweenScale = TweenScale.Begin(gameObject, animTime, toScale);
    }
}
