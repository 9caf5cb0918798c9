/*
 * Walks the player through the craft screen as a phase machine. OnPrepare takes over input and
 * prepares the current phase. Each OnProcess moves on only when the pinned object was clicked and
 * the phase's extra condition holds, and PrepareCurrentPhase then pins the next object, shows its
 * message and clears the click flag. Part1 goes OpenScreen, ClickCraftButton, AfterCraftMessage,
 * EndTutorial. Part2 goes OpenScreen, SelectCraftLevel and CraftChanceMessage, then
 * SelectCraftRune and ClickCraftButton when runes exist, then AfterCraftMessage.
 */
using UnityEngine;

public class CraftTutorial : AbstractTutorial
{
	public enum TutorialPart
	{
		Part1,
		Part2
	}

	private enum TutorialPhase
	{
		OpenScreen,
		SelectCraftLevel,
		CraftChanceMessage,
		SelectCraftRune,
		ClickCraftButton,
		AfterCraftMessage,
		ClickBackButton,
		EndTutorial
	}

	public TutorialPart tutorialPart;

	public GameObject enterCraftScreenButton;
	public CraftScreen craftScreen;

	public GameObject extremeCraftLevel;

	private TutorialPhase _currentPhase;
	private bool _buttonClicked;

	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
		{
			return false;
		}

		// If the screen is already open, the opening phase is skipped and the part's first
		// in-screen phase is used instead.
		if (craftScreen.gameObject.activeInHierarchy)
		{
			if (tutorialPart == TutorialPart.Part1)
			{
				_currentPhase = TutorialPhase.ClickCraftButton;
			}
			else
			{
				_currentPhase = TutorialPhase.SelectCraftLevel;
			}
		}

		// Starts when either the enter button or the craft screen itself is visible.
		return enterCraftScreenButton.activeInHierarchy || craftScreen.gameObject.activeInHierarchy;
	}

	protected override void OnPrepare()
	{
		UICamera.genericEventHandler = gameObject;
		UICamera.fixedInputHandler = gameObject;

		PrepareCurrentPhase();
	}

	protected override void OnProcess()
	{
		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				UpdateWaitButtonClick(craftScreen.gameObject.activeSelf);
				break;
			case TutorialPhase.SelectCraftLevel:
			case TutorialPhase.CraftChanceMessage:
			case TutorialPhase.SelectCraftRune:
				UpdateWaitButtonClick(true);
				break;
			case TutorialPhase.ClickCraftButton:
				// The craft click counts only once the screen's controls blocker is inactive, so
				// the next message waits for it.
				UpdateWaitButtonClick(!craftScreen.controlsBlocker.activeSelf);
				break;
			case TutorialPhase.AfterCraftMessage:
			case TutorialPhase.ClickBackButton:
				UpdateWaitButtonClick(true);
				break;
		}
	}

	protected void UpdateWaitButtonClick(bool additionalConditionResult)
	{
		if (_buttonClicked && additionalConditionResult)
		{
			_currentPhase = GetNextPhase();
			PrepareCurrentPhase();
		}
	}

	protected override bool NeedEndTutorial()
	{
		return _currentPhase == TutorialPhase.EndTutorial;
	}

	protected override void OnEnd()
	{
		UICamera.genericEventHandler = null;
		UICamera.fixedInputHandler = null;
	}

	private void OnClick()
	{
		// Only clicks on the currently pinned object count, and its message is hidden right away.
		if (UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler)
		{
			_buttonClicked = true;
			HideCurrentMessage();
		}
	}

	private void PrepareCurrentPhase()
	{
		bool isPart1 = tutorialPart == TutorialPart.Part1;

		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				UICamera.fixedInputHandler = GetButtonGameObject(enterCraftScreenButton);
				ShowMessage(0);
				break;
			case TutorialPhase.SelectCraftLevel:
				UICamera.fixedInputHandler = GetButtonGameObject(extremeCraftLevel);
				ShowMessage(1);
				break;
			case TutorialPhase.CraftChanceMessage:
				ShowMessage(2);
				// Message phases pin the hint window's close collider, so closing the hint is the
				// click that advances.
				EnableMessageCollider(2);
				UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
				break;
			case TutorialPhase.SelectCraftRune:
				UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.enhancedCraftButton.gameObject);
				ShowMessage(3);
				break;
			case TutorialPhase.ClickCraftButton:
				UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.craftButton.gameObject);
				// Part1 has fewer messages, so this step shows message 1 in Part1 and message 4 in
				// Part2.
				ShowMessage(isPart1 ? 1 : 4);
				break;
			case TutorialPhase.AfterCraftMessage:
				ShowMessage(isPart1 ? 2 : 5);
				EnableMessageCollider(isPart1 ? 2 : 5);
				UICamera.fixedInputHandler = _owner.GetHintWindow().closeCollider.gameObject;
				break;
			case TutorialPhase.ClickBackButton:
				UICamera.fixedInputHandler = GetButtonGameObject(craftScreen.GetFrameInstance().leftButton.gameObject);
				ShowMessage(6);
				break;
			case TutorialPhase.EndTutorial:
				UICamera.fixedInputHandler = gameObject;
				break;
		}

		// Cleared after every phase setup so a click from the previous phase cannot advance the
		// new one.
		_buttonClicked = false;
	}

	private TutorialPhase GetNextPhase()
	{
		TutorialPhase nextPhase = _currentPhase;
		bool isPart1 = tutorialPart == TutorialPart.Part1;

		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				nextPhase = isPart1 ? TutorialPhase.ClickCraftButton : TutorialPhase.SelectCraftLevel;
				break;
			case TutorialPhase.SelectCraftLevel:
				nextPhase = TutorialPhase.CraftChanceMessage;
				break;
			case TutorialPhase.CraftChanceMessage:
				// When the rune count computed from the account's cash is 0 or less, the rune and
				// craft steps are skipped and the tutorial ends.
				int runesNum = OperationsCalculator.GetCraftRunes(ServerRequest.account.cash);
				if (runesNum > 0)
				{
					nextPhase = TutorialPhase.SelectCraftRune;
				}
				else
				{
					nextPhase = TutorialPhase.EndTutorial;
				}
				break;
			case TutorialPhase.SelectCraftRune:
				nextPhase = TutorialPhase.ClickCraftButton;
				break;
			case TutorialPhase.ClickCraftButton:
				nextPhase = TutorialPhase.AfterCraftMessage;
				break;
			case TutorialPhase.AfterCraftMessage:
				nextPhase = TutorialPhase.EndTutorial;
				break;
			case TutorialPhase.ClickBackButton:
				nextPhase = TutorialPhase.EndTutorial;
				break;
		}

		return nextPhase;
	}
}
