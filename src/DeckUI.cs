/*
 * Acts as the button for one armor type on the decks screen. Clicking a locked armor opens the
 * unlock flow with ArmorUnlocked as the callback, which reruns OnClick so the click goes through
 * after unlocking. Otherwise the screen is notified.
 */
using UnityEngine;
using SelroVan.GameData;

public class DeckUI : MonoBehaviour
{
	public UISprite icon;
	public UILabel deckName;
	public GameObject[] icons;
	
	public AccountData.ArmorType _armorType;

	public ObjectReference armorLock;

	private DecksScreenUI _listener;

	public void Prepare(DecksScreenUI listener, AccountData.ArmorType armorType)
	{
		_listener = listener;
		_armorType = armorType;
		LocalizationUtils.LocalizeLabel(deckName, (int)armorType);
		// The armor type indexes icons, so the array needs an entry for every type.
		UIUtils.SetActive(icons[(int) armorType], true);
		armorLock.instance.GetComponent<ArmorLockUI>().Setup(armorType, AccountData.Mate.Mate1);
	}

	public void OnClick()
	{
		if( !ServerRequest.account.IsArmorUnlocked( _armorType ) )
		{
			UnlockArmorUtil.Open( ArmorUnlocked, _armorType, armorLock.instance );
			return;
		}
		if (_listener != null)
		{
			_listener.OnDeckClick(_armorType);
		}
	}

	private void ArmorUnlocked(AccountData.ArmorType armorType)
	{
		OnClick();
	}
}
