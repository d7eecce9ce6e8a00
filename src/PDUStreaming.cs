/*
 * Reports whether a frame or PDU's database network, or a given network, is a PDU network by
 * asking DBLibUtilsPDUStreaming; a null frame or PDU yields false.
 */
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    public class PDUStreaming
    {
        public static bool IsPDUNetwork(IFrameOrPDU frameOrPdu)
        {
            return (frameOrPdu != null) && (DBLibUtilsPDUStreaming.IsPDUNetwork(frameOrPdu.DBNetwork));
        }

        public static bool IsPDUNetwork(IDBNetwork network)
        {
            return DBLibUtilsPDUStreaming.IsPDUNetwork(network);
        }
    }
}
