/*
 * Shows one reward: RewardType's integer value picks the icon in rewardIcons to enable, and the
 * type decides whether a number, a card, a rarity icon or a mate portrait is filled in.
 * SetupByRewardId uses only the first item of a reward list. Each setup first resets all icons and
 * the text, and then resets and stops the tweener.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public class RewardContainerUI : MonoBehaviour
{
	[SerializeField]
	private CardUI cardPrefab;
	[SerializeField]
	protected UILabel rewardText;
	[SerializeField]
	protected GameObject[] rewardIcons = new GameObject[10];

	protected UITweener _tweener;
	private bool _isInited = false;
	CardUI _cardUI;

	/// <summary>
	/// Caches the tweener on the first call; returns false on that call and true on every later
	/// one.
	/// </summary>
	protected virtual bool Init()
	{
		if(!_isInited)
		{
			_tweener = GetComponent<UITweener>();
			_isInited = true;
			return false;
		}
		return true;
	}

	public void SetupByRewardId(int rewardId)
	{
		RewardItemData[] reward = RewardsDB.TryGetRewards(rewardId);
		// An empty reward list leaves the display as it was.
		if (reward.Length > 0)
			SetupByReward(reward[0].value, reward[0].type);
	}

	public void SetupByReward(int value, RewardType rewardType)
	{
		Init();

		ResetIcons();

		// The enum value is used as an index, so rewardIcons must follow RewardType's order; a
		// value past the array's end throws.
		int index = (int)rewardType;

		UIUtils.SetActive(rewardIcons[index], true);

		switch (rewardType)
		{
			case RewardType.RandomCard://Random card by rarity
				SetupRandomCard (value);
				break;

			case RewardType.SpecificCard://Specific card
				SetupCard (value);
				break;
			case RewardType.Mate:
				SetupMatePortrait(value);
				break;
			default:
				rewardText.text = value.ToString();
				break;
		}

		// Leaves the tween at its start and disabled, ready to be played.
		if (_tweener != null) 
		{
			_tweener.ResetToBeginning();
			_tweener.enabled = false;
		}

	}

	void ResetIcons()
	{
		rewardText.text = string.Empty;
		
		for(int i = 0; i < rewardIcons.Length; i++)
		{
			UIUtils.SetActive(rewardIcons[i], false);
		}

		if (_cardUI)
			_cardUI.HideCardImage();
	}

	/// <summary>
	/// The card is made once under the SpecificCard icon with a drag-scroll view; an unknown card
	/// id leaves it hidden by ResetIcons.
	/// </summary>
	void SetupCard(int cardId)
	{
		if (_cardUI == null && cardPrefab != null) 
		{
			_cardUI = ((CardUI)Instantiate (cardPrefab));
            Utils.ParentTo(_cardUI.gameObject, rewardIcons[(int)RewardType.SpecificCard].transform);
			_cardUI.gameObject.AddComponent<UIDragScrollView>();
		}

		CardData data = CardsDB.Get(cardId);
		if (data != null && _cardUI != null) 
		{
			_cardUI.HideCardImage();
			_cardUI.SetCard(data, true);
		}
	}

	void SetupRandomCard(int craftLevel)
	{
		int minimalCardRarity = GameUtils.GetMinimalCardRarity (craftLevel);

		// The minimal rarity names the sprite, e.g. rarity 2 gives "rarity_2", set on the icon's
		// UISprite or, if it has none, by enabling only the child with that name.
		string spriteName = string.Format("rarity_{0}", minimalCardRarity);

		UISprite uiSprite = rewardIcons[(int)RewardType.RandomCard].GetComponent<UISprite>();
		if(uiSprite != null)
		{
			uiSprite.spriteName = spriteName;
		}
		else
		{
			Transform container = rewardIcons[(int)RewardType.RandomCard].transform;
			
			int count = container.childCount;
			for(int i = 0; i < count; ++i)
			{
				Transform child = container.GetChild(i);
				UIUtils.SetActive(child.gameObject, child.name == spriteName, false);
			}
		}
		rewardText.text = "?";
	}

	void SetupMatePortrait(int mateId)
	{
		// The mate id is offset by one before the cast to PlayerUnits.
		int unitDataId = ServerRequest.account.GetPlayerUnitDataId((AccountData.PlayerUnits)(1+mateId));
		UnitData unitData = UnitsDB.Get(unitDataId);
		if (unitData == null)
			return;
		
		// The loop does not stop at a match, so the last matching character sets the text and
		// portrait.
		foreach (CharacterData data in CharactersDB.Iterator())
		{
			if (data.defaultUnitPrefabId == unitData.defaultPrefabId)
			{
				rewardText.text = Localization.Get(string.Format("mate_name_{0}", mateId));
				rewardIcons[(int)RewardType.Mate].GetComponent<UITexture>().mainTexture = GameMessageUI.GetPortrait(data.portrait);
			}
		}
	}
}
