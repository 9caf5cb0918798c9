/*
 * Lobby screen that plays a rewarded video when activated and then sends the player to the credits
 * store, either when they proceed or when the rewards screen closes. It listens to the rewards
 * screen only while active: OnActivated subscribes and OnDeactivated unsubscribes.
 */
using System;

using UnityEngine;

using SelroVan.GameData;

public class AdsScreenUI : SwitchableScreen, RewardsScreenUI.IListener
{
	public virtual void Show(bool showScreen)
	{
		if (showScreen)
		{
			// Activation runs as a coroutine on the LobbyUI instance. Passing false does nothing
			// here; hiding goes through Hide instead.
			SingletonOneScene<LobbyUI>.Instance().StartCoroutine(SingletonOneScene<LobbyUI>.Instance().ActivateScreenCoroutine(this));
			SingletonCrossScene<FullScreenOffersHelper>.Instance().OnFullScreenOfferShown();
		}
	}

	protected override void OnActivated()
	{
		base.OnActivated();
		SingletonCrossScene<AdsHelper>.Instance().ShowRewardedVideo();
		SingletonOneScene<RewardsScreenUI>.Instance().Subscribe(this);
	}

	protected override void OnDeactivated()
	{
		SingletonOneScene<RewardsScreenUI>.Instance().Unsubscribe(this);
	}

	protected override void Prepare()
	{
		base.Prepare();
		windowFrame.SetRightButtonListener(gameObject, "OnProceedClick");
		windowFrame.SetHexBorderVisible(true);
	}

	private void OnProceedClick()
	{
		// Proceed and back presses are ignored while an interstitial ad is showing.
		if (!SingletonCrossScene<AdsHelper>.Instance().IsInterstitialActive())
		{
			if (SingletonOneScene<RewardsScreenUI>.Instance().gameObject.activeSelf)
			{
				SingletonOneScene<RewardsScreenUI>.Instance().Close();
			}
			else
			{
				Hide();
			}
		}
	}

	public void Hide()
	{
		SingletonOneScene<LobbyUI>.Instance().OpenCreditsStore();
	}

	public void OnRewardsScreenShow(bool show)
	{
		if (!show)
		{
			Hide();
		}
	}

	public override void OnBackClick()
	{
		OnProceedClick();
	}
}
