/*
 * A tutorial step that points the player at one card in the hand and waits until it is opened.
 * While the step runs, UICamera input is fixed to that card. The step ends once the big card view
 * becomes active, and OnEnd releases the input lock.
 */
using UnityEngine;

public class ChooseCardTutorial : AbstractTutorial
{
    public int cardIndex;

    private GameObject _card;

    protected override bool NeedStartTutorial()
    {
        if (!base.NeedStartTutorial() || _gameUI == null)
        {
            return false;
        }

        GameObject card = GetHandCard();
        // Starts only when the card is visible and no card is already enlarged; otherwise
        // NeedEndTutorial would end the step at once.
        return card != null && card.activeInHierarchy && !_gameUI.bigCardContainer.activeSelf;
    }

    protected override void OnPrepare()
    {
        _card = GetHandCard();
        if (_card == null)
        {
            // Ends if the card is gone by preparation time, so input is never locked to a missing
            // object.
            End();
            return;
        }

        UICamera.fixedInputHandler = _card;

        ShowMessage(0);
        SetHighlightPosition(_card.transform.position);
        SetMessagePositionWithOffsetFromHighlight(_card.transform.position);
    }

    protected override void OnProcess()
    {
    }

    protected override bool NeedEndTutorial()
    {
        return _gameUI.bigCardContainer.activeSelf;
    }

    protected override void OnEnd()
    {
        UICamera.fixedInputHandler = null;
    }

    private GameObject GetHandCard()
    {
        if (_gameUI == null || _gameUI.cardsPanel == null || cardIndex < 0)
        {
            return null;
        }

        // Counts only children that carry SmallCardContainer, so other children don't shift the
        // index; e.g. cardIndex 1 with children card, spacer, card picks the third child.
        int index = 0;
        foreach (Transform child in _gameUI.cardsPanel)
        {
            SmallCardContainer container = child.GetComponent<SmallCardContainer>();
            if (container == null)
            {
                continue;
            }
            if (index == cardIndex)
            {
                return container.gameObject;
            }
            index++;
        }
        return null;
    }
}
