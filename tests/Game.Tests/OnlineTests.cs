using System.Threading;
using ExitGames.Client.Photon;
using Xunit;

public class OnlineTests : GameTest
{
    [Fact]
    public void OnlineStartConnectsLogsInAuthorizesAndOpensTheLobby()
    {
        try
        {
            Program.Start(saveFolder, Program.FIRST_SCENE, true);
            Assert.False(ServerRequest.isOfflinePlay);

            // the Photon peer delivers on the client's own service thread: frames wait for it in real time
            for (int i = 0; i < 500 && !(ServerRequest.IsAuthorized() && ApplicationWrapper.loadedLevelName == LobbyLogic.SCENE_NAME); i++)
            {
                Thread.Sleep(10);
                Run("frames 1");
            }
            Run("frames 5");

            Assert.Equal(LobbyLogic.SCENE_NAME, ApplicationWrapper.loadedLevelName);
            Assert.True(ServerRequest.IsAuthorized());
            // the account is the one the server made for this device, not the saved one (id 0)
            Assert.Equal(1, ServerRequest.account.id);
        }
        finally
        {
            ServerRequest.Disconnect();
            for (int i = 0; i < 200 && ServerRequest.IsConnected(); i++)
            {
                Thread.Sleep(10);
                Run("frames 1");
            }
            ServerRequest.isOfflinePlay = true;
            PhotonPeer.Server = null;
        }
    }
}
