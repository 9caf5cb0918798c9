/*
 * Callbacks for server events, operation responses and client state changes.
 */
using SelroVan.Events;
using SelroVan.Operations;

public interface IPhotonListener
{
    void OnServerEvent(AbstractEvent e);

    void OnServerResponse(AbstractResponse response);

    void OnPhotonStateChanged(PhotonClientState state);
}
