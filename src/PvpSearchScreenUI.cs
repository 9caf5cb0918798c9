/*
 * Matchmaking screen. On activation it sets the game-ready listener, shows the player's avatar and
 * the searching effect, then after one second sends StartGame through a single-slot timer run by
 * Update. Once the server answers, the search counts as started: a back click sends an abort and
 * blocks more aborts until the reply, and a confirmed abort leaves the screen. When a game is
 * ready it shows the opponent, blocks aborting, stores the search time and loads the PvP scene
 * after a delay. Setup has to supply the mates before the timer fires, because StartSearching
 * calls ToArray on them.
 */
using System;
using UnityEngine;
using SelroVan.Events;
using SelroVan.GameData;
using System.Collections;
using SelroVan.Operations;
using System.Collections.Generic;

public class PvpSearchScreenUI : SwitchableScreen
{
	private const float START_SEARCHING_DELAY = 1f;
	private const float AFTER_SEARCH_END_DELAY = 3f;

	public PvpRatingAvatar playerAvatar;
	public PvpRatingAvatar enemyAvatar;

	public GameObject searchingEffect;
	public GameObject searchingSuccessEffect;

	private AccountData _account;
	private List<AccountData.PlayerUnits> _selectedMates;
	private AccountData.ArmorType _selectedArmor;
	private bool _startSearching;

	private bool _canAbortMatchmaking = true;
	
	/// <summary>
	/// Counts down the one pending action each frame and runs it once when the timer reaches zero.
	/// </summary>
	void Update()
	{
		if(_action != null)
		{
			_timer -= Time.deltaTime;
			if(_timer <= 0f)
			{
				_action();
				_action = null;
				_timer = 0f;
			}
		}
	}

	protected override void Prepare()
	{
		_account = SingletonOneScene<LobbyLogic>.Instance().GetUserAccount();
		windowFrame.SetShopButtonVisible(false);
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
	}

	public void Setup(List<AccountData.PlayerUnits> selectedMates, AccountData.ArmorType selectedArmor)
	{
		_selectedMates = selectedMates;
		_selectedArmor = selectedArmor;
	}

	protected override void OnActivated()
	{
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(OnGameReadyEvent);

		_startSearching = false;

		playerAvatar.Setup(_account);

		UIUtils.SetActive(enemyAvatar.gameObject, false);
		
		searchingEffect.gameObject.SetActive(true);
		
		CallWithDelay(StartSearching, START_SEARCHING_DELAY);
	}

	protected override void OnDeactivated()
	{
		SingletonOneScene<LobbyLogic>.Instance().SetGameReadyListener(null);

		_selectedMates = null;
		_action = null;
		_timer = 0f;
	}

	/// <summary>
	/// Before the server confirms the search has started, back does nothing and the screen stays.
	/// </summary>
	public override void OnBackClick()
	{
		if(!_canAbortMatchmaking)
			return;

		if(_startSearching)
		{
			_startSearching = false;
			_canAbortMatchmaking = false;
			ServerRequest.AbortMatchMaking(false, OnAbortMatchMakingResponse);
		}
	}

	/// <summary>
	/// If the server says the abort failed, the screen stays and aborting stays blocked.
	/// </summary>
	private void OnAbortMatchMakingResponse(AbstractResponse response)
	{
		if(((AbortMatchMakingResponse)response).isAborted)
		{
			Log.Debug("Match searching aborted :(");
			base.OnBackClick();
		}
	}

	private void OnStartGameResponse(AbstractResponse response)
	{
		_canAbortMatchmaking = true;
		_startSearching = true;
	}

	private long _searchStartTimeInMs;

	private void OnGameReadyEvent(GameReadyEvent e)
	{
		Log.Debug("OnGameReadyEvent");
		// Once an opponent is found, the search can no longer be aborted from this screen.
		_canAbortMatchmaking = false;
		enemyAvatar.Setup(e.opponentData);

		UIUtils.SetActive(enemyAvatar.gameObject, true);
		
		searchingEffect.gameObject.SetActive(false);
		searchingSuccessEffect.gameObject.SetActive(true);

		StartCoroutine(LoadScene());

		long searchTimeInMs = GameUtils.CurrentTime() - _searchStartTimeInMs;
		// Seconds come from integer division and are cut down: 12750 ms is stored as 12.
		AnalyticsHelper.StorePvPSearchTime((int)(searchTimeInMs / 1000));
	}


	private void StartSearching()
	{
		Log.Debug("StartSearching...");
		ServerRequest.StartGame(-1, _selectedMates.ToArray(), _selectedArmor, true, OnStartGameResponse);

		AnalyticsHelper.OnPvPMathcmakingStart();
		
		_searchStartTimeInMs = GameUtils.CurrentTime();
	}

	/// <summary>
	/// Loads only when mission data is there: waits three seconds, hides the window frame, waits
	/// one more second, then loads the mission's scene.
	/// </summary>
	IEnumerator LoadScene()
	{
		Log.Debug("Run Load Scene missionData: " + (ServerRequest.missionData != null));
		if(ServerRequest.missionData != null)
		{
			Log.Debug("LoadScene...");
			
			yield return new WaitForSeconds(AFTER_SEARCH_END_DELAY);
			
			if(windowFrame != null)
			{
				UIUtils.SetActive(windowFrame.gameObject, false);
			}
			
			yield return new WaitForSeconds(1f);
			
			SceneLoaderLogic.LoadPvpScene(ServerRequest.missionData.sceneName);
		}
	}

	private System.Action _action;
	private float _timer;
	/// <summary>
	/// A second call while an action is pending is logged and ignored, not queued.
	/// </summary>
	private void CallWithDelay(System.Action action, float time)
	{
		if(_action != null)
		{
			Log.Debug("Already has function on timer");
			return;
		}

		_action = action;
		_timer = time;
	}

	/// <summary>
	/// Works only once the search has started; asks for an abort with the flag set, ignores the
	/// reply and hides the given object.
	/// </summary>
	private void OnPlayWithBot(GameObject obj)
	{
		if(!_startSearching)
			return;
		
		ServerRequest.AbortMatchMaking(true, (AbstractResponse response) => { });

		if(obj != null)
		{
			obj.gameObject.SetActive(false);
		}
	}
}
