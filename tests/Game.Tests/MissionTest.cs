using System;
using System.Collections.Generic;
using System.Linq;
using SelroVan.AI;
using SelroVan.GameData;
using UnityEngine;
using Xunit;

// A mission driven as the player does: the level loaded on its own, the HUD's buttons (commands), the
// hand cards the player taps, and frames.
public abstract class MissionTest : GameTest
{
    // A mission as the program starts it with the level loaded on its own
    protected GameLogic StartMission(string scene)
    {
        // Cleared before the scene starts, so the mission runs as one not opened from the lobby.
        // StartMissionFromTheLobby never sets it.
        ServerRequest.isPlayingFromLobby = false;
        StartGame(scene);
        GameLogic game = SingletonOneScene<GameLogic>.Instance();
        // A mission is returned only once a player's unit takes orders. Callers can tap at once.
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
        // The handler takes a GameObject whose name is the mission id as text: mission 1 is an
        // object named "1".
        Program.Find("MissionsMapScreenUI").SendMessage("OnMissionClick", new GameObject(missionId.ToString()));
        Run("frames 1");
        Run("send MissionInfoUI OnSelectClick");
        Run("send MissionConfigScreenUI OnPlayClick");
        // This waits at most 300 frames in steps of 5, so 60 rounds, and stops as soon as the
        // mission's GameLogic exists.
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
        // The default 3000 frames in steps of 5 is at most 600 checks. It returns false when they
        // run out, and every caller asserts on the result.
        for (int frame = 0; frame < maxFrames; frame += 5)
        {
            // This is checked before any message is tapped, so a unit already waiting returns
            // without an extra tap.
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
        // Visible controls alone are not enough. While the processor works, a move or an attack is
        // still playing.
        return game.gameUi.IsUnitControlsVisible() && !game.LogicProcessorIsWorking();
    }

    protected static void EndTurn(GameLogic game)
    {
        Run("send GameUI OnEndTurnClick");
        // The confirmation shows only in some cases (a test turns it off), so it is clicked only
        // when open.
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
        // Ten frames let the two new cards come into the hand.
        Run("frames 10");
    }

    // The unit steps with a move card of its hand to the free cell at most two steps away nearest the
    // nearest enemy: the cell tapped twice, then its neighbour toward the enemy for the facing
    protected void StepTowardTheEnemies(GameLogic game)
    {
        Unit unit = game.GetCurrentUnit();
        int index = unit.GetHand().FindIndex(card => card.CanBeUsedAsMove() && !card.IsJump());
        // With no plain move card, or no enemy on the board, the unit does not move.
        if (index < 0 || game.GetUnits().All(other => game.IsOurTeam(other.team)))
        {
            return;
        }
        CellData from = unit.GetServerUnit().GetCell();
        CellData enemy = game.GetUnits().Where(other => !game.IsOurTeam(other.team))
            .Select(other => other.GetServerUnit().GetCell()).OrderBy(cell => AIUtils.Distance(from, cell)).First();
        CellMapData map = game.GetLevel().map;
        List<CellData> reached = new List<CellData> { from };
        // Two rounds over the four neighbours collect the free cells within two steps of from.
        // Cells off the map (null) and busy cells are dropped, and Distinct stops repeats from
        // growing the list. From (3,3) the first round adds (2,3), (4,3), (3,2) and (3,4) when
        // free.
        for (int step = 0; step < 2; step++)
        {
            reached = reached.Concat(reached.SelectMany(cell => new[] { map.GetCellData(cell.i - 1, cell.j), map.GetCellData(cell.i + 1, cell.j),
                map.GetCellData(cell.i, cell.j - 1), map.GetCellData(cell.i, cell.j + 1) }).Where(cell => cell != null && !cell.isBusy)).Distinct().ToList();
        }
        // The starting cell is excluded, so the chosen cell is always a real step.
        CellData to = reached.Where(cell => cell != from).OrderBy(cell => AIUtils.Distance(cell, enemy)).First();

        TapCard(game, index);
        Run("send GameUI OnMoveClick");
        Run("tap " + to.i + " " + to.j);
        Run("tap " + to.i + " " + to.j);
        Run("frames 60");
        // The facing is the neighbour toward the enemy along the axis with the larger gap, and
        // ties go to i. With to (2,2) and enemy (5,3), 3 >= 1 gives di = 1 and the facing tap is
        // (3,2). With enemy (2,6), di = 0 and the tap is (2,3).
        int di = Math.Abs(enemy.i - to.i) >= Math.Abs(enemy.j - to.j) ? Math.Sign(enemy.i - to.i) : 0;
        string facing = "tap " + (to.i + di) + " " + (to.j + (di == 0 ? Math.Sign(enemy.j - to.j) : 0));
        // As with the cell, the first tap chooses the facing and the second confirms it.
        Run(facing);
        Run(facing);
        Assert.True(WaitForOrders(game));
    }

    // The hand card (its container on the HUD) the player taps
    protected static void TapCard(GameLogic game, int cardIndex)
    {
        // The click command must answer with empty text. Any text it returns fails the test.
        Assert.Equal("", Run("click SmallCardContainer " + cardIndex));
    }
}
