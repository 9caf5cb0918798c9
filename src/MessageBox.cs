/*
 * Drives a single modal message panel with up to three buttons, registered through SetInstance and
 * reached through static calls. ShowMessage forwards to the registered panel's Show, which sets
 * the text, shows only the buttons given a caption, stores their callbacks, activates the panel
 * and subscribes it with HardwareButtonController. A click routed to OnButtonClick closes the
 * panel, then runs the callback of the button it belongs to.
 */
using UnityEngine;
using System;

public class MessageBox : MonoBehaviour
{
    public UILabel textLabel;
    public ButtonReference leftButton;
    public ButtonReference middleButton;
    public ButtonReference rightButton;
    public GameObject alertIcon;

    /// <summary>
    /// Callbacks for the three buttons; each is assigned only when Show receives a caption for that
    /// button, and IsShowingWithAction compares against them.
    /// </summary>
    protected Action _leftAction;
    protected Action _rightAction;
    protected Action _middleAction;

    /// <summary>
    /// Panel shared by every static method; SetInstance sets it and OnDestroy of any MessageBox
    /// clears it.
    /// </summary>
    static MessageBox _instance;

    public static void SetInstance(MessageBox instance)
    {
        _instance = instance;
    }

    public void OnDestroy()
    {
        _instance = null;
    }

    public static bool IsExists()
    {
        return _instance != null;
    }

    public static bool IsShowing()
    {
        // activeSelf reads only the panel's own flag, so a panel under an inactive parent still
        // counts as showing.
        return _instance != null && _instance.gameObject.activeSelf;
    }

    public static bool IsShowingWithAction(Action action)
    {
        // Uses delegate equality, so this is true when the given action is bound to any of the
        // three buttons of the visible panel.
        return IsShowing() && (_instance._leftAction == action || _instance._rightAction == action || _instance._middleAction == action);
    }

    public void Show(string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null)
    {
        // Goes through the static instance with localization on, so the text appears on the
        // registered panel rather than necessarily this one; if none is registered, only the
        // subscription below happens.
        ShowMessage(true, text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(gameObject);
    }

    public void Show(bool doLocalize, string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null)
    {
        if ( textLabel != null )
        {
            if ( doLocalize )
            {
                LocalizationUtils.SetLabelText(textLabel, text);
            }
            else
            {
                textLabel.text = text;
            }
        }

        if(middleButton != null)
        {
            // A null caption hides the button, while an empty string still shows it.
            middleButton.instance.SetVisible(middleButtonText != null);

            if (middleButtonText != null)
            {
                middleButton.instance.SetText(middleButtonText, true);
                _middleAction = middleAction;
            }
        }

        if(leftButton != null)
        {
            leftButton.instance.SetVisible(leftButtonText != null);

            if (leftButtonText != null)
            {
                leftButton.instance.SetText(leftButtonText, true);
                _leftAction = leftAction;
            }
        }

        if(rightButton != null)
        {
            rightButton.instance.SetVisible(rightButtonText != null);

            if (rightButtonText != null)
            {
                rightButton.instance.SetText(rightButtonText, true);
                _rightAction = rightAction;
            }
        }

        if (alertIcon != null)
        {
            // The alert icon is hidden on every show; SetAlertIconVisible can turn it back on
            // afterwards.
            alertIcon.SetActive(false);
        }

        UIUtils.SetActive(gameObject);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(gameObject);
    }

    public void Close()
    {
        UIUtils.SetActive(gameObject, false);
    }
    
    public void OnButtonClick(GameObject button)
    {
        // Clicks are ignored while an interstitial ad is active, which leaves the panel open.
        if ( SingletonCrossScene<AdsHelper>.Instance() != null && SingletonCrossScene<AdsHelper>.Instance().IsInterstitialActive() )
        {
            return;
        }

        // Closing before the callback runs lets the callback open a new message without it being
        // hidden straight after.
        Close();
        
        // IsChildOf is also true for the button root itself, so a click on the root or on any
        // child counts. The checks run middle, then left, then right, and the first match wins.
        if (middleButton != null && button.transform.IsChildOf(middleButton.transform))
        {
            if (_middleAction != null) { _middleAction(); }
            return;
        }

        if (leftButton != null && button.transform.IsChildOf(leftButton.transform))
        {
            if (_leftAction != null) { _leftAction(); }
            return;
        }

        if (rightButton != null && button.transform.IsChildOf(rightButton.transform))
        {
            if (_rightAction != null) { _rightAction(); }
            return;
        }
    }

    public static void ShowMessage (string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null)
    {
        if (_instance == null)
        {
            return;
        }
        
        _instance.Show(text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
    }

    public static void ShowMessage (bool doLocalize, string text, string middleButtonText = null, Action middleAction = null, string leftButtonText = null, Action leftAction = null, string rightButtonText = null, Action rightAction = null)
    {
        if (_instance == null)
        {
            return;
        }
        
        _instance.Show(doLocalize, text, middleButtonText, middleAction, leftButtonText, leftAction, rightButtonText, rightAction);
    }

    public static void SetAlertIconVisible(bool visible)
    {
        if (_instance != null && _instance.alertIcon != null)
        {
            _instance.alertIcon.SetActive(visible);
        }
    }
    
    public static void HideMessage()
    {
        _instance.Close();
    }
}
