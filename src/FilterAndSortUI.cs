/*
 * Highlights the filter and sort buttons of a card collection panel to match a rarity mask, a type
 * mask and a sort mode passed in by the caller. It also hides the panel when Escape is pressed or
 * Close is called. The class keeps no filter state of its own, so callers must push the current
 * values through the two update methods whenever those values change.
 */
using UnityEngine;

public class FilterAndSortUI : MonoBehaviour
{
	public GameButtonUI ButtonRareAll;
	public GameButtonUI ButtonRareCommon;
	public GameButtonUI ButtonRareUnCommon;
	public GameButtonUI ButtonRareRare;
	public GameButtonUI ButtonRareEpic;
	public GameButtonUI ButtonRareLegendary;
	
	public GameButtonUI ButtonTypeAll;
	public GameButtonUI ButtonTypeMove;
	public GameButtonUI ButtonTypeUse;
	public GameButtonUI ButtonTypeEquip;
	
	public GameButtonUI ButtonSortDefault;
	public GameButtonUI ButtonSortNew;
	public GameButtonUI ButtonSortLevel;
	public GameButtonUI ButtonSortEffort;
	public GameButtonUI ButtonSortRange;
	public GameButtonUI ButtonSortAccuracy;
	public GameButtonUI ButtonSortRarity;
	public GameButtonUI ButtonSortUpgrade;
	
    void Start()
    {

    }
	
	void Update()
	{
		// Update runs only while the component is enabled and its object is active, so Escape
		// closes the panel only while it is showing.
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			Close();
		}
	}
	
	public void Close()
	{
		UIUtils.SetActive(this.gameObject, false, false);
	}
	
	/// <summary>
	/// The All buttons light only when the mask equals All exactly. Every other button lights when
	/// all of its flag bits are set in the mask, so several can light together: rare = Common |
	/// Rare lights the Common and Rare buttons, and type = Move | Equip lights Move and Equip.
	/// </summary>
	public void UpdateFilterButton(CardsCollectionData2.FilterRare rare, CardsCollectionData2.FilterType type)
	{
		ButtonRareAll.SetHighlight(rare == CardsCollectionData2.FilterRare.All);
		ButtonRareCommon.SetHighlight((rare & CardsCollectionData2.FilterRare.Common) == CardsCollectionData2.FilterRare.Common);
		ButtonRareUnCommon.SetHighlight((rare & CardsCollectionData2.FilterRare.UnCommon) == CardsCollectionData2.FilterRare.UnCommon);
		ButtonRareRare.SetHighlight((rare & CardsCollectionData2.FilterRare.Rare) == CardsCollectionData2.FilterRare.Rare);
		ButtonRareEpic.SetHighlight((rare & CardsCollectionData2.FilterRare.Epic) == CardsCollectionData2.FilterRare.Epic);
		ButtonRareLegendary.SetHighlight((rare & CardsCollectionData2.FilterRare.Legendary) == CardsCollectionData2.FilterRare.Legendary);
		
		ButtonTypeAll.SetHighlight(type == CardsCollectionData2.FilterType.All);
		ButtonTypeMove.SetHighlight((type & CardsCollectionData2.FilterType.Move) == CardsCollectionData2.FilterType.Move);
		ButtonTypeUse.SetHighlight((type & CardsCollectionData2.FilterType.Use) == CardsCollectionData2.FilterType.Use);
		ButtonTypeEquip.SetHighlight((type & CardsCollectionData2.FilterType.Equip) == CardsCollectionData2.FilterType.Equip);
		
	}
	
	/// <summary>
	/// Each sort button is tested by equality, so a mode lights its one button and a value matching
	/// none of the eight leaves every sort button unlit.
	/// </summary>
	public void UpdateSortButton(CardsCollectionData2.SortType sortType)
	{
		ButtonSortDefault.SetHighlight(sortType == CardsCollectionData2.SortType.Default);
		ButtonSortNew.SetHighlight(sortType == CardsCollectionData2.SortType.New);
		ButtonSortLevel.SetHighlight(sortType == CardsCollectionData2.SortType.Level);
		ButtonSortEffort.SetHighlight(sortType == CardsCollectionData2.SortType.Effort);
		ButtonSortRange.SetHighlight(sortType == CardsCollectionData2.SortType.Range);
		ButtonSortAccuracy.SetHighlight(sortType == CardsCollectionData2.SortType.Accuracy);
		ButtonSortRarity.SetHighlight(sortType == CardsCollectionData2.SortType.Rarity);
		ButtonSortUpgrade.SetHighlight(sortType == CardsCollectionData2.SortType.Upgrade);
	}
}
