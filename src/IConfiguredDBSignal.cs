using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured instances of Database Signals.
    /// </summary>
    public interface IConfiguredDBSignal : IConfiguredValueObject, IConfiguredComDBObject
    {
        /// <summary>
        /// The Signal's name as defined in the database.
        /// </summary>
        string SignalName
        {
            get;
        }

        /// <summary>
        /// The name of the frame or PDU that the signal is embedded in. In case of a frame, it may be a multiplexed frame, resolving the multiplexer and thus selecting one of possibly multiple signals with the same name. In case of PDUs, the frame of PDUs can't be multiplexed.
        /// </summary>
        string MessageName
        {
            get;
        }

        /// <summary>
        /// Name of the Node where the frame or PDU is received/transmitted. This being valid or not depends on the way of definition of signals. This is only applicable to CAN-Databases.
        /// </summary>
        string NodeName
        {
            get;
        }

        /// <summary>
        /// The reference to the compuMethod used, where the value table or linear scaling is defined.
        /// </summary>
        IMappedSignal DBSignal
        {
            get;
        }
    }
}
