/*
 * Shows a player's PvP rating on a shield avatar: the name, the group's coloured widgets, a
 * subgroup label or legendary place, and optional gem rows for progress inside a group. The Setup
 * overloads all lead into SetCurrentRating with no animation. SetRatingWithAnimation instead runs
 * RatingAnim, which animates the gems from the stored rating and then calls SetCurrentRating with
 * animation on, so group, subgroup and legendary change effects can play. _currentPvpRating and
 * _currentLegendaryPlace keep the last shown values, with -1 meaning none yet. InitEffects swaps
 * the effect prefab fields for instances under the shield, and only after that do the fields
 * switched on here refer to those instances.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SelroVan.GameData;
using SelroVan.Events;

public class PvpRatingAvatar : MonoBehaviour
{
	/// <summary>
	/// Gives every listed widget one colour and turns it on; a null array does nothing.
	/// </summary>
	[System.Serializable]
	public class Colorizer
	{
		public UIWidget[] widgets;
		public Color color = Color.white;
		public void ColorizeAndEnable()
		{
		    if(widgets == null)
                return;

		    foreach (UIWidget widget in widgets)
		    {
                widget.color = color;
                widget.gameObject.SetActive(true);
            }
		}
	}

    /// <summary>
    /// Widgets for one rating group; SetCurrentRating picks an entry by its position in
    /// ratingGroups, using the group index from AccountData.GetPvpGroup.
    /// </summary>
    [System.Serializable]
	public class RatingGroupVisual
	{
		public enum Group
		{
			S,
			A,
			B,
			C,
            D,
            E
		}
		
		public Group groupIndex;
		public Colorizer[] widgets;
		
		public void ColorizeAndEnable()
		{
            if (widgets == null)
                return;

            foreach (Colorizer colorizer in widgets)
                colorizer.ColorizeAndEnable();
		}
	}

	/// <summary>
	/// One row of gem objects; rows differ by length, and the row shown is the one whose length
	/// equals AccountData.GetPvpGroupRatingScoresCount for the rating.
	/// </summary>
	[System.Serializable]
	public class Gems
	{
		/// <summary>
		/// Name given to spawned gem effects so ClearEffects can find them again under each gem's
		/// parent.
		/// </summary>
		private const string EFFECT_NAME = "__effect_gem";
		public GameObject root;
		public GameObject[] gems;

		public void SetVisible(bool visible)
		{
			// Returns early when the root already matches, so running effects are left alone if
			// nothing changes.
			if(root.activeSelf == visible)
				return;

			ClearEffects();

			UIUtils.SetActive(root, visible, false);
		}

		public void Setup(int requiredGroupRating, int currentGroupRating, bool withAnim, GameObject gemEffect, GameObject removeGemEffect)
		{
			// Gems lit is the rating above the group's required rating: required 1200 and current
			// 1203 light the first three gems; zero or a negative difference lights none.
			int gemsCount = currentGroupRating - requiredGroupRating;

			ClearEffects();

			for(int i = 0; i < gems.Length; ++i)
			{
				// Effects need both prefabs; SetCurrentRating passes nulls, so there the gems just
				// switch without effects.
				if(withAnim && gemEffect != null && removeGemEffect != null)
				{
					bool isGemActive = gems[i].gameObject.activeSelf;
					bool activeAfterAnim = i < gemsCount;
					// Only gems whose state flips get an effect: the add effect when a gem turns
					// on, the remove effect when it turns off.
					if(isGemActive != activeAfterAnim)
					{
						GameObject effect = SingletonOneScene<SpawnObjectManager>.Instance().Spawn(activeAfterAnim ? gemEffect : removeGemEffect);
						effect.name = EFFECT_NAME;
						// The effect goes under the gem's parent, not the gem, so it stays visible
						// when the gem is turned off, and ClearEffects looks for it there.
						Utils.ParentTo(effect, gems[i].transform.parent);

						UIPlaySound pS = effect.GetComponent<UIPlaySound>();
						if(pS != null)
							pS.Play();
					}
				}
				
				gems[i].gameObject.SetActive(i < gemsCount);
			}
		}

		private void ClearEffects()
		{
			for(int i = 0; i < gems.Length; ++i)
			{
				Transform effectT = gems[i].transform.parent.FindChild(EFFECT_NAME);
				if(effectT != null)
				{
					SingletonOneScene<SpawnObjectManager>.Instance().DestroyObject(effectT.gameObject);
				}
			}
		}

		public int GetCount()
		{
			return gems.Length;
		}
	}
	
	public UILabel playerName;
	public GameObject playerNameBackground;
	public GameObject shieldRoot;
	
	public RatingGroupVisual[] ratingGroups;
	
	public List<UILabel> subgroupLabels;
	
	public List<GameObject> ratingVisualTurnOffList;
	
	public UILabel sGroupRating;
	public GameObject sGroupHighlight;
	
	public bool showGems;
	public GameObject ratingScoresGemsRoot;
	public Gems[] ratingScoresGems;

	public GameObject ratingGemEffectPrefab;
	public GameObject ratingRemoveGemEffectPrefab;

	public GameObject ratingGroupEffectPrefab;
	public GameObject ratingGroupDownEffectPrefab;
	
	public GameObject ratingSubgroupEffectPrefab;
	public GameObject ratingSubgroupDownEffectPrefab;

	public GameObject legendRatingUpEffectPrefab;
	public GameObject legendRatingDownEffectPrefab;
	public GameObject stripsEffectPrefab;

	/// <summary>
	/// -1 means no rating shown yet; SetRatingWithAnimation then sets the rating directly instead
	/// of animating.
	/// </summary>
	private int _currentPvpRating = -1;
	private int _currentLegendaryPlace = -1;

	public float animDelayBetweenStartAndGems = 1f;
	public float animDelayBetweenGemAndGroup = 1f;

	private bool _effectsInited;
	
	/// <summary>
	/// Made from sGroupHighlight the first time a rating has a valid subgroup index, then reused
	/// and only toggled.
	/// </summary>
	private GameObject _sGroupHighlightInstance;

	public void Setup(GameReadyEvent.OpponentData opponentData)
	{
	    Setup(opponentData.name, opponentData.pvpRating, opponentData.legendaryPlace);
	}

	public void Setup(AccountData account)
	{
        if (account == null)
            return;
		
        Setup(account.name, account.pvpRating, account.legendaryLadderPlace);
	}

	public void Setup(string accountName, int pvpRating, int legendaryPlace)
	{
		if(playerName != null)
		{
			playerName.text = accountName;
		}
		SetCurrentRating(pvpRating, false, legendaryPlace);
	}

    /// <summary>
    /// The background is only toggled when the name label exists.
    /// </summary>
    public void SetNameVisible(bool visible)
    {
        if (playerName != null)
        {
            playerName.gameObject.SetActive(visible);
            playerNameBackground.SetActive(visible);
        }
    }

	/// <summary>
	/// With no earlier rating the callback runs at once; otherwise it runs when RatingAnim
	/// finishes, after both delays plus one more second.
	/// </summary>
	public void SetRatingWithAnimation(int pvpRating, int legendaryPlace, System.Action onEndRatingAnim)
	{
		if(_currentPvpRating != -1)
		{
			StartCoroutine(RatingAnim(pvpRating, legendaryPlace, onEndRatingAnim));
		}
		else
		{
			SetCurrentRating(pvpRating, false, legendaryPlace);
			if(onEndRatingAnim != null)
				onEndRatingAnim();
		}
	}

	public void InitEffects()
	{
		// The flag matters because the fields below are overwritten with instances, and another
		// pass would clone those instances again.
		if(_effectsInited || ratingGemEffectPrefab == null || ratingGroupEffectPrefab == null)
			return;

		// Pools five gem add and five gem remove effects for Gems.Setup to spawn from.
		SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(ratingGemEffectPrefab, 5);
		SingletonOneScene<SpawnObjectManager>.Instance().CreateObjectsPool(ratingRemoveGemEffectPrefab, 5);
		
		ratingGroupEffectPrefab = Utils.InstatiateAndParentGO(ratingGroupEffectPrefab, shieldRoot.transform);
		ratingGroupDownEffectPrefab = Utils.InstatiateAndParentGO(ratingGroupDownEffectPrefab, shieldRoot.transform);
		
		ratingSubgroupEffectPrefab = Utils.InstatiateAndParentGO(ratingSubgroupEffectPrefab, shieldRoot.transform);
		ratingSubgroupDownEffectPrefab = Utils.InstatiateAndParentGO(ratingSubgroupDownEffectPrefab, shieldRoot.transform);

		legendRatingUpEffectPrefab = Utils.InstatiateAndParentGO(legendRatingUpEffectPrefab, shieldRoot.transform);
		legendRatingDownEffectPrefab = Utils.InstatiateAndParentGO(legendRatingDownEffectPrefab, shieldRoot.transform);

		// The strips effect goes under the avatar's parent rather than the shield.
		stripsEffectPrefab = Utils.InstatiateAndParentGO(stripsEffectPrefab, transform.parent);

		_effectsInited = true;
	}

	public void SetEffectsVisible(bool visible)
	{
		if(_effectsInited && stripsEffectPrefab != null)
			stripsEffectPrefab.gameObject.SetActive(visible);

		if(_sGroupHighlightInstance != null)
			UIUtils.SetActive(_sGroupHighlightInstance, visible);
	}

	/// <summary>
	/// hasOldRating is true only when animating with a stored rating, so a call without animation
	/// acts as a fresh display: the turn-off list is always cleared and no change effects play.
	/// </summary>
	private void SetCurrentRating(int pvpRating, bool withAnim, int legendaryPlace)
	{
		PvpGroupData oldPvpGroup = null;
		
		bool hasOldRating = _currentPvpRating != -1 && withAnim;
		if(hasOldRating)
		{
			oldPvpGroup = AccountData.GetPvpGroup(_currentPvpRating);
		}
		
		PvpGroupData pvpGroup = AccountData.GetPvpGroup(pvpRating);
		
		bool sGroup = pvpGroup.groupIndex == 0;
		
		// The turn-off list is cleared before the new group's widgets are enabled, so a widget in
		// both ends up on.
		if(oldPvpGroup == null || oldPvpGroup.groupIndex != pvpGroup.groupIndex)
		{
			ratingVisualTurnOffList.ForEach((GameObject obj) => { UIUtils.SetActive(obj, false); });
		}
		
		if(pvpGroup.groupIndex >= 0 && pvpGroup.groupIndex < ratingGroups.Length)
		{
			ratingGroups[pvpGroup.groupIndex].ColorizeAndEnable();
		}
		
		// Group change effects play only when animating from a stored rating into a different
		// group index.
		bool playGroupChangeEffects = hasOldRating && withAnim && oldPvpGroup != null && oldPvpGroup.groupIndex != pvpGroup.groupIndex;
		
		// Every subgroup label and the legendary place text are hidden first, so at most one of
		// them is shown below.
		subgroupLabels.ForEach((UILabel label) => { UIUtils.SetActive(label.gameObject, false); });
		UIUtils.SetActive(sGroupRating.gameObject, false);
		
		// With a subgroup index outside subgroupLabels, no label is shown and the highlight is
		// left as it was.
		if(pvpGroup.subgroupIndex >= 0 && pvpGroup.subgroupIndex < subgroupLabels.Count)
		{
			if(_sGroupHighlightInstance == null)
			{
				_sGroupHighlightInstance = Utils.InstatiateAndParentGO(sGroupHighlight, transform);
			}

			// The highlight is shown only for group index 0, which also shows the legendary place
			// instead of a subgroup label.
			UIUtils.SetActive(_sGroupHighlightInstance, sGroup);
			
			if(!sGroup)
			{
				UIUtils.SetActive(subgroupLabels[pvpGroup.subgroupIndex].gameObject, true);
			}
			else
			{
				UIUtils.SetActive(sGroupRating.gameObject, true);
				sGroupRating.text = legendaryPlace.ToString();
			}
		}
		
		// Effects also play when the subgroup changes within the same group.
		playGroupChangeEffects |= hasOldRating && withAnim && oldPvpGroup != null && (oldPvpGroup.subgroupIndex != pvpGroup.subgroupIndex && oldPvpGroup.groupIndex == pvpGroup.groupIndex);

        int gemsCount = AccountData.GetPvpGroupRatingScoresCount(pvpRating);
		// A count of 0 or -1 hides the gem area; otherwise every row is hidden and the row with
		// that many gems is shown, or none if no row matches.
		bool showGemsNow = gemsCount != 0 && gemsCount != - 1 && showGems;
		UIUtils.SetActive(ratingScoresGemsRoot, showGemsNow);
		if(showGemsNow)
		{
			Array.ForEach(ratingScoresGems, (Gems g) =>
			              {
				g.SetVisible(false);
			});
			
			Gems currGems = Array.Find(ratingScoresGems, (Gems g) =>
			                           {
				return g.GetCount() == gemsCount;
			});
			if(currGems != null)
			{
				currGems.SetVisible(true);
				currGems.Setup(pvpGroup.requiredRating, pvpRating, false, null, null);
			}
		}
		
		if(playGroupChangeEffects)
		{
			// isGroup chooses group or subgroup effects; _currentPvpRating still holds the old
			// rating here, so going from 1500 down to 1450 across a subgroup line turns on
			// ratingSubgroupDownEffectPrefab.
			bool isGroup = oldPvpGroup.groupIndex != pvpGroup.groupIndex;
			
			GameObject bigEff = isGroup ? ratingGroupEffectPrefab : ratingSubgroupEffectPrefab;
			GameObject smallEff = isGroup ? ratingGroupDownEffectPrefab : ratingSubgroupDownEffectPrefab;
			
			GameObject eff = pvpRating > _currentPvpRating ? bigEff : smallEff;
			
			eff.SetActive(true);
			
			UIPlaySound pS = eff.GetComponent<UIPlaySound>();
			if(pS != null)
				pS.Play();
		}

		//-- место в легендарной груптировке поменялось, но груктировка та же
		if(sGroup && !playGroupChangeEffects && _currentLegendaryPlace != -1 && _currentLegendaryPlace != legendaryPlace)
		{
			// A lower place number ranks higher, so moving from place 5 to place 3 plays the up
			// effect.
			GameObject legendaryEffect = legendaryPlace < _currentLegendaryPlace ? legendRatingUpEffectPrefab : legendRatingDownEffectPrefab;
			legendaryEffect.SetActive(true);
		}

		// Stored only after all the comparisons above, which need the old values.
		_currentPvpRating = pvpRating;
		_currentLegendaryPlace = legendaryPlace;
	}
	
	IEnumerator RatingAnim(int pvpRating, int legendaryPlace, System.Action onEndAnim)
	{
		//-- Delay between start animation and gems animation
		yield return new WaitForSeconds(Mathf.Abs(animDelayBetweenStartAndGems));
		
		PvpGroupData pvpGroup = AccountData.GetPvpGroup(pvpRating);
		PvpGroupData currentPvpGroup = AccountData.GetPvpGroup(_currentPvpRating);

		// The gem row comes from the old rating's count and is lit from the old group's required
		// rating up to the new rating, so a jump into another group lights all gems or none before
		// the final layout.
		int gemsCount = AccountData.GetPvpGroupRatingScoresCount(_currentPvpRating);
		if(gemsCount != 0 && gemsCount != -1 && showGems)
		{
			Gems currGems = Array.Find(ratingScoresGems, (Gems g) =>
			                           {
				return g.GetCount() == gemsCount;
			});
			
			if(currGems != null)
			{
				currGems.Setup(currentPvpGroup.requiredRating, pvpRating, true, ratingGemEffectPrefab, ratingRemoveGemEffectPrefab);
			}
		}
		
		stripsEffectPrefab.gameObject.SetActive(true);

		//-- Delay between gems animation and avatar animation
		yield return new WaitForSeconds(Mathf.Abs(animDelayBetweenGemAndGroup));
		
		// Sets the final layout and plays the change effects against the still-stored old rating.
		SetCurrentRating(pvpRating, true, legendaryPlace);
		
		yield return new WaitForSeconds(1f);
		
		if(onEndAnim != null)
			onEndAnim();
	}
}
