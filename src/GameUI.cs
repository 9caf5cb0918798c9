/*
 * Runs the in-battle interface: the current unit's hand of up to six cards, its equipment slots,
 * the enlarged card with its action buttons, target icons, the PvP turn timer, game speed, queued
 * game and reward messages, and the end-of-level dialogs. Player clicks pass through a small state
 * machine (card selection, equip, reload, drop cards) into the scene's GameLogic, which calls back
 * into LogicEnded, CardsAdded, SetTargets and the timer methods. Input is locked by disabling the
 * UI camera while card or ghost-card tweens run, and Update unlocks it once they finish. Hardware
 * back-button handlers are subscribed and unsubscribed in pairs so that each open state can be
 * cancelled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Scene component that also listens to the level's quest manager, which calls QuestChanged. Awake
/// builds the card widgets and popups, and Start wires in the quest manager, so other components
/// should not call in before both have run.
/// </summary>
public class GameUI : MonoBehaviour, SelroVan.QuestEvents.QuestEventManager.IQuestListener
{
	/// <summary>
	/// Static start time that a caller can set before StartTimer runs. StartTimer uses it once in
	/// place of the current time and then sets it back to zero.
	/// </summary>
	public static long timerStartTime;
	public MessageBox messageBox;
	public ProgressDialogUI progressDialog;
	public PopupMessageUI popupMessage;
	public PopupRewardMessageUI popupRewardMessage;
	public GameObject unitControls;
	public GameObject bigCardContainer;
	private CardUI _bigCardWithActions;
	public GameObject bigCardGhost;
	public GameObject bigCardMask;
	public GameObject currentUseCardContainer;
	public UILabel currentUseCardType;
	public GameObject currentUseCardPanel;
	public GameObject currentUseCardCancel;
	private CardUI _currentUseCard;
	public Transform cardsPanel;
	public Transform cardsComingFromPosition;
	public GameObject moveButton;
	public GameObject useButton;
	public GameObject equipButton;
	public GameObject reloadButton;
	public GameObject cancelButton;
	public GameObject uniqueMateLabel;
	public GameObject endTurn;
	public GameObject dropCardsButton;
	public GameObject dropCardsConfirmDialog;
	public GameObject dropCardsHintDialog;
	public GameObject endTurnConfirmDialog;
	public GameObject equipConfirmDialog;
	public GameObject reloadHintDialog;
	public GameObject equipHintDialog;
	public GameObject menuDialog;
	public GameObject waitingOpponentAndTimerDialog;
	public Transform popupsRoot;
	public UILabel waitingOpponentAndTimerLabel;
	public EquipSlotUI[] equipSlots;
	public TargetSelectionUI[] targetsIcons;
	public CardUI cardPrefab;
	public SmallCardContainer smallCardContainerPrefab;
	public GameObject defeatDialog;
	public GameObject useReviveRuneDialog;
	public PopupFxUI popupDefeatFx;
	public GameObject reviveButton;
	public GameObject restartButton;
	public GameObject abandonButton;
	public GameObject rewardButton;
	public GameObject victoryDialog;
	public PopupFxUI popupVictoryFx;
	public UISprite actionsLeft;
	public UISprite actionsTotal;
	public UILabel actionsLeftLabel;
	public GameObject endTurnButton;
	public GameObject endTurnNormal;
	public GameObject endTurnHighlight;
	public UILabel mainQuestLabel;
	public GameMessagesManager gameMessage;
	public RageBarUI rageBar;
	public PopupFxUI popupRageFx;
	public PopupFxUI popupOverwatchFx;
	public PopupFxUI popupYourTurnFx;
	public PopupFxUI popupEnemyTurnFx;
	public VictoryChallengesScreenUI victoryChallengeScreen;
	public UsedCardsUI usedCardsUI;
	public UsedCardsUI enemyUsedCardsUI;
	public GameObject gameSpeedButton;
	private GameButtonUI gameSpeedButtonGlow;
	public GameSpeed gameSpeedController;
	public MissionObjectivesUI missinObjectives;
	public GameObject settingsMenu;
	public GameObject smallMoveHint;
	public GameObject timerPanel;
	public UILabel timerLabel;
	public UILabel pvpPlayerName;
	public UILabel pvpPlayerEnemyName;
	public UILabel gameSpeedLabel;
	public GameObject skullsPanel;
	public UILabel skullsCounter;
	/// <summary>
	/// Index of the hand card now selected, or -1. When it is -1, SetBigCardVisible and
	/// SetCurrentUseCardVisible take the card from the equipment slot in _equipmentSlotIndex.
	/// </summary>
	private int _cardIndex = -1;
	/// <summary>
	/// Equipment slot now selected, or -1. It only matters while _cardIndex is -1.
	/// </summary>
	private int _equipmentSlotIndex = -1;
	/// <summary>
	/// Time the PvP turn countdown counts from. StartTimer and UnitRecievedActionPoints move it
	/// forward or back to lengthen or shorten the remaining time.
	/// </summary>
	private long _timerStart;
	private bool _isAfk;
	private bool _isTimerTweenActivated;
	private bool _needEnableTimer;
	private SelroVan.QuestEvents.QuestEventManager _questManager;
	private UICamera _uiCamera;
	/// <summary>
	/// Six fixed card widgets. Slot i shows the i-th card in the hand, and empty slots are hidden.
	/// </summary>
	private SmallCardContainer[] _cards;
	private Unit _unit;
	private bool _isEquipState;
	private bool _isReloadEquip;
	private bool _isDropCardsState;
	/// <summary>
	/// Hand indices picked while in drop-cards mode. Confirmation appears at exactly two.
	/// </summary>
	private List<int> _selectedCards;
	private UnitSelectLogic _targetsCallback;
	private bool _gameEnded;
	private bool _isVictory;
	/// <summary>
	/// FIFO of game events waiting to be shown one at a time by ShowGameMessages.
	/// </summary>
	private List<SelroVan.GameEvents.GameEvent> _gameMessages;
	private bool _isFirstGameMessage = true;
	/// <summary>
	/// Set whenever card widgets start a move animation. Update clears it and unlocks input once
	/// every widget reports its animation ended.
	/// </summary>
	private bool _waitEndCardsAnim;
	/// <summary>
	/// Set when the ghost card starts flying to the current-use panel. Update reveals the panel and
	/// unlocks input when the ghost's tweens stop.
	/// </summary>
	private bool _isWaitingGhostCard;
	private bool _pvpStartTimerWasActivated;
	private int _lastMissionId = -1;
	private bool _wantsToSkipGame;
	/// <summary>
	/// Team whose turn popup was shown last, so the same team's popup is not repeated. It starts at
	/// -1 so the first turn always shows.
	/// </summary>
	private int _lastTeamPopupFx = -1;
	/// <summary>
	/// Speed the player last chose with ChangeSpeed. SetControlsVisible uses it to speed up again
	/// after the controls hide.
	/// </summary>
	private GameSpeed.GameSpeedState _userDefinedGameSpeed;

	/// <summary>
	/// Reward ids waiting to be shown. Update dequeues one each time the reward popup is hidden.
	/// </summary>
	private Queue<int> popupRewardMessagesQueue = new Queue<int>();

	public float victoryScreenShowDuration = 2;

	/// <summary>
	/// Builds the runtime widgets once: the big action card, six hand-card containers each holding
	/// a card, and the current-use card. It then instantiates the popup prefabs under popupsRoot
	/// and registers the message box and progress dialog as their global instances.
	/// </summary>
	public void Awake()
	{
		_wantsToSkipGame = false;

		_uiCamera = (UICamera)FindObjectOfType(typeof(UICamera));
		// The inspector prefab is cloned and parented under bigCardContainer, reset to the
		// container's origin at unit scale.
		_bigCardWithActions = (CardUI)Instantiate(cardPrefab);
		_bigCardWithActions.transform.parent = bigCardContainer.transform;
		_bigCardWithActions.transform.localPosition = Vector3.zero;
		_bigCardWithActions.transform.localScale = Vector3.one;
		_bigCardWithActions.SetCanRotate(true);

		// Containers are spaced 280 units apart starting at 140, so their x positions are 140,
		// 420, 700, 980, 1260 and 1540. CardRemoved and CardsRemoved animate cards between these
		// stored positions.
		_cards = new SmallCardContainer[6];
		for (int i = 0; i < 6; ++i)
		{
			_cards[i] = (SmallCardContainer)Instantiate(smallCardContainerPrefab);
			_cards[i].gameUI = this;
			Transform cardTransform = _cards[i].transform;
			cardTransform.parent = cardsPanel;
			cardTransform.localScale = Vector3.one;
			cardTransform.localPosition = new Vector3(140f + 280f * i, 0f, 0f);

			_cards[i].card = (CardUI)Instantiate(cardPrefab);
			Transform childCardTransform = _cards[i].card.transform;
			childCardTransform.parent = _cards[i].cardHolder;
			childCardTransform.localPosition = Vector2.zero;
			childCardTransform.localScale = Vector3.one;
			_cards[i].card.SetUseBigHeader(true);
			_cards[i].card.SetRageFireVisible(false);
			_cards[i].card.DisableDescriptionHints(true);
		}

		_selectedCards = new List<int>();

		_currentUseCard = (CardUI)Instantiate(cardPrefab);
		Utils.ParentTo(_currentUseCard.gameObject, currentUseCardContainer.transform);

		_gameMessages = new List<SelroVan.GameEvents.GameEvent>();

		// The victory dialog's own OK and Restart buttons are always hidden, and leaving after a
		// win goes through other controls.
		victoryDialog.transform.FindChild("OkButton").gameObject.SetActive(false);
		victoryDialog.transform.FindChild("RestartButton").gameObject.SetActive(false);

		// The menu's lobby button is enabled only when the game was entered from the lobby. If the
		// button has no GameButtonUI, the whole object is hidden instead.
		GameObject lobbyButton = menuDialog.transform.FindChild("ButtonLobby").gameObject;
		GameButtonUI lobbyButtonUI = lobbyButton.GetComponent<GameButtonUI>();
		bool enableLobbyButton = true;
		if (lobbyButtonUI != null)
		{
			lobbyButtonUI.SetEnabled(ServerRequest.isPlayingFromLobby && enableLobbyButton);
		}
		else
		{
			lobbyButton.SetActive(ServerRequest.isPlayingFromLobby);
		}
		// Restart is disabled in PvP. Start also disables it for PvE arenas, because the quest
		// manager is only known there.
		if (IsPvp() || !enableLobbyButton)
			DisableRestartButton();

		// Each popup field switches from the prefab to its scene instance, so later code always
		// talks to the instance.
		messageBox = Utils.InstatiateAndParent(messageBox, popupsRoot, false);
		MessageBox.SetInstance(messageBox);
		progressDialog = Utils.InstatiateAndParent(progressDialog, popupsRoot, false);
		ProgressDialogUI.SetInstance(progressDialog);
		popupMessage = Utils.InstatiateAndParent(popupMessage, popupsRoot, false);
		popupRewardMessage = Utils.InstatiateAndParent(popupRewardMessage, popupsRoot, false);
		// The rage, overwatch and turn FX popups are optional. Their Show methods check for null
		// and fall back to calling the callback directly or doing nothing.
		if (popupRageFx != null)
		{
			popupRageFx = Utils.InstatiateAndParent(popupRageFx, popupsRoot, false);
		}
		if (popupOverwatchFx != null)
		{
			popupOverwatchFx = Utils.InstatiateAndParent(popupOverwatchFx, popupsRoot, false);
		}
		if (popupYourTurnFx != null)
		{
			popupYourTurnFx = Utils.InstatiateAndParent(popupYourTurnFx, popupsRoot, false);
		}
		if (popupEnemyTurnFx != null)
		{
			popupEnemyTurnFx = Utils.InstatiateAndParent(popupEnemyTurnFx, popupsRoot, false);
		}
		// Victory and defeat FX are parented inside their dialogs, so they appear and disappear
		// with them.
		popupVictoryFx = Utils.InstatiateAndParent(popupVictoryFx, victoryDialog.transform, true);
		popupDefeatFx = Utils.InstatiateAndParent(popupDefeatFx, defeatDialog.transform, true);
	}

	/// <summary>
	/// Resets the cross-scene hardware button controller when this UI is destroyed.
	/// </summary>
	void OnDestroy()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Reset();
	}

	/// <summary>
	/// Second-phase setup that needs the level: it hooks up the quest manager, fills the objective
	/// text, sets the menu buttons for the game mode (PvP, PvE arena or normal mission) and resets
	/// game speed.
	/// </summary>
	public void Start()
	{
		_questManager = SingletonOneScene<GameLogic>.Instance().GetLevel().questEventManager;
		// The quest manager must be assigned before QuestChanged, IsPveArena or IsSkullsArena are
		// used. Each of those returns early or false while it is null.
		_questManager.SetListener(this);

		if (skullsPanel != null)
		{
			UIUtils.SetActive(skullsPanel, IsSkullsArena(), false);
		}

		QuestChanged();
		if (IsPveArena()) DisableRestartButton();

		// Records the current-use card's position as the ghost tween's target in the ghost's local
		// space, then puts the ghost back at its local origin, so playing the tween flies it
		// toward the current-use card.
		TweenPosition ghostTween = bigCardGhost.GetComponent<TweenPosition>();
		if (ghostTween != null)
		{
			bigCardGhost.transform.position = _currentUseCard.transform.position;
			ghostTween.to = bigCardGhost.transform.localPosition;
			bigCardGhost.transform.localPosition = Vector3.zero;
		}

		currentUseCardPanel.SetActive(false);

		// Player names are filled only when both the account and the opponent data exist.
		// Otherwise the labels keep their prefab text.
		if (IsPvp())
		{
			if (ServerRequest.account != null && ServerRequest.opponentData != null)
			{
				pvpPlayerName.text = ServerRequest.account.name;
				pvpPlayerEnemyName.text = ServerRequest.opponentData.name;
			}
		}

		// Abandon appears only for normal missions started from the lobby. Restart appears for
		// anything that is neither PvP nor a PvE arena, and the reward button only in PvE arenas.
		abandonButton.SetActive(ServerRequest.isPlayingFromLobby && !IsPvp() && !IsPveArena());
		restartButton.SetActive(!IsPvp() && !IsPveArena());
		if ((bool)rewardButton)
		{
			rewardButton.SetActive(IsPveArena());
		}

		UIUtils.SetActive(pvpPlayerName.gameObject, IsPvp(), true);
		UIUtils.SetActive(pvpPlayerEnemyName.gameObject, IsPvp(), true);

		SingletonCrossScene<HardwareButtonController>.Instance().Reset();

		gameMessage.Init(_questManager);

		// The speed controller is optional here, but SetControlsVisible, ChangeSpeed and
		// ResetSpeed use it without a check.
		if (gameSpeedController != null)
		{
			gameSpeedController.ResetSpeed();
		}
	}

	private void DisableRestartButton()
	{
		GameObject restartButton = menuDialog.transform.FindChild("ButtonRestart").gameObject;
		GameButtonUI restartButtonUI = restartButton.GetComponent<GameButtonUI>();
		if (restartButtonUI != null)
		{
			restartButtonUI.SetEnabled(false);
		}
	}

	/// <summary>
	/// Per-frame work: unlock input after card animations or the ghost card finish, run the PvP
	/// countdown, and show the next queued reward popup.
	/// </summary>
	public void Update()
	{
		// The camera check means only this file's lock is released here. If input was never
		// locked, the flag just stays set until it is.
		if (_waitEndCardsAnim && !_uiCamera.enabled && IsCardAnimationEnd())
		{
			SetLockInput(false);
			_waitEndCardsAnim = false;
		}

		// Once the ghost has arrived, the real current-use panel takes its place and its text is
		// refreshed.
		if (_isWaitingGhostCard && !UIUtils.IsTweensPlay(bigCardGhost))
		{
			_isWaitingGhostCard = false;
			SetLockInput(false);
			UIUtils.SetActive(currentUseCardPanel, true, false);
			_currentUseCard.UpdateText();
		}

		// The countdown runs only while timerPanel is active. StartTimer and StopTimer turn it on
		// and off.
		if (timerPanel.activeSelf)
		{
			// The remaining time is clamped at zero for display. For example, with a turn time of
			// 30000 and 31000 elapsed, the label shows zero.
			long elapsed = GameUtils.CurrentTime() - _timerStart;
			long remain = GameParameters.pvpTurnTime - elapsed;
			if (remain < 0)
				remain = 0;

			// Each frame that 1000 or less remains, an AbortLogic coroutine is started to stop
			// whatever logic the unit is running.
			if (!IsUnitAbleToRotate())
			{
				StartCoroutine(AbortLogic());
			}

			timerLabel.text = UIUtils.CreateTimeLabel(remain);

			// The warning tween starts when less than a third of the turn remains. For example,
			// with a turn time of 30000, it starts below 10000. It resets only when the remaining
			// time climbs back above that, for example after UnitRecievedActionPoints pushes
			// _timerStart later.
			int warningTime = GameParameters.pvpTurnTime / 3;

			if (!_isTimerTweenActivated && remain < warningTime)
			{
				_isTimerTweenActivated = true;
				UIUtils.PlayTweens(timerLabel.gameObject, true, false, false);
			}

			if (_isTimerTweenActivated && remain > warningTime)
			{
				_isTimerTweenActivated = false;
				UIUtils.ResetTweens(timerLabel.gameObject);
			}
		}

		// Runs every frame, so a queued reward appears on the first frame the previous one is
		// hidden.
		UpdateRewardPopupMessage();
	}

	/// <summary>
	/// True while more than 1000 of the turn time remains, using the same formula as the countdown
	/// in Update.
	/// </summary>
	public bool IsUnitAbleToRotate()
	{
		var elapsed = GameUtils.CurrentTime() - _timerStart;
		var remain = GameParameters.pvpTurnTime - elapsed;
		return remain > 1000;
	}

	/// <summary>
	/// Like IsUnitAbleToRotate, but it needs more than 3000 remaining, so moving is cut off before
	/// rotating.
	/// </summary>
	public bool IsUnitAbleToMove()
	{
		var elapsed = GameUtils.CurrentTime() - _timerStart;
		var remain = GameParameters.pvpTurnTime - elapsed;
		return remain > 3000;
	}

	/// <summary>
	/// Input lock works by turning off the UI camera, which blocks all NGUI clicks. Without a
	/// camera, this does nothing.
	/// </summary>
	public void SetLockInput(bool lockInput)
	{
		if (_uiCamera == null)
		{
			return;
		}
		_uiCamera.enabled = !lockInput;
	}

	/// <summary>
	/// Makes the unit the one whose hand and equipment all later UI calls read. A null unit is
	/// ignored, so the previous unit stays.
	/// </summary>
	public void SetUnit(Unit unit)
	{
		if (unit == null)
		{
			return;
		}
		_unit = unit;
		UIUtils.SetActive(endTurn, true, false);
		UIUtils.SetActive(endTurnNormal, true, false);
		UIUtils.SetActive(endTurnHighlight, false, false);

		SetBigCardVisible(false, false);
	}

	/// <summary>
	/// Called when a card or equipment action finishes. It clears the equip and reload flags and
	/// puts back the selected card's animation. It rebuilds the hand UI and shows end turn, unless
	/// the level has already ended.
	/// </summary>
	public void LogicEnded()
	{
		_isEquipState = false;
		_isReloadEquip = false;
		if (_cardIndex != -1)
		{
			_cards[_cardIndex].ResetAnim();
		}
		if (_gameEnded)
		{
			return;
		}
		ResetUnitUI();
		UIUtils.SetActive(endTurn, true, false);
	}

	/// <summary>
	/// Slides the cards that were after the removed index one slot left. Each card i animates from
	/// slot i+1's position to its own. For example, when card 1 is removed and three cards remain,
	/// cards 1 and 2 start at slots 2 and 3.
	/// </summary>
	public void CardRemoved(int cardIndex)
	{
		if (cardIndex < 0 || cardIndex >= 6)
		{
			return;
		}
		// The hand count is read after the removal. The i + 1 bound keeps the source slot inside
		// the six containers.
		for (int i = cardIndex; i < _unit.GetHand().Count && i + 1 < _cards.Length; ++i)
		{
			_cards[i].StartMoveAnimation(_cards[i + 1].transform.localPosition, _cards[i].transform.localPosition);
		}

		SetLockInput(true);
		_waitEndCardsAnim = true;
	}

	/// <summary>
	/// Multi-card version of CardRemoved, used after dropping cards. For each remaining card, it
	/// counts how many removed indices are at or before it, and slides it in from that many slots
	/// to the right.
	/// </summary>
	private void CardsRemoved(int[] cards)
	{
		// For example, with removed indices {0, 2} out of six, the four remaining cards get shifts
		// of [1, 1, 2, 2]. They start at slots 1, 2, 4 and 5.
		int[] deltaCardIndices = new int[6 - cards.Length];

		foreach (int cardIndex in cards)
		{
			for (int i = cardIndex; i < _unit.GetHand().Count; ++i)
			{
				deltaCardIndices[i]++;
			}
		}

		// Cards with a shift of zero did not move and are skipped.
		for (int i = 0; i < _unit.GetHand().Count; ++i)
		{
			if (deltaCardIndices[i] == 0)
				continue;
			_cards[i].StartMoveAnimation(_cards[i + deltaCardIndices[i]].transform.localPosition, _cards[i].transform.localPosition);
		}

		SetLockInput(true);
		_waitEndCardsAnim = true;
	}

	/// <summary>
	/// Slides the last cardsCount cards in the hand in from cardsComingFromPosition's x, keeping
	/// each one's final y and z. It is skipped when the unit controls are hidden, because those
	/// widgets aren't shown.
	/// </summary>
	public void CardsAdded(int cardsCount)
	{
		if (!unitControls.activeSelf)
			return;
		int handSize = _unit.GetHand().Count;

		for (int i = 0; i < cardsCount; ++i)
		{
			// For example, with a hand of 5 and 2 new cards, containers 4 and 3 animate.
			Vector3 endPosition = _cards[handSize - 1 - i].transform.localPosition;
			Vector3 startPosition = new Vector3(cardsComingFromPosition.localPosition.x, endPosition.y, endPosition.z);

			_cards[handSize - 1 - i].StartMoveAnimation(startPosition, endPosition);
		}

		SetLockInput(true);
		_waitEndCardsAnim = true;
	}

	/// <summary>
	/// Rebuilds every per-unit widget from the unit's current state and clears the card and slot
	/// selection. Almost every cancel or finish path calls it to return to the idle state.
	/// </summary>
	public void ResetUnitUI()
	{
		if (_unit == null)
		{
			return;
		}

		_cardIndex = -1;
		_equipmentSlotIndex = -1;

		List<SelroVan.GameData.CardData> hand = _unit.GetHand();

		// The hand is walked by hand in step with the six containers. After the enumerator runs
		// out, isEnumEnded stops further MoveNext calls, and the remaining containers are disabled
		// and hidden.
		List<SelroVan.GameData.CardData>.Enumerator cardEnumerator = hand.GetEnumerator();
		bool isEnumEnded = false;

		foreach (SmallCardContainer container in _cards)
		{
			if (!isEnumEnded && cardEnumerator.MoveNext())
			{
				container.SetEnabled(true);
				container.SetVisible(true);

				container.card.SetCard(cardEnumerator.Current, false);
				container.card.SetDimmed(false);
				container.card.SetRageFireVisible(CardNeedRageFire(container.card.GetCard()));
			}
			else
			{
				isEnumEnded = true;
				container.SetEnabled(false);
				container.SetVisible(false);
			}
		}

		// Each slot refreshes from the unit and shows rage fire for an equipped card that could
		// deal a rage attack from that slot.
		foreach (EquipSlotUI slot in equipSlots)
		{
			slot.UpdateEquip(_unit);
			slot.SetRageFireVisible(CardNeedRageFire(_unit.GetCardFromEquipment(slot.index), true, slot.index));
		}

		// With zero actions left, the counter is hidden and the end-turn button is highlighted
		// below.
		if (_unit.GetActionsLeft() != 0)
		{
			UIUtils.SetActive(actionsLeftLabel.gameObject, true, false);
			actionsLeftLabel.text = _unit.GetActionsLeft() + " / " + _unit.GetActionsCount();
		}
		else
		{
			UIUtils.SetActive(actionsLeftLabel.gameObject, false, false);
		}

		UIUtils.SetActive(dropCardsButton, _unit.CanDropCards(), false);

		foreach (TargetSelectionUI icon in targetsIcons)
		{
			icon.SetTarget(null);
		}

		if (_unit.GetActionsLeft() == 0)
		{
			UIUtils.SetActive(endTurnHighlight, true, false);
		}

		SetRageProgressVisible(true);
		SetCurrentUseCardVisible(false);

		UpdateMoveHint(true);
	}

	/// <summary>
	/// Shows or hides the unit's hand and action controls and returns whether they were visible
	/// before. The speed button is the reverse of the controls: it shows only while the controls
	/// are hidden, never in PvP, and never after the level has ended.
	/// </summary>
	public bool SetControlsVisible(bool isVisible, bool hideGameSpeedButton = false)
	{
		// After the level ends, the controls and speed button stay hidden whatever the caller asks
		// for.
		if (_gameEnded)
		{
			isVisible = false;
			hideGameSpeedButton = true;
		}

		if (IsPvp())
			hideGameSpeedButton = true;

		bool wasVisible = unitControls.gameObject.activeSelf;

		UIUtils.SetActive(unitControls, isVisible, false);

		// On showing, input is locked and _waitEndCardsAnim is set, so Update unlocks input only
		// after the card widgets finish animating.
		if (isVisible)
		{
			enabled = true;
			SetLockInput(true);
			ResetUnitUI();
			_waitEndCardsAnim = true;
		}

		// Hiding the speed button also puts the speed back to normal. When the button comes back
		// and the player had chosen the faster speed, that speed is turned on again.
		bool showGameSpeedButton = !isVisible && !hideGameSpeedButton;

		UIUtils.SetActive(gameSpeedButton, showGameSpeedButton, false);

		if (!showGameSpeedButton)
		{
			ResetSpeed(false);
		}
		else
		{
			if (_userDefinedGameSpeed == GameSpeed.GameSpeedState.Increased && gameSpeedController.IsSpeedNormal())
			{
				gameSpeedController.IncreaseSpeed();
				UpdateSpeedButton();
			}
		}

		SetRageProgressVisible(isVisible);

		return wasVisible;
	}

	/// <summary>
	/// Toggles between normal and faster speed and stores the choice, so SetControlsVisible can
	/// turn it back on after a reset.
	/// </summary>
	public void ChangeSpeed()
	{
		if (gameSpeedController.IsSpeedNormal())
		{
			gameSpeedController.IncreaseSpeed();
			_userDefinedGameSpeed = GameSpeed.GameSpeedState.Increased;
		}
		else
		{
			gameSpeedController.DecreaseSpeed();
			_userDefinedGameSpeed = GameSpeed.GameSpeedState.Normal;
		}

		UpdateSpeedButton();
	}

	/// <summary>
	/// Resets the speed controller. With withEffect, the button glow and the "x speed" label
	/// animate. Without it, both are quietly cleared.
	/// </summary>
	public void ResetSpeed(bool withEffect)
	{
		gameSpeedController.ResetSpeed();
		if (withEffect)
		{
			UpdateSpeedButton();
		}
		else
		{
			ResetSpeedButton();
		}
	}

	/// <summary>
	/// Updates the glow to match the current speed and flashes the target speed label.
	/// </summary>
	private void UpdateSpeedButton()
	{
		// The glow component is looked up lazily from the speed button's children and cached.
		if (gameSpeedButtonGlow == null)
		{
			gameSpeedButtonGlow = gameSpeedButton.GetComponentInChildren<GameButtonUI>();
		}
		if (gameSpeedButtonGlow != null)
		{
			gameSpeedButtonGlow.SetHighlight(!gameSpeedController.IsSpeedNormal());
		} 

		if (gameSpeedLabel != null)
		{
			gameSpeedLabel.text = "x " + gameSpeedController.GetTargetSpeed();
			UIUtils.ResetTweens(gameSpeedLabel.gameObject);
			UIUtils.SetActive(gameSpeedLabel.gameObject, true, true);
			UIUtils.PlayTweens(gameSpeedLabel.gameObject, true, true, false);
		}
	}

	private void ResetSpeedButton()
	{
		if (gameSpeedButtonGlow != null)
		{
			gameSpeedButtonGlow.SetHighlight(false);
		}

		if (gameSpeedLabel != null)
		{
			UIUtils.SetActive(gameSpeedLabel.gameObject, false, true);
		}
	}

	/// <summary>
	/// Animation-end callback that hides the speed label after its flash.
	/// </summary>
	public void OnGameSpeedLabelAnimationEnd()
	{
		UIUtils.SetActive(gameSpeedLabel.gameObject, false, true);
	}



	public bool IsUnitControlsVisible()
	{
		return (unitControls != null && unitControls.activeInHierarchy);
	}

	/// <summary>
	/// Showing the bar doesn't draw it directly. It asks GameLogic to compute the unit's rage,
	/// which comes back through SetRageProgress.
	/// </summary>
	public void SetRageProgressVisible(bool visible)
	{
		if (rageBar == null)
		{
			return;
		}
		if (visible)
		{
			SingletonOneScene<GameLogic>.Instance().UpdateRageProgress(_unit);
		}
		else
		{
			rageBar.Hide();
		}
	}

	/// <summary>
	/// Sets the bar's fill. The value passed to Show depends on whether the unit controls are
	/// active.
	/// </summary>
	public void SetRageProgress(float ragePercent)
	{
		if (rageBar == null)
		{
			return;
		}
		rageBar.SetRageProgress(ragePercent);
		rageBar.Show(!unitControls.activeSelf);
	}

	/// <summary>
	/// Handles a click on a hand card. In drop-cards mode it toggles that card's selection.
	/// Otherwise it opens the big card with actions, or closes it when the same card is clicked
	/// twice.
	/// </summary>
	public void OnCardClick(SmallCardContainer cardButton)
	{
		// Any logic still running, or a pending equip or reload, is cancelled first so a new
		// selection starts clean.
		if (NeedCancelLogic())
		{
			OnCancelLogicClick();
		}
		int prevCardIndex = _cardIndex;
		// The clicked container's position in _cards is the card's hand index.
		_cardIndex = Array.IndexOf(_cards, cardButton);
		if (_isDropCardsState)
		{
			// Deselecting re-enables every card and goes back to the hint dialog, undoing the lock
			// applied when two were selected.
			if (_selectedCards.Contains(_cardIndex))
			{
				_selectedCards.Remove(_cardIndex);
				_cards[_cardIndex].card.SetDimmed(false);
				foreach (SmallCardContainer container in _cards)
				{
					container.SetEnabled(true);
				}
				UIUtils.SetActive(dropCardsHintDialog, true, false);
				UIUtils.SetActive(dropCardsConfirmDialog, false, false);
			}
			else
			{
				_selectedCards.Add(_cardIndex);
				_cards[_cardIndex].card.SetDimmed(true);
			}

			// Exactly two selected cards locks out the others and shows the confirm dialog.
			// OnDropCardsClick then sends these two indices.
			if (_selectedCards.Count == 2)
			{
				for (int i = 0; i < _cards.Length; ++i)
				{
					if (_selectedCards.Contains(i))
						continue;
					_cards[i].SetEnabled(false);
				}

				UIUtils.SetActive(dropCardsHintDialog, false, false);
				UIUtils.SetActive(dropCardsConfirmDialog, true, false);
			}
		}
		else
		{
			_equipmentSlotIndex = -1;
			// A second click on the card that is already open acts as cancel.
			if (prevCardIndex == _cardIndex)
			{
				OnCancelCardClick();
				return;
			}

			// The chosen card's small widget is hidden while the big copy is shown, and the
			// previously chosen one is shown again.
			_cards[_cardIndex].Hide();
			if (prevCardIndex != -1)
			{
				_cards[prevCardIndex].Show();
			}

			SetBigCardVisible(true, true);

			// The hardware back button now closes the big card.
			SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelCardClick);
		}
	}

	public void OnMoveClick()
	{
		OnUseCard(true);
	}

	/// <summary>
	/// Uses the selected card or equipment normally. The back button is then bound to cancel the
	/// running logic.
	/// </summary>
	public void OnUseClick()
	{
		OnUseCard(false);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelLogicClick);
	}

	/// <summary>
	/// Enters equip mode for the selected hand card. The big card closes, the current-use panel
	/// appears labelled with use type 2, and the slots are highlighted for the player to pick one
	/// in OnEquipSlotClick.
	/// </summary>
	public void OnEquipClick()
	{
		_isEquipState = true;
		SetBigCardVisible(false, false);
		SetCurrentUseCardVisible(true, 2);
		_cards[_cardIndex].SetEnabled(false);
		UIUtils.SetActive(endTurn, false, false);
		UIUtils.SetActive(dropCardsButton, false, false);
		// Every slot gets the same highlight call, built from the selected card's data.
		for (int i = 0; i < equipSlots.Length; ++i)
		{
			equipSlots[i].SetHighlight(_cards[_cardIndex].card.GetCard());
		}

		UIUtils.SetActive(equipHintDialog, true, false);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelLogicClick);
	}

	/// <summary>
	/// Like OnEquipClick, but for reloading. Only slots where the unit can reload with this card
	/// stay enabled and highlighted, and the panel uses use type 3.
	/// </summary>
	public void OnReloadClick()
	{
		_isEquipState = true;
		_isReloadEquip = true;
		SetBigCardVisible(false, false);
		SetCurrentUseCardVisible(true, 3);
		UIUtils.SetActive(endTurn, false, false);
		UIUtils.SetActive(dropCardsButton, false, false);
		_cards[_cardIndex].SetEnabled(false);
		SelroVan.GameData.CardData card = _unit.GetCardFromHand(_cardIndex);
		for (int i = 0; i < equipSlots.Length; ++i)
		{
			if (!_unit.CanReload(card, i))
			{
				equipSlots[i].SetEnabled(false);
			}
			else
			{
				equipSlots[i].SetHighlight(true);
			}
		}

		UIUtils.SetActive(reloadHintDialog, true, false);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelLogicClick);
	}

	/// <summary>
	/// Opens the pause menu. The menu object is subscribed to the hardware button controller.
	/// </summary>
	public void OnMenuClick()
	{
		UIUtils.SetActive(menuDialog, true, false);
		UIUtils.PlayTweens(menuDialog, true, true, true);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(menuDialog);
	}

	/// <summary>
	/// Rotates the camera 90 degrees when the level has a camera movement component.
	/// </summary>
	public void OnRotateClick()
	{
		if (SingletonOneScene<GameLogic>.Instance().GetCameraMovement() != null)
		{
			SingletonOneScene<GameLogic>.Instance().GetCameraMovement().Rotate(90f, true);
		}
	}

	/// <summary>
	/// Leaves the current action state. Drop-cards mode ends on its own. Otherwise, when GameLogic
	/// cancels running logic or an equip or reload was pending, the hand, dialogs and buttons go
	/// back to idle.
	/// </summary>
	public void OnCancelLogicClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelLogicClick);
		// Drop-cards mode returns early, before any game logic is cancelled.
		if (_isDropCardsState)
		{
			EndThrowCards();
			UIUtils.SetActive(endTurn, true, false);
			return;
		}
		// The OR runs CancelCurrentLogic first, so running logic is always cancelled even when
		// _isEquipState alone would be enough.
		if (SingletonOneScene<GameLogic>.Instance().CancelCurrentLogic() || _isEquipState)
		{
			UIUtils.SetActive(endTurn, true, false);
			if (_cardIndex != -1)
			{
				_cards[_cardIndex].Show();
			}
			_isEquipState = false;
			_isReloadEquip = false;
			UIUtils.SetActive(dropCardsButton, !_unit.HasUsedCards(), false);
			UIUtils.SetActive(reloadHintDialog, false, false);
			UIUtils.SetActive(equipHintDialog, false, false);
			UIUtils.SetActive(equipConfirmDialog, false, false);
			SetCurrentUseCardVisible(false);
			ResetUnitUI();
		}
	}

	/// <summary>
	/// Closes the big card, shows the selected hand card again and rebuilds the hand UI, which also
	/// clears the selection indices.
	/// </summary>
	private void OnCancelCardClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelCardClick);

		_equipmentSlotIndex = -1;
		if (_cardIndex != -1)
		{
			_cards[_cardIndex].Show();
		}
		SetBigCardVisible(false, true);
		ResetUnitUI();
	}

	/// <summary>
	/// With actions left and the confirmation setting on, the turn isn't passed yet. A dialog asks
	/// first and the back button dismisses it. Otherwise the turn passes at once.
	/// </summary>
	public void OnEndTurnClick()
	{
		if (_unit.GetActionsLeft() > 0 && SettingsUI.IsShowEndTurnConfirmation())
		{
			UIUtils.SetActive(endTurnConfirmDialog, true, false);
			SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnEndTurnCancelClick);
		}
		else
		{
			SingletonOneScene<GameLogic>.Instance().PassTurn();
		}

	}

	/// <summary>
	/// Passing the turn also stops the visible countdown.
	/// </summary>
	public void OnEndTurnConfirmClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnEndTurnCancelClick);
		UIUtils.SetActive(endTurnConfirmDialog, false, false);
		timerPanel.SetActive(false);
		SingletonOneScene<GameLogic>.Instance().PassTurn();
	}

	public void OnEndTurnCancelClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnEndTurnCancelClick);
		UIUtils.SetActive(endTurnConfirmDialog, false, false);
	}

	/// <summary>
	/// The same button both enters drop-cards mode and confirms it. On the second press it sends
	/// the selected indices to GameLogic, leaves the mode, and animates the remaining cards into
	/// place.
	/// </summary>
	public void OnDropCardsClick()
	{
		if (_isDropCardsState)
		{
			int[] selectedCardsArray = _selectedCards.ToArray();
			SingletonOneScene<GameLogic>.Instance().DropCards(selectedCardsArray);
			EndThrowCards();
			// CardsRemoved runs after EndThrowCards has rebuilt the hand, so the widgets already
			// show the new hand when they slide.
			CardsRemoved(selectedCardsArray);
		}
		else
		{
			// While selecting, end turn, the drop button and all equipment slots are disabled.
			_isDropCardsState = true;
			
			Log.Debug("dropCardsHintDialog activated");

			UIUtils.SetActive(dropCardsHintDialog, true, false);
			UIUtils.SetActive(dropCardsButton, false, false);
			UIUtils.SetActive(endTurn, false, false);
			foreach (EquipSlotUI slot in equipSlots)
			{
				slot.SetEnabled(false);
			}

			SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelLogicClick);
		}
	}

	/// <summary>
	/// Leaves drop-cards mode: it unbinds the back button, hides both dialogs, clears the selection
	/// and rebuilds the hand.
	/// </summary>
	private void EndThrowCards()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelLogicClick);
		UIUtils.SetActive(dropCardsHintDialog, false, false);
		UIUtils.SetActive(dropCardsConfirmDialog, false, false);
		_selectedCards.Clear();
		_isDropCardsState = false;
		ResetUnitUI();
	}

	/// <summary>
	/// Handles a click on an equipment slot, which is passed in as the clicked object. In equip or
	/// reload mode it picks the target slot. Otherwise it opens the equipped card in the big card
	/// view.
	/// </summary>
	private void OnEquipSlotClick(GameObject obj)
	{
		// Running logic is cancelled only outside equip and reload, so a pending equip survives
		// the click on its target slot.
		if (NeedCancelLogic() && !_isEquipState && !_isReloadEquip)
		{
			OnCancelLogicClick();
		}
		EquipSlotUI slotUI = obj.GetComponent<EquipSlotUI>();
		_equipmentSlotIndex = slotUI.index;
		if (_isEquipState)
		{
			// When equipping would first remove cards already in that slot, a confirm dialog is
			// shown and OnEquipConfirmClick finishes the equip. Reloads and plain equips go
			// straight to GameLogic.
			if (!_isReloadEquip && _unit.NeedRemoveEquippedCardsToEquip(_unit.GetHand()[_cardIndex], _equipmentSlotIndex))
			{
				UIUtils.SetActive(equipConfirmDialog, true, false);
				UIUtils.SetActive(equipHintDialog, false, false);
			}
			else
			{
				UIUtils.SetActive(reloadHintDialog, false, false);
				UIUtils.SetActive(equipHintDialog, false, false);
				SingletonOneScene<GameLogic>.Instance().EquipCard(_cardIndex, _equipmentSlotIndex, _isReloadEquip);
			}
		}
		else
		{
			SelroVan.GameData.CardData card = _unit.GetCardFromEquipment(_equipmentSlotIndex);
			// An empty slot is ignored and the slot selection is cleared.
			if (card == null)
			{
				_equipmentSlotIndex = -1;
				return;
			}
			if (_cardIndex != -1)
			{
				_cards[_cardIndex].Show();
			}
			// Setting _cardIndex to -1 makes SetBigCardVisible read the card from
			// _equipmentSlotIndex.
			_cardIndex = -1;
			equipSlots[_equipmentSlotIndex].SetHighlight(true);
			SetBigCardVisible(true, true);
			SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(OnCancelCardClick);
		}
	}

	/// <summary>
	/// Completes an equip that replaces cards in the slot, using the stored hand index and slot
	/// index.
	/// </summary>
	public void OnEquipConfirmClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelCardClick);
		UIUtils.SetActive(equipConfirmDialog, false, false);
		SingletonOneScene<GameLogic>.Instance().EquipCard(_cardIndex, _equipmentSlotIndex, false);
	}

	/// <summary>
	/// Returns from the replace confirmation to the slot-picking hint, and equip mode stays active.
	/// </summary>
	public void OnEquipCancelClick()
	{
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelCardClick);
		UIUtils.SetActive(equipConfirmDialog, false, false);
		UIUtils.SetActive(equipHintDialog, true, false);
	}

	/// <summary>
	/// Shows or hides the big card and, when showing, works out which action buttons apply to the
	/// selected hand card or equipment slot. Without withAnim, the container is turned off
	/// immediately, even when visible is true.
	/// </summary>
	private void SetBigCardVisible(bool visible, bool withAnim = false)
	{
		UIUtils.SetActive(bigCardMask, visible, false);
		UIUtils.SetActive(bigCardContainer, visible, false);
		_bigCardWithActions.ResetRotation(!visible && withAnim);
		_bigCardWithActions.SetDescriptionHintsVisible(visible);
		// This runs after the UIUtils activation, so a call with withAnim false always ends with
		// the container inactive.
		if (!withAnim)
		{
			bigCardContainer.SetActive(false);
		}
		if (withAnim && visible)
		{
			UIUtils.PlayTweens(bigCardContainer, true, true, false);
		}

		if (withAnim)
			UpdateMoveHint(!visible);

		UIUtils.SetActive(dropCardsButton, !visible, false);

		// Hiding stops here, after hiding the card image. No buttons are evaluated.
		if (!visible)
		{

			_bigCardWithActions.HideCardImage();

			return;
		}

		// _cardIndex set to -1 means the selection is an equipment slot. The caller must have set
		// _equipmentSlotIndex to a valid slot in that case.
		bool isEquip = (_cardIndex == -1);

		SelroVan.GameData.CardData card = isEquip ? _unit.GetCardFromEquipment(_equipmentSlotIndex) : _unit.GetCardFromHand(_cardIndex);

		_bigCardWithActions.SetCard(card, true);

		bool canBeUsed = card.IsUse();
		bool noAmmo = false;

		// Equipped cards can be used only if they are active equipment and their slot still has
		// ammo. A slot without ammo marks the card.
		if (isEquip)
		{
			canBeUsed = (card.IsActiveEquip() && _unit.GetEquipment()[_equipmentSlotIndex].HasAmmo());
			noAmmo = !_unit.GetEquipment()[_equipmentSlotIndex].HasAmmo();
		}

		bool canBeEquipped = (!isEquip && card.IsEquip());

		bool canBeReloaded = false;

		// A hand card offers reload when the unit can reload with it into at least one equipment
		// slot.
		if (!isEquip)
		{
			for (int i = 0; i < _unit.GetEquipment().Length; i++)
			{
				if (_unit.CanReload(card, i))
				{
					canBeReloaded = true;
					break;
				}
			}
		}

		bool isUniqueMate = false;
		// With no actions left, every action button is hidden and the card is marked as out of
		// actions.
		bool hasEnoughActions = _unit.GetActionsLeft() > 0;

		_bigCardWithActions.SetNoActions(!hasEnoughActions);
		// The out-of-ammo mark is shown only while actions remain.
		_bigCardWithActions.SetNoAmmo(noAmmo && hasEnoughActions, card.IsOnlyEquip());

		UIUtils.SetActive(useButton, hasEnoughActions && canBeUsed && !isUniqueMate, false);
		UIUtils.SetActive(equipButton, hasEnoughActions && canBeEquipped, false);
		UIUtils.SetActive(uniqueMateLabel, hasEnoughActions && isUniqueMate, false);
		UIUtils.SetActive(reloadButton, hasEnoughActions && canBeReloaded, false);
		UIUtils.SetActive(moveButton, hasEnoughActions && !isEquip && card.CanBeUsedAsMove(), false);
		UIUtils.PlayTweens(useButton, true, true, true);
		UIUtils.PlayTweens(equipButton, true, true, true);
		UIUtils.PlayTweens(moveButton, true, true, true);
		UIUtils.PlayTweens(reloadButton, true, true, true);

		for (int i = 0; i < equipSlots.Length; ++i)
		{
			equipSlots[i].SetHighlight(i == _equipmentSlotIndex);
		}
	}

	/// <summary>
	/// Shows or hides the current-use panel through a ghost card animation. useType picks the
	/// panel's caption, and callers pass 0 for move, 1 for use, 2 for equip and 3 for reload.
	/// </summary>
	private void SetCurrentUseCardVisible(bool visible, int useType = 0)
	{
		if (_currentUseCard == null || currentUseCardPanel == null)
		{
			return;
		}

		// The ghost is activated here. Its tweens then run, and Update waits for them to stop.
		UIUtils.SetActive(bigCardGhost, visible, false);
		UpdateMoveHint(!visible);

		if (!visible)
		{
			_currentUseCard.HideCardImage();
			UIUtils.SetActive(currentUseCardPanel, false, false);
			return;
		}

		// The same hand-or-equipment rule as SetBigCardVisible chooses which card to show.
		bool isEquip = (_cardIndex == -1);
		SelroVan.GameData.CardData card = isEquip ? _unit.GetCardFromEquipment(_equipmentSlotIndex) : _unit.GetCardFromHand(_cardIndex);
		_currentUseCard.SetCard(card, true);
		LocalizationUtils.LocalizeLabel(currentUseCardType, useType);

		// Input stays locked until Update sees the ghost tweens stop and reveals the real panel.
		SetLockInput(true);
		_isWaitingGhostCard = true;
	}

	/// <summary>
	/// Sends the use to GameLogic, either the hand card (possibly as a move) or the equipped item.
	/// Its widget is disabled and the current-use panel takes over. Without a selection, nothing
	/// happens.
	/// </summary>
	private void OnUseCard(bool asMove)
	{
		if (_cardIndex != -1)
		{
			SingletonOneScene<GameLogic>.Instance().UseCard(_cardIndex, asMove);
			_cards[_cardIndex].SetEnabled(false);
		}
		else if (_equipmentSlotIndex != -1)
		{
			SingletonOneScene<GameLogic>.Instance().UseEquip(_equipmentSlotIndex);
			equipSlots[_equipmentSlotIndex].SetEnabled(false);
		}
		else
		{
			return;
		}
		// Both back-button handlers are unbound. OnUseClick binds OnCancelLogicClick again right
		// after this returns.
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelLogicClick);
		SingletonCrossScene<HardwareButtonController>.Instance().Unsubscribe(OnCancelCardClick);
		SetBigCardVisible(false);
		// The panel caption is 0 for a move and 1 for a normal use.
		SetCurrentUseCardVisible(true, asMove ? 0 : 1);
		UIUtils.SetActive(endTurn, false, false);
		UIUtils.SetActive(dropCardsButton, false, false);
	}

	/// <summary>
	/// Shows the victory or defeat presentation after OnLevelEnd hides the controls and objectives.
	/// It also tells AdsHelper that the player is leaving the level.
	/// </summary>
	public void ShowLevelEnd(bool victory)
	{
		if (gameSpeedController != null)
		{
			gameSpeedController.ResetSpeed();
		}

		// OnLevelEnd sets _gameEnded, which SetControlsVisible and LogicEnded check from then on.
		OnLevelEnd(victory);

		if (victory)
		{
			popupVictoryFx.Show(OnEndShowVictoryScreen);
			UIUtils.PlayTweens(victoryDialog, true, true, false);
			UIUtils.SetActive(victoryDialog, true, false);
		}
		else
		{
			// After defeat, the challenge screen follows the FX only in PvP. In other modes the
			// defeat dialog stays open for revive, restart or exit.
			System.Action onHideLambda = OnEndShowVictoryScreen;
			if (!IsPvp())
				onHideLambda = null;
			popupDefeatFx.Show(onHideLambda);
			UIUtils.SetActive(defeatDialog, true, false);
			// The grid centring the defeat buttons is repositioned after the dialog becomes
			// active.
			UIGridCentered grid = defeatDialog.GetComponentInChildren<UIGridCentered>();
			if (grid != null)
			{
				grid.Reposition();
			}
		}

		SingletonCrossScene<AdsHelper>.Instance().OnPlayerExitsLevel(IsPvp(), victory);
	}

	/// <summary>
	/// Marks the level as ended and stores the result. It hides controls and the speed button, and
	/// unlocks input so the end dialogs can be clicked.
	/// </summary>
	private void OnLevelEnd(bool victory)
	{
		_gameEnded = true;
		_isVictory = victory;
		SetControlsVisible(false, true);
		SetLockInput(false);

		SetMainObjectiveVisible(false);
		missinObjectives.Hide();
	}

	/// <summary>
	/// Undoes OnLevelEnd after a revive. It clears the ended flags, shows the objective, asks
	/// GameLogic to show the unit controls again, and closes both dialogs.
	/// </summary>
	public void HideLevelEnd()
	{
		_gameEnded = false;
		_isVictory = false;
		SetMainObjectiveVisible(true);
		SingletonOneScene<GameLogic>.Instance().SetUnitControlsVisible(true, false);
		UIUtils.SetActive(victoryDialog, false, false);
		UIUtils.SetActive(defeatDialog, false, false);
	}

	/// <summary>
	/// Toggling the revive button changes how many buttons the defeat grid holds, so the grid is
	/// repositioned.
	/// </summary>
	public void SetReviveButtonVisible(bool visible)
	{
		if (reviveButton != null)
		{
			reviveButton.SetActive(visible);
		}

		UIGridCentered grid = defeatDialog.GetComponentInChildren<UIGridCentered>();
		if (grid != null)
		{
			grid.Reposition();
		}
	}

	public void SetMenuDialogVisible(bool visible)
	{
		UIUtils.SetActive(menuDialog, visible, false);
	}

	public void SetObjectivesDialogVisible(bool visible)
	{
		if (missinObjectives != null)
		{
			if (visible)
				OnObjectivesClick();
			else
				missinObjectives.Hide();
		}
	}

	/// <summary>
	/// When the label sits under another object, the parent is toggled so any background goes with
	/// it.
	/// </summary>
	public void SetMainObjectiveVisible(bool visible)
	{
		if (mainQuestLabel != null)
		{
			if (mainQuestLabel.transform.parent != transform)
				mainQuestLabel.transform.parent.gameObject.SetActive(visible);
			else
				mainQuestLabel.gameObject.SetActive(visible);
		}
	}

	public void OnResumeClick()
	{
		UIUtils.SetActive(menuDialog, false, false);
	}

	/// <summary>
	/// Does nothing in PvP. After the level has ended, it restarts at once. Mid-game, a
	/// confirmation box runs the restart only on OK.
	/// </summary>
	public void OnRestartClick()
	{
		if (IsPvp())
		{
			return;
		}

		if (_gameEnded)
		{
			ServerRequest.RestartGame();
			return;
		}

		System.Action showWarning = delegate
		{
			MessageBox.ShowMessage("dialog_text_restart_mission", null, null,
				"button_ok", ServerRequest.RestartGame,
				"button_cancel", null);
		};


		showWarning();
	}

	/// <summary>
	/// Does nothing in PvP. If the revive cost can be paid and a revive dialog exists, that dialog
	/// opens, with an argument that depends on whether the level is an arena. Otherwise the cash
	/// check runs with ReviveConfirmed as its callback.
	/// </summary>
	public void OnReviveClick(GameObject button)
	{
		if (IsPvp())
		{
			return;
		}

		int[] cost = OperationsCalculator.GetReviveCost();
		int runesCost = OperationsCalculator.GetReviveRunes(cost);

		// useReviveRuneDialog is tested through Unity's implicit object-to-bool conversion, which
		// is false for a missing or destroyed object.
		if (CreditsUtil.HasEnoughCash(cost) && useReviveRuneDialog)
		{
			ReviveDialogUI reviveUI = useReviveRuneDialog.GetComponent<ReviveDialogUI>();
			if (reviveUI)
			{
				reviveUI.Show(!SingletonOneScene<GameLogic>.Instance().GetLevel().IsArena());
			}
		}
		else
		{
			CreditsUtil.CheckEnoughCash(cost, ReviveConfirmed);
		}
	}

	/// <summary>
	/// Goes straight to the cash check for the revive cost, with ReviveConfirmed as the callback.
	/// </summary>
	public void OnReviveButtonClick(GameObject button)
	{
		int[] cost = OperationsCalculator.GetReviveCost();
		int runesCost = OperationsCalculator.GetReviveRunes(cost);
		CreditsUtil.CheckEnoughCash(cost, ReviveConfirmed);
	}

	public void OnArenaStopClick(GameObject button)
	{
        ServerRequest.EndArenaGame();
	}

	/// <summary>
	/// Runs when an arena game ends. It aborts the game and moves on to the challenge screen only
	/// after a defeat that is showing, or after the player chose to abort. A victory is left to its
	/// own flow.
	/// </summary>
	public void OnEndArenaGame()
	{
		if (!_isVictory && (defeatDialog.activeSelf || _wantsToSkipGame))
		{
			SingletonOneScene<GameLogic>.Instance().AbortGame();
			OnEndShowVictoryScreen();
		}
	}

	/// <summary>
	/// Runs after revive payment succeeds. It closes the revive UI, goes back to play through
	/// HideLevelEnd, and asks the server to revive the main hero.
	/// </summary>
	void ReviveConfirmed()
	{
		UIUtils.SetActive(useReviveRuneDialog, false, false);
		SetReviveButtonVisible(false);
		HideLevelEnd();
		ServerRequest.ReviveMainHero();
	}

	/// <summary>
	/// Leaves straight to the lobby after a finished PvP game, after a victory, or from a finished
	/// PvE arena whose challenge screen is showing. Every other case asks for confirmation and then
	/// aborts.
	/// </summary>
	public void OnExitClick()
	{
		if (IsPvp() && _gameEnded)
		{
			GoToLobby();
			return;
		}

		if (_gameEnded && (_isVictory || (IsPveArena() && victoryChallengeScreen.isActiveAndEnabled)))
		{
			GoToLobby();
			return;
		}
		MessageBox.ShowMessage("dialog_text_abort_mission", null, null,
			"button_ok", AbortConfirmed,
			"button_cancel", null);
	}
	/// <summary>
	/// Speed is reset before loading the lobby scene.
	/// </summary>
	public void GoToLobby()
	{
		if (gameSpeedController != null)
		{
			gameSpeedController.ResetSpeed();
		}
		SceneLoaderLogic.LoadScene("Lobby");
	}
	void AbortConfirmed()
	{

		StartCoroutine(OnAbortConfirmed());
	}
	/// <summary>
	/// Abort sequence. It flags the skip so OnEndArenaGame accepts a defeat, waits for running
	/// logic to stop, then ends the arena game as a defeat or aborts the mission on the server.
	/// Normal missions also retire mates, save the account and return to the lobby.
	/// </summary>
	System.Collections.IEnumerator OnAbortConfirmed()
	{
		_wantsToSkipGame = true;
		// A PvP game that has already ended skips the server abort, because there is nothing left
		// to stop.
		if (!IsPvp() || !_gameEnded)
		{
			yield return StartCoroutine(AbortLogic());
			if (IsPveArena())
			{
				OnLevelEnd(false);
				ServerRequest.EndArenaGame();
			}
			else
			{
				ServerRequest.AbortGame();
			}

			UIUtils.SetActive(menuDialog, false, false);
		}

		// The lobby is loaded only for normal missions. Arena and PvP rely on other callbacks to
		// leave.
		if (!IsPvp() && !IsPveArena())
		{
			AccountUtils.RetireMates(ServerRequest.account);
            Utils.SaveAccount();
			GoToLobby();
		}
	}

	/// <summary>
	/// Stops the running logic and, if it was stopped, waits frame by frame until the logic
	/// processor is idle. CancelCurrentLogic then runs in every case.
	/// </summary>
	System.Collections.IEnumerator AbortLogic()
	{
		if (SingletonOneScene<GameLogic>.Instance().StopCurrentLogic())
		{
			UIUtils.SetActive(menuDialog, false, false);
			while (SingletonOneScene<GameLogic>.Instance().LogicProcessorIsWorking())
			{
				yield return null;
			}
		}

		SingletonOneScene<GameLogic>.Instance().CancelCurrentLogic();
        yield break;
	}

	/// <summary>
	/// The objectives popup is never shown in PvP.
	/// </summary>
	public void OnObjectivesClick()
	{
		if (missinObjectives != null && !IsPvp())
		{
			missinObjectives.Show(_questManager, ServerRequest.missionData.isMainMission);
		}
	}

	/// <summary>
	/// Binds the icons to the candidate targets, with extra icons emptied. It clears any selection
	/// and hides the rage bar while the player picks. Clicks are passed on to callback.
	/// </summary>
	public void SetTargets(Unit[] targets, UnitSelectLogic callback)
	{
		_targetsCallback = callback;
		for (int i = 0; i < targetsIcons.Length; ++i)
		{
			targetsIcons[i].SetTarget((i < targets.Length) ? targets[i] : null);
		}
		TargetSelected(-1);
		SetRageProgressVisible(false);
	}

	/// <summary>
	/// Highlights only the icon at index. Passing -1 clears every highlight.
	/// </summary>
	public void TargetSelected(int index)
	{
		for (int i = 0; i < targetsIcons.Length; ++i)
		{
			bool isEnabled = (i == index);
			targetsIcons[i].SetSelected(isEnabled);
		}
	}

	public void SelectAllTargets()
	{
		for (int i = 0; i < targetsIcons.Length; ++i)
		{
			targetsIcons[i].SetSelected(true);
		}
	}

	/// <summary>
	/// The clicked icon's position in targetsIcons is the index passed to the selection logic. It
	/// lines up with the targets array given to SetTargets.
	/// </summary>
	public void OnTargetClick(GameObject targetButton)
	{
		TargetSelectionUI targetUI = targetButton.GetComponent<TargetSelectionUI>();
		int index = Array.IndexOf(targetsIcons, targetUI);
		_targetsCallback.UnitSelected(index);
	}

	/// <summary>
	/// Quest-listener callback, also called from Start. It rewrites the main objective label and
	/// the objectives popup.
	/// </summary>
	public void QuestChanged()
	{
		if (_questManager == null)
		{
			return;
		}

		// The label is cleared before the PvP check, so PvP games always show an empty objective.
		mainQuestLabel.text = string.Empty;

		if (IsPvp()) { return; }

		string str = Utils.CreateObjectivesText(_questManager, false, true);
		mainQuestLabel.text = str;

		missinObjectives.UpdateObjectives(_questManager, ServerRequest.missionData.isMainMission);
	}

	public void EnableEndTurn()
	{
		UIUtils.SetActive(endTurn, true, false);
	}

	public void AddGameMessage(SelroVan.GameEvents.GameEvent e)
	{
		_gameMessages.Add(e);
	}

	public void UpdateGameMessages()
	{
		ShowGameMessages();
	}

	/// <summary>
	/// Shows the oldest queued event and returns true. It returns false without showing anything
	/// when there is no message widget, one is already on screen, the queue is empty, or a reward
	/// popup is visible. Input is unlocked so the message can be dismissed.
	/// </summary>
	public bool ShowGameMessages()
	{
		if (gameMessage == null || IsShowsGameMessage())
		{
			return false;
		}
		if (_gameMessages.Count == 0)
		{
			return false;
		}
		if (IsRewardPopupMessageVisible())
		{
			return false;
		}
		// Events are removed from the front, so they appear in the order AddGameMessage queued
		// them.
		SelroVan.GameEvents.GameEvent e = _gameMessages[0];
		_gameMessages.RemoveAt(0);
		gameMessage.Show(e, _isFirstGameMessage);
		_isFirstGameMessage = false;
		SetLockInput(false);
		return true;
	}

	public bool IsShowsGameMessage()
	{
		return (gameMessage != null && gameMessage.IsEnabled());
	}

	public bool NeedShowGameMessage()
	{
		return (_gameMessages.Count > 0);
	}

	/// <summary>
	/// A click during the message's animation only finishes the animation. The next click closes it
	/// and shows the next event. When none is left, the next batch is treated as first again.
	/// </summary>
	public void OnNextGameMessageClick()
	{
		if (gameMessage != null)
		{
			if (gameMessage.IsAnimate())
			{
				gameMessage.EndAnimation();
				return;
			}

			gameMessage.SetEnabled(false);
		}
		if (!ShowGameMessages())
		{
			_isFirstGameMessage = true;
		}
	}

	public SmallCardContainer[] GetCardsUI()
	{
		return _cards;
	}

	/// <summary>
	/// True only when every one of the six card containers reports its animation ended. Update uses
	/// it to release the input lock.
	/// </summary>
	public bool IsCardAnimationEnd()
	{
		bool result = true;
		foreach (SmallCardContainer container in _cards)
		{
			if (!container.IsAnimationEnd())
			{
				result = false;
				break;
			}
		}
		return result;
	}

	public void AddUsedCard(SelroVan.GameData.CardData card, bool isTriggered, bool enemy = false)
	{
		if (card == null)
			return;

		if (!enemy)
			usedCardsUI.AddUsedCard(card, isTriggered);
		else
			enemyUsedCardsUI.AddUsedCard(card, isTriggered);
	}

	/// <summary>
	/// Always returns true. The animation runs as a coroutine, and IsUsedCardsAnimationEnd tells
	/// when it has finished.
	/// </summary>
	public bool StartUsedCardsAnimation(bool isRageAttack = false)
	{
		StartCoroutine(UsedCardsAnimation(isRageAttack));
		return true;
	}

	public bool IsUsedCardsAnimationEnd()
	{
		return usedCardsUI.IsAnimEnd() && enemyUsedCardsUI.IsAnimEnd();
	}

	public void ClearUsedCards()
	{
		usedCardsUI.Clear();
		enemyUsedCardsUI.Clear();
	}

	/// <summary>
	/// The player's used cards appear first and the enemy's only after that. Both panels are kept
	/// from being destroyed until each has appeared.
	/// </summary>
	System.Collections.IEnumerator UsedCardsAnimation(bool isRageAttack)
	{
		//start animation of your team cards
		usedCardsUI.SetCanDestroyAfterAnimationFinish(false);
		usedCardsUI.StartAnimation(isRageAttack);
		while (!usedCardsUI.IsAppearAnimationEnd())
			yield return null;

		// animation enemy team cards
		enemyUsedCardsUI.SetCanDestroyAfterAnimationFinish(false);
		enemyUsedCardsUI.StartAnimation(isRageAttack);
		while (!enemyUsedCardsUI.IsAppearAnimationEnd())
			yield return null;

		usedCardsUI.SetCanDestroyAfterAnimationFinish(true);
		enemyUsedCardsUI.SetCanDestroyAfterAnimationFinish(true);
	}

	/// <summary>
	/// Without the rage popup, the callback runs at once, so callers always continue.
	/// </summary>
	public void ShowPopupRageFx(System.Action onEndAnimation)
	{
		if (popupRageFx != null)
		{
			popupRageFx.Show(onEndAnimation);
		}
		else if (onEndAnimation != null)
		{
			onEndAnimation();
		}
	}

	public void ShowPopupOverwatchFx(System.Action onEndAnimation)
	{
		if (popupOverwatchFx != null)
		{
			popupOverwatchFx.Show(onEndAnimation);
		}
		else
		{
			if (onEndAnimation != null)
			{
				onEndAnimation();
			}
		}
	}

	/// <summary>
	/// Plays the "your turn" or "enemy turn" popup only when the turn goes to a different team. It
	/// is skipped entirely unless both popups exist.
	/// </summary>
	public void ShowPopupTeamTurnFx(int team)
	{
		if (popupYourTurnFx == null || popupEnemyTurnFx == null)
		{
			return;
		}

		if (team == _lastTeamPopupFx)
		{
			return;
		}

		PopupFxUI turnFx = SingletonOneScene<GameLogic>.Instance().IsOurTeam(team) ? popupYourTurnFx : popupEnemyTurnFx;
		turnFx.Show();

		_lastTeamPopupFx = team;
	}

	/// <summary>
	/// Rewards are queued rather than shown, so several arriving together appear one after another
	/// from Update.
	/// </summary>
	public void ShowRewardPopupMessage(int rewardId)
	{
		popupRewardMessagesQueue.Enqueue(rewardId);
	}

	public bool IsRewardPopupMessageVisible()
	{
		return popupRewardMessage.isActiveAndEnabled;
	}

	/// <summary>
	/// Shows the next queued reward once the popup is hidden. The popup text is given the number of
	/// card-type items among the rewards.
	/// </summary>
	public void UpdateRewardPopupMessage()
	{
		if (IsRewardPopupMessageVisible())
			return;
		if (popupRewardMessagesQueue.Count == 0)
			return;
		int rewardId = popupRewardMessagesQueue.Dequeue();
		SelroVan.GameData.RewardItemData[] rewards = SelroVan.GameData.RewardsDB.GetRewards(rewardId);

		int cardsCount = 0;
		foreach (SelroVan.GameData.RewardItemData rewardData in rewards)
		{
			if (rewardData.IsCard())
				cardsCount++;
		}
		popupRewardMessage.SetupRewards(rewards, false);
		popupRewardMessage.ShowDialog(false, LocalizationUtils.LocalizeText("popup_receive_reward_cards", cardsCount));
	}

	/// <summary>
	/// Shows a completed challenge with its rewards and the precalculated rewards for this account.
	/// It is ignored after the level ends or for a null event. The default popup and text are used
	/// when none are given.
	/// </summary>
	public void ShowChallengeCompletePopupMessage(SelroVan.QuestEvents.QuestEvent questEvent, PopupRewardMessageUI messageUI = null, string text = null, bool autohide = true, bool translate = true)
	{
        if (_gameEnded || questEvent == null)
        {
            return;
        }

        if (messageUI == null)
			messageUI = popupRewardMessage;

		List<SelroVan.GameData.RewardItemData> preCalculatedRewards = _questManager.GetPrecalculatedChallengeRewarsdForUserAndChallenge(ServerRequest.account.id, questEvent.challengeId);
		
		messageUI.SetupRewards(questEvent.GetRewards(), questEvent.isReusable, preCalculatedRewards);
		// if non entering text -> challenge complete 
		messageUI.ShowDialog(translate, text != null ? text : "popup_challenge_complete", autohide);
	}

	/// <summary>
	/// Rage fire marks a card that would trigger a rage attack. The unit's rage must be full and
	/// the card must deal damage. It must also be usable from the hand, or be active equipment in a
	/// slot that still has ammo.
	/// </summary>
	private bool CardNeedRageFire(SelroVan.GameData.CardData card, bool equipped = false, int equipSlotIndex = -1)
	{
		if (_unit == null || card == null)
			return false;
		bool hasAmmo = false;
		// A slot index outside the unit's equipment array counts as having no ammo.
		if (equipped)
			if (equipSlotIndex < _unit.GetEquipment().Length && equipSlotIndex >= 0)
			{
				SelroVan.ServerUnit.EquipmentSlot slot = _unit.GetEquipment()[equipSlotIndex];
				hasAmmo = slot.HasAmmo();
			}
		return (_unit.IsRageFull() && (card.IsUse() || (equipped && card.IsActiveEquip() && hasAmmo)) && card.HasDamage());
	}

	/// <summary>
	/// True when logic is running or an equip or reload is pending. Click handlers check it to
	/// cancel the pending state before a new selection.
	/// </summary>
	private bool NeedCancelLogic()
	{
		return (SingletonOneScene<GameLogic>.Instance().LogicProcessorIsWorking() || _isEquipState || _isReloadEquip);
	}

	/// <summary>
	/// Replaces the victory or defeat dialog with the challenge summary when that screen exists.
	/// </summary>
	public void OnEndShowVictoryScreen()
	{
		if (victoryChallengeScreen != null)
		{
			UIUtils.SetActive(victoryDialog, false, false);
			UIUtils.SetActive(defeatDialog, false, false);
			victoryChallengeScreen.Init(_questManager, ServerRequest.missionData.isMainMission);
			victoryChallengeScreen.Show();
		}
	}

	public void OnSettingsClick()
	{
		UIUtils.SetActive(settingsMenu, true, false);
		SingletonCrossScene<HardwareButtonController>.Instance().Subscribe(settingsMenu);
	}

	/// <summary>
	/// Sets whether the next StartTimer call uses the shorter AFK turn length.
	/// </summary>
	public void PrepareTimer(bool isAfk)
	{
		_isAfk = isAfk;
	}

	/// <summary>
	/// Starts the PvP countdown by choosing _timerStart, with timerDeltaMs taken off as time
	/// already used. While the pre-game waiting dialog is open, it only records that the timer is
	/// needed, and UpdatePvpStartTimer starts it later.
	/// </summary>
	public void StartTimer(long timerDeltaMs = 0)
	{
		if (waitingOpponentAndTimerDialog != null && waitingOpponentAndTimerDialog.gameObject.activeSelf)
		{
			_needEnableTimer = true;
			return;
		}

		// A preset static start time is used once and then cleared.
		if (timerStartTime != 0)
		{
			_timerStart = timerStartTime - timerDeltaMs;
			timerStartTime = 0;
		}
		else
		{
			_timerStart = GameUtils.CurrentTime() - timerDeltaMs;
			// For AFK, the start is moved earlier by the difference between the turn times, so
			// exactly the AFK turn time remains. For example, 30000 and 10000 leave 10000.
			if (_isAfk)
			{
				_timerStart -= GameParameters.pvpTurnTime - GameParameters.pvpAfkTurnTime;
			}
			else
			{
				Unit currentUnit = SingletonOneScene<GameLogic>.Instance().GetCurrentUnit();
				// Each action left above two adds half a turn, and each below two takes half away.
				// For example, with a 30000 turn, 3 actions give 45000 and 1 action gives 15000.
				int turnDeltaTime = currentUnit != null ? ((currentUnit.GetActionsLeft() - 2) * GameParameters.pvpTurnTime / 2) : 0;
				_timerStart += turnDeltaTime;
			}
		}

		_needEnableTimer = false;

		RemoveTimerWarning();

		timerPanel.SetActive(true);
	}

	private void RemoveTimerWarning()
	{
		_isTimerTweenActivated = false;
		UIUtils.ResetTweens(timerLabel.gameObject);
	}

	public void StopTimer()
	{
		timerPanel.SetActive(false);
	}

	/// <summary>
	/// Each action point received adds half a turn to the remaining time. For example, with a 30000
	/// turn, 2 points add 30000. Nothing changes when the timer is off or the player is AFK. A
	/// running warning is cleared straight away.
	/// </summary>
	public void UnitRecievedActionPoints(int pointsCount)
	{
		if (!timerPanel.activeSelf || _isAfk)
			return;

		_timerStart += (GameParameters.pvpTurnTime / 2 * pointsCount);

		if (_isTimerTweenActivated)
		{
			RemoveTimerWarning();
			return;
		}
	}

	/// <summary>
	/// The move hint is shown only in the early missions of the chain, up to chain index 3, and
	/// only while the hand holds no move card. A last mission not found in the chain gives -1,
	/// which also counts as early.
	/// </summary>
	public bool NeedShowMoveHint()
	{
		if (_unit == null || _unit.GetServerUnit() == null || ServerRequest.account == null)
			return false;

		// The last mission is looked up once and cached for the rest of the scene.
		if (_lastMissionId == -1)
			_lastMissionId = Utils.FindLastMission(ServerRequest.account);

		List<int> chain = SelroVan.GameData.MissionsDB.GetMissionsChain();

		int missionIndex = chain.FindIndex((int missionId) => { return missionId == _lastMissionId; });

		if (missionIndex > 3)
		{
			return false;
		}

		bool hasMoveCard = _unit.GetHand().Exists((SelroVan.GameData.CardData card) =>
		{
			return card != null && card.IsMove();
		});

		if (hasMoveCard)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Shows and animates the small move hint only when the caller allows it and NeedShowMoveHint
	/// agrees.
	/// </summary>
	void UpdateMoveHint(bool visible)
	{
		if (smallMoveHint == null)
			return;

		bool shouldShow = visible && NeedShowMoveHint();

		UIUtils.SetActive(smallMoveHint, shouldShow, false);
		if (shouldShow)
			UIUtils.PlayTweens(smallMoveHint, true, true, false);
	}

	public void ShowWaitingOpponentDialog()
    {
        if (waitingOpponentAndTimerLabel == null)
            return;
        UIUtils.SetActive(waitingOpponentAndTimerDialog, true, false);
        waitingOpponentAndTimerLabel.text = LocalizationUtils.LocalizeText("label_pvp_waiting_opponent");
    }

    /// <summary>
    /// Starts the pre-game countdown only once per scene. Later calls do nothing.
    /// </summary>
    public void ShowPvpStartTimer(float duration)
	{
		if (_pvpStartTimerWasActivated || waitingOpponentAndTimerLabel == null)
			return;

		_pvpStartTimerWasActivated = true;

		UIUtils.SetActive(waitingOpponentAndTimerDialog, true, false);
		StartCoroutine(UpdatePvpStartTimer(duration));
	}

	/// <summary>
	/// Counts down by frame time and shows the seconds rounded up. For example, 2.3 left shows 3.
	/// The loop runs at least one frame. At the end it closes the dialog and starts a timer that
	/// StartTimer had deferred.
	/// </summary>
	IEnumerator UpdatePvpStartTimer(float duration)
	{

		float timer = duration;
		do
		{
			timer -= Time.deltaTime;
			waitingOpponentAndTimerLabel.text = LocalizationUtils.LocalizeText("label_pvp_start_timer", Mathf.CeilToInt(timer));
			yield return null;
		}
		while (timer > 0);

		UIUtils.SetActive(waitingOpponentAndTimerDialog, false, false);
		if (_needEnableTimer)
			StartTimer();
	}

	public bool IsPvpStartTimerWasActivated()
	{
		return _pvpStartTimerWasActivated;
	}

	public void HidePvpStartTimer()
	{
		UIUtils.SetActive(waitingOpponentAndTimerDialog, false, false);
	}

	private bool IsPvp()
	{
		return ServerRequest.isPvp;
	}

	/// <summary>
	/// False until Start has assigned the quest manager, so checks made in Awake do not treat the
	/// game as an arena.
	/// </summary>
	private bool IsPveArena()
	{
		return _questManager != null && _questManager.IsArena();
	}

	private bool IsSkullsArena()
	{
		return _questManager != null && _questManager.IsSkullsArena();
	}

	public void OnDontShowEndTurnDialogClick(GameObject sender)
	{
		SettingsUI.OnDontShowEndTurnDialogClick(sender);
	}
}
