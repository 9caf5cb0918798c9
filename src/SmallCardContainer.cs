/*
 * Wraps a small card widget whose clicks go to GameUI while it is enabled, and whose show, hide
 * and move effects play the attached TweenPosition through UIUtils. Hide and StartMoveAnimation
 * rewrite the tween endpoints from the current x position before playing, so the card slides
 * vertically from where it stands.
 */
using UnityEngine;

public class SmallCardContainer : MonoBehaviour
{
    public Transform cardHolder;
    public GameUI gameUI;
    public CardUI card;

    private SpringPosition _animation;
    private TweenPosition _tweenPosition;

    /// <summary>
    /// Starts true; SetEnabled also toggles the collider, so a disabled card neither receives nor
    /// forwards clicks.
    /// </summary>
    private bool _isEnabled = true;

    private void Awake()
    {
        _animation = GetComponent<SpringPosition>();
        _tweenPosition = GetComponent<TweenPosition>();
    }

    private void Update()
    {
    }

    void OnClick()
    {
        if (_isEnabled)
        {
            gameUI.OnCardClick(this);
        }
    }

    public void OnCancelClick()
    {
        gameUI.OnCancelLogicClick();
    }

    public void SetEnabled(bool isEnabled)
    {
        _isEnabled = isEnabled;
        
        if (collider != null)
        {
            collider.enabled = _isEnabled;
        }
    }

    public void SetVisible(bool val)
    {
        // Acts only when the active state really changes, and hides the card image before the
        // toggle.
        if (gameObject.activeSelf != val)
        {
            if (card)
                card.HideCardImage();
        
            gameObject.SetActive(val);
        }
    }

    public void Hide()
    {
        SetTweenPositionX();
        UIUtils.PlayTweens(gameObject, true);
    }

    private void SetTweenPositionX(bool directionUp = true)
    {
        TweenPosition tweenPos = GetTweenPosition();
        if (tweenPos != null)
        {
            Vector3 localFrom = tweenPos.from;
            localFrom.x = transform.localPosition.x;
            tweenPos.from = localFrom;

            Vector3 localTo = tweenPos.to;
            localTo.x = transform.localPosition.x;
            // Hide (up) targets y=100 and StartMoveAnimation (down) targets y=-50, while from.y
            // keeps its configured value.
            localTo.y = directionUp ? 100f : -50.0f;
            tweenPos.to = localTo;
        }
    }

    private TweenPosition GetTweenPosition()
    {
        // The tween is fetched again on demand in case it is needed before Awake has cached it.
        if (_tweenPosition == null)
        {
            _tweenPosition = GetComponent<TweenPosition>();
        }
        return _tweenPosition;
    }

    public void Show()
    {
        UIUtils.PlayTweens(gameObject);
    }

    public void ResetAnim()
    {
        UIUtils.ResetTweens(gameObject, true);
    }

    public void StartMoveAnimation(Vector3 from, Vector3 to)
    {
        ResetAnim();
        // The card snaps to its destination first, and the tween plays only when from differs from
        // to, so a zero-length move has no animation.
        transform.localPosition = to;

        if (from != to)
        {
            SetTweenPositionX(false);
            Show();
        }
    }

    public bool IsAnimationEnd()
    {
        // True when there is no SpringPosition or when it has stopped.
        return _animation == null || !_animation.enabled;
    }

    private void OnAnimationEnd()
    {
        if (_animation != null)
        {
            _animation.onFinished = null;
            UIUtils.SetActive(gameObject, false, true);
            UIUtils.SetActive(gameObject, true, true);
        }
    }
}
