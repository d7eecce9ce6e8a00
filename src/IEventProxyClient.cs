namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// A client of one of the change notifications that an EventProxy forwards.
    /// </summary>
    public interface IEventProxyClient
    {
    }
}
