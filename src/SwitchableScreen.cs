using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A lobby screen. Screens are shown one at a time: opening a screen hides the current one and
/// puts the new one on top, closing it shows the one below again. Each screen gets its own copy
/// of the window frame (back, shop and cash buttons) when it is prepared (as the lobby starts, or
/// the first time it is shown), then Prepare() runs once; OnActivated()/OnDeactivated() run every time it is shown or hidden.
/// </summary>
public class SwitchableScreen : MonoBehaviour
{
    protected const string BACK_FUNCTION_NAME = "OnBackClick";

    public Frame frame;
    public GameObject screenInfoOverlay;

    protected Frame windowFrame;

    private bool _isPrepared;
    private bool _isActive;

    private static readonly List<SwitchableScreen> _screens = new List<SwitchableScreen>();

    /// <summary>
    /// The screen on top of the stack, or null when none is shown.
    /// </summary>
    public static SwitchableScreen GetCurrentScreen()
    {
        RemoveDestroyedScreens();
        return _screens.Count > 0 ? _screens[_screens.Count - 1] : null;
    }

    /// <summary>
    /// Shows the screen on top of the current one. A screen that is already open lower in the
    /// stack is returned to, closing the screens above it.
    /// </summary>
    public static void ActivateScreen(SwitchableScreen screen)
    {
        if (screen == null)
        {
            return;
        }

        SwitchableScreen current = GetCurrentScreen();
        if (current == screen)
        {
            return;
        }

        if (current != null && !current.PreActivateScreen())
        {
            return;
        }

        int index = _screens.IndexOf(screen);
        if (index >= 0)
        {
            while (_screens.Count > index + 1)
            {
                SwitchableScreen top = _screens[_screens.Count - 1];
                _screens.RemoveAt(_screens.Count - 1);
                top.Deactivate();
            }
            screen.Activate();
            return;
        }

        if (current != null)
        {
            current.Deactivate();
        }

        _screens.Add(screen);
        screen.Activate();
    }

    /// <summary>
    /// Hides this screen (and any opened from it) and shows the previous one again.
    /// </summary>
    public void CloseScreen()
    {
        RemoveDestroyedScreens();

        int index = _screens.IndexOf(this);
        if (index < 0)
        {
            if (_isActive)
            {
                Deactivate();
            }
            return;
        }

        while (_screens.Count > index)
        {
            SwitchableScreen top = _screens[_screens.Count - 1];
            _screens.RemoveAt(_screens.Count - 1);
            top.Deactivate();
        }

        SwitchableScreen previous = GetCurrentScreen();
        if (previous != null)
        {
            previous.Activate();
        }
    }

    /// <summary>
    /// Makes the screen's frame and runs Prepare(), once: before the first Setup of a screen that
    /// is set up before it is shown, or when it is first shown.
    /// </summary>
    public void PrepareScreen()
    {
        if (_isPrepared)
        {
            return;
        }
        _isPrepared = true;
        CreateFrame();
        if (windowFrame != null && !_isActive)
        {
            UIUtils.SetActive(windowFrame.gameObject, false);
        }
        Prepare();
    }

    public Frame GetFrameInstance()
    {
        return windowFrame;
    }

    public bool IsActive()
    {
        return _isActive;
    }

    /// <summary>
    /// Asked before another screen replaces this one; false keeps this screen.
    /// </summary>
    public virtual bool PreActivateScreen()
    {
        return true;
    }

    public virtual void OnBackClick()
    {
        CloseScreen();
    }

    protected virtual void Prepare()
    {
        if (windowFrame != null && ServerRequest.account != null)
        {
            windowFrame.ShowCashPanel();
        }
    }

    protected virtual void OnActivated()
    {
    }

    protected virtual void OnDeactivated()
    {
    }

    protected virtual void OnDestroy()
    {
        _screens.Remove(this);
        if (windowFrame != null)
        {
            Destroy(windowFrame.gameObject);
        }
    }

    private void Activate()
    {
        UIUtils.SetActive(gameObject, true);
        PrepareScreen();

        if (windowFrame != null)
        {
            UIUtils.SetActive(windowFrame.gameObject, true);
            if (ServerRequest.account != null)
            {
                windowFrame.UpdateCash();
            }
            if (screenInfoOverlay != null)
            {
                windowFrame.ShowHelpButton(ShowInfoOverlay);
            }
            else
            {
                windowFrame.SetHelpButtonVisible(false);
            }
        }

        _isActive = true;
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(name, OnBackClick);

        OnActivated();
    }

    private void Deactivate()
    {
        if (!_isActive)
        {
            return;
        }
        _isActive = false;

        SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(name);

        OnDeactivated();

        UIUtils.SetActive(screenInfoOverlay, false);
        if (windowFrame != null)
        {
            UIUtils.SetActive(windowFrame.gameObject, false);
        }
        UIUtils.SetActive(gameObject, false);
    }

    private void CreateFrame()
    {
        if (windowFrame != null || frame == null)
        {
            return;
        }

        windowFrame = (Frame)Instantiate(frame);
        // the frame keeps its "help seen" mark under its own name, so each screen gets its own
        windowFrame.name = name + "Frame";
        if (ApplicationWrapper.IsSmallScreen)
        {
            windowFrame.transform.localScale = ApplicationWrapper.SmallScreenScale;
        }
        Utils.ParentTo(windowFrame.gameObject, transform.parent);
    }

    private void ShowInfoOverlay()
    {
        if (screenInfoOverlay == null)
        {
            return;
        }
        UIUtils.SetActive(screenInfoOverlay, true);
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(screenInfoOverlay);
    }

    private static void RemoveDestroyedScreens()
    {
        _screens.RemoveAll(screen => screen == null);
    }
}
