using System;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// GMLan protocol format definition
    /// CAN ID Format 29 bit 
    /// S     = source address
    /// R     = reserved
    /// PPPPP = PID for node access
    /// PPPPP = Frame ID for multicast
    /// PPP   = Prio
    /// P     = protocol id
    /// P     = primary data type
    /// P     = secondary data type
    /// MSB                                                       LSB 
    /// 28 27 26 25 24 23 22 21 20 19 18 17 16 15 14 13 12 11 10 9 8 7 6 5 4 3 2 1 0 
    ///   |  P  |        P        |  P  |       Source       | Res |         P         |
    /// </summary>
    static class GMLan
    {
        /// <summary>
        /// These bit counts sum to 29, the length of an extended CAN ID.
        /// </summary>
        public const uint SOURCEBITS = 8;   // source address bits in V-Addition
        public const uint PRIOBITS = 3;     // bits in V-Addition
        public const uint RESERVED = 5;     // reserved bits in V-Addition
        public const uint PIDBITS = 13;     // PID bits in V-Addition

        public static bool IsGMLan(this IDBNetwork dbNetwork)
        {
            double dblValue = 0;
            // A missing attribute means the network is not GMLan; values above 0.5 count as set.
            if (dbNetwork.Attributes.GetNumberValue("UseGMParameterIDs", ref dblValue) != AttributeResult.eOK)
            {
                return false;
            }
            return dblValue > 0.5;
        }

        /// <summary>
        /// canBus is assigned only once the database is known to be a GMLan CAN network. The return
        /// value tells whether the frame ID has the extended flag.
        /// </summary>
        public static bool IsGMLan(SymbolSelectionItem item, ref uint canID, ref ICANBus canBus, IDataBaseContext context)
        {
            DBLibManager dblibManager = DatabaseHelpers.DBLibManager(context);
            if (dblibManager == null || String.IsNullOrEmpty(item.DatabaseName))
            {
                return false;
            }
            AppChannelMapping mapping = dblibManager.GetAppChannelMappingSafe(item.DatabaseName);
            if (mapping == null || mapping.BusType != BusType.CAN)
            {
                return false;
            }
            // Just consider GMLan 
            if (!dblibManager.GetNetwork(item.DatabaseName).IsGMLan())
            {
                return false;
            }
            canBus = dblibManager.GetNetwork(item.DatabaseName) as ICANBus;
            if (canBus == null)
                return false;

            ICANFrame canFrame = canBus.CANFrames.GetCANFrameByName(item.MessageName);
            if (canFrame == null)
                return false;

            canID = canFrame.ID;
            return CAN.IsXtd(canID);
        }

        /// <summary>
        /// Mask for Source ID bits of GMLAN V-Addition
        /// </summary>
        public static uint MaskSource
        {
            get { return 0xFF; }
        }

        ///<summary>
        ///Maximum prioritiy of GMLAN V-Addition
        ///</summary>
        public static uint MaxPriority
        {
            get { return 0x07; }
        }

        ///<summary>
        ///Mask for priority bits
        ///</summary>
        public static uint MaskPriority
        {
            // 7 << 26 = 0x1C000000, which covers ID bits 26 to 28.
            get { return (GMLan.MaxPriority << 26); }
        }

        public static void AppendProtocolInfo(ref string result, uint id, uint mask, IDBNetwork network)
        {
            // The source ID is printed only when its nonzero bits are not masked out; otherwise a
            // * is shown.
            if (((id & GMLan.MaskSource) & ~mask) != 0)
            {
                result += string.Format(" SourceID:0x{0:x2}", id & GMLan.MaskSource);
            }
            else
            {
                result += " SourceID:*";
            }
        }

        /// <summary>
        /// The mask starts as priority plus source bits. When the node has a SourceId attribute, it
        /// is OR-ed into the ID with those mask bits cleared, and the source bits leave the mask,
        /// so only the priority remains masked. For example, SourceId 0x12 gives a mask of
        /// 0x1C000000 and an ID ending in 0x12. A node without the attribute leaves
        /// maskedFrameOrPDUId unchanged.
        /// </summary>
        public static void SetMaskAndId(int canID, string nodeName, ICANBus canBus, ref uint mask, ref int maskedFrameOrPDUId)
        {
            mask = GMLan.MaskPriority | GMLan.MaskSource;
            if (!string.IsNullOrEmpty(nodeName))
            {
                ICANNode node = canBus.CANNodes.GetCANNodeByName(nodeName);
                if (node != null)
                {
                    double value;
                    uint sourceId;
                    // check whether node has got an attribute 'SourceId'
                    foreach (IAttributeDefinition attribute in node.Attributes.AllAttributeDefinitions)
                    {
                        value = 0;
                        if (string.Compare(attribute.Name, "SourceId", System.StringComparison.InvariantCultureIgnoreCase) == 0)
                        {
                            if (node.Attributes.GetNumberValue(attribute.Name, ref value) == AttributeResult.eOK)
                            {
                                sourceId = (uint)value;
                                maskedFrameOrPDUId = (int)((canID & ~mask) | sourceId);
                                mask = mask & ~MaskSource;
                            }
                        }
                    }
                }
            }
        }
    }
}
