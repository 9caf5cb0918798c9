/*
 * Shows one DeckData inside a deck container: its armor icon, lock state and localized name.
 * ShowDeck hands the container to the stored action, but only once the armor is unlocked, retrying
 * itself through ArmorUnlocked after an unlock.
 */
using System;
using UnityEngine;
using SelroVan.GameData;

public class DeckUI2 : MonoBehaviour
{
	public UISprite background;
	public UILabel deckName;
	public UILabel cardInDeck;
	public GameObject[] icons;
	public AccountData.ArmorType _armorType;

	public ArmorLockUI armorLock;
	
	private Action<DeckContaner> _action;
	public DeckContaner contenerRoot;
	private DeckData _deck;
	private GameButtonUI _gameButton;
	
	/// <summary>
	/// Looks up the GameButtonUI once and caches it. SetButtonActive does nothing when the object
	/// has none.
	/// </summary>
	private GameButtonUI GetGameButton()
	{
		if ( _gameButton == null )
		{
			_gameButton = gameObject.GetComponent<GameButtonUI>();
		}
		return _gameButton;
	}
	
	public void SetAction(Action<DeckContaner> action)
	{
		_action = action;
	}

	public void SetDeck(DeckData deck)
	{
		// Converts between the two armor enums by name via ToString and Enum.Parse, so the member
		// names must match, or Parse throws.
		_armorType = (AccountData.ArmorType) Enum.Parse(typeof(AccountData.ArmorType), deck.ArmorType.ToString() );
		_deck = deck;
		UIUtils.SetActive(icons[(int) _armorType], true);
		armorLock.Setup(_armorType, AccountData.Mate.Mate1);
		UpdateLocalization();
	}

	public DeckData GetDeck()
	{
		return _deck;
	}

	public void UpdateLocalization()
	{
		// Before SetDeck there is no deck, and the label keeps its current text.
		if (_deck != null)
		{
			deckName.text = LocalizationUtils.LocalizeText(_deck.Name);
		}
	}

	public void ShowDeck()
	{
		if( !ServerRequest.account.IsArmorUnlocked( _armorType ) )
		{
 			UnlockArmorUtil.Open( ArmorUnlocked, _armorType, armorLock.gameObject );
			return;
		}
		if (_action != null)
		{
			_action.Invoke(contenerRoot);
		}
	}
	
	public void SetButtonActive(bool active)
	{
		GameButtonUI button = GetGameButton();
		if(button != null)
		{
			button.SetEnabled(active);
		}
	}

	private void ArmorUnlocked( AccountData.ArmorType armorType )
	{
		ShowDeck();
	}
}
