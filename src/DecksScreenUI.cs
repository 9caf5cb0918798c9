/*
 * Prepares one DeckUI per armor type and, when one is clicked, opens the deck card editor for that
 * type.
 */
using SelroVan.GameData;

public class DecksScreenUI : SwitchableScreen
{
	public DeckCardsEditor2UI deckCardsEditor;
	public DeckUI[] decks;

	private AccountData.ArmorType _currentDeck;

	protected override void Prepare()
	{
		windowFrame.SetLeftButtonListener(gameObject, BACK_FUNCTION_NAME);
		// Entry a gets armor type a, so decks must hold at least ARMORS_COUNT elements.
		for (int a = 0; a < AccountData.ARMORS_COUNT; a++)
		{
			decks[a].Prepare(this, (AccountData.ArmorType) a);
		}
	}

	protected override void OnActivated()
	{
	}

	public void OnDeckClick(AccountData.ArmorType armorType)
	{
		// The editor receives the lobby's user account and the chosen type before it is activated.
		deckCardsEditor.SetUserAndDeck(SingletonOneScene<LobbyLogic>.Instance().GetUserAccount(), armorType);
		ActivateScreen(deckCardsEditor);
	}
}
