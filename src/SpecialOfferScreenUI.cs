/*
 * Turns the offer's reward list into card cells and shows them when the screen activates.
 * InitCardsUI must run first, because it sets _uniqueRewardsCount, which ShowCards reads to decide
 * how many cells to show. Repeated specific cards merge into one cell with a higher count, and
 * each listed currency-type reward takes a cell of its own. Cells are pooled and reused across
 * activations.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using SelroVan.GameData;



public class SpecialOfferScreenUI : StarterPackScreenUI
{
    public UILabel MessageLabel;
    public SpecialOfferCardUI cardContainerPrefab;
    public UIScrollView scrollView;
    public UIGridCentered gridContainer;

    /// <summary>
    /// The pool only grows. Cells from index 0 up to _uniqueRewardsCount minus 1 are the ones in
    /// use.
    /// </summary>
    private List<SpecialOfferCardUI> cardsUI = new List<SpecialOfferCardUI>();
    private int _uniqueRewardsCount = 0;

    protected override void OnActivated()
    {
        base.OnActivated();

        if (_suggestionInfo == null)
            return;

        InitCardsUI();
        ShowCards();

        gridContainer.Reposition();

        // The position is zeroed now, and the scroll view is reset again one second later, after
        // the staggered show calls have begun.
        scrollView.transform.localPosition = Vector3.zero;
        StartCoroutine(RepositionScrollViewDelayed());
    }
    IEnumerator RepositionScrollViewDelayed()
    {        
        yield return new WaitForSeconds(1.0f);
        scrollView.ResetPosition();
    }
    IEnumerator ShowCardsWithDelay()
    {
        yield return new WaitForSeconds(0.5f);

        ShowCards();
    }
    
    protected override void OnDeactivated()
    {
        base.OnDeactivated();

        foreach (SpecialOfferCardUI cardUI in cardsUI)
        {
            // Cells stay in the pool, so only their images are hidden here.
            cardUI.HideCardImage();
        }
    }

    void InitCardsUI()
    {
        if (_suggestionInfo == null)
            return;

        SelroVan.GameData.RewardItemData[] rewards = _suggestionInfo.GetRewards();

        // One cell per reward entry is the upper bound on unique rewards, so the indexing below
        // stays within the list. UIDragScrollView lets drags that start on a card scroll the view.
        while (rewards.Length > cardsUI.Count)
        {
            SpecialOfferCardUI cardUI = (SpecialOfferCardUI)Object.Instantiate(cardContainerPrefab);
            cardUI.Init();
            Utils.ParentTo(cardUI.gameObject, gridContainer.transform);

            if (cardUI.GetCardUI() != null)
                cardUI.GetCardUI().gameObject.AddComponent<UIDragScrollView>();

            cardsUI.Add(cardUI);            
        }

        // Every pooled cell is hidden and cleared. A cash value of 0 hides its cash panel.
        for (int i = 0; i < cardsUI.Count; i++)
        {
            if (cardsUI[i] != null)
            {
                cardsUI[i].gameObject.SetActive(false);
                cardsUI[i].SetCardsCount(0);
                cardsUI[i].SetCashReward(SelroVan.GameData.RewardType.RandomCard, 0);
            }
        }

        _uniqueRewardsCount = 0;
        // Maps each reward entry to its cell, so that later duplicates can find the earlier cell.
        int[] rewardCardIndex = new int[rewards.Length];
        for (int i = 0; i < rewards.Length; i++)
        {
            SelroVan.GameData.RewardItemData rewardItem = rewards[i];

            if (rewardItem.type == SelroVan.GameData.RewardType.SpecificCard)
            {                                
                int j = 0;
                // For example, rewards [A, Credits 100, A] give cell 0 = A ×1 and cell 1 =
                // Credits. The third entry matches j=0, so cell 0 becomes A ×2 and the unique
                // count ends at 2.
                for (; j < i; j++)
                {                    
                    if (rewards[j].type == SelroVan.GameData.RewardType.SpecificCard && rewards[j].value == rewardItem.value)
                    {
                        int index = rewardCardIndex[j];
                        cardsUI[index].SetCardsCount(cardsUI[index].GetCardsCount()+1);
                        rewardCardIndex[i] = index;
                        break;
                    }
                }
                if (j == i) // this card is uniqu card of this rewards list
                {
                    _uniqueRewardsCount++;
                    rewardCardIndex[i] = _uniqueRewardsCount-1;
                    CardData cardData = CardsDB.Get(rewardItem.value);
                    // When no card data is found, the slot is still counted but shows no card and
                    // a count of 0.
                    if (cardData != null)
                    {                        
                        cardsUI[_uniqueRewardsCount-1].SetCard(cardData.id);
                        cardsUI[_uniqueRewardsCount-1].SetCardsCount(1);
                    }
                }
            }
            else if(rewardItem.type==SelroVan.GameData.RewardType.Credits 
                 || rewardItem.type==SelroVan.GameData.RewardType.Parts 
                 || rewardItem.type==SelroVan.GameData.RewardType.ReviveRunes
                 || rewardItem.type==SelroVan.GameData.RewardType.CraftRunes
                 || rewardItem.type==SelroVan.GameData.RewardType.Boosters)
            {
                _uniqueRewardsCount++;
                cardsUI[_uniqueRewardsCount-1].SetCashReward(rewardItem.type, rewardItem.value);
            } 
            
        }
    }

    void ShowCards()
    {
        // With nothing to show, the screen closes. The loop below then leaves every cell hidden.
        if (_uniqueRewardsCount == 0)
            CloseScreen();

        float delay = 0.0f;
        for (int i = 0; i < cardsUI.Count; i++)
        {
            cardsUI[i].gameObject.SetActive(false);

            if (i < _uniqueRewardsCount)
            {
                cardsUI[i].gameObject.SetActive(true);                
                cardsUI[i].Show(delay);
                cardsUI[i].DisableRotation();
                // Show delays step by 0.2 s: 0, 0.2, 0.4 and so on.
                delay += 0.2f;                
            }
        }
    }
}
