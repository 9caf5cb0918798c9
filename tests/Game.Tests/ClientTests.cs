/*
 * Sets tutorial marks and adds seven credits in the Lobby, saves, then starts the game again on
 * the same save folder. Because StartGame drops the in-memory account first, the asserts can only
 * pass on what was written to disk.
 */
using UnityEngine;
using Xunit;

public class ClientTests : GameTest
{
    [Fact]
    public void TutorialMarksAndTheAccountSurviveARestart()
    {
        StartGame("Lobby");
        Utils.SetTutorialCompleted(3);
        Utils.SetTutorialPhaseCompleted(5, 1, true);
        Utils.SetTutorialComplete("VictoryScreen:Cards", true);
        ServerRequest.account.cash[0] += 7;
        Utils.SaveAccount();
        int credits = ServerRequest.account.cash[0];

        StartGame("Lobby");

        Assert.Equal(credits, ServerRequest.account.cash[0]);
        Assert.True(Utils.IsTutorialCompleted(3));
        Assert.False(Utils.IsTutorialCompleted(4));
        Assert.True(Utils.IsTutorialPhaseCompleted(5, 1));
        Assert.True(Utils.IsTutorialComplete("VictoryScreen:Cards"));
    }
}
