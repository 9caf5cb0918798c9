/*
 * Shows a text effect for showDuration seconds, then deactivates itself and runs the callback
 * given to Show. Enabling the object restarts the timer and tweens. So Show either restarts a
 * popup that is already active, or activates it and lets OnEnable start it.
 */
using System;
using UnityEngine;

public class PopupFxUI : MonoBehaviour
{
    public UILabel textLabel;
    public float showDuration = 2f;

    private Action _onEnd;
    private float _timeLeft;

    void Awake()
    {
        if (textLabel == null)
        {
            // Without an assigned label, a child named Text supplies one.
            Transform text = transform.FindChild("Text");
            if (text != null)
            {
                textLabel = text.GetComponent<UILabel>();
            }
        }
    }

    void OnEnable()
    {
        StartAnimation();
    }

    void Update()
    {
        if (_timeLeft <= 0f)
        {
            return;
        }

        _timeLeft -= Time.deltaTime;
        if (_timeLeft <= 0f)
        {
            OnEndAnimation();
        }
    }

    public void Show(Action onEnd = null, string text = null, bool translate = true)
    {
        _onEnd = onEnd;

        if (text != null && textLabel != null)
        {
            textLabel.text = translate ? LocalizationUtils.LocalizeText(text) : text;
        }

        if (gameObject.activeSelf)
        {
            StartAnimation();
        }
        else
        {
            UIUtils.SetActive(gameObject, true);
        }
    }

    public void OnEndAnimation()
    {
        _timeLeft = 0f;
        UIUtils.SetActive(gameObject, false);

        // The callback is cleared before it runs, so a Show called from inside it keeps its own
        // new callback.
        Action onEnd = _onEnd;
        _onEnd = null;
        if (onEnd != null)
        {
            onEnd();
        }
    }

    private void StartAnimation()
    {
        // A zero or negative duration still sets a positive timer, so the next Update ends the
        // popup.
        _timeLeft = showDuration > 0f ? showDuration : float.Epsilon;
        UIUtils.PlayTweens(gameObject, true, true);
    }
}
