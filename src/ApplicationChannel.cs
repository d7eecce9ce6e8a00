namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// A communication channel of the application: bus type and channel number.
    /// </summary>
    public struct ApplicationChannel
    {
        /// <summary>
        /// The channel number that stands for any channel.
        /// </summary>
        public const ushort CHANNEL_WILDCARD = 0xFFFF;

        public ApplicationChannel(uint channel, BusType busType)
            : this()
        {
            ChannelNumber = channel;
            BusType = busType;
        }

        public BusType BusType { get; private set; }

        public uint ChannelNumber { get; private set; }
    }
}
