using System;
using System.Threading;
using ExitGames.Client.Photon;
using UnityEngine;
using Xunit;

public class OnlineTests : MissionTest
{
    // the Photon peer delivers on the client's own service thread: frames wait for it in real time
    private static void RunUntil(Func<bool> condition)
    {
        for (int i = 0; i < 2000 && !condition(); i++)
        {
            Thread.Sleep(10);
            Run("frames 1");
        }
    }

    private void Online(Action play, Action connecting = null)
    {
        try
        {
            Program.Start(saveFolder, Program.FIRST_SCENE, true);
            Assert.False(ServerRequest.isOfflinePlay);
            if (connecting != null) connecting();
            RunUntil(() => ServerRequest.IsAuthorized() && ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME);
            Run("frames 5");
            play();
        }
        finally
        {
            // frames take the loss in; a new connection finds no server
            ServerRequest.Disconnect();
            PhotonPeer.Server = null;
            RunUntil(() => !ServerRequest.IsConnected());
            ServerRequest.isOfflinePlay = true;
            ServerRequest.isPvp = false;
        }
    }

    [Fact]
    public void WithTheServerGoneTheConnectionsErrorShowsAndItsOkTriesAgainUntilTheServerIsBack()
    {
        Online(() => Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName), () =>
        {
            PhotonPeer.Server = null;
            RunUntil(MessageBox.IsShowing);
            Assert.Contains("textLabel: Can't connect to localhost:", Run("labels"));

            Run("send MessageBox OnButtonClick MessageBoxMiddleButton");
            RunUntil(MessageBox.IsShowing);
            Assert.Equal("ConnectionScene", ApplicationWrapper.loadedLevelName);

            PhotonPeer.Server = new GameServer();
            Run("send MessageBox OnButtonClick MessageBoxMiddleButton");
        });
    }

    [Fact]
    public void TheGooglePlaySignInOfTheSettingsIsAskedAtTheNextStartWhichAnswersNotSignedIn()
    {
        Online(() =>
        {
            Run("key Escape");
            Run("send LobbyUI OnSettingsClick");
            Run("send SettingsUI OnLoginGPSClick");
            Run("send MessageBox OnButtonClick MessageBoxLeftButton");
            RunUntil(() => ServerRequest.IsAuthorized() && ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME);
            Run("frames 5");

            Assert.Equal(1, PlayerPrefs.GetInt("should_login_to_gps"));
            SettingsUI settings = SingletonOneScene<LobbyUI>.Instance().settings;
            Assert.True(settings.androidLoginButton.gameObject.activeSelf);
            Assert.False(settings.androidLogoutButton.gameObject.activeSelf);
        });
    }

    [Fact]
    public void OnlineStartOpensTheLobbyAndThePvpSearchFindsAnOpponentAndStartsThePvpLevel()
    {
        Online(() =>
        {
            Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName);
            Run("key Escape");
            Run("send LobbyUI OnPvpClick");
            Run("send MissionConfigScreenUI OnPlayClick");
            RunUntil(() => SingletonOneScene<GameLogic>.IsExists() && SingletonOneScene<GameLogic>.Instance().GetCurrentUnit() != null &&
                           WaitsForOrders(SingletonOneScene<GameLogic>.Instance()));

            Assert.Equal("Level_pvp_02", ApplicationWrapper.loadedLevelName);
            Assert.True(ServerRequest.isPvp);
            Assert.Equal("Bot", ServerRequest.opponentData.name);
            Assert.True(SingletonOneScene<GameLogic>.Instance().GetCurrentUnit().IsMainHero());
            // the turn's time runs
            Assert.NotEqual("00:00", SingletonOneScene<GameLogic>.Instance().gameUi.timerLabel.text);
        });
    }
}
