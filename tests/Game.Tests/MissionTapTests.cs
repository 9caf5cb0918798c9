using System.Linq;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using Xunit;

// The board's taps: the player's tap command goes through the engine's mouse to the game's InputManager
public class MissionTapTests : GameTest
{
    [Fact]
    public void UnitMovesToTheTappedCellAndFacesTheNextTappedOne()
    {
        ServerRequest.isPlayingFromLobby = false;
        StartGame("1_01_jungle");
        GameLogic game = SingletonOneScene<GameLogic>.Instance();
        for (int frame = 0; frame < 600 && !(game.gameUi.IsUnitControlsVisible() && !game.LogicProcessorIsWorking()); frame++)
        {
            Run("frames 1");
        }
        Unit unit = game.GetCurrentUnit();
        int index = unit.GetHand().FindIndex(card => card.CanBeUsedAsMove() && !card.IsJump());
        Assert.True(index >= 0);
        CellData start = unit.GetServerUnit().GetCell();

        game.gameUi.OnCardClick(game.gameUi.GetCardsUI()[index]);
        Run("frames 1");
        Run("send GameUI OnMoveClick");
        Assert.IsType<MoveLogic>(game.GetLogicProcessor().GetLogic());

        // a first tap chooses the cell, a second on it confirms; then the facing the same way
        Run("tap " + start.i + " " + (start.j + 1));
        Run("tap " + start.i + " " + (start.j + 1));
        Run("frames 60");
        Run("tap " + start.i + " " + (start.j + 2));
        Run("tap " + start.i + " " + (start.j + 2));
        Run("frames 150");

        CellData now = unit.GetServerUnit().GetCell();
        Assert.Equal(start.i, now.i);
        Assert.Equal(start.j + 1, now.j);
        Assert.Same(unit, game.FindUnit(unit.cell));
    }
}
