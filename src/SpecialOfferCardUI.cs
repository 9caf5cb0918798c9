/*
 * A booster card cell that can also show how many copies of one card it stands for and a
 * currency-style reward with a matching icon. The offer screen fills in both values and turns
 * rotation off.
 */
using UnityEngine;
using SelroVan.GameData;


public class SpecialOfferCardUI : BoosterCardUI
{
    public GameObject countLabelContainer;
    public UILabel countLabel;

    public GameObject cashRewardParent;
    public GameObject[] cashRewardIcons = new GameObject[5];
    public UILabel cashRewardValue;

    private int _cardsCount;

    public int GetCardsCount()
    {
        return _cardsCount;
    }

    public void SetCardsCount(int count)
    {
        _cardsCount = count;
        countLabel.text = count.ToString();
        // A count of zero hides both the count label and the card image, so a cell can carry only
        // a cash reward.
        countLabelContainer.SetActive(count > 0);
        GetCardUI().gameObject.SetActive(count > 0);
    }

    protected override bool AllowCardRotation()
    {
        return false;
    }

    public void SetCashReward(SelroVan.GameData.RewardType rewardType, int rewardValue)
    {   
        cashRewardParent.SetActive(rewardValue >0);

        for (int i = 0; i < cashRewardIcons.Length; i++)
        {
            // The icon index is the reward type's integer value minus 2: a type whose value is 2
            // lights icon 0. Values outside 2 to 6 leave every icon hidden.
            UIUtils.SetActive(cashRewardIcons[i], i == (int)rewardType - 2, false);
        }

        cashRewardValue.text = rewardValue.ToString();        
    }
}
