namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured objects that are defined in a communication database.
    /// </summary>
    public interface IConfiguredComDBObject : IConfiguredObject
    {
        /// <summary>
        /// The bus type of the object
        /// </summary>
        BusType BusType
        {
            get;
        }

        /// <summary>
        /// The protocol type of the object
        /// </summary>
        ProtocolType ProtocolType
        {
            get;
        }

        /// <summary>
        /// The name of the database
        /// </summary>
        string DBName
        {
            get;
        }

        /// <summary>
        /// The name of the network
        /// </summary>
        string NetworkName
        {
            get;
        }
    }
}
