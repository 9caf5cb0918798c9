/*
 * Drives the post-battle victory screen as a small state machine. Init builds the frame, the
 * challenge rows or the PvP rating avatar, and the XP skull bar, and Show reveals them. After the
 * frame's intro animation, the challenge rows slide in and completed challenges animate one at a
 * time: each finish callback pulls the next row from a queue and adds its cash. When the queue is
 * empty the XP bar fills level by level, and in PvP the rating animation follows. Continue clicks,
 * card clicks and Escape step through Challenges, Cards, SpecialCards and Exit, and the fade
 * panel's finish callback leaves the scene.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.QuestEvents;


public class VictoryChallengesScreenUI : MonoBehaviour, CardUI.IListener
{	
	/// <summary>
	/// Screens in the order OnContinueClick steps through them; a step with no cards is skipped
	/// because InitCardsScreen calls OnContinueClick again.
	/// </summary>
	public enum VictoryChallengesScreenState : int
	{
		Challenges = 0,
		Cards,
		SpecialCards,
		Exit
	}
	
	public Frame					frame;
	public GameObject				victoryTopLabel;
	public VictoryChallengeUI 		challengePrefab;
	public Transform				challengesParent;
	public UIScrollView				challengesScrollView;
	public UIGridCentered			xpSkullGrid;
	public GameObject[]				xpSkulls;
	public SmoothValue				xpSkullProgressController;
	public GameObject 				xpSkullEffectPrefab;
	public LevelUpUI				levelUp;
	public UILabel					levelLabel;
	public UIWidget					background;
	public float					backgroundAlpha = 0.6f;
	public float					challengeAppearDelayIncrement = 0.05f;
	
	
	public CardUI					cardPrefab;
	public GameObject				cardsWindow;
	public GameObject				cardContainer;
	public GameObject				boosterContainer;
	public GameObject				cardsScrollViewPrefab;
	private UIGridCentered			cardsGrid;
	public UILabel					cardsNumLabel;
	
	public GameObject 				skullsTutorial;
	public GameObject 				fadePanel;
	public GameObject 				pvpRatingParent;
	
	public GameObject               pvpRatingHolder;
	public PvpRatingAvatar          pvpAvatarPrefab;
	public UILabel					pvpRewardLabel;
	public GameObject				pvpRewardEffectPrefab;
    public GameObject				pvpHitLowLeagueLabel;
	
	public GameObject               screenUiBackPrefab;
	public GameObject               screenUiBackEffectPrefab;
	public Vector3                  screenUiBackEffectOffset;
	
	string	SKULLS_TUTORIAL_ID		= "Skulls";
	string 	CHALLENGES_TUTORIAL_ID 	= "Challenges";
	string  CARDS_TUTORIAL_ID 		= "Cards"; 
	
	private QuestEventManager 		_questEventManager;
	/// <summary>
	/// _startLevel, _startXp and _earnedXp describe the bar that is filling now;
	/// SetupCurrentXpBarPercent uses them up one level at a time.
	/// </summary>
	private int						_startLevel;
	private int						_startXp;
	private int						_earnedXp;
	
	private Queue<VictoryChallengeUI> 	_challenges = new Queue<VictoryChallengeUI>();
	private Frame 					_frameInstance;
	/// <summary>
	/// Index of the last revealed challenge row or card; it is reset to -1 before each reveal
	/// sequence and compared with _autoScrollElementIndex to decide when to start scrolling.
	/// </summary>
	private int						_currentScrollElement;
	/// <summary>
	/// Account cash as it was before Init applied the mission reward; OnContinueClick writes it
	/// back to the account.
	/// </summary>
	private int[]					_accountCash;
	private int						_autoScrollElementIndex = 3;
	/// <summary>
	/// Set when a bar's target equals its start, so no value-change callback will ever reach the
	/// target; OnChallengeAnimationFinished or OnLevelUpAnimEnd then runs the end-of-bar step.
	/// </summary>
	private bool					_needTriggerEndSkullsAnim;

	/// <summary>
	/// Rating before this match, rebuilt in Init as the current rating minus reward.ratingChange.
	/// </summary>
	private int 					_pvpOldRating;
    /// <summary>
    /// Makes OnEndSkullsAnim start the rating animation only once.
    /// </summary>
    private bool 					_pvpRatingAnimStarted;

	private VictoryChallengesScreenState		_state;
	private List<CardData>						_rewardCards;
	private List<CardData>						_randomRewardCards;
	/// <summary>
	/// Card containers that are still hidden; OnCardAnimationFinished reveals one each time a tween
	/// finishes.
	/// </summary>
	private Queue<GameObject> 					_cards = new Queue<GameObject>();
	
	private string GetTutorialMessage(string tutorialId) 
	{
		return "VictoryScreen:" + tutorialId;
	}
	
	/// <summary>
	/// Grows the skull row to ten entries by cloning the first skull into the grid, so an inspector
	/// array with one skull ends with that skull plus nine copies; each clone's scale is saved and
	/// put back after ParentTo.
	/// </summary>
	private void Awake()
	{
		UIUtils.SetActive(challengePrefab.gameObject, false);
		GameObject skullPrefab = xpSkulls[0];
		xpSkulls = new GameObject[10];
		xpSkulls[0] = skullPrefab;
		for (int i = 1; i < xpSkulls.Length; ++i)
		{
			xpSkulls[i] = (GameObject)Instantiate(skullPrefab);
			Vector3 scale = xpSkulls[i].transform.localScale;
			Utils.ParentTo(xpSkulls[i], xpSkullGrid.transform);
			xpSkulls[i].transform.localScale = scale;
		}
		xpSkullGrid.Reposition();
		
		// Ten pooled effects, one per skull, spawned by SetXpSkullVisible.
		SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(xpSkullEffectPrefab, 10);
		if (IsPvp())
		{
			// In PvP the field is replaced by the created instance, so later code works on the
			// scene copy and not the prefab.
			pvpAvatarPrefab = Utils.InstatiateAndParent<PvpRatingAvatar>(pvpAvatarPrefab, pvpRatingHolder.transform);
		}
	}
	
	/// <summary>
	/// Shows the frame again when the screen is re-enabled; before Init there is no frame yet.
	/// </summary>
	private void OnEnable()
	{
		if (_frameInstance == null)
		{
			return;
		}
		UIUtils.SetActive(_frameInstance.gameObject, true);
	}
	
	/// <summary>
	/// Must run before Show and before the frame's animation callbacks arrive. The object is
	/// activated for setup and later returned to its earlier active state. Account cash is copied
	/// before ChargeCash applies the reward, and the state starts at Challenges.
	/// </summary>
	public void Init(QuestEventManager questEventManager, bool isMainMission)
	{
		_questEventManager 			= questEventManager;
		AccountData account			= ServerRequest.account;
		SelroVan.Events.MissionCompletedEvent.Reward reward		= _questEventManager.GetReward();	
		bool isActive				= gameObject.activeSelf;
		UIUtils.SetActive(gameObject, true);
		
		if (screenUiBackPrefab != null && screenUiBackEffectPrefab != null)
		{
			// The backdrop and effect fields are replaced by instances, and the effect takes the
			// backdrop's layer so both render together; while a backdrop exists, the frame's own
			// background is hidden.
			screenUiBackPrefab = Utils.InstatiateAndParentGO(screenUiBackPrefab, null, false);
			screenUiBackEffectPrefab = Utils.InstatiateAndParentGO(screenUiBackEffectPrefab, screenUiBackPrefab.transform);
			screenUiBackEffectPrefab.transform.localPosition = screenUiBackEffectOffset;

			Utils.SetLayerRecursively(screenUiBackEffectPrefab, screenUiBackPrefab.layer);
		}
		
		_frameInstance					= (Frame)Instantiate(frame);
		_frameInstance.AttachToCenter(victoryTopLabel);
		// Frame callbacks are wired by method name: the right button advances the state, and the
		// end of the intro animation starts the challenge sequence.
		_frameInstance.SetRightButtonListener(gameObject, "OnContinueClick");
		_frameInstance.AddOnFinishedListener(this, "OnFrameAnimationFinished");
		_frameInstance.SetBackgroundVisible(screenUiBackPrefab == null);
		_frameInstance.ShowCashPanel();
		_frameInstance.SetShopButtonVisible(false);
		if (ApplicationWrapper.IsSmallScreen)
		{
			_frameInstance.transform.localScale = ApplicationWrapper.SmallScreenScale;
		}
		Utils.ParentTo(_frameInstance.gameObject, transform.parent);
		
		// read challenger info
		if (!IsPvp())
		{
			var challenges = Utils.GrabQuestEventsWithChallenges(questEventManager, account);
			
			_currentScrollElement   = -1;
			Vector3 offset = new Vector3(0, 0, 0);
			foreach (QuestEvent quest in challenges)
			{
				VictoryChallengeUI victoryChallenge = (VictoryChallengeUI)Instantiate(challengePrefab);
				Utils.ParentTo(victoryChallenge.gameObject, challengesParent);
				UIUtils.SetActive(victoryChallenge.gameObject, true);
				victoryChallenge.transform.localPosition = offset;
				float height = UIUtils.GetWidgetWidthHeight(victoryChallenge.gameObject).y;
				// Rows stack downward from the parent's origin with a gap of 1% of the row height,
				// so after a 100-unit row the next one sits at -101.
				offset.y -= height + height * 0.01f;
				victoryChallenge.Init(_questEventManager, quest, isMainMission);
				
				_challenges.Enqueue(victoryChallenge);
			}
		}
		else
		{
			_pvpOldRating  = account.pvpRating;
			if (reward != null)
			{
				// The old rating is the current rating minus this match's change, so 1230 with a
				// +30 change starts the avatar at 1200.
				_pvpOldRating = account.pvpRating - reward.ratingChange;
			}
			int oldLegendaryLadderPlace = account.legendaryLadderPlace;
			// An old ladder place recorded by GameLogic takes precedence when it is positive.
			if (SingletonOneScene<GameLogic>.IsExists() && SingletonOneScene<GameLogic>.Instance().pvpOldLegendaryLadderPlace > 0 )
			{
				oldLegendaryLadderPlace = SingletonOneScene<GameLogic>.Instance().pvpOldLegendaryLadderPlace;
			}
			pvpAvatarPrefab.Setup(account.name, _pvpOldRating, oldLegendaryLadderPlace);
			pvpAvatarPrefab.SetNameVisible(false);
			pvpAvatarPrefab.InitEffects();
			// The avatar and reward label start hidden; OnEndSkullsAnim reveals them after the XP
			// bar finishes.
			pvpAvatarPrefab.gameObject.SetActive(false);
			pvpRewardLabel.gameObject.SetActive(false);
			pvpRewardEffectPrefab = Utils.InstatiateAndParentGO(pvpRewardEffectPrefab, pvpRewardLabel.transform, false);
		}

		// Puts back the inactive state captured before setup, hiding the frame as well.
		if (!isActive)
		{
			UIUtils.SetActive(gameObject, false);
			_frameInstance.gameObject.SetActive(false);
		}
		
		challengesScrollView.ResetPosition();
		// Rows stay hidden until OnFrameAnimationFinished activates their parent.
		challengesParent.gameObject.SetActive(false);
		
		if (!IsPvp())
		{
			float delay = 0;
			foreach (VictoryChallengeUI victoryChallenge in _challenges)
			{	
				// Each tween's end becomes the laid-out position and the row is moved back to the
				// tween start. Delays grow by challengeAppearDelayIncrement, so with 0.05 the rows
				// begin at 0, 0.05 and 0.1 seconds. Only the last row's tween calls
				// OnChallengeAnimationFinished, which starts the completion chain.
				TweenPosition tweenPosition = victoryChallenge.GetComponent<TweenPosition>();
				tweenPosition.SetEndToCurrentValue();
				tweenPosition.ResetToBeginning();
				tweenPosition.delay = delay;
				delay += challengeAppearDelayIncrement;
				if (victoryChallenge == _challenges.Last())
				{
					tweenPosition.AddOnFinished(new EventDelegate(this, "OnChallengeAnimationFinished"));
				}			
			}	
		}

		InitXpBar();
	
		// The snapshot is taken before ChargeCash, and OnContinueClick restores it, so the cash
		// changes made here and in OnChallengeAnimationFinished are undone on the first continue
		// after the skulls tutorial.
		_accountCash = new int[account.cash.Length];
		Array.Copy(account.cash, _accountCash, _accountCash.Length);
		if (reward != null && reward.cash != null)
		{
			account.ChargeCash(reward.cash);
			if (IsPvp())
			{
				pvpRewardLabel.text = Utils.CashToString(reward.cash);
			}
		}
		else
		{
			// An empty label tells OnEndSkullsAnim not to show the reward label.
			pvpRewardLabel.text = string.Empty;
		}

		_frameInstance.UpdateCash(false);
		_state = VictoryChallengesScreenState.Challenges;
	}
	
	/// <summary>
	/// Does nothing until Init has created the frame. When a backdrop instance exists, the main
	/// camera is disabled while the screen is shown, and unit stats are hidden when GameLogic
	/// exists.
	/// </summary>
	public void Show()
	{
		if (_frameInstance == null)
		{
			return;
		}
		UIUtils.SetActive(gameObject, true);
		UIUtils.SetActive(_frameInstance.gameObject, true, true);

		if (screenUiBackPrefab != null)
		{
			screenUiBackPrefab.SetActive(true);
			if (Camera.main != null)
			{
				Camera.main.enabled = false;
			}
		}

		if (SingletonOneScene<GameLogic>.IsExists())
		{
			SingletonOneScene<GameLogic>.Instance().SetUnitsStatsVisible(false);
		}
	}
	
	/// <summary>
	/// A click first dismisses a visible skulls tutorial, and clicks are ignored while that
	/// tutorial is still required. Otherwise the state advances: Challenges loads both card lists
	/// and shows the regular ones, Cards shows the special ones, and any later state turns on the
	/// fade panel to exit.
	/// </summary>
	public void OnContinueClick(GameObject sender)
	{
		if (skullsTutorial != null && skullsTutorial.activeSelf)
		{
			UIUtils.SetActive(skullsTutorial, false);
			
			SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialComplete(GetTutorialMessage(SKULLS_TUTORIAL_ID));
			SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialStart(GetTutorialMessage(CHALLENGES_TUTORIAL_ID));
			
			Utils.SetTutorialComplete(SKULLS_TUTORIAL_ID, true);
			
			return;
		}
		
		if (NeedCompleteTutorial(SKULLS_TUTORIAL_ID))
		{	
			return;
		}		

		// Undoes the cash changes made for display since Init.
		ServerRequest.account.SetCash(_accountCash);
		if (_state == VictoryChallengesScreenState.Challenges)
		{
			// Both lists are cleared before GetRewardCards fills them by ref.
			_rewardCards = null;
			_randomRewardCards = null;
			_questEventManager.GetRewardCards(ref _rewardCards, ref _randomRewardCards);
			
			_state = VictoryChallengesScreenState.Cards;
			// With no cards, InitCardsScreen calls back into this method, so one click can advance
			// several steps: empty regular and special lists go straight from Challenges to Exit.
			InitCardsScreen(_rewardCards, false);
			
			if (!Utils.IsTutorialComplete(CHALLENGES_TUTORIAL_ID))
			{
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialComplete(GetTutorialMessage(CHALLENGES_TUTORIAL_ID));
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialStart(GetTutorialMessage(CARDS_TUTORIAL_ID));
				
				Utils.SetTutorialComplete(CHALLENGES_TUTORIAL_ID, true);
			}
		}
		else if (_state == VictoryChallengesScreenState.Cards)
		{
			_state = VictoryChallengesScreenState.SpecialCards;
			InitCardsScreen(_randomRewardCards, true);
			
			if (!Utils.IsTutorialComplete(CARDS_TUTORIAL_ID))
			{
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialComplete(GetTutorialMessage(CARDS_TUTORIAL_ID));
				
				Utils.SetTutorialComplete(CARDS_TUTORIAL_ID, true);
			}
		}
		else
		{
			_state = VictoryChallengesScreenState.Exit;
			UIUtils.SetActive(fadePanel, true);
			// pvp progress bar doesn't have close effect
			if (pvpAvatarPrefab != null)
			{
				pvpAvatarPrefab.SetEffectsVisible(false);
			}
		}
	}
	
	/// <summary>
	/// Runs when the fade finishes. A tutorial session returns to the connection scene with the
	/// account cleared, or to the lobby in offline builds. Otherwise the game UI exits or restarts,
	/// depending on whether the match was started from the lobby.
	/// </summary>
	public void OnFadeAnimationFinished()
	{
		if (_frameInstance != null)
		{
			_frameInstance.gameObject.SetActive(false);
		}
		
		if (ServerRequest.isTutorial)
		{
			ServerRequest.isTutorial = false;
			
			if (!Constants.IS_OFFLINE_BUILD)
			{
				ConnectionLogic.shouldClearAccount = true;
				ApplicationWrapper.LoadLevel("ConnectionScene");
			}
			else
			{
				SceneLoaderLogic.LoadScene("Lobby");
			}
		}
		else
		{
			if (ServerRequest.isPlayingFromLobby)
			{
				SingletonOneScene<GameLogic>.Instance().gameUi.OnExitClick();
			}
			else
			{
				SingletonOneScene<GameLogic>.Instance().gameUi.OnRestartClick();
			}
		}
	}
	
	public void OnFrameAnimationFinished()
	{
		// PvP has no rows, so the end-of-challenges step runs at once.
		if (!IsPvp())
		{
			challengesParent.gameObject.SetActive(true);
		}
		else
		{
			OnChallengeAppearFinished();
		}
	}
	
	public void OnChallengeAppearFinished()
	{
		OnChallengeAnimationFinished();
	}
	
	/// <summary>
	/// Called by the last row's appear tween and then by each completion animation. Rows are
	/// dequeued until one with isCompleteNow is found, and skipped rows still advance the scroll
	/// index. That row's cash reward is added, the frame cash animates, and its completion
	/// animation calls back here. With the queue empty, this method starts the XP bar, fires a
	/// pending end-of-bar step and may show the skulls tutorial.
	/// </summary>
	public void OnChallengeAnimationFinished()
	{
		if (_challenges.Count == 0)
		{
			xpSkullProgressController.enabled = true;
			if (_needTriggerEndSkullsAnim)
			{
				OnEndSkullsAnim();
				_needTriggerEndSkullsAnim = false;
			}

			if (NeedCompleteTutorial(SKULLS_TUTORIAL_ID))
			{
				UIUtils.SetActive(skullsTutorial, true);
				SingletonCrossScene<AnalyticsHelper>.Instance().OnTutorialStart(GetTutorialMessage(SKULLS_TUTORIAL_ID));
				
				//tutorial should be handled serverside only
				if (!ServerRequest.isOfflinePlay)
				{
					ServerRequest.isTutorial = false;
				}
			}
			return;
		}

		VictoryChallengeUI victoryChallenge = null;
		int startScrollElement = _currentScrollElement;
		
		while (_challenges.Count != 0)
		{
			victoryChallenge = _challenges.Dequeue();
			_currentScrollElement++;
			if (victoryChallenge.isCompleteNow)
			{
				break;
			}
			victoryChallenge = null;
		}
		
		// No completed row was left; the recursive call reaches the empty-queue branch.
		if (victoryChallenge == null && _challenges.Count == 0)
		{
			OnChallengeAnimationFinished();
			return;
		}
		
		int[] cash = _questEventManager.GetCashRewardForQuestEvent(victoryChallenge.questEvent);
		if (cash != null)
		{
			ServerRequest.account.AddCash(cash, AccountUtils.CashOperationType.CompleteMission);
			_frameInstance.UpdateCash(true);
		}
		
		victoryChallenge.StartCompleteAnimation(OnChallengeAnimationFinished);
		
		// Scrolling starts once the row index passes _autoScrollElementIndex and moves one row
		// height per row advanced; if the jump began below the threshold, only the rows past it
		// count. For example, going from 1 to 5 turns a delta of 4 into 5-3 = 2 rows, scrolled
		// over 0.2 seconds.
		int delta = _currentScrollElement - startScrollElement;
		if (_currentScrollElement > _autoScrollElementIndex)
		{
			if (delta > 1 && startScrollElement < _autoScrollElementIndex)
			{
				startScrollElement = _autoScrollElementIndex;
				delta = _currentScrollElement - startScrollElement;
			}
			float height = UIUtils.GetWidgetWidthHeight(victoryChallenge.gameObject).y * delta;
			challengesScrollView.MoveRelative(new Vector3(0, height, 0), 0.1f * delta);
		}
	}
	
	/// <summary>
	/// Reveals the next queued card; that card's tween finish calls back here until the queue is
	/// empty. From index 4 on, the grid's parent scroll view, cloned in InitCardsScreen, moves left
	/// by one card height per card.
	/// </summary>
	public void OnCardAnimationFinished()
	{
		if (_cards.Count == 0)
		{
			return;
		}
		_currentScrollElement++;

		GameObject card = _cards.Dequeue();
		card.gameObject.SetActive(true);

		if (_currentScrollElement > _autoScrollElementIndex)
		{
			UIScrollView scrollView = cardsGrid.transform.parent.gameObject.GetComponent<UIScrollView>();

			if ( scrollView == null )
				return;

			float height = UIUtils.GetWidgetWidthHeight(card.gameObject).y;
			scrollView.MoveRelative(new Vector3(-height, 0, 0), 0.2f);
		}
	}
	
	/// <summary>
	/// Rebuilds the level and XP from before the reward by walking back from the account's current
	/// values. For example, at level 5 with 3 XP and 10 earned, 3-10&lt;0 gives level 4 with 7 left
	/// to undo; start XP becomes level 4's XP-to-next (say 8), and 8-7 leaves 1 XP at level 4. The
	/// first bar is prepared with the controller disabled until the challenges finish.
	/// </summary>
	private void InitXpBar()
	{
		SelroVan.Events.MissionCompletedEvent.Reward reward	= _questEventManager.GetReward();
		if (reward == null)
		{
			return;
		}

		AccountData account			= ServerRequest.account;
		_startLevel					= account.level;
		_startXp					= account.heroExperience;
		_earnedXp					= _questEventManager.GetReward().xp;	
		
		while (_startXp - _earnedXp < 0)
		{
			_startLevel--;
			_earnedXp -= _startXp;
			_startXp = OperationsCalculator.GetHeroXpToNextLevel(_startLevel);
		}
		
		_startXp -= _earnedXp;
		// Reset to the full reward so the bar animates all of it from the rebuilt start.
		_earnedXp		= _questEventManager.GetReward().xp;
		// At max level with no level crossed, the bar starts at the previous level's XP-to-next
		// value with nothing earned, so the target equals the start and only the end-of-bar step
		// is flagged.
		if (account.IsHeroReachedMaxLevel() && _startLevel == account.level)
		{
			_startXp = OperationsCalculator.GetHeroXpToNextLevel(_startLevel - 1);
			_startLevel = account.level;
			_earnedXp = 0;
		}
		
		xpSkullProgressController.Init(OnXpBarValueChange);
		xpSkullProgressController.Reset();
		SetupCurrentXpBarPercent(true);
	}
	
	/// <summary>
	/// Prepares one level's bar: one skull per XP point needed for _startLevel, animated from
	/// _startXp to min(_startXp + _earnedXp, bar length). It then charges the XP needed to finish
	/// this level against _earnedXp and moves to the next level at 0 XP, so a negative _earnedXp on
	/// the next call means the final bar is done. For example, with start 1, earned 10 and a bar of
	/// 8, the target clamps to 8, earned becomes 3, and the next level starts at 0 with target 3.
	/// </summary>
	private void SetupCurrentXpBarPercent(bool disable = false)
	{
		if (_earnedXp < 0)
		{
			OnEndSkullsAnim();
			return;
		}
		
		int _startBarXp = OperationsCalculator.GetHeroXpToNextLevel(_startLevel);
		for (int i = 0; i < xpSkulls.Length; ++i)
		{
			xpSkulls[i].SetActive(i < _startBarXp);
			SetXpSkullVisible(xpSkulls[i], false);
		}
		xpSkullGrid.Reposition();

		xpSkullProgressController.Reset();
		xpSkullProgressController.SetStartValue(_startXp);
		int target = _startXp + _earnedXp;
		target = Mathf.Clamp(target, 0, _startBarXp);
		if (target != _startXp)
		{
			xpSkullProgressController.SetTargetValue(target);
		}
		else
		{
			// With nothing to animate, the value callback never reaches the target; the callers
			// that check this flag run the end-of-bar step.
			_needTriggerEndSkullsAnim = true;
		}
		
		// Shows the level being filled, before _startLevel is advanced below.
		levelLabel.text = LocalizationUtils.LocalizeText("label_victory_level", _startLevel);

		_earnedXp -= _startBarXp - _startXp;
		_startXp = 0;
		_startLevel += 1;
		xpSkullProgressController.enabled = !disable;
	}
	
	/// <summary>
	/// Lights the skulls below the current value. When a nonzero target is reached, a level-up is
	/// shown if that bar completed a level (_earnedXp not negative), and the next bar is prepared
	/// with the controller disabled; OnLevelUpAnimEnd re-enables it.
	/// </summary>
	private void OnXpBarValueChange(float value)
	{
		for (int i = 0; i < xpSkulls.Length; ++i)
		{
			SetXpSkullVisible(xpSkulls[i], i < value);
		}

		if ((int)value == (int)xpSkullProgressController.GetTargetValue() && (int)xpSkullProgressController.GetTargetValue() != 0)
		{
			if (_earnedXp >= 0)
			{
				levelUp.Show(_startLevel, OnLevelUpAnimEnd);
			}
			SetupCurrentXpBarPercent(true);
		}
	}
	
	/// <summary>
	/// Replaces any previous card scroll view with a fresh clone of the template and fills its grid
	/// with one container per card. It then hides them all and reveals the first, leaving the rest
	/// to OnCardAnimationFinished. A null or empty list skips straight to the next state.
	/// </summary>
	private void InitCardsScreen(List<CardData> cards, bool isSpecial)
	{
		if (cards == null || cards.Count == 0)
		{
			OnContinueClick(null);
			return;
		}
		
		challengesParent.gameObject.SetActive(false);

		cardsWindow.SetActive(true);
		
		if (cardsGrid != null)
		{
			Destroy(cardsGrid.transform.parent.gameObject);
			cardsGrid = null;
			_cards.Clear();
		}
		
		Transform scrollView = ((GameObject)Instantiate(cardsScrollViewPrefab)).transform;
		Utils.ParentTo(scrollView.gameObject, cardsScrollViewPrefab.transform.parent);
		scrollView.gameObject.SetActive(true);

		cardsGrid	= scrollView.GetChild(0).GetComponent<UIGridCentered>();

		int depth = background.depth;

		float boosterCardAppearTime = 0.5f;

		foreach (CardData cardData in cards)
		{
			// Special rewards use the booster container; successive BoosterCardUI entries appear
			// at 0.5, 1.0 and 1.5 seconds and so on.
			GameObject cardContainerObject = (GameObject)Instantiate(isSpecial ? boosterContainer : cardContainer);
			cardContainerObject.SetActive(true);

			CardUI newCard = (CardUI)Instantiate(cardPrefab);
			Utils.ParentTo(newCard.gameObject, cardContainerObject.transform);
			Utils.ParentTo(cardContainerObject, cardsGrid.gameObject.transform);


			// Lets drags on a card scroll the view; card clicks come back through OnCardClick.
			newCard.gameObject.AddComponent<UIDragScrollView>();
                        
			// show info
			newCard.SetCard(cardData);
			newCard.listener = this;

			BoosterCardUI boosterUI				= cardContainerObject.GetComponent<BoosterCardUI>();
			if (boosterUI != null)
			{
				boosterUI.Init();
				boosterUI.Show(boosterCardAppearTime);
				boosterCardAppearTime += 0.5f;
			}
			
			UIUtils.SetFixedFontScaleRecursively(newCard.gameObject, 1f);
			// Depth rises from the background's depth with every card, so later cards draw above
			// earlier ones.
			UIUtils.IncreaseWidgetDepth(newCard.gameObject, ++depth);
			_cards.Enqueue(cardContainerObject);
		}
		
		cardsGrid.RepositionForce();
		
		cardsNumLabel.text = LocalizationUtils.LocalizeText("label_victory_receive_cards", cards.Count);
		
		foreach (GameObject cardEffect in _cards)
		{
			TweenPosition tweenPosition = cardEffect.GetComponent<TweenPosition>();
			// The end position is the grid slot set by RepositionForce, which therefore has to run
			// first.
			tweenPosition.SetEndToCurrentValue();
			tweenPosition.AddOnFinished(new EventDelegate(this, "OnCardAnimationFinished"));
			cardEffect.SetActive(false);
		}
		
		_currentScrollElement = -1;
		OnCardAnimationFinished();
	}
	
	public void OnCardClick(CardUI cardUI)
	{
		OnContinueClick(cardUI.gameObject);
	}

	/// <summary>
	/// Destroys every child of t and detaches them at once, because Destroy only takes effect at
	/// the end of the frame.
	/// </summary>
	private void KillCardsGrid(Transform t)
	{
		for (int i = 0; i < t.childCount; ++i)
		{
			Transform child = t.GetChild(i);
			Destroy(child.gameObject);
		}
		t.DetachChildren();
	}
	
	/// <summary>
	/// Acts only when the Skull child's state actually changes, so repeated calls with the same
	/// value neither replay tweens nor spawn extra effects; a skull being shown gets a pooled
	/// effect parented to it.
	/// </summary>
	private void SetXpSkullVisible(GameObject skull, bool visible)
	{
		if (skull == null)
		{
			return;
		}
		Transform skullImage = skull.transform.FindChild("Skull");
		if (skullImage != null && skullImage.gameObject.activeSelf != visible)
		{
			UIUtils.SetActive(skullImage.gameObject, visible);
			if (visible)
			{
				UIUtils.PlayTweens(skullImage.gameObject, true, true);
				GameObject effect = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(xpSkullEffectPrefab);
				Utils.ParentTo(effect, skull.transform);
			}
		}
	}
	
	/// <summary>
	/// Resumes the bar after a level-up popup and runs any pending end-of-bar step.
	/// </summary>
	private void OnLevelUpAnimEnd()
	{
		xpSkullProgressController.enabled = true;
		if (_needTriggerEndSkullsAnim)
		{
			OnEndSkullsAnim();
			_needTriggerEndSkullsAnim = false;
		}
	}

	/// <summary>
	/// Runs once per screen and only in PvP. It shows the rating panel, shows the low-league label
	/// when the rating did not change and is in the low group, and animates the avatar to the
	/// current rating and ladder place; the reward label appears afterward if it has text.
	/// </summary>
	private void OnEndSkullsAnim()
	{
		if ( IsPvp() && !_pvpRatingAnimStarted) 
		{
			pvpRatingParent.gameObject.SetActive(true);
			if (pvpHitLowLeagueLabel != null && ServerRequest.account.pvpRating == _pvpOldRating
				&& SelroVan.GameData.AccountData.IsLowPvpGroup(ServerRequest.account.pvpRating))
			{
				UIUtils.SetActive(pvpHitLowLeagueLabel, true);
			}
			UIUtils.SetActive(pvpAvatarPrefab.gameObject, true);
			pvpAvatarPrefab.SetRatingWithAnimation(ServerRequest.account.pvpRating,
			                                       ServerRequest.account.legendaryLadderPlace, () =>
		    {
                if (!string.IsNullOrEmpty(pvpRewardLabel.text))
                {
                    UIUtils.SetActive(pvpRewardLabel.gameObject, true);
                    UIUtils.PlayTweens(pvpRewardLabel.gameObject, true, true);
                    pvpRewardEffectPrefab.SetActive(true);
                }
			});
			_pvpRatingAnimStarted = true;
		}
	}
	
	/// <summary>
	/// Tutorial gating applies only during a tutorial session.
	/// </summary>
	private bool NeedCompleteTutorial(string tutorialId)
	{
		return ServerRequest.isTutorial && !Utils.IsTutorialComplete(tutorialId);
	}
	
	private bool IsPvp()
	{
		return ServerRequest.isPvp;	
	}
	
	public void Update()
	{
		// Escape works like the continue button.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			OnContinueClick(gameObject);
		}
	}
}
