/*
 * Counts full-screen offer shows in this run and logs each with the real time since startup;
 * _lastShownTime stays -1 before the first.
 */
using UnityEngine;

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
