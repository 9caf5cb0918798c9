using SelroVan.Events;
using SelroVan.Operations;

/// <summary>
/// Receives what comes from the server: events, responses and connection state changes
/// </summary>
public interface IPhotonListener
{
    void OnServerEvent(AbstractEvent e);

    void OnServerResponse(AbstractResponse response);

    void OnPhotonStateChanged(PhotonClientState state);
}
