/*
 * Frames a screen. Other UI parents objects into its corners, top centre or panel, hooks handlers
 * onto its buttons and the top-centre tween, and switches numbered layout variants by toggling
 * prepared object lists. It also fills the cash labels from the account's cash values. It runs a
 * help button whose "new" marker is hidden once a per-frame PlayerPrefs flag is set.
 * ShowHelpButton stores the callback that OnHelpClick runs later.
 */
using UnityEngine;
using System;

public class Frame : MonoBehaviour
{
    public Transform                topCeneter;
    public ButtonReference          leftButton;
    public ButtonReference          leftButton2;
    public ButtonReference          rightButton;
    public UIWidget                 background;
    public UIPanel                  panel;
	public GameObject				cashAddedEffect;
    /// <summary>
    /// Attachment points addressed by index in AttachToCorner.
    /// </summary>
    public Transform[]              corners;
    public GameObject               cashOverlay;

    [Serializable]
    public class CashLabelsSet
    {
        public UILabel[]            cashLabels;
    }

    /// <summary>
    /// Each set holds its labels in the same order as the account's cash array.
    /// </summary>
    public CashLabelsSet[]          cashLabelsSets;

    public GameObject[]             variant2ToEnable;
    public GameObject[]             variant2ToDisable;

    public GameObject[]             variant3ToEnable;
    public GameObject[]             variant3ToDisable;

	public GameObject[]             variant4ToEnable;
	public GameObject[]             variant4ToDisable;

    public GameObject[]             variant5ToEnable;
    public GameObject[]             variant5ToDisable;

    public GameObject               hexBorder;

    public GameObject               shopButton;
    public GameObject               helpButton;

    Action _helpButtonCallback = null;

    public void AttachToCorner(int index, GameObject obj)
    {
        if (corners == null) // may be null if .unity is "inherited scene"
            return;

        // An out-of-range index, a null object or an empty corner entry is ignored without error.
        if (index < 0 || index >= corners.Length)
            return;

        if (obj == null)
            return;

        var corner = corners[index];
        if (corner == null)
            return;

        Utils.ParentTo(obj, corner);
    }

    public void AttachToCenter(GameObject obj)
    {
        if (obj == null)
            return;

        Utils.ParentTo(obj, topCeneter);
    }

    public void AttachToPanel(GameObject obj)
    {
        if (obj == null)
            return;

        Utils.ParentTo(obj, panel.transform);
    }

    public void AddOnFinishedListener(MonoBehaviour listener, string method)
    {
        if (listener == null || string.IsNullOrEmpty(method))
            return;
        // A UITweener component must be on topCeneter; the listener is added to its finished
        // callbacks.
        var animation = topCeneter.GetComponent<UITweener>();
        animation.onFinished.Add(new EventDelegate(listener, method));
    }

    public void SetLeftButtonListener(GameObject listener, string method)
    {
        SetButtonClickListenert(leftButton, listener, method);
    }

    public void SetLeftButtonListener2(GameObject listener, string method)
    {
        SetButtonClickListenert(leftButton2, listener, method);
    }

    public void SetRightButtonListener(GameObject listener, string method)
    {
        SetButtonClickListenert(rightButton, listener, method);
    }

    void SetButtonClickListenert(ButtonReference button, GameObject listener, string method)
    {
        if (listener == null || string.IsNullOrEmpty(method))
            return;
        // The ButtonReference forwards the click to method on listener. A null listener or an
        // empty method leaves the button as it was, including hidden.
        button.target = listener;
        button.targetFunction = method;
        UIUtils.SetActive(button.gameObject, true);      // buttons can be inactive by default
    }

    public void SetBackgroundAlpha(float alpha)
    {
        if (background != null)
            background.alpha = alpha;
    }

    public void SetBackgroundVisible(bool visible)
    {
        if (background != null)
        {
            // Both the GameObject and the widget are toggled.
            background.gameObject.SetActive(visible);
            background.enabled = visible;
        }
    }

    public void SwitchToVariant2()
    {
        // Objects are disabled first and enabled second, so an object listed in both arrays ends
        // active. The same order holds for every variant below.
        foreach (var anObject in variant2ToDisable)
            UIUtils.SetActive(anObject, false);
        foreach (var anObject in variant2ToEnable)
            UIUtils.SetActive(anObject, true);
    }

    public void SwitchToVariant3()
    {
        foreach (var anObject in variant3ToDisable)
			UIUtils.SetActive(anObject, false);
        foreach (var anObject in variant3ToEnable)
			UIUtils.SetActive(anObject, true);
    }

	public void SwitchToVariant4()
	{
		foreach (var anObject in variant4ToDisable)
			UIUtils.SetActive(anObject, false);
		foreach (var anObject in variant4ToEnable)
			UIUtils.SetActive(anObject, true);
	}

    public void SwitchToVariant5()
    {
        foreach (var anObject in variant5ToDisable)
            UIUtils.SetActive(anObject, false);
        foreach (var anObject in variant5ToEnable)
            UIUtils.SetActive(anObject, true);
    }

    public void ShowCashPanel()
    {
        UIUtils.SetActive(cashOverlay, true);
        UpdateCash();
    }

    public void SetShopButtonVisible(bool visible)
    {
        if (shopButton == null)
        {
            return;
        }
        shopButton.SetActive(visible);
    }

    public void SetHelpButtonVisible(bool isVisible)
    {
        if (helpButton == null)
        {
            return;
        }
        helpButton.SetActive(isVisible);
    }

    public void UpdateCash(bool withEffect = false)
    {
        // Without a cash overlay no label is touched, even when cashLabelsSets has entries.
        if (cashOverlay == null)
            return;

        var cash = ServerRequest.account.cash;

        for (int aSetIndex = 0; aSetIndex < cashLabelsSets.Length; aSetIndex++)
        {
            var cashLabelsSet = cashLabelsSets[aSetIndex];
            var cashLabels = cashLabelsSet.cashLabels;
            for (int labelIndex = 0; labelIndex < cashLabels.Length; labelIndex++)
            {
                var label = cashLabels[labelIndex];
                // The label index also picks the cash entry: in each set the first label shows
                // cash[0] and the second shows cash[1]. Different sets can therefore show the same
                // values in different places. withEffect and the index pass through to
                // UIUtils.UpdateCashLabel.
                UIUtils.UpdateCashLabel(label, cash[labelIndex], withEffect, labelIndex);
            }
        }
    }

    public void OnShopClick()
    {
        // The shop opens only when a LobbyUI exists in the current scene; otherwise the click does
        // nothing.
        if (SingletonOneScene<LobbyUI>.IsExists())
        {
            SingletonOneScene<LobbyUI>.Instance().OpenStore(ShopScreenUI.Folders.Credits);
        }
    }

    public void SetHexBorderVisible(bool isVisible)
    {
        UIUtils.SetActive(hexBorder, isVisible);
    }

    public void ShowHelpButton(Action callback)
    {
        UIUtils.SetActive(helpButton, true);
        _helpButtonCallback = callback;
        // The flag key is this frame's GameObject name plus "_help_seen", so frames with the same
        // name share one flag.
        bool isHelpEverSeen = PlayerPrefs.GetInt(this.name + "_help_seen", 0) != 0;
        if (isHelpEverSeen)
        {
            // Hides the GameObject of the first UITweener found under helpButton.
            Utils.GetComponentInChildren<UITweener>(helpButton.transform).gameObject.SetActive(false); //hide form "new!!!"
        }
    }

    public void OnHelpClick()
    {
        bool isHelpEverSeen = PlayerPrefs.GetInt(this.name + "_help_seen", 0) != 0;
        if (!isHelpEverSeen)
        {
            // The flag is saved on the first click only, so later ShowHelpButton calls start with
            // the marker hidden.
            PlayerPrefs.SetInt(this.name + "_help_seen", 1);
            PlayerPrefs.Save();
            Utils.GetComponentInChildren<UITweener>(helpButton.transform).gameObject.SetActive(false); //hide form "new!!!"
        }
        // With a null callback, the first click still marks help as seen.
        if (_helpButtonCallback != null)
        {
            _helpButtonCallback();
        }
    }
}
