/*
 * Locates database objects across the loaded networks from partly known identifying data, and
 * classifies frames and signals. A caller supplies a per-network search delegate that returns a
 * hit count. FindUniqueObjectInDBs sums those counts over a set of networks, and
 * FindUniqueObjectInMatchingDBs picks that set from the qualifier flags. ReidentifyObject and
 * DetermineQualificationDepth repeat the search with other flag combinations until one gives
 * exactly one hit. A count of 1 is a unique match, 0 is none, and above 1 is ambiguous;
 * MatchesChannel and GetNrOfMatchingFrames test a single object and search nothing themselves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Helper functions for dealing with DBLib objects (e.g., Frame). Most of the methods that search the added databases 
    /// for a certain object (e.g., CAN frame) used to be in this class
    /// </summary>
    internal static class DBLibObjectHelpers
    {
        /// <summary>
        /// Searches a single database network for an object matching the passed qualification depth
        /// </summary>
        /// <returns>The number of found objects</returns>
        public delegate int FindUniqueObjectInDB<T>(ObjectQualifiers qualificationDepth, IDBNetwork dbNetwork, out T foundObject);

        /// <summary>
        /// Upper bound for application channel numbers; the searches by channel try 1 up to, but not
        /// including, this number.
        /// </summary>
        public static readonly ushort MAX_CHANNEL_NR = 32;

        /// <summary>
        /// Appends protocol text only when the stored ID is not 0xFFFF and a database frame is
        /// known; otherwise result is left unchanged. The masked ID is used as it is for every
        /// frame that is not J1939.
        /// </summary>
        public static void AppendCANProtocolInfo(FrameData frameData, IFrameOrPDU dbFrame, ref string result)
        {
            if (frameData.mFrameOrPDUId != 0xFFFF && dbFrame != null)
            {
                uint id = (uint)frameData.mMaskedFrameOrPDUId;
                if (J1939.IsJ1939(dbFrame))
                {
                    // A J1939 ID is rebuilt from the PGN of the masked ID plus the stored
                    // addresses and priority. Out-of-range values are replaced: an address above
                    // 255 becomes 254 and a priority above 7 becomes 6. For example, a source
                    // address of 300 becomes 254, which J1939.AppendProtocolInfo then leaves out
                    // of the text.
                    id = Vector.CANalyzer.DatabaseUtils.DBLibUtilsJ1939.MakeId(Vector.CANalyzer.DatabaseUtils.DBLibUtilsJ1939.GetPGNFromId((uint)frameData.mMaskedFrameOrPDUId),
                                                                      (byte)(frameData.mSourceAddress <= byte.MaxValue ? frameData.mSourceAddress : 254),
                                                                      (byte)(frameData.mDestinationAddress <= byte.MaxValue ? frameData.mDestinationAddress : 254),
                                                                      frameData.mPriority <= 7 ? frameData.mPriority : 6);
                }
                CAN.AppendProtocolInfo(ref result, id, frameData.mMask, dbFrame.DBNetwork);
            }
        }
        /// <summary>
        /// Runs searchFct on each network in turn and adds up the counts. foundObject comes from
        /// the first network that reported exactly one hit. The loop stops once the total exceeds
        /// 1, so an ambiguous count is only a lower bound. For example, counts 0, 1, 2 stop after
        /// the third network with a total of 3, and foundObject holds the second network's object.
        /// Callers must check for a return of 1 rather than test foundObject for null.
        /// </summary>
        public static int FindUniqueObjectInDBs<T>(ObjectQualifiers qualificationDepth, IEnumerable<IDBNetwork> dbNetworks, out T foundObject, FindUniqueObjectInDB<T> searchFct) where T : class
        {
            // Go through networks and find number of objects and 1st found object
            foundObject = null;
            int nrOfFound = 0;
            foreach (IDBNetwork dbNetwork in dbNetworks)
            {
                T dbObject = null;
                int nrOfFoundObjects = searchFct(qualificationDepth, dbNetwork, out dbObject);
                nrOfFound += nrOfFoundObjects;
                // Just return if object is found in more than 1 network
                if (nrOfFound > 1)
                {
                    break;
                }
                else if (nrOfFoundObjects == 1 && foundObject == null)
                {
                    // Remember 1st found object
                    foundObject = dbObject;
                }
            }
            return nrOfFound;
        }
        /// <summary>
        /// Chooses the networks to search from the flags and returns the hit count. foundObject is
        /// set only on a unique hit, so an ambiguous search leaves it null. Without BusType every
        /// network is searched. With BusType but none of DBName, NetworkName or ChannelNumber, only
        /// networks of frameData.mBusType are searched. Otherwise the search covers the networks of
        /// one application channel, or the single network named by mDBName.
        /// </summary>
        public static int FindUniqueObjectInMatchingDBs<T>(ObjectQualifiers depth, NodeOrFrameData frameData, out T foundObject, FindUniqueObjectInDB<T> searchFct, IDataBaseContext context) where T : class
        {
            foundObject = null;
            // First, just search all databases for an object
            if ((depth & ObjectQualifiers.BusType) == 0)
            {
                T searchedObject = null;
                // Nothing narrows the set here, so every loaded network is searched, whatever its
                // bus type.
                int nrOfFound = FindUniqueObjectInDBs(depth, DatabaseHelpers.DBLibManager(context).Networks.AsEnumerable(), out searchedObject, searchFct);
                if (nrOfFound == 1)
                {
                    foundObject = searchedObject;
                }
                return nrOfFound;
            }
            // Now, we actually have to search the correct DB
            else if ((depth & (ObjectQualifiers.DBName | ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) == 0)
            {
                T searchedObject = null;
                int nrOfFound = FindUniqueObjectInDBs(depth, DBLibHelpers.GetAllNetworksForBusType(DatabaseHelpers.DBLibManager(context), frameData.mBusType), out searchedObject, searchFct);
                if (nrOfFound == 1)
                {
                    foundObject = searchedObject;
                }
                return nrOfFound;
            }
            else
            {
                ApplicationChannel applicationChannel;
                // NetworkName takes precedence over ChannelNumber when both are set; the channel
                // then comes from resolving mNetworkName, and mChannelNumber is ignored.
                if ((depth & ObjectQualifiers.NetworkName) != 0)
                {
                    // We should search for a network name, so search for a bus type instead of supplied channel
                    applicationChannel = context.SimSetupNetworkNames.GetApplicationChannel(frameData.mNetworkName);
                    // An Unknown bus type from the lookup does not count as a mismatch; only a
                    // known bus type different from mBusType ends the search with 0 hits.
                    if (applicationChannel.BusType != BusType.Unknown && applicationChannel.BusType != frameData.mBusType)
                    {
                        // object cannot be found in the passed network name, because it is intended to be on another bus type
                        return 0;
                    }
                }
                else if ((depth & ObjectQualifiers.ChannelNumber) != 0)
                {
                    // We should search for a channel number, so search for a bus type instead of supplied network
                    applicationChannel = new ApplicationChannel(frameData.mChannelNumber, frameData.mBusType);
                }
                else
                {
                    // Reached only when DBName is the sole location flag; this channel is then
                    // unused, because the DBName branch below searches the named network instead.
                    applicationChannel = default(ApplicationChannel);
                }
                // When DBName is set it overrides the channel computed above, even one resolved
                // from a network name.
                if ((depth & ObjectQualifiers.DBName) == 0)
                {
                    T searchedObject = null;
                    int nrOfFound = FindUniqueObjectInDBs(depth, DatabaseHelpers.DBLibManager(context).GetAllNetworksForAppChannel(applicationChannel), out searchedObject, searchFct);
                    if (nrOfFound == 1)
                    {
                        foundObject = searchedObject;
                    }
                    return nrOfFound;
                }
                else
                {
                    // We should search for the correct DB
                    T searchedObject = null;
                    IDBNetwork dbNetwork = DatabaseHelpers.DBLibManager(context).GetNetwork(frameData.mDBName);
                    // An unknown database name gives 0 without calling searchFct; otherwise that
                    // single network's count is returned as it is, including counts above 1.
                    int nrOfFound = (dbNetwork != null) ? searchFct(depth, dbNetwork, out searchedObject) : 0;
                    if (nrOfFound == 1)
                    {
                        foundObject = searchedObject;
                    }
                    return nrOfFound;
                }
            }
        }
        /// <summary>
        /// Returns the hit count of the last search tried. qualificationDepthForChannelOrNetwork
        /// reports which qualifier gave the unique hit. It is None when only the name and ID
        /// were swapped, and otherwise the starting depth. Searching by frame ID is skipped unless
        /// allowFrameIdSearch is set.
        /// </summary>
        public static int ReidentifyObject<T>(NodeOrFrameData frameData, ObjectQualifiers qualificationDepth, bool allowFrameIdSearch,
                                              out T foundObject, out ObjectQualifiers qualificationDepthForChannelOrNetwork, FindUniqueObjectInDB<T> searchFct,
                                              IDataBaseContext context) where T : class
        {
            // Drop qualifiers whose values are wildcards
            if ((qualificationDepth & ObjectQualifiers.ChannelNumber) != 0)
            {
                // A wildcard channel cannot narrow the search, so its flag is cleared before any
                // search runs.
                if (frameData.mChannelNumber == ApplicationChannel.CHANNEL_WILDCARD)
                {
                    qualificationDepth &= ~ObjectQualifiers.ChannelNumber;
                }
            }
            if ((qualificationDepth & ObjectQualifiers.NetworkName) != 0)
            {
                // An empty network name is dropped the same way, so NetworkName only takes effect
                // with a real name.
                if (String.IsNullOrEmpty(frameData.mNetworkName))
                {
                    qualificationDepth &= ~ObjectQualifiers.NetworkName;
                }
            }

            // This is the depth after wildcard flags were dropped; for example,
            // ChannelNumber|FrameOrPDUName with a wildcard channel reports just FrameOrPDUName.
            qualificationDepthForChannelOrNetwork = qualificationDepth;

            // The full cleaned depth is tried first. The fallbacks below run only when it finds
            // nothing; an ambiguous result from this search is returned unchanged.
            int foundObjects = FindUniqueObjectInMatchingDBs(qualificationDepth, frameData, out foundObject, searchFct, context);
            // 0 new found objects, search with lower qualification levels
            if (foundObjects == 0)
            {
                // Both name and network were requested. The ID, name, network and channel flags
                // are stripped so that each retry adds back one identifier and one location flag
                // to whatever flags remain, such as BusType or DBName.
                if ((qualificationDepth & (ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.NetworkName)) ==
                    (ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.NetworkName))
                {
                    // Previous was 'FrameOrPDUName | NetworkName' - we don't use channel and ID for searching (for no specific reason)
                    qualificationDepth &= ~(ObjectQualifiers.FrameOrPDUID | ObjectQualifiers.FrameOrPDUName |
                                            ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber);
                    // Try with frame or PDU name and network name
                    foundObjects = FindUniqueObjectInMatchingDBs(qualificationDepth | ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.NetworkName,
                                                                 frameData, out foundObject, searchFct, context);
                    // Each block below runs only while nothing was found. The order is
                    // name+network, ID+network, name+channel, ID+channel. An ambiguous result
                    // (above 1) stops the chain with no fallback. A hit reports the qualifier of
                    // the search that made it.
                    if (foundObjects == 1)
                    {
                        qualificationDepthForChannelOrNetwork = ObjectQualifiers.NetworkName;
                    }
                    if (foundObjects == 0)
                    {
                        if (allowFrameIdSearch)//search with frame id and dbname and network name
                        {
                            // When allowFrameIdSearch is false this is skipped and foundObjects
                            // stays 0, so the channel-based retries still run.
                            foundObjects = FindUniqueObjectInMatchingDBs(qualificationDepth | ObjectQualifiers.FrameOrPDUID | ObjectQualifiers.NetworkName,
                                                                         frameData, out foundObject, searchFct, context);
                        }
                    }
                    if (foundObjects == 1)
                    {
                        qualificationDepthForChannelOrNetwork = ObjectQualifiers.NetworkName;
                    }
                    if (foundObjects == 0)
                    // try frame or PDU name and channel number
                    {
                        // ChannelNumber is added back even if it was dropped as a wildcard
                        // earlier, so this retry then uses the wildcard channel value.
                        foundObjects = FindUniqueObjectInMatchingDBs(qualificationDepth | ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.ChannelNumber,
                                                                     frameData, out foundObject, searchFct, context);
                        if (foundObjects == 1)
                        {
                            qualificationDepthForChannelOrNetwork = ObjectQualifiers.ChannelNumber;
                        }
                    }
                    if (foundObjects == 0)
                    {
                        if (allowFrameIdSearch)// try frame or PDU ID and channel number
                        {
                            foundObjects = FindUniqueObjectInMatchingDBs(qualificationDepth | ObjectQualifiers.FrameOrPDUID | ObjectQualifiers.ChannelNumber,
                                                                         frameData, out foundObject, searchFct, context);
                        }
                        if (foundObjects == 1)
                        {
                            qualificationDepthForChannelOrNetwork = ObjectQualifiers.ChannelNumber;
                        }
                    }
                }
                else
                {
                    // Outside the name-plus-network case, the first retry swaps name for ID, but
                    // only when a name was requested and ID search is allowed.
                    if ((qualificationDepth & ObjectQualifiers.FrameOrPDUName) != 0)
                    // Previous search includes FrameOrPDUName - search with FrameOrPDUID instead
                    {
                        if (allowFrameIdSearch)
                        {
                            foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.FrameOrPDUName) | ObjectQualifiers.FrameOrPDUID,
                                                                         frameData, out foundObject, searchFct, context);
                        }
                    }
                    // A count above 1 from the swap does not stop the chain: when the depth holds
                    // FrameOrPDUID the next branch runs and overwrites it. A depth with a name but
                    // no ID, such as FrameOrPDUName|ChannelNumber, gets only the ID swap and no
                    // location swap.
                    if (foundObjects == 1)
                    {
                        qualificationDepthForChannelOrNetwork = ObjectQualifiers.None;
                    }
                    else if ((qualificationDepth & ObjectQualifiers.FrameOrPDUID) != 0)
                    // Previous search includes FrameOrPDUID - search with FrameOrPDUName instead
                    {
                        // If the depth held both ID and name, the name flag is already present, so
                        // this repeats the search with the ID removed.
                        foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.FrameOrPDUID) | ObjectQualifiers.FrameOrPDUName,
                                                                     frameData, out foundObject, searchFct, context);
                        if (foundObjects == 1)
                        {
                            qualificationDepthForChannelOrNetwork = ObjectQualifiers.None;
                        }
                        else
                        {
                            // Try with channel number instead network name first, because channel numbers are used more often
                            if ((qualificationDepth & ObjectQualifiers.NetworkName) != 0)
                            {
                                // The network is traded for the channel only if the depth named a
                                // network; otherwise foundObjects keeps the count from the name
                                // swap.
                                foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.NetworkName)
                                                                             | ObjectQualifiers.ChannelNumber, frameData, out foundObject, searchFct, context);
                            }
                            // If the channel swap was skipped, found nothing or was ambiguous, and
                            // the depth has ChannelNumber, the network name is tried in its place.
                            // A depth holding both location flags therefore runs both swaps.
                            if (foundObjects == 1)
                            {
                                qualificationDepthForChannelOrNetwork = ObjectQualifiers.ChannelNumber;
                            }
                            else if ((qualificationDepth & ObjectQualifiers.ChannelNumber) != 0)
                            {
                                // Previous search includes ChannelNumber - search with networkname instead
                                foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.ChannelNumber)
                                                                             | ObjectQualifiers.NetworkName, frameData, out foundObject, searchFct, context);
                                if (foundObjects == 1)
                                {
                                    qualificationDepthForChannelOrNetwork = ObjectQualifiers.NetworkName;
                                }
                            }
                        }
                    }
                    // Previous search does not include FrameOrPDUName - do not search with FrameOrPDUID (test data for Symbol trigger block used frame ids though) 
                    // Use channel number instead of network name, because channel numbers are used more often
                    else if ((qualificationDepth & ObjectQualifiers.FrameOrPDUName) == 0)
                    {
                        // Reached only when the depth has neither name nor ID; only the location
                        // flags are traded, so NodeName|NetworkName is retried as
                        // NodeName|ChannelNumber.
                        if ((qualificationDepth & ObjectQualifiers.NetworkName) != 0)
                        {
                            foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.NetworkName)
                                                                         | ObjectQualifiers.ChannelNumber, frameData, out foundObject, searchFct, context);
                        }
                        if (foundObjects == 1)
                        {
                            qualificationDepthForChannelOrNetwork = ObjectQualifiers.ChannelNumber;
                        }
                        else if ((qualificationDepth & ObjectQualifiers.ChannelNumber) != 0)
                        {
                            // Previous search includes ChannelNumber - search with network name instead
                            foundObjects = FindUniqueObjectInMatchingDBs((qualificationDepth & ~ObjectQualifiers.ChannelNumber)
                                                                         | ObjectQualifiers.NetworkName, frameData, out foundObject, searchFct, context);
                            if (foundObjects == 1)
                            {
                                qualificationDepthForChannelOrNetwork = ObjectQualifiers.NetworkName;
                            }
                        }
                    }
                }
            }
            // foundObject is set only when the last search that ran returned exactly 1; after any
            // other last result it is null.
            return foundObjects;
        }
        /// <summary>
        /// Tries each depth in testedQualificationDepths in array order and returns the first one
        /// giving exactly one object, or -1 when none does. A nonzero
        /// lessRequiredQualificationDepth makes the scan start after its position in the array. For
        /// example, with {7, 3, 1} and 3 only depth 1 is tried. If that value is not in the array,
        /// nothing is searched and the result is -1 with foundObject null.
        /// </summary>
        public static int DetermineQualificationDepth<T>(int lessRequiredQualificationDepth, int[] testedQualificationDepths, NodeOrFrameData frameData, out T foundObject,
                                                         FindUniqueObjectInDB<T> searchFct, IDataBaseContext context) where T : class
        {
            int testedQualificationDepthIndex = 0;
            foundObject = null;
            if (lessRequiredQualificationDepth != 0)
            {
                // Test first qualification depths which are not tested before
                while (testedQualificationDepthIndex < testedQualificationDepths.Length)
                {
                    // The post-increment leaves the index one past the match, so the matching
                    // depth itself is not tried again.
                    if (lessRequiredQualificationDepth == testedQualificationDepths[testedQualificationDepthIndex++])
                    {
                        break;
                    }
                }
            }
            // Test with decreasing qualification depth
            for (int depthCount = testedQualificationDepthIndex; depthCount < testedQualificationDepths.Length; depthCount++)
            {
                int testedQualificationDepth = testedQualificationDepths[depthCount];
                int nrOfFound = FindUniqueObjectInMatchingDBs((ObjectQualifiers)testedQualificationDepth, frameData, out foundObject, searchFct, context);
                if (nrOfFound == 1)
                {
                    return testedQualificationDepth;
                }
            }
            return -1;
        }

        /// <summary>
        /// Fails unless the mapping matches channelNr and mChannelNumber is not negative. With
        /// NetworkName set, the channel resolved from the network name must equal channelNr or be
        /// the wildcard. Otherwise, with ChannelNumber set, the frame's own channel must do so, and
        /// with neither flag any channel passes.
        /// </summary>
        public static bool MatchesChannel(AppChannelMapping channelMapping, ushort channelNr, NodeOrFrameData frameData, ObjectQualifiers depth, IDataBaseContext context)
        {
            bool result = false;
            if (channelMapping.MatchesChannelNumber(channelNr) && frameData.mChannelNumber >= 0)
            {
                if ((depth & ObjectQualifiers.NetworkName) != 0)
                {
                    // Check network name
                    ApplicationChannel applicationChannel = context.SimSetupNetworkNames.GetApplicationChannel(frameData.mNetworkName);
                    result = ((applicationChannel.ChannelNumber == channelNr) || (applicationChannel.ChannelNumber == ApplicationChannel.CHANNEL_WILDCARD));
                }
                else if ((depth & ObjectQualifiers.ChannelNumber) != 0)
                {
                    result = ((frameData.mChannelNumber == ApplicationChannel.CHANNEL_WILDCARD) || (frameData.mChannelNumber == channelNr));
                }
                else
                {
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Returns 0 when the frame or PDU fails any requested check on node, name or ID, and
        /// otherwise 1. The exception is a J1939 frame searched without NodeName that has more than
        /// one Tx node: its Tx node count is returned, so three Tx nodes give 3.
        /// </summary>
        public static uint GetNrOfMatchingFrames(IFrameOrPDU frameOrPDU, ObjectQualifiers depth, BusType busType, bool isJ1939, FrameData frameData)
        {
            bool matches = true;
            // Check  node data
            if ((depth & ObjectQualifiers.NodeName) != 0)
            {
                if (isJ1939)
                {
                    // The source address is not compared when the named node is among the Tx
                    // nodes, or when no node name is given and the frame has no Tx nodes.
                    bool isNodeLessFrame = false;
                    if (!String.IsNullOrEmpty(frameData.mNodeName))
                    {
                        // Look if this frame has a tx node with the correct name
                        if (frameOrPDU.TxNodes.GetNodeByName(frameData.mNodeName) != null)
                        {
                            isNodeLessFrame = true;
                        }
                    }
                    else if (frameOrPDU.TxNodes.Count == 0)
                    {
                        isNodeLessFrame = true;
                    }
                    if (!isNodeLessFrame)
                    {
                        // Otherwise the source address in the frame ID must equal mSourceAddress,
                        // unless that is InitialSourceAddress (0xFF), which accepts any source.
                        // Source 0x20 in the ID fails against 0x21 but passes against 0xFF.
                        byte sourceAddress = DBLibUtilsJ1939.GetSourceFromId(frameOrPDU.ID);
                        if (frameData.mSourceAddress != J1939.InitialSourceAddress && frameData.mSourceAddress != sourceAddress)
                        {
                            matches = false;
                        }
                    }
                }
                // Check additional node name only on non J1939
                else if (!string.IsNullOrEmpty(frameData.mNodeName))
                {
                    // An empty mNodeName leaves matches unchanged, so NodeName with no name
                    // accepts every non-J1939 frame.
                    matches &= (frameOrPDU.TxNodes.GetNodeByName(frameData.mNodeName) != null);
                }
            }
            // Check frame or PDU name
            if ((depth & ObjectQualifiers.FrameOrPDUName) != 0 && (!String.IsNullOrEmpty(frameData.mFrameOrPDUName)))
            {
                // The comparison is ordinal and case-sensitive; an empty requested name skips the
                // check, just as when the flag is absent.
                matches &= (frameData.mFrameOrPDUName == frameOrPDU.Name);
            }

            // Check frame or PDU ID
            if ((depth & ObjectQualifiers.FrameOrPDUID) != 0)
            {
                // FlexRay IDs are compared field by field: mFrameOrPDUId is decoded with
                // FrFrameId, and its slot, cycle repetition, channel mask and base cycle must all
                // equal the frame's. An ID of 0 or an object that is not a FlexRay frame never
                // matches.
                if (busType == BusType.FlexRay)
                {
                    if (frameData.mFrameOrPDUId != 0)
                    {
                        IFlexRayFrame flexRayFrame = frameOrPDU as IFlexRayFrame;
                        FrFrameId fId = new FrFrameId(frameData.mFrameOrPDUId);
                        if (flexRayFrame != null)
                        {
                            if (fId.SlotId != flexRayFrame.SlotID) matches = false;
                            else if (fId.CycleRep != flexRayFrame.CycleRepetition) matches = false;
                            else if (fId.ChannelMask != (int)flexRayFrame.ChannelMask) matches = false;
                            else if (fId.BaseCycle != flexRayFrame.BaseCycle) matches = false;
                        }
                        else
                            matches = false;
                    }
                    else
                        matches = false;
                }
                else if (frameData.mFrameOrPDUId != (long)frameOrPDU.ID)
                {
                    // Other bus types need the stored ID to equal the frame ID exactly; no mask is
                    // applied here.
                    matches = false;
                }
            }
            if (matches)
            {
                uint nrOfMatches = 1;
                if (isJ1939 && (depth & ObjectQualifiers.NodeName) == 0 && frameOrPDU.TxNodes.Count > 1)
                {
                    nrOfMatches = frameOrPDU.TxNodes.Count;
                }
                return nrOfMatches;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Maps a signal's runtime value type to the .NET type of its physical value; a null signal
        /// or an unrecognized value type gives Object.
        /// </summary>
        public static Type GetSignalValueType(ISignal signal)
        {
            if (signal == null)
            {
                return typeof(Object);
            }

            switch (signal.ValueType)
            {
                case COMdbLib.RuntimeValueType.REAL:
                case COMdbLib.RuntimeValueType.FLOAT:
                    return typeof(Double);
                case COMdbLib.RuntimeValueType.INT:
                    if (signal.HasLinearEncodings)
                    {
                        // An integer signal becomes Double if any linear encoding has a factor or
                        // offset that is not a whole number. Factor 0.5 or offset -40.25 give
                        // Double, while factor 2 with offset -40 stays integral.
                        bool hasFloatingPoint = signal.LinearEncodingAccess.LinearEncodings.Any(le => Math.Abs(le.Factor % 1) > Double.Epsilon || Math.Abs(le.Offset % 1) > Double.Epsilon);
                        if (hasFloatingPoint)
                        {
                            return typeof(Double);
                        }
                    }
                    // Without fractional scaling the bit count decides: up to 32 bits gives Int32,
                    // and a 33-bit signal gives Int64.
                    if (signal.Bitcount <= 32)
                    {
                        return typeof(Int32);
                    }
                    else
                    {
                        return typeof(Int64);
                    }
                case COMdbLib.RuntimeValueType.STRING:
                    return typeof(String);
                case COMdbLib.RuntimeValueType.BYTEARRAY:
                    return typeof(Byte[]);
                default:
                    // Don't know what type encodes a physical value
                    return typeof(Object);
            }
        }

        /// <summary>
        /// For CAN frames, J1939 is decided per frame: the network must have a J1939 format and the
        /// frame's VFrameFormat attribute must be 3. PDU streaming is then checked by network. A
        /// null frame gives NoVariant.
        /// </summary>
        public static ProtocolType GetProtocolType(BusType bt, IFrameOrPDU frameOrPdu)
        {
            if (bt == BusType.CAN && frameOrPdu != null)
            {
                if (J1939.IsJ1939(frameOrPdu))
                {
                    return ProtocolType.J1939;
                }
                else if (PDUStreaming.IsPDUNetwork(frameOrPdu.DBNetwork))
                {
                    return ProtocolType.PDUStreaming;
                }
                else
                {
                    return ProtocolType.NoVariant;
                }
            }
            else if (frameOrPdu == null)
            {
                return ProtocolType.NoVariant;
            }

            // Only non-CAN bus types get here, so the network overload skips its J1939 test and
            // checks PDU streaming alone.
            return GetProtocolType(bt, frameOrPdu.DBNetwork, frameOrPdu);
        }

        /// <summary>
        /// J1939 is reported only for CAN with a J1939-format network and is checked before PDU
        /// streaming; a null network skips the J1939 test but still goes to
        /// PDUStreaming.IsPDUNetwork.
        /// </summary>
        public static ProtocolType GetProtocolType(BusType bt, IDBNetwork network, IFrameOrPDU frameOrPdu = null)
        {
            if (bt == BusType.CAN && network != null && J1939.IsJ1939(network))
            {
                return ProtocolType.J1939;
            }
            if (PDUStreaming.IsPDUNetwork(network))
            {
                return ProtocolType.PDUStreaming;
            }
            return ProtocolType.NoVariant;
        }
    }
}
