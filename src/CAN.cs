/*
 * Tests the extended-ID flag of a CAN identifier and appends protocol text for an ID, handing off
 * to the J1939 or GMLan formatter by network kind.
 */
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    static class CAN
    {
        public static bool IsXtd(uint id)
        {
            return ((id & 0x80000000) != 0);
        }
        public static void AppendProtocolInfo(ref string result, uint id, uint mask, IDBNetwork network)
        {
            // J1939 is checked first, so a network that is both J1939 and GMLan gets J1939 text; a
            // network that is neither leaves result unchanged.
            if (network.IsJ1939() == true)
            {
                J1939.AppendProtocolInfo(ref result, id, mask, network);
                return;
            }
            // Add additional info for source ID
            else if (network.IsGMLan() == true)
            {
                GMLan.AppendProtocolInfo(ref result, id, mask, network);
                return;
            }
        }
    }
}
