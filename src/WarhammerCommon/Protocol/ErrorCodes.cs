/*
 * Return codes sent in operation responses, where OK (zero) means success.
 */
namespace WarhammerCommon.Protocol
{
    public enum ErrorCodes
    {
        OK = 0,
        COULD_NOT_RESTORE_GAME = 1
    }
}
