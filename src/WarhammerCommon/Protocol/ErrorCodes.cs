namespace WarhammerCommon.Protocol
{
    /// <summary>
    /// Return codes of operation responses
    /// </summary>
    public enum ErrorCodes
    {
        OK = 0,
        COULD_NOT_RESTORE_GAME = 1
    }
}
