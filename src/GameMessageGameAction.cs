/*
 * Shows game messages through the game UI as a passable action. It hands the queued messages to
 * the UI on the first update and keeps running while a message or a reward popup is visible.
 */
using System.Collections.Generic;

public class GameMessageGameAction : AbstractGameAction
{
	private bool _prepared;
	private List<SelroVan.GameEvents.GameEvent> _gameMessages = new List<SelroVan.GameEvents.GameEvent>();

	public GameMessageGameAction(SelroVan.GameEvents.GameEvent message)
	{
		AddMessage(message);
		SetPassable(true);
	}

	public void AddMessage(SelroVan.GameEvents.GameEvent message)
	{
		if (message == null)
			throw new System.ArgumentNullException();
		_gameMessages.Add(message);
	}

	protected override bool OnUpdate()
	{
		GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
		// Without a game UI the action ends at once and the messages are never shown.
		if (gameUi == null)
			return false;

		if (!_prepared)
		{
			foreach (SelroVan.GameEvents.GameEvent message in _gameMessages)
				gameUi.AddGameMessage(message);
			_gameMessages.Clear();
			_prepared = true;
		}

		gameUi.UpdateGameMessages();

		return gameUi.IsShowsGameMessage() || gameUi.IsRewardPopupMessageVisible();
	}
}
