/*
 * Builds one challenge row on a victory screen from a quest event: the description text, a steel
 * or gold plate, the mission icons and a set of reward widgets. Init must run first. It works out
 * whether the challenge is completed right now or was completed earlier. It also hands the rewards
 * to each RewardUI, which totals its own reward kind. StartCompleteAnimation then plays the
 * steel-to-gold change only for challenges completed now. The two parameterless methods show the
 * skull icon and fire the stored callback.
 */
using System;
using System.Linq;
using UnityEngine;
using SelroVan.GameData;
using SelroVan.QuestEvents;

/// <summary>
/// Fields are assigned in the Inspector; rewardsUI holds one RewardUI per reward kind shown.
/// </summary>
public class VictoryChallengeUI : MonoBehaviour {
	[Serializable]
	public class RewardUI {
		public enum RewardType {
			Credits = 0,
			Parts,
			Cards,
			ReviveRunes,
			CraftRunes,
			Boosters,
			Bonus,
		}

		public RewardType type;
		public GameObject root;
		public UILabel valueLabel;
		public UISprite cardRarity;
		public UISprite cardRarityBack;

		public string[] rarityBackSpriteNames;
		public string raritySpritePrefix;
		public CardUI cardUIPrefab;

		CardUI _cardUI;

		/// <summary>
		/// Creates the card view once and parents it under root with zero local position and unit
		/// scale; later calls reuse it. Bonus cards also show rage fire.
		/// </summary>
		public void CreateCardUI() {
			if(cardUIPrefab != null && _cardUI == null) {
				_cardUI = (CardUI)Instantiate(cardUIPrefab);

				_cardUI.transform.parent = root.transform;
				_cardUI.transform.localPosition = Vector3.zero;
				_cardUI.transform.localScale = Vector3.one;
				_cardUI.SetCanRotate(true);

				if(type == RewardType.Bonus)
					_cardUI.SetRageFireVisible(true);
			}
		}

		/// <summary>
		/// Only hides the card image; the instance is kept for reuse.
		/// </summary>
		public void ClearCardUI() {
			if(_cardUI != null)
				_cardUI.HideCardImage();
		}

		/// <summary>
		/// When complete and precalculated rewards exist, those replace the database list. value
		/// counts card rewards but sums the amounts of the other kinds.
		/// </summary>
		public void SetRewards(RewardItemData[] rewardsDB, bool isComplete = false, bool isReusable = false, System.Collections.Generic.List<RewardItemData> precalcRewards = null) {
			CreateCardUI();
			RewardItemData[] rewards = (isComplete && precalcRewards != null) ? precalcRewards.ToArray() : rewardsDB;

			if(rewards == null) {
				root.gameObject.SetActive(false);
				return;
			}

			int value = 0;
			// Starts at 4 and is used when no card reward changes it, giving the sprite
			// raritySpritePrefix + "4".
			int cardRarityId = 4;
			bool chestReward = false;
			bool hasCashFromRangeReward = false;

			CardData bonusCard = null;
			foreach(var reward in rewards) {
				// Set before the probability skip and never reset, so a chest entry affects only
				// the rewards that come after it in the array.
				chestReward |= reward.questId.ToLower().Contains("chest");

				// Probability-based rewards count only once the challenge is complete.
				if(reward.IsHaveProbabity() && !isComplete)
					continue;

				if(reward.IsPrecalculatedRandom() && reward.IsCard()) {
					if(type == RewardType.Bonus && reward.value > 0) {
						++value;
						bonusCard = CardsDB.Get(reward.value);
					}
				} else if(type == RewardType.Cards) {
					if(reward.type == SelroVan.GameData.RewardType.RandomCardByRarity) {
						if(!isComplete || chestReward || isReusable) {
							++value;

							// Each random-by-rarity reward overwrites the rarity, while specific
							// cards below only lower it. Example: a rarity-2 specific card
							// followed by a random reward of minimal rarity 3 leaves 3.
							cardRarityId = GameUtils.GetMinimalCardRarity(reward.value);
						}
					} else if(reward.type == SelroVan.GameData.RewardType.SpecificCard) {
						if(!isComplete || chestReward || isReusable) {
							++value;

							bonusCard = CardsDB.Get(reward.value);
							if((int)bonusCard.rarity < cardRarityId) {
								cardRarityId = (int)bonusCard.rarity;
							}
						}
					}
				} else if((type == RewardType.Credits && reward.IsCredits() && (!isComplete || isReusable)) ||
				          (type == RewardType.Parts && reward.IsParts()) ||
				          (type == RewardType.ReviveRunes && reward.IsReviveRunes()) ||
				          (type == RewardType.CraftRunes && reward.IsCraftRunes()) ||
				          (type == RewardType.Boosters && reward.IsBoosters())) {
					value += reward.value;

					if(reward.IsCashFromRange())
						hasCashFromRangeReward = true;
				}
			}

			// Any non-zero total shows the widget, including a negative sum.
			bool hasReward = value != 0;
			root.gameObject.SetActive(hasReward);

			if(valueLabel != null)
				valueLabel.text = string.Format("{0}{1}", value, hasCashFromRangeReward ? "+" : string.Empty);

			// A concrete card takes priority over the rarity sprites when the card view exists.
			if(_cardUI != null && bonusCard != null) {
				_cardUI.SetCard(bonusCard, true);
			} else if(type == RewardType.Cards && value != 0) {
				// A completed chest challenge shows a random card on the common back.
				if(isComplete && chestReward) {
					cardRarityBack.spriteName = rarityBackSpriteNames[0]; // Common bg
					cardRarity.spriteName = raritySpritePrefix + "random";
				} else {
					// rarityBackSpriteNames is indexed 0 common, 1 epic, 2 legendary.
					switch((CardData.Rarity)cardRarityId) {
					case CardData.Rarity.Legendary:
						cardRarityBack.spriteName = rarityBackSpriteNames[2];
						break;
					case CardData.Rarity.Epic:
						cardRarityBack.spriteName = rarityBackSpriteNames[1];
						break;
					default:
						cardRarityBack.spriteName = rarityBackSpriteNames[0]; // Common and Random bg
						break;
					}

					cardRarity.spriteName = raritySpritePrefix + cardRarityId;
				}
			}
		}
	}

	[Serializable]
	public class CompleteIconUI {
		public GameObject completeIcon;
		public GameObject completeIconBack;
		public GameObject incompleteIconBack;

		/// <summary>
		/// Shows exactly one of the two backs.
		/// </summary>
		public void SetCompleteBackVisible(bool complete) {
			completeIconBack.SetActive(complete);
			incompleteIconBack.SetActive(!complete);
		}

		/// <summary>
		/// Sets all three objects alike; Init narrows the backs afterwards.
		/// </summary>
		public void SetVisible(bool visible) {
			completeIcon.SetActive(visible);
			completeIconBack.SetActive(visible);
			incompleteIconBack.SetActive(visible);
		}
	}
	
	public UILabel text;
	public CompleteIconUI mainMissionIcons;
	public CompleteIconUI additionalMissionIcons;
	public UIGrid rewardsContainer;
	public RewardUI[] rewardsUI;
	public UISprite background;
	public GameObject completeEffectPrefab;
	public GameObject completeIconEffectPrefab;
	public string goldPlateSpriteName;
	public string steelPlateSpriteName;
	public UIPlaySound steelToGoldChangeSound;
	public UIPlaySound skullAppearSound;

	public QuestEvent questEvent { get; private set; }
	public bool isCompleteNow { get; private set; }

	Action _onEndAnimation;
	CompleteIconUI _completeIcons;

	/// <summary>
	/// A non-challenge event returns after setting questEvent, leaving isCompleteNow false.
	/// </summary>
	public void Init(QuestEventManager eventManager, QuestEvent e, bool isMainMission) {
		questEvent = e;

		if(!questEvent.IsChallenge())
			return;

		_completeIcons = isMainMission ? mainMissionIcons : additionalMissionIcons;

		mainMissionIcons.SetVisible(isMainMission);
		additionalMissionIcons.SetVisible(!isMainMission);

		string descText = Localization.Get(questEvent.GetTextId());
		// Cuts the text at the first '&', e.g. "Win fast & more" becomes "Win fast"; a leading '&'
		// keeps the whole text.
		int i = descText.IndexOf('&');
		if(i > 0) {
			descText = descText.Remove(i);
			descText = descText.TrimEnd(' ');
		}
		text.text = descText;
		if(questEvent.IsVictoryQuest()) {
			text.text = LocalizationUtils.LocalizeText("label_mission_complete");
		}

		bool wasComplete = ServerRequest.account.IsChallengeCompleted(questEvent.challengeId);
		bool complete = wasComplete && questEvent.IsComplete();
		bool reusable = questEvent.IsReusable();

		// A non-reusable victory challenge already completed when the manager initialised does not
		// count as completed now.
		if(eventManager != null && questEvent.IsVictoryQuest() && !questEvent.IsReusable()) {
			complete &= !eventManager.isVictoryChallengeCompletedOnInit;
		}

		isCompleteNow = complete;
		// Earlier completion gets the gold plate and icon at once, without animation.
		bool wasCompleteBefore = wasComplete && !isCompleteNow && !reusable;
		background.spriteName = wasCompleteBefore ? goldPlateSpriteName : steelPlateSpriteName;
		_completeIcons.SetCompleteBackVisible(wasCompleteBefore);

		_completeIcons.completeIcon.SetActive(wasCompleteBefore);

		RewardItemData[] rewards = questEvent.GetRewards();
		foreach(var rui in rewardsUI) {
			rui.SetRewards(rewards, isCompleteNow, questEvent.isReusable,
			               eventManager != null ? eventManager.GetPrecalculatedChallengeRewarsdForUserAndChallenge(
				               ServerRequest.account.id, questEvent.challengeId) : null);
		}

		rewardsContainer.Reposition();
		rewardsContainer.repositionNow = true;

		if(isCompleteNow) {
			string name = completeEffectPrefab.name;
			// The prefab fields are replaced by the spawned instances, keeping the original name,
			// so StartCompleteAnimation activates the instance.
			completeEffectPrefab = completeEffectPrefab.InstatiateAndParentGO(background.transform, false);
			completeEffectPrefab.name = name;

			completeIconEffectPrefab = completeIconEffectPrefab.InstatiateAndParentGO(_completeIcons.completeIcon.transform, true);

			// The skull stays hidden until OnEnableCompleteIcon.
			_completeIcons.completeIcon.SetActive(false);
		} else {
			rewardsContainer.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Does nothing unless Init marked the challenge completed now.
	/// </summary>
	public void StartCompleteAnimation(Action onEndAnimation) {
		if(!isCompleteNow)
			return;

		_onEndAnimation = onEndAnimation;

		completeEffectPrefab.SetActive(true);

		background.spriteName = goldPlateSpriteName;
		background.animation.Play();

		if(steelToGoldChangeSound != null)
			steelToGoldChangeSound.Play();

		_completeIcons.SetCompleteBackVisible(true);
	}

	/// <summary>
	/// Runs the stored callback once and clears it, so repeated calls do nothing.
	/// </summary>
	void OnEndCompleteAnimation() {
		if(_onEndAnimation != null) {
			_onEndAnimation();
			_onEndAnimation = null;
		}
	}

	void OnEnableCompleteIcon() {
		_completeIcons.completeIcon.SetActive(true);

		if(skullAppearSound != null)
			skullAppearSound.Play();
	}
}
