using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game from a fresh save folder, as a new user would.
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// xUnit makes a new instance for each test, so each test gets its own folder, deleted in
    /// Dispose.
    /// </summary>
    protected readonly string saveFolder = Path.Combine(Path.GetTempPath(), "selrovan-test-" + Guid.NewGuid().ToString("N"));

    // a start of the program: nothing of the last run is in memory
    protected void StartGame(string scene, bool online = false)
    {
        // These statics live on between starts in one process; without this, a restart would see
        // the last run's account.
        ServerRequest.account = null;
        ServerRequest.missionData = null;
        ServerRequest.isTutorial = false;
        Program.Start(saveFolder, scene, online);
    }

    protected static string Run(string command)
    {
        return Program.Execute(command);
    }

    // commands that each print nothing, as a tap or a frame does
    protected static void RunAll(params string[] commands)
    {
        foreach (string command in commands)
        {
            // Any printed text fails the test.
            Assert.Equal("", Run(command));
        }
    }

    // what the game and the stand-ins log from now on: an ad network's ad shows only there
    protected static StringWriter CaptureLog()
    {
        StringWriter log = new StringWriter();
        EngineHost.Log = log;
        return log;
    }

    public void Dispose()
    {
        EngineHost.Log = Console.Error;
        EngineHost.Reset();
        if (Directory.Exists(saveFolder)) Directory.Delete(saveFolder, true);
    }
}
