using System.Linq;

using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured instances of Networks from Simulation Setups.
    /// </summary>
    public interface IConfiguredNetwork : IConfiguredComDBObject
    {
        /// <summary>
        /// Retrieves the communication channel that is represented by the configured network. If the network is not tied to a (client) communication channel, ApplicationChannel.NullApplicationChannel is returned.
        /// </summary>
        ApplicationChannel AppChannel
        {
            get;
        }
    }
}
