using System;
using System.Collections.Generic;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;
using System.Runtime.CompilerServices;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// J1939 binary format: XPPPPPPPRRPPPPPPPPSSSSSSSS
    /// where
    /// X is the MSB of the 29bit J1939 ID which indicates a 29bit ID.
    ///   For the 11bit versions, this byte does not exist
    /// P is the PGN which consist of the DP (data_page), PF (PDUFormat) and PS (PDU specific) field.
    ///   The length of the substructures DP, PF, PS depends on the version
    /// S is the 8bit source address
    /// D is the 8bit destination address.
    /// R is the reserved area reserved area with the following values
    ///   01b destination address = global
    ///   10b destination address = specific address = PDU specific field
    ///   11b no destination address = PDU specific field (no node existent)
    ///        -on type 1 and 2 this are DA as part of the PGN.
    ///        -on type 3 and 4 this are BAM only.
    ///   00b reserved for future
    /// </summary>
    static class J1939
    {
        /// <summary>
        /// Used to find a suitable source address when symbol linking is used without nodes
        /// </summary>
        private const int cInitSourceAddress = 0xFF;

        // Caching because calls of method IsJ1939 are done very frequently.
        // This dictionary caches the result of GetJ1939Format
        // with the network hash code as its identifier.
        private static readonly Dictionary<int, DBLibUtilsJ1939.J1939Formats> sCachedJ1939Formats =
            new Dictionary<int, DBLibUtilsJ1939.J1939Formats>();

        /// <summary>
        /// Keys by identity hash and never evicts. Two networks whose hashes collide share one
        /// cache entry, so the second one gets the first one's format. The dictionary has no lock,
        /// so concurrent callers are unsynchronized.
        /// </summary>
        private static DBLibUtilsJ1939.J1939Formats GetJ1939Format(IDBNetwork dbNetwork)
        {
            //Note: hash code is not guaranteed to be unique!
            int networkHashCode = RuntimeHelpers.GetHashCode(dbNetwork);
            
            //Is target network already cached?
            DBLibUtilsJ1939.J1939Formats networkJ1939Format;
            if (!sCachedJ1939Formats.TryGetValue(networkHashCode, out networkJ1939Format))
            {
                //not cached, then determine format and add result to cache
                networkJ1939Format = DBLibUtilsJ1939.GetJ1939Format(dbNetwork);
                sCachedJ1939Formats.Add(networkHashCode, networkJ1939Format);
            }
            return networkJ1939Format;
        }

        public static bool IsJ1939(this IDBNetwork dbNetwork)
        {
            return GetJ1939Format(dbNetwork) != DBLibUtilsJ1939.J1939Formats.J1939Format_None;
        }
        /// <summary>
        /// A frame counts as J1939 only on a J1939 network and with attribute VFrameFormat equal to
        /// 3.
        /// </summary>
        public static bool IsJ1939(this IFrameOrPDU dbFrameOrPDU)
        {
            double dblValue = 0;
            return (GetJ1939Format(dbFrameOrPDU.DBNetwork) != DBLibUtilsJ1939.J1939Formats.J1939Format_None
                && (dbFrameOrPDU.Attributes.GetNumberValue("VFrameFormat", ref dblValue) == AttributeResult.eOK
                 && ((int)dblValue) == 3));
        }

        public static bool IsNewJ1939(this IDBNetwork dbNetwork)
        {
            return (GetJ1939Format(dbNetwork) == DBLibUtilsJ1939.J1939Formats.J1939Format_New);
        }

        /// <summary>
        /// Sets canID only when the message is a J1939 frame (VFrameFormat 3) on a CAN database.
        /// Returns whether that ID has the extended flag, bit 31.
        /// </summary>
        public static bool IsPG(SymbolSelectionItem item, ref uint canID, IDataBaseContext context)
        {
            DBLibManager mgr = DatabaseHelpers.DBLibManager(context);
            if (mgr == null || String.IsNullOrEmpty(item.DatabaseName)) return false;

            AppChannelMapping mapping = mgr.GetAppChannelMappingSafe(item.DatabaseName);
            if (mapping == null || mapping.BusType != BusType.CAN) return false;

            // Just consider CAN
            ICANBus canBus = mgr.GetNetwork(item.DatabaseName) as ICANBus;
            if (canBus == null)
                return false;
            // just consider J1939 
            if (!J1939.IsJ1939(mgr.GetNetwork(item.DatabaseName)))
                return false;

            ICANFrame canFrame;
            if (String.IsNullOrEmpty(item.MessageName) || (canFrame = canBus.CANFrames.GetCANFrameByName(item.MessageName)) == null)
                return false;

            double doubleValue = 0;
            if (canFrame.Attributes.GetNumberValue("VFrameFormat", ref doubleValue) != AttributeResult.eOK)
                return false;

            if ((int)doubleValue != 3)
                return false;

            canID = canFrame.ID;
            return CAN.IsXtd(canID);
        }
        /// <summary>
        /// uint.MaxValue is used as the priority wildcard.
        /// </summary>
        public static uint PriorityWildcard
        {
            get { return uint.MaxValue; }
        }
        public static void AppendProtocolInfo(ref string result, uint id, uint mask, IDBNetwork network)
        {
            byte sourceAddress = DBLibUtilsJ1939.GetSourceFromId(id);
            // 254 is skipped, so no SA or DA text is added for that value.
            if (sourceAddress != 254)
            {
                result += " SA=" + sourceAddress;
            }
            // No destination address for some PGN´s 
            if (!DBLibUtilsJ1939.IsIdGlobal(id))
            {
                byte destinationAddress = DBLibUtilsJ1939.GetDestinationFromId(id);
                if (destinationAddress != 254)
                {
                    result += " DA=" + destinationAddress;
                }
            }
        }

        public static int InitialSourceAddress
        {
            get { return cInitSourceAddress; }
        }

        /// <summary>
        /// Both addresses start at 0xFF. They are filled from the frame ID when the symbol is a
        /// J1939 PG. When the source address is still 254 or higher, the node's NmStationAddress is
        /// used if it lies in 0..253.
        /// </summary>
        public static void InitSourceAndDestination(SymbolSelectionItem symbolData, out int sourceAddress, out int destinationAddress, IDataBaseContext context)
        {
            uint canID = 0;
            sourceAddress = cInitSourceAddress;
            destinationAddress = cInitSourceAddress;

            if (J1939.IsPG(symbolData, ref canID, context))
            {
                int sa = DBLibUtilsJ1939.GetSourceFromId(canID);
                if (sa != 254)
                {
                    sourceAddress = sa;
                }
                if (sourceAddress >= 254 && !String.IsNullOrEmpty(symbolData.NodeName))
                {
                    INode node = DatabaseHelpers.DBLibManager(context).GetNetwork(symbolData.DatabaseName).Nodes.GetNodeByName(symbolData.NodeName);
                    ICANNode canNode = node as ICANNode;
                    double doubleValue = 0;
                    if (canNode != null && node.Attributes.GetNumberValue("NmStationAddress", ref doubleValue) == AttributeResult.eOK)
                    {
                        sa = (int)doubleValue;
                        if (sa >= 0 && sa < 254)
                        {
                            sourceAddress = sa;
                        }
                    }
                }
                sa = DBLibUtilsJ1939.GetDestinationFromId(canID);
                // Global PGNs carry no destination address, so the default is kept.
                if (sa != 254 && !DBLibUtilsJ1939.IsIdGlobal(canID))
                {
                    destinationAddress = sa;
                }
            }
        }
    }
}
