/*
 * Tests drive the game through text commands: most start it in-process at the first scene and
 * compare what Run returns, while one launches the player as a separate dotnet process in online
 * mode with a save folder and pipes commands to its input. The HD test checks that the is_hd
 * preference, applied before LoadLevel, adds "_hd" to the engine's scene name but not to
 * ApplicationWrapper's.
 */
using System;
using System.Diagnostics;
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
        // A misspelled key name yields the usage line rather than an error.
        Assert.Equal("usage: key <KeyCode>\n", Run("key Escap"));
    }

    [Fact]
    public void QuitEndsAnOnlineRun()
    {
        var start = new ProcessStartInfo("dotnet", "Player.dll --online --save " + saveFolder)
        {
            WorkingDirectory = AppContext.BaseDirectory, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true
        };
        using (Process player = Process.Start(start))
        {
            // Draining both redirected streams keeps the player from stalling on a full pipe.
            player.BeginOutputReadLine();
            player.BeginErrorReadLine();
            player.StandardInput.WriteLine("frames 30");
            player.StandardInput.WriteLine("quit");
            bool ended = player.WaitForExit(20000);
            // Kill a player still running after 20 seconds so it doesn't outlive the failed test.
            if (!ended) player.Kill();
            Assert.True(ended);
        }
    }

    [Fact]
    public void HdScenesAreLoadedUnderTheirHdNameAndReportedWithoutIt()
    {
        StartGame(Program.FIRST_SCENE);
        PlayerPrefs.SetInt("is_hd", 1);
        ApplicationWrapper.ApplyGraphicsSettings();
        ApplicationWrapper.LoadLevel("LoadingScreen");
        // One frame lets the requested load finish before names are read.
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
