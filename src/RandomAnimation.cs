/*
 * Makes a UI widget flicker. Each round fades it toward animAlpha while nudging its position and
 * scale by a random offset, then eases it back to the pose captured in Awake at normalAlpha.
 * Update starts a round whenever _animationEnded is set, either at once or after a random Invoke
 * delay. The round coroutine chains a short restore coroutine and only then sets the flag again.
 * OnDisable stops the coroutines and rearms the flag.
 */
using UnityEngine;
using System.Collections;

[RequireComponent(typeof (UIWidget))]
public class RandomAnimation : MonoBehaviour
{

    public float animDuration = 0.15f;
    public float restoreDuration = 0.03f;
    public bool rndDelayBetweenAnimations = true;
    public float minimalDelay = 0.1f;
    public float delayRndMul = 0.3f;

    public float normalAlpha = 1f;
    public float animAlpha = 0.15f;

    public UIWidget widget;
    public Vector3 positionRndMul;
    public Vector3 scaleRndMul;

    private Transform _animatedTransform;
    private Vector3 _initialPosition;
    private Vector3 _initialScale;
    /// <summary>
    /// When true, Update may schedule the next round. It stays false while a round is waiting or
    /// running.
    /// </summary>
    private bool _animationEnded;

    void Awake()
    {
        if (widget != null)
        {
            _animatedTransform = widget.transform;
            _initialPosition = _animatedTransform.localPosition;
            _initialScale = _animatedTransform.localScale;
        }
        else
        {
            // Without a widget the component switches itself off. Update also disables it if
            // CanWork later fails.
            enabled = false;
        }
        _animationEnded = true;
    }

    void Update()
    {
        if (!CanWork())
        {
            enabled = false;
            return;
        }
        if (!gameObject.activeInHierarchy)
        {
            return;
        }

        if (_animationEnded)
        {
            // Clearing the flag before Invoke stops the frames spent waiting from scheduling more
            // rounds. With the defaults, the wait is between 0.1 and 0.4 seconds.
            _animationEnded = false;

            if (rndDelayBetweenAnimations)
            {
                Invoke("RunAnimation", minimalDelay + Random.Range(0f, 1f) * delayRndMul);
            }
            else
            {
                RunAnimation();
            }
        }
    }

    void OnDisable()
    {
        if (CanWork() == false)
        {
            return;
        }
        // Stopping mid-round leaves the widget wherever the tween had reached. Resetting the flag
        // lets the next enable start a new round.
        StopAllCoroutines();
        _animationEnded = true;
    }

    void RunAnimation()
    {
        // Invoke can fire after the object went inactive. In that case OnDisable has already
        // rearmed _animationEnded, so simply returning is enough.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        StopAllCoroutines();
        StartCoroutine(UpdateAnimation(animDuration));
    }

    bool CanWork()
    {
        return widget != null && _animatedTransform != null;
    }

    IEnumerator UpdateAnimation(float duration, bool restoreMode = false)
    {
        _animationEnded = false;
        // Clamping to 0.01 keeps EaseOut from dividing by zero.
        duration = duration <= 0f ? 0.01f : duration;

        // One random value in [-0.5, 0.5] drives both x and y, so both axes move with the same
        // sign. For example, rnd = 0.2 with positionRndMul (10, 20, 0) gives an offset of (2, 4,
        // 0).
        float rnd = Random.Range(0f, 1f) - 0.5f;
        var rndVector = new Vector3(rnd, rnd, 0f);

        float time = 0f;
        var startAlpha = widget.alpha;
        var startPosition = _animatedTransform.localPosition;
        var startScale = _animatedTransform.localScale;

        var currentPosition = startPosition;
        var currentScale = startScale;

        var endAlpha = normalAlpha;
        var endPosition = _initialPosition;
        var endScale = _initialScale;

        if (!restoreMode)
        {
            endAlpha = animAlpha;
            // The offset is added to the current pose, while restore returns to the initial pose,
            // so offsets do not build up across rounds.
            endPosition = startPosition + Vector3.Scale(rndVector, positionRndMul);
            endScale = startScale + Vector3.Scale(rndVector, scaleRndMul);
        }

        while (time < duration)
        {
            widget.alpha = AnimateFunction(time, startAlpha, endAlpha, duration);

            currentPosition.x = AnimateFunction(time, startPosition.x, endPosition.x, duration);
            currentPosition.y = AnimateFunction(time, startPosition.y, endPosition.y, duration);
            _animatedTransform.localPosition = currentPosition;

            currentScale.x = AnimateFunction(time, startScale.x, endScale.x, duration);
            currentScale.y = AnimateFunction(time, startScale.y, endScale.y, duration);
            _animatedTransform.localScale = currentScale;
            
            // There is no final write at time == duration, so the last value set is close to, but
            // not exactly, the end value.
            time += RealTime.deltaTime;
            yield return null;
        }
        if (!restoreMode)
        {
            // The restore runs nested, and the flag is set only after it completes. The restore
            // call itself never sets the flag.
            yield return StartCoroutine(UpdateAnimation(restoreDuration, true));
            _animationEnded = true;
        }
    }

    float AnimateFunction(float time, float start, float end, float duration)
    {
        // EaseOut receives the start value and the change (end - start), not the end value.
        return (float)Quint.EaseOut(time, start, end - start, duration);
    }
}
