/*
 * Guides a deck edit as a phase machine that starts at RemoveOldCard. The player clicks the first
 * card in deckGrid, then the first card in cardsGrid, and the tutorial then ends. Any click routed
 * to this object, as generic handler, marks the step done and hides the message. OnProcess then
 * advances through GetNextPhase and PrepareCurrentPhase. If a grid is missing or empty, the phase
 * jumps straight to EndTutorial and input is unpinned.
 */
using UnityEngine;
using SelroVan.GameData;

public class DeckEditorTutorial : AbstractTutorial
{
	private enum TutorialPhase
	{
		SelectDeck,
		RemoveOldCard,
		SelectCardContainer,
		SelectCard,
		EndTutorial
	}

	public GameObject deckEditorScreen;
	public GameObject deckButton;
	public GameObject deckGrid;
	public GameObject cardsGrid;
	public GameObject cardScreen;

	public int cardToAddId = -1;
	public int cardToRemoveId = -1;
	public int cardIndex;

	private TutorialPhase _currentPhase = TutorialPhase.RemoveOldCard;

	private bool _buttonClicked;

	protected override void OnPrepare()
	{
		UICamera.genericEventHandler = gameObject;
		UICamera.fixedInputHandler = gameObject;

		PrepareCurrentPhase();
	}

	protected override bool NeedStartTutorial()
	{
		if (!base.NeedStartTutorial())
		{
			return false;
		}

		// A missing screen reference keeps the tutorial from starting.
		return deckEditorScreen != null && deckEditorScreen.activeInHierarchy;
	}

	protected override void OnProcess()
	{
		switch (_currentPhase)
		{
			case TutorialPhase.RemoveOldCard:
				UpdateWaitButtonClick(true);
				break;
			case TutorialPhase.SelectCardContainer:
				UpdateWaitButtonClick(true);
				break;
			case TutorialPhase.SelectCard:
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
		// No check of which object received the click is made, so every click routed here counts.
		_buttonClicked = true;
		HideCurrentMessage();
	}

	private void PrepareCurrentPhase()
	{
		switch (_currentPhase)
		{
			case TutorialPhase.RemoveOldCard:
				{
					ShowMessage(0);

					// The first child of deckGrid is taken as the card to remove. An absent or
					// empty grid ends the tutorial instead.
					Transform firstCardTransform = deckGrid != null && deckGrid.transform.childCount > 0 ? deckGrid.transform.GetChild(0) : null;
					if (firstCardTransform != null)
					{
						UICamera.fixedInputHandler = firstCardTransform.gameObject;
					}
					else
					{
						UICamera.fixedInputHandler = null;
						_currentPhase = TutorialPhase.EndTutorial;
					}
				}
				break;
			case TutorialPhase.SelectCardContainer:
				{
					ShowMessage(1);

					Transform cardTransform = cardsGrid != null && cardsGrid.transform.childCount > 0 ? cardsGrid.transform.GetChild(0) : null;
					if (cardTransform != null)
					{
						UICamera.fixedInputHandler = cardTransform.gameObject;

						// Both the message and the highlight are placed from the chosen card's
						// world position.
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
		}

		// Reset even when the phase jumped to EndTutorial, so a stale click never carries over.
		_buttonClicked = false;
	}

	private TutorialPhase GetNextPhase()
	{
		TutorialPhase nextPhase = _currentPhase;

		switch (_currentPhase)
		{
			case TutorialPhase.RemoveOldCard:
				nextPhase = TutorialPhase.SelectCardContainer;
				break;
			case TutorialPhase.SelectCardContainer:
				nextPhase = TutorialPhase.EndTutorial;
				break;
			case TutorialPhase.SelectCard:
				nextPhase = TutorialPhase.EndTutorial;
				break;
		}

		return nextPhase;
	}
}
