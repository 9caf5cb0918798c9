/*
 * Guides either card disassembly or evolution on a DeckCardsEditor2UI screen as a phase machine
 * chosen by tutorialPart. Both parts open the screen, pick the card container at cardIndex, then a
 * card in the selected row, then the mode button. Disassemble then clicks disassemble once per
 * copy, while Evolve clicks evolveButton and waits for the upgrade animation. Both finish by
 * confirming and going back through leftButton2. Clicks count only on the pinned object, and
 * PrepareCurrentPhase pins the next object and clears the click flag. An out-of-range container or
 * card jumps to EndTutorial.
 */
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;

public class DisassembleEvolveTutorial : AbstractTutorial
{
	public enum TutorialPart
	{
		Disassemble,
		Evolve
	}

	private enum TutorialPhase
	{
		OpenScreen,
		SelectDisassembleMode,
		SelectCardContainer,
		SelectCard,
		ClickDisassemble,
		ClickEvolve,
		ClickConfirmButton,
		ClickBackButton,
		EndTutorial
	}

	public TutorialPart tutorialPart;

	public GameObject enterScreenButton;
	public DeckCardsEditor2UI screen;
	public GameObject evolveButton;

	public int cardId = -1;
	public int cardIndex;

	private TutorialPhase _currentPhase;
	private bool _buttonClicked;

	/// <summary>
	/// -1 means the copy count has not yet been read from the source card; it is read on the first
	/// ClickDisassemble update.
	/// </summary>
	private int _cardsNum = -1;

	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
		{
			return false;
		}

		return enterScreenButton.activeInHierarchy;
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
				// The entry click counts only after the screen has actually become active.
				if (_buttonClicked && screen.gameObject.activeSelf)
				{
					_currentPhase = GetNextPhase();
					PrepareCurrentPhase();

					// set cardId
					if (cardId != -1)
					{
						screen.cardsTable.GetCollection().SetSpecialFirstCardId(cardId);
					}
				}
				break;
			case TutorialPhase.SelectDisassembleMode:
				UpdateWaitButtonClick(true);
				break;
			case TutorialPhase.SelectCardContainer:
				// True once no tween on selectedCardsRoot is still playing, so the card step is
				// set up only after that row settles.
				bool tweensPlayed = !UIUtils.IsTweensPlay(screen.cardsTable.selectedCardsRoot);
				UpdateWaitButtonClick(tweensPlayed);
				break;
			case TutorialPhase.SelectCard:
				UpdateWaitButtonClick(true);
				break;
			case TutorialPhase.ClickDisassemble:
				// Each disassemble click removes one copy from the local count and re-prepares the
				// same phase. For example, with 3 copies the first two clicks leave 2 and then 1,
				// each showing the phase again. The third click leaves 0, and the phase then
				// advances once the undo button's collider is enabled.
				if (_cardsNum == -1)
				{
					_cardsNum = screen.sourceCard.cardsNum;
				}

				bool endCondition = _cardsNum == 0;

				if (_buttonClicked && !endCondition)
				{
					--_cardsNum;
					_cardsNum = Mathf.Clamp(_cardsNum, 0, int.MaxValue);

					endCondition = _cardsNum == 0;

					if (!endCondition)
					{
						PrepareCurrentPhase();
					}
				}
				if (endCondition)
				{
					// The click flag is still set from the last disassemble click, so only the
					// undo collider condition is still awaited.
					UpdateWaitButtonClick(screen.undoButton.colliderToResize.enabled);
				}
				break;
			case TutorialPhase.ClickEvolve:
				// A panel without an animation counts as finished.
				UpdateWaitButtonClick(screen.upgradePanel.animation == null || !screen.upgradePanel.animation.isPlaying);
				break;
			case TutorialPhase.ClickConfirmButton:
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
		if (UICamera.lastObjectThatReceivedMessage == UICamera.fixedInputHandler)
		{
			_buttonClicked = true;
			HideCurrentMessage();
		}
	}

	private void PrepareCurrentPhase()
	{
		bool isDisassemble = tutorialPart == TutorialPart.Disassemble;

		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				UICamera.fixedInputHandler = GetButtonGameObject(enterScreenButton);
				ShowMessage(0);
				break;
			case TutorialPhase.SelectDisassembleMode:
				// Both parts use this phase for their mode button: disassemble mode with message
				// 1, or upgrade mode with message 6.
				UICamera.fixedInputHandler = GetButtonGameObject((isDisassemble ? screen.disassembleModeButton : screen.upgradeModeButton).gameObject);
				ShowMessage(isDisassemble ? 1 : 6);
				break;
			case TutorialPhase.SelectCardContainer:
				{
					ShowMessage(isDisassemble ? 2 : 1);

					// cardIndex must lie within the level containers; otherwise input is unpinned
					// and the tutorial ends.
					List<CardLevelsContainer2> cardContainers = screen.cardsTable.GetCardLevelContainers();
					if (cardContainers != null && cardIndex >= 0 && cardIndex < cardContainers.Count)
					{
						UICamera.fixedInputHandler = cardContainers[cardIndex].gameObject;

						Transform cardTransform = cardContainers[cardIndex].transform;
						SetMessagePositionWithOffsetFromHighlight(cardTransform.position);
						SetHighlightPosition(cardTransform.position);

						screen.cardsTable.SetDragDisabled(true);
					}
					else
					{
						UICamera.fixedInputHandler = null;
						_currentPhase = TutorialPhase.EndTutorial;
					}
				}
				break;
			case TutorialPhase.SelectCard:
				{
					ShowMessage(isDisassemble ? 3 : 2);

					// to evolve, the row shows the next level: the card two of the first make
					int index = isDisassemble ? 0 : 1;
					List<CardContainer> cardContainers = screen.cardsTable.GetSelectedCardContainers();
					if (cardContainers != null && cardContainers.Count > index)
					{
						UICamera.fixedInputHandler = cardContainers[index].gameObject;
						if (!isDisassemble)
						{
							screen.cardsTable.selectedCardsGrid.SetTarget(index + 1);
						}

						Transform cardTransform = cardContainers[index].transform;
						SetMessagePositionWithOffsetFromHighlight(cardTransform.position);
						SetHighlightPosition(cardTransform.position);
					}
					else
					{
						UICamera.fixedInputHandler = null;
						_currentPhase = TutorialPhase.EndTutorial;
					}
				}
				break;
			case TutorialPhase.ClickDisassemble:
				UICamera.fixedInputHandler = GetButtonGameObject(screen.disassembleButton.gameObject);
				ShowMessage(4);
				break;
			case TutorialPhase.ClickEvolve:
				UICamera.fixedInputHandler = GetButtonGameObject(evolveButton);
				ShowMessage(3);
				break;
			case TutorialPhase.ClickConfirmButton:
				UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton2.gameObject);
				ShowMessage(isDisassemble ? 5 : 4);
				break;
			case TutorialPhase.ClickBackButton:
				screen.cardsTable.CloseSelectedCard();

				// The back step reuses leftButton2, the same frame button as the confirm step, and
				// shows the next message.
				UICamera.fixedInputHandler = GetButtonGameObject(screen.GetFrameInstance().leftButton2.gameObject);
				ShowMessage(isDisassemble ? 6 : 5);
				break;
			case TutorialPhase.EndTutorial:
				UICamera.fixedInputHandler = gameObject;
				break;
		}

		// Cleared after every setup, including re-entering ClickDisassemble, so one click advances
		// only one step.
		_buttonClicked = false;
	}

	private TutorialPhase GetNextPhase()
	{
		TutorialPhase nextPhase = _currentPhase;
		bool isDisassemble = tutorialPart == TutorialPart.Disassemble;

		switch (_currentPhase)
		{
			case TutorialPhase.OpenScreen:
				// OpenScreen skips SelectDisassembleMode, so the mode is chosen only after a card
				// is selected.
				nextPhase = TutorialPhase.SelectCardContainer;
				break;
			case TutorialPhase.SelectDisassembleMode:
				nextPhase = isDisassemble ? TutorialPhase.ClickDisassemble : TutorialPhase.ClickEvolve;
				break;
			case TutorialPhase.SelectCardContainer:
				nextPhase = TutorialPhase.SelectCard;
				break;
			case TutorialPhase.SelectCard:
				nextPhase = TutorialPhase.SelectDisassembleMode;
				break;
			case TutorialPhase.ClickDisassemble:
				nextPhase = TutorialPhase.ClickConfirmButton;
				break;
			case TutorialPhase.ClickEvolve:
				nextPhase = TutorialPhase.ClickConfirmButton;
				break;
			case TutorialPhase.ClickConfirmButton:
				nextPhase = TutorialPhase.ClickBackButton;
				break;
			case TutorialPhase.ClickBackButton:
				nextPhase = TutorialPhase.EndTutorial;
				break;
		}

		return nextPhase;
	}
}
