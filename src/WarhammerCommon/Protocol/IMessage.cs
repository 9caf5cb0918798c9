namespace WarhammerCommon.Protocol
{
    /// <summary>
    /// A message of the binary protocol; MessageSerializer turns it into bytes and back
    /// </summary>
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
