/*
 * Marker interfaces; MessageSerializer only handles the IMessage types it registers.
 */
namespace WarhammerCommon.Protocol
{
    public interface IMessage
    {
    }

    public interface IRequest : IMessage
    {
    }

    public interface IResponse : IMessage
    {
    }

    public interface IEvent : IMessage
    {
    }
}
