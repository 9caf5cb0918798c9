/// <summary>
/// Stages of a client connection, from none to authorized, plus disconnect and error states.
/// </summary>
public enum PhotonClientState
{
    None,
    Connecting,
    Connected,
    EncryptionEstablished,
    Authorized,
    Disconnected,
    ConnectionError
}
