using System.Linq;

using Vector.COMdbLib;
using Vector.CANalyzer.DatabaseUtils;
using Vector.Diagnostics;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface used for configured frames or PDUs from Simulation Setup.
    /// </summary>
    public interface IConfiguredFrameOrPDU : IConfiguredComDBObject
    {
        /// <summary>
        /// Retrieves the frame or PDU object.
        /// </summary>
        /// <returns></returns>
        Vector.COMdbLib.IFrameOrPDU GetFrameOrPDU();

        /// <summary>
        /// The name of the frame
        /// </summary>
        string MessageName
        {
            get;
        }

        /// <summary>
        /// The reference to the controller within the CANdb++-database. This use of optimizing the frame buffer is limited to CAN-databases.
        /// </summary>
        string NodeName
        {
            get;
        }

        /// <summary>
        /// Retrieves whether the referenced object is a PDU or signal container.
        /// </summary>
        /// <value><b>true</b> if it's a PDU; <b>false</b> if it is a frame</value>
        bool IsPDU
        {
            get;
        }
    }
}
