using UnityEngine;
using Xunit;

// A mission driven as the player does: the level loaded on its own, the HUD's buttons (commands), the
// hand cards the player taps, and frames.
public abstract class MissionTest : GameTest
{
    // A mission as the program starts it with the level loaded on its own
    protected GameLogic StartMission(string scene)
    {
        ServerRequest.isPlayingFromLobby = false;
        StartGame(scene);
        GameLogic game = SingletonOneScene<GameLogic>.Instance();
        Assert.True(WaitForOrders(game));
        return game;
    }

    // The tutorial mission as a new player starts it: the lobby's missions map, the mission's info, the
    // squad screen and Play
    protected GameLogic StartFirstMissionFromTheLobby()
    {
        return StartMissionFromTheLobby(1, "0_01_jungle");
    }

    protected GameLogic StartMissionFromTheLobby(int missionId, string scene)
    {
        StartGame("Lobby");
        Run("frames 3");
        EngineHost.PressKey(KeyCode.Escape);   // the day's reward
        Run("frames 2");
        Run("send LobbyUI OnMissionsClick");
        Program.Find("MissionsMapScreenUI").SendMessage("OnMissionClick", new GameObject(missionId.ToString()));
        Run("frames 1");
        Run("send MissionInfoUI OnSelectClick");
        Run("send MissionConfigScreenUI OnPlayClick");
        for (int frame = 0; frame < 300 && !SingletonOneScene<GameLogic>.IsExists(); frame += 5)
        {
            Run("frames 5");
        }
        Assert.Equal(scene, ApplicationWrapper.loadedLevelName);
        GameLogic game = SingletonOneScene<GameLogic>.Instance();
        Assert.True(WaitForOrders(game));
        return game;
    }

    // Frames until a unit of the player's waits for orders: its controls are shown and nothing plays; a
    // hero's message waits for the player's tap
    protected bool WaitForOrders(GameLogic game, int maxFrames = 3000)
    {
        for (int frame = 0; frame < maxFrames; frame += 5)
        {
            if (WaitsForOrders(game) || Ended(game))
            {
                return true;
            }
            // a hero's message waits for the player's tap
            if (game.gameUi.IsShowsGameMessage())
            {
                Run("send GameUI OnNextGameMessageClick");
            }
            AnswerWhileWaiting(game);
            Run("frames 5");
        }
        return false;
    }

    // whether the mission's end stops the waiting too
    protected virtual bool Ended(GameLogic game)
    {
        return false;
    }

    // what else a test answers while it waits
    protected virtual void AnswerWhileWaiting(GameLogic game)
    {
    }

    protected static bool WaitsForOrders(GameLogic game)
    {
        return game.gameUi.IsUnitControlsVisible() && !game.LogicProcessorIsWorking();
    }

    protected static void EndTurn(GameLogic game)
    {
        Run("send GameUI OnEndTurnClick");
        if (game.gameUi.endTurnConfirmDialog.activeSelf)
        {
            Run("send GameUI OnEndTurnConfirmClick");
        }
    }

    // The first two cards of the hand are dropped for two of the deck
    protected static void DropTwoCards(GameLogic game)
    {
        Run("click dropCardsButton");
        TapCard(game, 0);
        TapCard(game, 1);
        Run("click dropCardsConfirmButton");
        Run("frames 10");
    }

    // The hand card (its container on the HUD) the player taps
    protected static void TapCard(GameLogic game, int cardIndex)
    {
        Assert.Equal("", Run("click SmallCardContainer " + cardIndex));
    }
}
