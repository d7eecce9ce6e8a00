/*
 * Provides event fan-out proxies and data holders for node and frame selections. Each EventProxy
 * subclass keeps a set of clients compared by reference. It subscribes to its source's event when
 * the first client arrives, unsubscribes when the last one leaves, and forwards each event to
 * every client through a client interface method. NodeOrFrameData holds the bus, channel, network,
 * database and node naming that NodeData and FrameData share; it fills these from a symbol
 * selection, a database object or the network/channel mapping, and persists them as a tagged block
 * that the derived classes follow with their own block. FrFrameId packs the FlexRay slot, base
 * cycle, channel mask and cycle repetition into the single integer that FrameData uses as its id,
 * and splits it back.
 */
using System;
using System.Collections.Generic;

using COMDB = Vector.COMdbLib;
using DatabaseUtils = Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Compares clients by object identity, so a client type that overrides Equals or GetHashCode
    /// is still tracked as a separate instance in the proxy's set.
    /// </summary>
    internal class ReferenceComparer<T> : IEqualityComparer<T> where T : IEventProxyClient
    {
        /// <summary>
        /// Created lazily on first access of Default; the comparer has no fields, so any instance
        /// created by concurrent first access behaves the same.
        /// </summary>
        private static volatile ReferenceComparer<T> defComp;
        public static ReferenceComparer<T> Default
        {
            get { return defComp ?? (defComp = new ReferenceComparer<T>()); }
        }
        #region IEqualityComparer<T> Member
        public bool Equals(T x, T y)
        {
            return object.ReferenceEquals(x, y);
        }

        public int GetHashCode(T obj)
        {
            // Uses the identity hash rather than obj.GetHashCode, so hashing agrees with the
            // ReferenceEquals test in Equals and the same reference always gives the same hash.
            return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(obj);
        }
        #endregion
    }

    /// <summary>
    /// Base for all proxies: a subclass supplies Register and Unregister to attach and detach one
    /// handler on its source, and the size of the client set decides when they run.
    /// </summary>
    public abstract class EventProxy<T> : IEventProxy<T> where T:IEventProxyClient
    {
        #region Members
        /// <summary>
        /// Subclass handlers enumerate this set to notify clients, so a client must not add or
        /// remove clients while being notified, because HashSet throws InvalidOperationException
        /// when it changes during enumeration.
        /// </summary>
        protected HashSet<T> mClients = new HashSet<T>(ReferenceComparer<T>.Default);
        #endregion

        #region Internal Methods

        protected abstract void Register();
        protected abstract void Unregister();
        #endregion
        #region IEventProxy<T> Member

        public void AddClient(T client)
        {
            mClients.Add(client);
            // Subscribing only when the count reaches exactly one keeps a single handler on the
            // source, however many distinct clients join later.
            if (mClients.Count == 1)
                Register();
        }

        public void RemoveClient(T client)
        {
            mClients.Remove(client);
            // Detaches from the source once the set is empty, so an idle proxy leaves no handler
            // behind.
            if (mClients.Count == 0)
                Unregister();
        }
        #endregion
   }


    /// <summary>
    /// Process-wide proxy for NameDisplaySettings.Instance.SettingsChanged; clients get
    /// NameDisplaySettingsChanged with no arguments and read the new settings themselves.
    /// </summary>
    internal class NameDisplaySettingsChange : EventProxy<INameDisplaySettingsClient> 
    {

        private static NameDisplaySettingsChange sInstance;

        public static NameDisplaySettingsChange Instance
        {
            get
            {
                // Lazy creation without locking; the private constructor makes Instance the only
                // way to obtain the object.
                if (sInstance == null)
                {
                    sInstance = new NameDisplaySettingsChange();
                }
                return sInstance;
            }
        }

        private NameDisplaySettingsChange()
        {
        }

        #region EventProxy<INameDisplaySettingsClient> Member

        protected override void Register()
        {
            // The handler goes on the global settings singleton, so any settings change reaches
            // every client registered at that time.
            NameDisplaySettings.Instance.SettingsChanged += new EventHandler<EventArgs>(NameDisplay_SettingsChanged);   
        }

        protected override void Unregister()
        {
            // Removing a freshly created delegate works because delegates compare equal when their
            // target and method match, so this detaches the handler added in Register.
            NameDisplaySettings.Instance.SettingsChanged -= new EventHandler<EventArgs>(NameDisplay_SettingsChanged);
        }
        #endregion

        void NameDisplay_SettingsChanged(object sender, EventArgs e)
        {
            foreach (INameDisplaySettingsClient client in mClients)
                client.NameDisplaySettingsChanged();
        }
    }

    /// <summary>
    /// Forwards DatabaseChangedPrior from the DBLibAccess given at construction; with a null
    /// DBLibAccess, Register and Unregister do nothing and clients are never notified.
    /// </summary>
    internal class DatabasePriorChange : EventProxy<IDatabaseChangePriorClient>, IDisposable
    {
        private readonly DatabaseUtils.DBLibAccess mDBLibAccess;
        #region ctor
        public DatabasePriorChange (DatabaseUtils.DBLibAccess dbLibAccess)
        {
            mDBLibAccess = dbLibAccess;
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            // Unregisters only while clients remain, since a handler is attached only while the
            // set is non-empty. Clearing afterwards means a later AddClient subscribes again from
            // scratch.
            if (mClients.Count > 0)
                Unregister();
            mClients.Clear();
        }
        #endregion

        #region EventProxy<DatabaseChangeClient> Member
        protected override void Register()
        {
            if(mDBLibAccess != null)
                mDBLibAccess.DatabaseChangedPrior += new Database.DatabaseChangedEventHandler(mDBLibAccess_DatabaseChangedPrior);
        }

        protected override void Unregister()
        {
            if (mDBLibAccess != null)
                mDBLibAccess.DatabaseChangedPrior -= new Database.DatabaseChangedEventHandler(mDBLibAccess_DatabaseChangedPrior);
        }

        #endregion

        /// <summary>
        /// Parameterless handler matching Database.DatabaseChangedEventHandler; it calls
        /// DatabaseChangedPrior on each client in HashSet order, which is not defined.
        /// </summary>
        void mDBLibAccess_DatabaseChangedPrior()
        {
            foreach (IDatabaseChangePriorClient client in mClients)
                client.DatabaseChangedPrior();
        }

    }
	
	 /// <summary>
	 /// Public proxy using the same pattern for the parameter manager's ParameterScopeChanged
	 /// event; sender and event arguments are dropped when forwarding to clients.
	 /// </summary>
	 public class ParameterScopeChange : EventProxy<IParameterScopeChangeClient>, IDisposable
    {
        private readonly IStandaloneParameterManager mParameterManager;
        #region Ctor
        public ParameterScopeChange(IStandaloneParameterManager parameterManager)
        {
            mParameterManager = parameterManager;
        }
        #endregion

        #region IDisposable implementation
        public void Dispose()
        {
            if (mClients.Count > 0)
                Unregister();
            mClients.Clear();
        }
        #endregion

        #region EventProxy<DatabaseChangeClient> Member
        protected override void Register()
        {
            // A null manager leaves the proxy inert: clients can still be added, but no event is
            // ever forwarded.
            if (mParameterManager != null)
            {
                mParameterManager.ParameterScopeChanged += mParameterManager_ParameterScopeChanged;
            }
        }
        void mParameterManager_ParameterScopeChanged(object sender, EventArgs e)
        {
            foreach (IParameterScopeChangeClient client in mClients)
                client.ParameterScopeChanged();
        }

        protected override void Unregister()
        {
            if (mParameterManager != null)
            {
                mParameterManager.ParameterScopeChanged -= mParameterManager_ParameterScopeChanged;
            }
        }

        #endregion
    }

    /// <summary>
    /// Forwards the SV manager's SVDefinitionsChangedPrior event to each client's
    /// SVDefinitionsChanged method; a null manager leaves clients unnotified.
    /// </summary>
    internal class SVDefinitionsChange : EventProxy<ISVDefinitionChangeClient>, IDisposable
    {
        private readonly IStandaloneSVManager mSVManager;
        #region ctor
        public SVDefinitionsChange(IStandaloneSVManager svManager)
        {
            mSVManager = svManager;
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            if (mClients.Count > 0)
                Unregister();
            mClients.Clear();
        }
        #endregion

        #region EventProxy<DatabaseChangeClient> Member
        protected override void Register()
        {
            if (mSVManager != null)
                mSVManager.SVDefinitionsChangedPrior += new EventHandler<EventArgs>(mSVManager_SVDefinitionsChangedPrior);
        }

        void mSVManager_SVDefinitionsChangedPrior(object sender, EventArgs e)
        {
            foreach (ISVDefinitionChangeClient client in mClients)
                client.SVDefinitionsChanged();
        }

        protected override void Unregister()
        {
            if (mSVManager != null)
                mSVManager.SVDefinitionsChangedPrior -= new EventHandler<EventArgs>(mSVManager_SVDefinitionsChangedPrior);
        }

        #endregion
    }

    /// <summary>
    /// Same pattern for the diagnostic manager's DiagnosticDescriptionsChanged event, delivered to
    /// each client as DiagnosticsDescriptionsChanged.
    /// </summary>
    internal class DiagDescriptionsChange : EventProxy<IDiagDescriptionsChangeClient>, IDisposable
    {
        private readonly IStandaloneDiagnosticManager mDiagManager;
        #region ctor
        public DiagDescriptionsChange(IStandaloneDiagnosticManager diagManager)
        {
            mDiagManager = diagManager;
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            if (mClients.Count > 0)
                Unregister();
            mClients.Clear();
        }
        #endregion

        #region EventProxy<DatabaseChangeClient> Member
        protected override void Register()
        {
            if (mDiagManager != null)
                mDiagManager.DiagnosticDescriptionsChanged += mDiagManager_DiagnosticDescriptionsChanged;
        }

        void mDiagManager_DiagnosticDescriptionsChanged(object sender, EventArgs e)
        {
            foreach (IDiagDescriptionsChangeClient client in mClients)
                client.DiagnosticsDescriptionsChanged();
        }

        protected override void Unregister()
        {
            if (mDiagManager != null)
                mDiagManager.DiagnosticDescriptionsChanged -= mDiagManager_DiagnosticDescriptionsChanged;
        
        }
	#endregion
    }

    /// <summary>
    /// Same pattern for the trace items manager's TraceItemsChanged event, delivered to each client
    /// as TraceItemChanged.
    /// </summary>
    internal class TraceItemsChange : EventProxy<ITraceItemChangeClient>, IDisposable
    {
        private readonly IStandaloneTraceItemsManager mTraceItemManager;
        #region ctor
        public TraceItemsChange(IStandaloneTraceItemsManager traceItemsManager)
        {
            mTraceItemManager = traceItemsManager;
        }
        #endregion

        #region IDisposable Member
        public void Dispose()
        {
            if (mClients.Count > 0)
                Unregister();
            mClients.Clear();

        }
        #endregion

        #region EventProxy<DatabaseChangeClient> Member
        protected override void Register()
        {
            if (mTraceItemManager != null)
                mTraceItemManager.TraceItemsChanged += mTraceItemManager_TraceItemChanged;
        }

        void mTraceItemManager_TraceItemChanged(object sender, EventArgs e)
        {
            foreach (ITraceItemChangeClient client in mClients)
                client.TraceItemChanged();
        }

        protected override void Unregister()
        {
            if (mTraceItemManager != null)
                mTraceItemManager.TraceItemsChanged -= mTraceItemManager_TraceItemChanged;
        }

        #endregion
    }

    #region FlexRay DBLIB helper
    /// <summary>
    /// Internal helper structure to handle FlexRay frame Ids.
    /// </summary>
    /// <remarks>Used in NodeData and FrameData to read and write FlexRay Ids from/into persistent strings.</remarks>
    internal struct FrFrameId
    {
        /// <summary>
        /// Read and write access to the slot id field.
        /// </summary>
        public uint SlotId
        {
            get;
            set; 
        }
        /// <summary>
        /// Read and write access to the base cycle.
        /// </summary>
        public uint BaseCycle
        {
            get;
            set; 
        }
        /// <summary>
        /// Read and write access to the channel mask.
        /// </summary>
        public uint ChannelMask
        {
            get;
            set; 
        }
        /// <summary>
        /// Read and write access to the cycle repetition.
        /// </summary>
        public uint CycleRep
        {
            get; 
            set; 
        }
        /// <summary>
        /// Convert all attributes into one single value
        /// </summary>
        /// <returns>The combined value</returns>
        public int ToLong()
        {
            // Packs the fields from the top down in the layout the constructor splits: CycleRep,
            // then 2 bits for ChannelMask, 6 bits for BaseCycle and 16 bits for SlotId. For
            // example, CycleRep 4, ChannelMask 3, BaseCycle 1 and SlotId 10 give 0x04C1000A.
            uint x = CycleRep;
            // Nothing is masked here, so SlotId must stay below 65536, BaseCycle below 64 and
            // ChannelMask below 4 for the constructor to split the value back into the same
            // fields.
            x <<= 2;
            x += ChannelMask;
            x <<= 6;
            x += BaseCycle;
            x <<= 16;
            x += SlotId;
            // The unchecked cast keeps the bit pattern, so a CycleRep of 128 or more gives a
            // negative int; the constructor's unchecked cast back restores the same bits.
            return unchecked((int)x);
        }
        /// <summary>
        /// Construction based on a complete FlexRay frame Id. 
        /// </summary>
        /// <param name="frameId">The complete Id</param>
        /// <remarks>The complete Id is divided into its attributes upon construction.</remarks>
        public FrFrameId( int frameId)
            : this()
        {
            // Reinterpreting as uint makes the right shifts below logical. For 0x04C1000A the
            // steps give SlotId 10, BaseCycle 1, ChannelMask 3 and CycleRep 4, the reverse of
            // ToLong.
            uint id = unchecked( (uint) frameId);
            SlotId = id & 0xffffu;
            BaseCycle = (id>> 16)& 0x3f;
            ChannelMask = (id >> 22)& 0x3u;
            // No mask is needed because the shift leaves only the top 8 bits, so CycleRep ranges
            // from 0 to 255.
            CycleRep = id >> 24;
        }
    }
    #endregion

    #region NodeData/FrameData
    /// <summary>
    /// Internal base class that holds the node data shared data of Node and Frame Data
    /// </summary>
    internal class NodeOrFrameData
    {
        #region Attributes

        /// <summary>
        /// Public fields written by callers as well as by the constructors, AssignData and
        /// GetChannelOrNetworkSettings; all five take part in EqualsNode and GetHashDataNode.
        /// </summary>
        public BusType mBusType;
        public UInt16 mChannelNumber;
        public string mNetworkName;
        public string mDBName;
        public string mNodeName;
        #endregion

        public string NetworkNameForDisplay
        {
            get
            {
                // An empty name gives the NoNetworkName resource, which is empty as well.
                if (!String.IsNullOrEmpty(mNetworkName))
                    return mNetworkName;
                return Resources.NoNetworkName;
            }
        }
        /// <summary>
        /// A null or empty node name falls back to the NoNodeName resource text.
        /// </summary>
        public string NodeNameForDisplay
        {
            get
            {
                if (!String.IsNullOrEmpty(mNodeName))
                    return mNodeName;
                return Resources.NoNodeName;
            }
        }

        #region construction


        /// <summary>
        /// Leaves every field at its default; the Clone methods fill them afterwards through
        /// AssignData.
        /// </summary>
        protected NodeOrFrameData()
        {
        }

        protected NodeOrFrameData(SymbolSelectionItem symbolData, IDataBaseContext context)
        {
            mNodeName = symbolData.NodeName;
            mDBName = symbolData.DatabaseName;
            mNetworkName = symbolData.NetworkName;
            // When the symbol carries no network name, the name is derived from the database: the
            // application channel mapping is looked up by database name and converted to the
            // simulation setup's network name. If any step yields nothing, the name stays as the
            // symbol gave it.
            if (string.IsNullOrEmpty(mNetworkName) && DatabaseHelpers.DBLibManager(context) != null && !string.IsNullOrEmpty(mDBName))
            {
                var tChannel = DBLibHelpers.GetAppChannelMappingSafe(DatabaseHelpers.DBLibManager(context), mDBName);
                if (tChannel != null)
                {
                    mNetworkName = context.SimSetupNetworkNames.GetSimSetupNetworkName(tChannel.ConvertToAppChannel());
                }
            }
            // mChannelNumber is not set here and keeps its default of zero until
            // GetChannelOrNetworkSettings or AssignData fills it.
            mBusType = symbolData.BusType;
        }

        /// <summary>
        /// Copies only the five shared fields; the derived Clone methods copy their own fields
        /// afterwards.
        /// </summary>
        protected void AssignData(NodeOrFrameData other)
        {
            mNodeName = other.mNodeName;
            mDBName = other.mDBName;
            mNetworkName = other.mNetworkName;
            mChannelNumber = other.mChannelNumber;
            mBusType = other.mBusType;
        }
        #endregion
        #region helper functions
        /// <summary>
        /// Strings compare by value, and a null name and an empty name count as different.
        /// </summary>
        protected bool EqualsNode(NodeOrFrameData other)
        {
            return other.mBusType == mBusType
                && other.mChannelNumber == mChannelNumber
                && other.mNetworkName == mNetworkName
                && other.mNodeName == mNodeName
                && other.mDBName == mDBName;
        }

        protected int GetHashDataNode()
        {
            // String.Join turns null entries into empty strings, so null and empty names hash
            // alike. The ushort channel is widened to int before the XOR, and objects equal under
            // EqualsNode always get equal hashes.
            return String.Join(".", new string[] { mNetworkName, mNodeName, mDBName }).GetHashCode()
            ^ mBusType.GetHashCode()
            ^ mChannelNumber;
        }

        /// <summary>
        /// Feed the channel or network name according to reference network
        /// </summary>
        /// <param name="network">Get only the network name</param>
        /// <param name="channel">Get only the channel</param>
        /// <param name="dbNetwork">reference network</param>
        protected void GetChannelOrNetworkSettings(bool network, bool channel, COMDB.IDBNetwork dbNetwork, IDataBaseContext context)
        {
            // The flags are tested in order and the first one set wins: NetworkName derives bus
            // type and channel from mNetworkName, and ChannelNumber derives mNetworkName from
            // channel and bus type.
            if (network)
            {
                var appChannel = context.SimSetupNetworkNames.GetApplicationChannel(mNetworkName);
                mBusType = appChannel.BusType;
                // The cast keeps only the low 16 bits of the application channel number.
                mChannelNumber = (ushort)appChannel.ChannelNumber;
                return;
            }
            if (channel)
            {
                mNetworkName = context.SimSetupNetworkNames.GetSimSetupNetworkName(new ApplicationChannel(mChannelNumber, mBusType));
                return;
            }
            // With neither flag set, bus type, channel and network name all come from the database
            // network's channel mapping. The exception is a wildcard channel with no network name,
            // which leaves the object unchanged.
            if (mChannelNumber != ApplicationChannel.CHANNEL_WILDCARD || !string.IsNullOrEmpty(mNetworkName))
            {
                var appChannel = DatabaseHelpers.DBLibManager(context).GetAppChannelMapping(dbNetwork).ConvertToAppChannel();
                mBusType = appChannel.BusType;
                mChannelNumber = (ushort)appChannel.ChannelNumber;
                mNetworkName = context.SimSetupNetworkNames.GetSimSetupNetworkName(appChannel);
            }
        }
        #endregion
        #region serialization/deserialization
        /// <summary>
        /// Version written into the tagged block; the read side receives the stored version, but
        /// the fields are read in one fixed order.
        /// </summary>
        private const int PERSISTENCY_VERSION = 1;
        private const string PERSISTENCY_TAG = "NodeOrFrameData";
        /// <summary>
        /// Factory based construction method.
        /// </summary>
        /// <param name="data">Factory based data reader.</param>
        protected NodeOrFrameData(PersistentDataRead data)
        {
            int readObjectVersion;
            // loading with inline tags, inside
			data.BeginObject(PERSISTENCY_TAG, out readObjectVersion);
			// Fields are read in the exact order AddNodeDataToPersistentString writes them: bus
			// type, network name, channel, database name, node name. Changing one side alone
			// breaks loading of stored data.
			data.GetPersValue<BusType>(out mBusType);
			data.GetPersValue(out mNetworkName);
			data.GetPersValue(out mChannelNumber);
			data.GetPersValue(out mDBName);
			data.GetPersValue(out mNodeName);
            data.EndObject();
        }
        /// <summary>
        /// Write internal data into a persistence format.
        /// </summary>
        /// <param name="data">Data messenger/converter/serializer. </param>
        protected void AddNodeDataToPersistentString (PersistentDataWrite data)
        {
            data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            // The bus type is stored as an int and read back through GetPersValue<BusType>.
            data.AddPersValue((int)mBusType);
            data.AddPersValue(mNetworkName);
            data.AddPersValue(mChannelNumber);
            data.AddPersValue(mDBName);
            data.AddPersValue(mNodeName);
            data.EndObject();
        }
        #endregion
 
    }

    /// <summary>
    /// Dataholder class.
    /// contains almost all data that is necessary to identify a node
    /// </summary>
    internal class NodeData : NodeOrFrameData
    {
        #region serialization/deserialization
        /// <summary>
        /// Keyword by which the object  begins in serialized format.
        /// </summary>
        private const string PERSISTENCY_TAG = "NodeData";
        private const int PERSISTENCY_VERSION = 1;
        #endregion
        #region constructors
        public NodeData()
            : base()
        {
        }

        /// <summary>
        /// Takes node, database and network names from the symbol through the base constructor;
        /// NodeData adds no fields of its own.
        /// </summary>
        public NodeData(SymbolSelectionItem symbolData, IDataBaseContext context)
            : base(symbolData, context)
        {
        }
        #endregion
        #region helper functions

        #region IEquatable<SignalData> Member

        /// <summary>
        /// Equality and hashing for NodeData rest only on the five shared fields, which AssignData
        /// copies, so a clone compares equal to its source.
        /// </summary>
        public NodeData Clone()
        {
            var tRet = new NodeData();
            tRet.AssignData(this);
            return tRet;
        }

        public bool Equals(NodeData other)
        {
            return EqualsNode(other);
        }

        public override int GetHashCode()
        {
            return GetHashDataNode();
        }

        #endregion
        #endregion
        #region serialization/deserialization
        /// <summary>
        /// Class deserializing constructor.
        /// </summary>
        /// <param name="data">Read access to serialized format. </param>
        public NodeData(PersistentDataRead data)
            : base(data)
        {
            int readObjectVersion;
            // loading with inline tags, inside
		    data.BeginObject(PERSISTENCY_TAG, out readObjectVersion);
		    
            // NodeData stores nothing of its own, but the empty tagged block must still be
            // consumed, because AddToPersistentString writes one after the base block.
            data.EndObject();
        }

        /// <summary>
        /// Object internals serialization into its serial format.
        /// </summary>
        /// <param name="data">Write access from/to serial format. </param>
        public void AddToPersistentString(PersistentDataWrite data)
        {
            // The base block goes first because the deserializing constructor runs the base
            // constructor, which reads that block, before reading this one.
            AddNodeDataToPersistentString(data);
            data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            data.EndObject();
        } 
        #endregion


        /// <summary>
        /// mDBName receives GetNetworkName of the node's database network, the same source
        /// FrameData uses. Channel, bus type and network name are left for
        /// GetChannelOrNetworkSettings.
        /// </summary>
        public void SetNodeParameters(COMDB.INode node, IDataBaseContext context)
        {
            mNodeName = node.Name;
            mDBName = DatabaseHelpers.DBLibManager(context).GetNetworkName(node.DBNetwork);
        }

        #region IGetChannelOrNetworkEvent Member

        public void GetChannelOrNetworkSettings(ObjectQualifiers qualificationDepth, Vector.COMdbLib.INode node, IDataBaseContext context)
        {
            // Turns the qualifier flags into the base method's two booleans; when both flags are
            // set, NetworkName wins because the base tests it first.
            GetChannelOrNetworkSettings((qualificationDepth & ObjectQualifiers.NetworkName) != 0,
                                        (qualificationDepth & ObjectQualifiers.ChannelNumber) != 0,
                                        node.DBNetwork, context);
        }
        #endregion
    }

    /// <summary>
    /// Frame/PDU info
    /// </summary>
    internal class FrameData : NodeOrFrameData
    {
        #region attributes
        /// <summary>
        /// Frame fields beyond the node data. mFrameOrPDUId holds the database id, a packed
        /// FrFrameId for FlexRay frames, or 0 for PDUs; mMaskedFrameOrPDUId holds the id after
        /// GMLan masking.
        /// </summary>
        public int mSourceAddress;
        public int mDestinationAddress;
        public uint mPriority;
        public uint mMask;
        public string mFrameOrPDUName;
        public int mFrameOrPDUId;
        public int mMaskedFrameOrPDUId;
        public bool mIsPDU;
        #endregion
        #region construction

        public FrameData()
            : base()
        {
        }
        /// <summary>
        /// Mask and priority start at zero and no id is set here; SetMessageParameters later fills
        /// id and masked id and may refine node name and addresses from the database object.
        /// </summary>
        public FrameData(SymbolSelectionItem symbolData, IDataBaseContext context)
            : base(symbolData, context)
        {
            mFrameOrPDUName = symbolData.MessageName;
            mMask = 0;
            mPriority = 0;
            mIsPDU = symbolData.ItemType == SymbolItemType.PDU;
            // Source and destination addresses are initialized by the J1939 helper from the symbol
            // and the context.
            J1939.InitSourceAndDestination(symbolData, out mSourceAddress, out mDestinationAddress, context);
        }

        #endregion
        #region IEquatable<SignalData> Member

        /// <summary>
        /// Copies the node fields through AssignData, then the frame fields that Equals compares,
        /// so the clone equals its source.
        /// </summary>
        public FrameData Clone()
        {
            var t = new FrameData();
            t.AssignData(this);
            t.mFrameOrPDUName = mFrameOrPDUName;
            t.mFrameOrPDUId = mFrameOrPDUId;
            t.mIsPDU = mIsPDU;
            t.mSourceAddress = mSourceAddress;
            t.mDestinationAddress = mDestinationAddress;
            t.mMask = mMask;
            return t;
        }

        public bool Equals(FrameData other)
        {
            if (!EqualsNode(other))
                return false;
            return other.mFrameOrPDUName == mFrameOrPDUName
                && other.mFrameOrPDUId == mFrameOrPDUId
                && other.mIsPDU == mIsPDU
                && other.mSourceAddress == mSourceAddress
                && other.mDestinationAddress == mDestinationAddress
                && other.mMask == mMask;
        }


        public override int GetHashCode()
        {
            // XORs the same fields that Equals compares, so equal frames hash equal; the bool
            // becomes 0 or 1 and the uint mask is cast to int.
            return GetHashDataNode()
            ^ mFrameOrPDUName.GetHashCode()
            ^ mFrameOrPDUId
            ^ (mIsPDU ? 1 : 0)
            ^ mSourceAddress
            ^ mDestinationAddress
            ^ (int) mMask;
        }

        #endregion

        public void SetMessageParameters(COMDB.IFrameOrPDU frameOrPDU, IDataBaseContext context)
        {
            // A type test decides PDU versus frame; a PDU gets id 0, and a frame keeps its
            // database ID cast to int.
            mIsPDU = frameOrPDU is COMDB.IPDU;
            mFrameOrPDUId = (int)(mIsPDU ? 0 : frameOrPDU.ID);

            // Depends on mBusType having been set before this call. For a FlexRay frame, the plain
            // id is replaced by the packed FrFrameId built from slot, base cycle, channel mask and
            // cycle repetition.
            if (mBusType == BusType.FlexRay)
            {
                COMDB.IFlexRayFrame fr;
                if ( null != ( fr = frameOrPDU as COMDB.IFlexRayFrame ) )
                {
                    FrFrameId tFrId = new FrFrameId();
                    tFrId.BaseCycle = (uint)fr.BaseCycle;
                    tFrId.ChannelMask = (uint) fr.ChannelMask;
                    tFrId.CycleRep = (uint) fr.CycleRepetition;
                    tFrId.SlotId = (uint) fr.SlotID;
                    mFrameOrPDUId = tFrId.ToLong();
                }
            }
            mFrameOrPDUName = frameOrPDU.Name;
            var dbNetwork = frameOrPDU.DBNetwork;
            mDBName = DatabaseHelpers.DBLibManager(context).GetNetworkName(dbNetwork);
            // The node name is chosen from the transmitting nodes, except on a GMLan CAN network
            // with no node name yet, where it stays empty.
            if (mBusType != BusType.CAN || !GMLan.IsGMLan(dbNetwork) || !string.IsNullOrEmpty(mNodeName))
            {
                switch (frameOrPDU.TxNodes.Count)
                {
                    case 0:
                        mNodeName = string.Empty;
                        break;
                    case 1:
                        mNodeName = frameOrPDU.TxNodes[0].Name;
                        break;
                    // With several senders, a current name that belongs to one of them is kept;
                    // otherwise the first sender is taken. For example, an empty name with senders
                    // A and B gives A.
                    default:
                    {
                        if (string.IsNullOrEmpty(mNodeName) || frameOrPDU.TxNodes.GetNodeByName(mNodeName) == null)
                        {
                            mNodeName = frameOrPDU.TxNodes[0].Name;
                        }
                        break;
                    }
                }
            }
            // For J1939, an address is taken from the id only when the helper returns a value
            // other than 254; otherwise the earlier value stays. The source is read only on
            // networks IsNewJ1939 accepts, and the destination is not applied when the id is
            // global.
            if (J1939.IsJ1939(frameOrPDU))
            {
                if (J1939.IsNewJ1939(dbNetwork))
                {
                    int tSource = DatabaseUtils.DBLibUtilsJ1939.GetSourceFromId((uint)mFrameOrPDUId);
                    if (tSource != 254)
                    {
                        mSourceAddress = tSource;
                    }
                }
                int tDest = DatabaseUtils.DBLibUtilsJ1939.GetDestinationFromId((uint)mFrameOrPDUId);
                if (tDest != 254 && !DatabaseUtils.DBLibUtilsJ1939.IsIdGlobal((uint)mFrameOrPDUId))
                {
                    mDestinationAddress = tDest;
                }
            }
            // Runs after the node name has been chosen because SetMaskAndId takes mNodeName; on
            // other networks the masked id equals the id and mMask is left as it was.
            if (GMLan.IsGMLan(dbNetwork))
            {
                GMLan.SetMaskAndId(mFrameOrPDUId, mNodeName, dbNetwork as COMDB.ICANBus, ref mMask, ref mMaskedFrameOrPDUId);
            }
            else
            {
                mMaskedFrameOrPDUId = mFrameOrPDUId;
            }
       }



        #region persistency

        /// <summary>
        /// Keyword to identify object beginning in persistent format.
        /// </summary>
        private const string PERSISTENCY_TAG = "FrameData";
        private const int PERSISTENCY_VERSION = 1;

        /// <summary>
        /// Deserializaztion constructor.
        /// </summary>
        /// <param name="data">Read access to serial format.</param>
        public FrameData(PersistentDataRead data) : base(data)
        {
        int readObjectVersion;

        // loading with inline tags, inside
        data.BeginObject(PERSISTENCY_TAG, out readObjectVersion);
		// Read order must match AddToPersistentString: source, destination, priority, mask, name,
		// id, PDU flag. All of these follow the base block that the base constructor has already
		// read.
		data.GetPersValue(out mSourceAddress);
		data.GetPersValue(out mDestinationAddress);
		data.GetPersValue(out mPriority);
		data.GetPersValue(out mMask);
		data.GetPersValue(out mFrameOrPDUName);
		data.GetPersValue(out mFrameOrPDUId);
		data.GetPersValue(out mIsPDU);
        data.EndObject();
		
		}

      /// <summary>
        /// Write access to serial format.
        /// </summary>
        /// <param name="data">Read/write access to serial format in various instances.</param>
        public void AddToPersistentString(PersistentDataWrite data)
        {
            // Writes the shared node block first and then this class's block, matching the order
            // in which the constructors read them.
            AddNodeDataToPersistentString(data);
			data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
			data.AddPersValue(mSourceAddress);
			data.AddPersValue(mDestinationAddress);
			data.AddPersValue(mPriority);
			data.AddPersValue(mMask);
			data.AddPersValue(mFrameOrPDUName);
			data.AddPersValue(mFrameOrPDUId);
			data.AddPersValue(mIsPDU);
			data.EndObject();
		}

        #endregion
        public void GetChannelOrNetworkSettings(ObjectQualifiers qualificationDepth, COMDB.IFrameOrPDU frameOrPDU, IDataBaseContext context)
        {
            // Same flag mapping as in NodeData, using the frame's database network when neither
            // flag is set.
            GetChannelOrNetworkSettings((qualificationDepth & ObjectQualifiers.NetworkName) != 0, (qualificationDepth & ObjectQualifiers.ChannelNumber) != 0, frameOrPDU.DBNetwork, context);
        }
    }
    #endregion
}
