/*
 * Drives whole online sessions of the game against a local Photon game server: a failed connection
 * and its retry, a settings sign-in, a PvP search and a bot match, the gift box and a rewarded
 * video. Online starts the first scene in online mode and runs an optional connecting step. It
 * then waits in real time until the client is authorized and the lobby is loaded before the test
 * body plays. RunUntil and RunFor mix short sleeps with single frames because replies come in on
 * the peer's own thread. Whatever the body does, Online's finally drops the connection and sets
 * the static ServerRequest flags back to offline play, so the next test starts offline.
 */
using System;
using System.Linq;
using System.Threading;
using ExitGames.Client.Photon;
using SelroVan.GameData;
using UnityEngine;
using Xunit;

public class OnlineTests : MissionTest
{
    // the Photon peer delivers on the client's own service thread: frames wait for it in real time
    private static void RunUntil(Func<bool> condition)
    {
        // Runs at most 2000 rounds of a 10 ms sleep plus one frame, roughly 20 seconds. If the
        // condition never holds, the loop just ends and the caller's following asserts report the
        // failure.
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
            StartGame(Program.FIRST_SCENE, true);
            Assert.False(ServerRequest.isOfflinePlay);
            // The connecting step runs before the wait, so it can break the connection and repair
            // it before the lobby is expected.
            if (connecting != null) connecting();
            RunUntil(() => ServerRequest.IsAuthorized() && ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME);
            // A few more frames after the lobby loads, before the body acts on it.
            Run("frames 5");
            play();
        }
        finally
        {
            // frames take the loss in; a new connection finds no server
            ServerRequest.Disconnect();
            PhotonPeer.Server = null;
            // Waiting here keeps the next test from starting while this connection is still live.
            RunUntil(() => !ServerRequest.IsConnected());
            // These flags are static, so they must be reset here or the next test would start
            // online or in PvP.
            ServerRequest.isOfflinePlay = true;
            ServerRequest.isPvp = false;
        }
    }

    // frames in real time, for the answers of what was sent to come in
    private static void RunFor(int milliseconds)
    {
        // A wall-clock deadline: each RunUntil round sleeps 10 ms and runs a frame, so 1500 ms
        // gives at most about 150 frames.
        DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
        RunUntil(() => DateTime.Now > end);
    }

    [Fact]
    public void WithTheServerGoneTheConnectionsErrorShowsAndItsOkTriesAgainUntilTheServerIsBack()
    {
        Online(() => Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName), () =>
        {
            // With no server the first connection fails, which brings up the error box.
            PhotonPeer.Server = null;
            RunUntil(MessageBox.IsShowing);
            Assert.Contains("textLabel: Can't connect to localhost:", Run("labels"));

            // The middle button retries; with the server still gone the retry fails again, and the
            // box shows anew over the connection scene.
            Run("send MessageBox OnButtonClick MessageBoxMiddleButton");
            RunUntil(MessageBox.IsShowing);
            Assert.Equal("ConnectionScene", ApplicationWrapper.loadedLevelName);

            // Once a server is back, the same button's retry connects, and Online goes on to wait
            // for the lobby.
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
            // Confirming with the left button leads to a new start, so the test waits again for
            // authorization and the lobby, as Online does.
            Run("send MessageBox OnButtonClick MessageBoxLeftButton");
            RunUntil(() => ServerRequest.IsAuthorized() && ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME);
            Run("frames 5");

            // The stored preference asks for the sign-in at the next start. After that start the
            // settings show the login button and hide logout, which means the answer was not
            // signed in.
            Assert.Equal(1, PlayerPrefs.GetInt("should_login_to_gps"));
            SettingsUI settings = SingletonOneScene<LobbyUI>.Instance().settings;
            Assert.True(settings.androidLoginButton.gameObject.activeSelf);
            Assert.False(settings.androidLogoutButton.gameObject.activeSelf);
        });
    }

    [Fact]
    public void OnlineStartOpensTheLobbyAndAPvpSearchIsCancelledByBackAndAnotherPlayedAgainstTheBot()
    {
        Online(() =>
        {
            Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName);
            LobbyUI lobby = SingletonOneScene<LobbyUI>.Instance();

            // the search begins a second after the screen opens
            Run("key Escape");
            Run("send LobbyUI OnPvpClick");
            Run("send MissionConfigScreenUI OnPlayClick");
            RunFor(1500);
            Assert.Equal(lobby.screenPvpSearch.name, lobby.GetCurrentScreenName());
            // Escape on the search screen cancels it and returns to the mission configuration.
            Run("key Escape");
            RunUntil(() => lobby.GetCurrentScreenName() != lobby.screenPvpSearch.name);
            Assert.Equal(lobby.screenMissions.missionConfigScreen.name, lobby.GetCurrentScreenName());

            Run("send MissionConfigScreenUI OnPlayClick");
            // The second search is given the same time to begin before the bot option is clicked.
            RunFor(1500);
            Run("click PlayWithBotButton");
            // The match is ready when the game logic exists, has a current unit and that unit
            // waits for orders.
            RunUntil(() => SingletonOneScene<GameLogic>.IsExists() && SingletonOneScene<GameLogic>.Instance().GetCurrentUnit() != null &&
                           WaitsForOrders(SingletonOneScene<GameLogic>.Instance()));

            Assert.Equal("Level_pvp_02", ApplicationWrapper.loadedLevelName);
            Assert.True(ServerRequest.isPvp);
            Assert.Equal("Bot", ServerRequest.opponentData.name);
            Assert.True(SingletonOneScene<GameLogic>.Instance().GetCurrentUnit().IsMainHero());
            // the turn's time runs
            Assert.NotEqual("00:00", SingletonOneScene<GameLogic>.Instance().gameUi.timerLabel.text);

            // leaving through the menu loses the match: the defeat, then its screen's Continue, back to the lobby
            GameUI gameUi = SingletonOneScene<GameLogic>.Instance().gameUi;
            RunAll("click menuButton", "click ButtonLobby", "send MessageBox OnButtonClick leftButton");
            RunUntil(() => gameUi.defeatDialog.activeSelf || gameUi.victoryDialog.activeSelf);
            Assert.True(gameUi.defeatDialog.activeSelf);
            RunUntil(() => gameUi.victoryChallengeScreen.gameObject.activeSelf);
            RunAll("click rightButton 1", "click rightButton 1");
            RunUntil(() => ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME);
            Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName);
            // Besides the scene, the whole flow must leave no engine errors.
            Assert.Empty(EngineHost.Errors);
        });
    }

    // The gift box is one of the server's offers, named by its id, whose last part is the code it opens with
    [Fact]
    public void GiftBoxOfTheServersOffersOpensFromItsButtonOnlyWithItsCodeAndRedeemsIt()
    {
        Online(() =>
        {
            LobbyUI lobby = SingletonOneScene<LobbyUI>.Instance();
            Run("key Escape");
            RunUntil(() => lobby.giftBoxButton.activeInHierarchy);
            // The first cash entry is the credits the redeemed reward is checked against.
            int credits = ServerRequest.account.cash[0];
            Run("click giftBoxButton");
            Run("frames 2");
            Assert.Equal(lobby.screenGiftBox.name, lobby.GetCurrentScreenName());
            // the wheels are turned to the code's letters as the screen shows them
            Func<int, string> shown = wheel => Run("labels").Split('\n').Single(line => line.StartsWith("Wheel" + wheel + ": "));
            while (shown(1) == "Wheel1: S") Run("send Wheel1 Next");
            Run("send GiftBoxMinigame OnSubmitClick");
            RunFor(500);
            // A wrong code gives nothing, after half a second of real-time frames for any answer
            // to come in.
            Assert.Equal(credits, ServerRequest.account.cash[0]);

            // Each of the 8 wheels is turned until it shows its letter of SELROVAN.
            for (int wheel = 1; wheel <= 8; wheel++)
            {
                while (shown(wheel) != "Wheel" + wheel + ": " + "SELROVAN"[wheel - 1]) Run("send Wheel" + wheel + " Next");
            }
            Run("send GiftBoxMinigame OnSubmitClick");
            // Waiting on the account as loaded from storage checks that the reward was also saved,
            // not only held in memory.
            RunUntil(() => Utils.LoadAccount().cash[0] != credits);
            AccountData saved = Utils.LoadAccount();
            Assert.Equal(credits + 500, saved.cash[0]);
            Assert.Equal(1, saved.GetCardsCount(5600));
        });
    }

    // A rewarded video the server offers, watched to its end, gives the credits of the reward row the game
    // parameters name: the rewards screen shows them and they are saved
    [Fact]
    public void RewardedVideoFromTheSettingsGivesItsRewardToTheSavedAccount()
    {
        Online(() =>
        {
            Run("key Escape");
            int credits = ServerRequest.account.cash[0];
            Run("send LobbyUI OnSettingsClick");
            Run("send SettingsUI OnRewardedVideoClick");
            // The wait is on the saved account, so the reward counts only once it is stored.
            RunUntil(() => Utils.LoadAccount().cash[0] != credits);

            // The settings' video reward is 25 credits, and the rewards screen's labels show the
            // same 25.
            Assert.Equal(credits + 25, Utils.LoadAccount().cash[0]);
            Assert.Contains("rewardText: 25\nCreditsIcon: ¾", Run("labels"));
        });
    }
}
