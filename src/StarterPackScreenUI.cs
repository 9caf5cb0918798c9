/*
 * Shows one server suggestion as a purchasable offer with a countdown. OnDataResponse stores the
 * suggestion and stamps the start time, then shows the screen only when it is allowed to.
 * Activation reports the showing, logs analytics and fills in the price and timers. Buying goes
 * through the credits purchase flow, and its callback marks the suggestion complete and closes the
 * screen. Timer expiry closes the screen only while it is active.
 */
using UnityEngine;
using OnePF;
using SelroVan.GameData;

public class StarterPackScreenUI : SwitchableScreen
{
    public UITimer[] timers;
    public UILabel priceLabel;

    [HideInInspector]
    public long startTime;

    protected SuggestionUI.SuggestionInfo _suggestionInfo;
    protected SuggestionState _suggestion;

    public virtual bool OnDataResponse(SuggestionState suggestion, bool canShowNow)
    {
        _suggestion = suggestion;
        // A null suggestion leaves no info, so a later Show(true) fails and OnBuyClick does
        // nothing.
        _suggestionInfo = suggestion != null ? new SuggestionUI.SuggestionInfo(suggestion.strId) : null;
        // Stamped on every response, even when the screen isn't shown now, so the countdown runs
        // from when the data arrived rather than from when the screen was displayed.
        startTime = GameUtils.CurrentTime() / 1000;

        if (!canShowNow)
        {
            return false;
        }
        return Show(true);
    }

    /// <summary>
    /// Show(false) always hides the screen and returns true; Show(true) returns false when there is
    /// no suggestion info.
    /// </summary>
    public virtual bool Show(bool showScreen)
    {
        if (showScreen && _suggestionInfo == null)
        {
            return false;
        }

        ShowScreen(showScreen);
        UpdateTimers();

        return true;
    }

    protected void ShowScreen(bool showScreen)
    {
        if (showScreen)
        {
            ActivateScreen(this);
        }
        else
        {
            Hide();
        }
    }

    public void Hide()
    {
        CloseScreen();
    }

    protected void UpdateTimers()
    {
        // An offer with no positive expiration gets no countdown, and its timers are left as they
        // were.
        if (timers == null || _suggestion == null || _suggestion.expirationTimeSec <= 0)
        {
            return;
        }

        foreach (UITimer timer in timers)
        {
            if (timer != null)
            {
                timer.enabled = true;
                timer.Show(startTime, _suggestion.expirationTimeSec, OnOfferExpired);
            }
        }
    }

    public void OnBuyClick()
    {
        if (_suggestionInfo == null)
        {
            return;
        }

        CreditsUtil.PurchaseCredits(_suggestionInfo.GetProduct(), OnOfferPurchased);
    }

    protected override void Prepare()
    {
        base.Prepare();
        if (windowFrame != null)
        {
            // Routes the frame's left button by method name to OnBackClick, which closes this
            // screen.
            windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
        }
    }

    protected override void OnActivated()
    {
        base.OnActivated();

        if (_suggestionInfo == null)
        {
            return;
        }

        ServerRequest.ReportShowedSuggestion(_suggestionInfo.GetStrId(), null);
        AnalyticsHelper.OnSpecialOfferScreenOpen(_suggestionInfo.GetProduct().ToString());

        UpdatePrice();
        UpdateTimers();
    }

    private void UpdatePrice()
    {
        if (priceLabel == null)
        {
            return;
        }

        SkuDetails details = InAppsManager.GetProductDetails(_suggestionInfo.GetProduct());
        // The label is left empty when the store returns no details for the product.
        priceLabel.text = details != null ? details.Price : string.Empty;
    }

    private void OnOfferPurchased()
    {
        if (_suggestionInfo != null)
        {
            ServerRequest.MarkSuggestionAsCompleted(_suggestionInfo.GetStrId(), null);
        }
        Hide();
    }

    private void OnOfferExpired()
    {
        if (IsActive())
        {
            Hide();
        }
    }
}
