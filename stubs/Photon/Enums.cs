// Stand-in for the Photon .NET client (ExitGames.Client.Photon): the enums the game names.
namespace ExitGames.Client.Photon
{
    public enum ConnectionProtocol : byte
    {
        Udp = 0,
        Tcp = 1
    }

    public enum DebugLevel : byte
    {
        OFF = 0,
        ERROR = 1,
        WARNING = 2,
        INFO = 3,
        ALL = 5
    }

    /// <summary>
    /// Holds only some of Photon's status codes; others, such as the timeout disconnect, are
    /// absent.
    /// </summary>
    public enum StatusCode
    {
        Connect = 1024,
        Disconnect = 1025,
        QueueOutgoingReliableWarning = 1027,
        QueueOutgoingUnreliableWarning = 1029,
        SendError = 1030,
        QueueOutgoingAcksWarning = 1031,
        QueueIncomingReliableWarning = 1033,
        QueueIncomingUnreliableWarning = 1035,
        QueueSentWarning = 1037,
        EncryptionEstablished = 1048
    }
}
