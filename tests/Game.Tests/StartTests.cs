using UnityEngine;
using Xunit;

public class StartTests : GameTest
{
    [Fact]
    public void PlayerStartsAtTheFirstSceneAndAnswersCommands()
    {
        StartGame(Program.FIRST_SCENE);
        Assert.Equal("Lobby\n", Run("scene"));
        Assert.Equal("", Run("frames 3"));
    }

    [Fact]
    public void HdScenesAreLoadedUnderTheirHdNameAndReportedWithoutIt()
    {
        StartGame(Program.FIRST_SCENE);
        PlayerPrefs.SetInt("is_hd", 1);
        ApplicationWrapper.ApplyGraphicsSettings();
        ApplicationWrapper.LoadLevel("LoadingScreen");
        Run("frames 1");
        Assert.Equal("LoadingScreen_hd", Application.loadedLevelName);
        Assert.Equal("LoadingScreen", ApplicationWrapper.loadedLevelName);

        PlayerPrefs.SetInt("is_hd", 0);
        ApplicationWrapper.ApplyGraphicsSettings();
        ApplicationWrapper.LoadLevel("LoadingScreen");
        Run("frames 1");
        Assert.Equal("LoadingScreen", Application.loadedLevelName);
    }
}
