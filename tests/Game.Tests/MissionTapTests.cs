using System.Linq;
using UnityEngine;
using SelroVan;
using SelroVan.GameData;
using Xunit;

// The board's taps: the player's tap command goes through the engine's mouse to the game's InputManager
public class MissionTapTests : MissionTest
{
    [Fact]
    public void UnitMovesToTheTappedCellAndFacesTheNextTappedOne()
    {
        GameLogic game = StartMission("1_01_jungle");
        Unit unit = game.GetCurrentUnit();
        // The predicate excludes jump cards, so the unit walks cell by cell. The assert fails when
        // the starting hand has no such card.
        int index = unit.GetHand().FindIndex(card => card.CanBeUsedAsMove() && !card.IsJump());
        Assert.True(index >= 0);
        CellData start = unit.GetServerUnit().GetCell();

        TapCard(game, index);
        Run("send GameUI OnMoveClick");
        // OnMoveClick puts the processor into MoveLogic. The taps that follow go to it and not to
        // card selection.
        Assert.IsType<MoveLogic>(game.GetLogicProcessor().GetLogic());

        // a first tap chooses the cell, a second on it confirms; then the facing the same way
        Run("tap " + start.i + " " + (start.j + 1));
        Run("tap " + start.i + " " + (start.j + 1));
        // Sixty frames let the step play before the facing taps, which would otherwise reach the
        // move still in progress.
        Run("frames 60");
        // The cell one further along j only sets the facing. The unit stays on the first tapped
        // cell, as the asserts below expect.
        Run("tap " + start.i + " " + (start.j + 2));
        Run("tap " + start.i + " " + (start.j + 2));
        Run("frames 150");

        CellData now = unit.GetServerUnit().GetCell();
        Assert.Equal(start.i, now.i);
        Assert.Equal(start.j + 1, now.j);
        // The cell lookup must return this unit, so the client's board moved it along with the
        // server's cell.
        Assert.Same(unit, game.FindUnit(unit.cell));
    }
}
