/*
 * Screens sit on one static stack, and the top of it is the active screen. ActivateScreen pushes a
 * new screen after deactivating the current one; for a screen already on the stack, it pops
 * everything above that screen. CloseScreen pops the screen along with all above it and
 * reactivates the one beneath. Each screen clones its frame prefab next to itself when first
 * prepared, and while active it holds the hardware back-button subscription under its object name.
 * Subclasses hook in through Prepare, OnActivated, OnDeactivated and PreActivateScreen, which lets
 * the current screen refuse a switch.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwitchableScreen : MonoBehaviour
{
    protected const string BACK_FUNCTION_NAME = "OnBackClick";

    /// <summary>
    /// The prefab of the window frame; the clone actually shown is windowFrame.
    /// </summary>
    public Frame frame;
    public GameObject screenInfoOverlay;

    protected Frame windowFrame;

    private bool _isPrepared;
    private bool _isActive;

    /// <summary>
    /// The last entry is the current screen. Destroyed entries compare equal to null and are purged
    /// before reads.
    /// </summary>
    private static readonly List<SwitchableScreen> _screens = new List<SwitchableScreen>();

    public static SwitchableScreen GetCurrentScreen()
    {
        RemoveDestroyedScreens();
        return _screens.Count > 0 ? _screens[_screens.Count - 1] : null;
    }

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

        // The current screen may refuse to be left, and then nothing changes.
        if (current != null && !current.PreActivateScreen())
        {
            return;
        }

        int index = _screens.IndexOf(screen);
        if (index >= 0)
        {
            // Screens above the target are popped from the top down, then the target is activated
            // again; activating A in the stack A, B, C deactivates C, then B.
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

    public void CloseScreen()
    {
        RemoveDestroyedScreens();

        int index = _screens.IndexOf(this);
        // A screen that isn't on the stack is only deactivated, and no other screen is
        // reactivated.
        if (index < 0)
        {
            if (_isActive)
            {
                Deactivate();
            }
            return;
        }

        // Removes this screen and everything above it; closing B in A, B, C deactivates C, then B,
        // and reactivates A.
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

    public void PrepareScreen()
    {
        if (_isPrepared)
        {
            return;
        }
        _isPrepared = true;
        CreateFrame();
        // A frame created before the first activation is hidden until Activate turns it on.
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
        // Deactivate unsubscribes by the same object name, so the name must not change while the
        // screen is active.
        SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(name, OnBackClick);

        OnActivated();
    }

    private void Deactivate()
    {
        // Makes a second deactivation a no-op, so OnDeactivated and the unsubscribe run once per
        // activation.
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
        // The frame becomes a sibling of the screen rather than its child, so it has to be shown,
        // hidden and destroyed explicitly, as Activate, Deactivate and OnDestroy do.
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
        // Unity's overloaded equality makes destroyed screens match null here.
        _screens.RemoveAll(screen => screen == null);
    }
}
