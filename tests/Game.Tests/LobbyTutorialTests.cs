using UnityEngine;
using SelroVan.GameData;
using Xunit;

// The lobby's tutorials, each shown once the first mission is won, followed tap by tap as they ask,
// then marked done in the saved account.
public class LobbyTutorialTests : GameTest
{
    private static void RunAll(params string[] commands)
    {
        foreach (string command in commands)
        {
            Assert.Equal("", Run(command));
        }
    }

    // the first mission's victory is in the saved account, as winning it leaves it; the lobby starts anew and its
    // day's reward is closed
    private void StartAfterTheFirstMission()
    {
        StartGame("Lobby");
        Run("frames 3");
        ServerRequest.account.completedChallenges.Add(1);
        Utils.SaveAccount();
        StartGame("Lobby");
        RunAll("frames 3", "key Escape", "frames 2");
    }

    private static bool IsDone(TutorialManager.TutorialSequence.TutorialIndex index)
    {
        return GameUtils.IsTutorialCompleted(Utils.LoadAccount(), (int)index);
    }

    [Fact]
    public void GotoMissionLeadsFromPlayToTheNextMission()
    {
        StartAfterTheFirstMission();
        Assert.Contains("header: To battle", Run("labels"));

        RunAll("click PlayButton", "frames 1");
        Assert.Contains("text: Tap Missions", Run("labels"));
        RunAll("click MissionsButton", "frames 2");
        Assert.Contains("text: The Jungle Path is open", Run("labels"));
        RunAll("click MissionButtonUI 1", "frames 1");
        Assert.Contains("text: Tap Select", Run("labels"));
        // the frame's Select, then its Play: a tap on the button's own object, inside the frame's reference to it
        RunAll("click rightButton 1", "frames 1");
        Assert.Contains("text: Tap Play to start the mission.", Run("labels"));
        RunAll("click rightButton 1", "frames 10");
        Assert.Equal("1_01_jungle", ApplicationWrapper.loadedLevelName);
        Assert.True(IsDone(TutorialManager.TutorialSequence.TutorialIndex.StartMission));
        Assert.Null(UICamera.fixedInputHandler);
    }
}
