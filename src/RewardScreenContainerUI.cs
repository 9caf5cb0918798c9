/*
 * Screen around the RewardsScreenUI singleton. Setup stores the reward and a close callback;
 * activation subscribes and shows the reward once, then clears it so a later activation does not
 * show it again. Back first closes the inner panel, and once it reports being hidden this screen
 * goes back. Deactivation unsubscribes and runs the callback once.
 */
using UnityEngine;
using SelroVan.GameData;

public class RewardScreenContainerUI : SwitchableScreen, RewardsScreenUI.IListener
{
	private GameUtils.CashAndCardsReward _reward;
	private System.Action _onCloseCallback;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
		windowFrame.SetShopButtonVisible(false);
		windowFrame.SetHexBorderVisible(true);
	}
	
	protected override void OnActivated()
	{
		if(_reward != null)
		{
			SingletonOneScene<RewardsScreenUI>.Instance().Subscribe(this);
			SingletonOneScene<RewardsScreenUI>.Instance().Show(_reward);
		}
		
		_reward = null;
	}

	protected override void OnDeactivated()
	{
		SingletonOneScene<RewardsScreenUI>.Instance().Unsubscribe(this);

		if(_onCloseCallback != null)
		{
			_onCloseCallback();
			_onCloseCallback = null;
		}
	}

	public void Setup(GameUtils.CashAndCardsReward reward, System.Action onCloseCallback)
	{
		_reward = reward;
		_onCloseCallback = onCloseCallback;
	}

	/// <summary>
	/// While the rewards panel is active, back only closes it; OnRewardsScreenShow(false) then
	/// leaves the screen.
	/// </summary>
	public override void OnBackClick()
	{
		if(SingletonOneScene<RewardsScreenUI>.Instance().isActiveAndEnabled)
		{
			SingletonOneScene<RewardsScreenUI>.Instance().Close();
			return;
		}

		base.OnBackClick();
	}

	//--------------------------------------------------------------
	//							IListener
	//--------------------------------------------------------------
	public void OnRewardsScreenShow(bool show)
	{
		if(!show)
		{
			base.OnBackClick();
		}
	}
}
