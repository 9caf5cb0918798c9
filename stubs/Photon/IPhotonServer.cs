// Stand-in for the Photon .NET client (ExitGames.Client.Photon): the attach point for an in-process
// game server. No network exists: a peer hands its connects, requests and disconnects to the server
// attached through PhotonPeer.Server, which answers through PhotonPeer.SendOperationResponse and
// PhotonPeer.SendEvent.
namespace ExitGames.Client.Photon
{
    public interface IPhotonServer
    {
        void OnConnect(PhotonPeer peer);

        void OnOperationRequest(PhotonPeer peer, OperationRequest request);

        void OnDisconnect(PhotonPeer peer);
    }
}
