using UnityEngine;

/// <summary>
/// Keeps track of the full-screen offers shown to the player in this run.
/// </summary>
public class FullScreenOffersHelper : SingletonCrossScene<FullScreenOffersHelper>
{
    private int _shownCount;
    private float _lastShownTime = -1f;

    public void OnFullScreenOfferShown()
    {
        _shownCount++;
        _lastShownTime = Time.realtimeSinceStartup;
        Debug.Log("Full-screen offer shown (" + _shownCount + " in this run, at " + _lastShownTime + " s)");
    }
}
