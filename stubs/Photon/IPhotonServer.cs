// Stand-in for the Photon .NET client (ExitGames.Client.Photon): the attach point (PhotonPeer.Server) for an
// in-process game server, which gets the peers' connects, requests and disconnects. No network exists.
namespace ExitGames.Client.Photon
{
    public interface IPhotonServer
    {
        void OnConnect(PhotonPeer peer);

        void OnOperationRequest(PhotonPeer peer, OperationRequest request);

        void OnDisconnect(PhotonPeer peer);
    }
}
