// Stand-in for the host's database library (the COMdbLib object model). The host fills it from
// its database files; here a caller builds the networks, nodes, frames, signals, environment
// variables and SOME/IP services in code. Only what the configured objects use is here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Vector.COMdbLib
{
    public enum AttributeResult
    {
        eOK,
        eNotFound,
    }

    public interface IAttributeDefinition
    {
        string Name { get; }
    }

    /// <summary>The attributes of a database object, by name.</summary>
    public class Attributes
    {
        private class Definition : IAttributeDefinition
        {
            public string Name { get; set; }
        }

        private readonly Dictionary<string, object> mValues = new Dictionary<string, object>();

        public void Set(string name, object value)
        {
            mValues[name] = value;
        }

        public string GetStringValue(string name)
        {
            object value;
            return mValues.TryGetValue(name, out value) ? value as string : null;
        }

        public AttributeResult GetNumberValue(string name, ref double value)
        {
            object stored;
            if (!mValues.TryGetValue(name, out stored) || stored is string)
            {
                return AttributeResult.eNotFound;
            }
            value = Convert.ToDouble(stored);
            return AttributeResult.eOK;
        }

        public IEnumerable<IAttributeDefinition> AllAttributeDefinitions
        {
            get { return mValues.Keys.Select(name => (IAttributeDefinition)new Definition { Name = name }).ToList(); }
        }
    }

    /// <summary>A list of database objects with a count and a lookup by name.</summary>
    public class DBObjectSet<T> : IEnumerable<T> where T : class
    {
        private readonly List<T> mItems = new List<T>();
        private readonly Func<T, string> mName;

        public DBObjectSet(Func<T, string> name)
        {
            mName = name;
        }

        public uint Count
        {
            get { return (uint)mItems.Count; }
        }

        public T this[int index]
        {
            get { return mItems[index]; }
        }

        public void Add(T item)
        {
            mItems.Add(item);
        }

        protected T GetByName(string name)
        {
            return mItems.FirstOrDefault(item => mName(item) == name);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return mItems.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class NodeSet : DBObjectSet<INode>
    {
        public NodeSet() : base(n => n.Name) { }
        public INode GetNodeByName(string name) { return GetByName(name); }
    }

    public class CANNodeSet : DBObjectSet<ICANNode>
    {
        public CANNodeSet() : base(n => n.Name) { }
        public ICANNode GetCANNodeByName(string name) { return GetByName(name); }
    }

    public class CANFrameSet : DBObjectSet<ICANFrame>
    {
        public CANFrameSet() : base(f => f.Name) { }
        public ICANFrame GetCANFrameByName(string name) { return GetByName(name); }
    }

    public class MappedSignalSet : DBObjectSet<IMappedSignal>
    {
        public MappedSignalSet() : base(s => s.Signal.Name) { }
        public IMappedSignal GetMappedSignalByName(string name) { return GetByName(name); }
    }

    public class EnvVarSet : DBObjectSet<IEnvVar>
    {
        public EnvVarSet() : base(e => e.Name) { }
        public IEnvVar GetEnvVarByName(string name) { return GetByName(name); }
    }

    public class ComplexDataTypeMemberSet : DBObjectSet<IComplexDataTypeMember>
    {
        public ComplexDataTypeMemberSet() : base(m => m.Name) { }
        public IComplexDataTypeMember GetComplexDataTypeMemberByName(string name) { return GetByName(name); }
    }

    #region Networks
    public interface IDBNetwork
    {
        Attributes Attributes { get; }
        NodeSet Nodes { get; }
        IEnumerable<IFrameOrPDU> FrameOrPDUs { get; }
    }

    public interface ICANBus : IDBNetwork
    {
        CANFrameSet CANFrames { get; }
        CANNodeSet CANNodes { get; }
    }

    public interface ILINBus : IDBNetwork
    {
        IEnumerable<IFrameOrPDU> LINFrames { get; }
    }

    public interface IFlexRayCluster : IDBNetwork
    {
        IEnumerable<IFrameOrPDU> FlexRayFrames { get; }
    }

    public interface IEthernetCluster : IDBNetwork
    {
    }

    /// <summary>What every kind of network holds; frames, PDUs and nodes added to it keep it as their network.</summary>
    public abstract class DBNetwork : IDBNetwork
    {
        private readonly List<IFrameOrPDU> mFrameOrPDUs = new List<IFrameOrPDU>();

        protected DBNetwork(string name)
        {
            Name = name;
            Attributes = new Attributes();
            Nodes = new NodeSet();
            EnvVars = new EnvVarSet();
        }

        public string Name { get; private set; }
        public Attributes Attributes { get; private set; }
        public NodeSet Nodes { get; private set; }
        public EnvVarSet EnvVars { get; private set; }
        public IEnumerable<IFrameOrPDU> FrameOrPDUs { get { return mFrameOrPDUs; } }

        public T AddNode<T>(T node) where T : Node
        {
            node.DBNetwork = this;
            Nodes.Add(node);
            OnAdded(node);
            return node;
        }

        public T AddFrame<T>(T frame) where T : FrameOrPDU
        {
            frame.DBNetwork = this;
            mFrameOrPDUs.Add(frame);
            OnAdded(frame);
            return frame;
        }

        public EnvVar AddEnvVar(EnvVar envVar)
        {
            EnvVars.Add(envVar);
            return envVar;
        }

        protected virtual void OnAdded(object dbObject)
        {
        }
    }

    public class CANBus : DBNetwork, ICANBus
    {
        public CANBus(string name) : base(name)
        {
            CANFrames = new CANFrameSet();
            CANNodes = new CANNodeSet();
        }

        public CANFrameSet CANFrames { get; private set; }
        public CANNodeSet CANNodes { get; private set; }

        protected override void OnAdded(object dbObject)
        {
            if (dbObject is ICANFrame) CANFrames.Add((ICANFrame)dbObject);
            if (dbObject is ICANNode) CANNodes.Add((ICANNode)dbObject);
        }
    }

    public class LINBus : DBNetwork, ILINBus
    {
        public LINBus(string name) : base(name) { }
        public IEnumerable<IFrameOrPDU> LINFrames { get { return FrameOrPDUs.Where(f => !(f is IPDU)); } }
    }

    public class FlexRayCluster : DBNetwork, IFlexRayCluster
    {
        public FlexRayCluster(string name) : base(name) { }
        public IEnumerable<IFrameOrPDU> FlexRayFrames { get { return FrameOrPDUs.OfType<IFlexRayFrame>(); } }
    }

    public class EthernetCluster : DBNetwork, IEthernetCluster
    {
        public EthernetCluster(string name) : base(name) { }
    }
    #endregion

    #region Nodes, frames and PDUs
    public interface INode
    {
        string Name { get; }
        IDBNetwork DBNetwork { get; }
        Attributes Attributes { get; }
    }

    public interface ICANNode : INode
    {
    }

    public class Node : INode
    {
        public Node(string name)
        {
            Name = name;
            Attributes = new Attributes();
        }

        public string Name { get; private set; }
        public IDBNetwork DBNetwork { get; internal set; }
        public Attributes Attributes { get; private set; }
    }

    public class CANNode : Node, ICANNode
    {
        public CANNode(string name) : base(name) { }
    }

    public interface IFrameOrPDU
    {
        string Name { get; }
        /// <summary>The identifier; bit 31 marks an extended CAN identifier.</summary>
        uint ID { get; }
        IDBNetwork DBNetwork { get; }
        NodeSet TxNodes { get; }
        Attributes Attributes { get; }
        MappedSignalSet MappedSignals { get; }
    }

    public interface IPDU : IFrameOrPDU
    {
    }

    public interface ICANFrame : IFrameOrPDU
    {
    }

    public interface IFlexRayFrame : IFrameOrPDU
    {
        int SlotID { get; }
        int BaseCycle { get; }
        int CycleRepetition { get; }
        int ChannelMask { get; }
    }

    public class FrameOrPDU : IFrameOrPDU
    {
        public FrameOrPDU(string name, uint id)
        {
            Name = name;
            ID = id;
            TxNodes = new NodeSet();
            Attributes = new Attributes();
            MappedSignals = new MappedSignalSet();
        }

        public string Name { get; private set; }
        public uint ID { get; private set; }
        public IDBNetwork DBNetwork { get; internal set; }
        public NodeSet TxNodes { get; private set; }
        public Attributes Attributes { get; private set; }
        public MappedSignalSet MappedSignals { get; private set; }

        public FrameOrPDU AddTxNode(INode node)
        {
            TxNodes.Add(node);
            return this;
        }

        public Signal AddSignal(Signal signal)
        {
            MappedSignals.Add(new MappedSignal(signal, this));
            return signal;
        }
    }

    public class PDU : FrameOrPDU, IPDU
    {
        public PDU(string name) : base(name, 0) { }
    }

    public class CANFrame : FrameOrPDU, ICANFrame
    {
        public CANFrame(string name, uint id) : base(name, id) { }
    }

    public class LINFrame : FrameOrPDU
    {
        public LINFrame(string name, uint id) : base(name, id) { }
    }

    public class FlexRayFrame : FrameOrPDU, IFlexRayFrame
    {
        public FlexRayFrame(string name, int slotId, int baseCycle, int cycleRepetition, int channelMask)
            : base(name, (uint)slotId)
        {
            SlotID = slotId;
            BaseCycle = baseCycle;
            CycleRepetition = cycleRepetition;
            ChannelMask = channelMask;
        }

        public int SlotID { get; private set; }
        public int BaseCycle { get; private set; }
        public int CycleRepetition { get; private set; }
        public int ChannelMask { get; private set; }
    }
    #endregion

    #region Signals and environment variables
    public enum RuntimeValueType
    {
        INT,
        REAL,
        FLOAT,
        STRING,
        BYTEARRAY,
    }

    public interface ILinearEncoding
    {
        double Factor { get; }
        double Offset { get; }
        string Unit { get; }
    }

    public interface ILinearEncodingAccess
    {
        IEnumerable<ILinearEncoding> LinearEncodings { get; }
    }

    public interface ITextualEncoding
    {
        long LowerBound { get; }
        long UpperBound { get; }
        string Text { get; }
    }

    public interface ITextualEncodingAccess
    {
        IEnumerable<ITextualEncoding> TextualEncodings { get; }
    }

    public interface ISignalEncodingAccess
    {
        bool HasLinearEncodings { get; }
        ITextualEncodingAccess TextualEncodingAccess { get; }
    }

    /// <summary>The encodings of a signal, an environment variable or a data type: linear ones and a value table.</summary>
    public class Encodings : ILinearEncodingAccess, ITextualEncodingAccess, ISignalEncodingAccess
    {
        private class Linear : ILinearEncoding
        {
            public double Factor { get; set; }
            public double Offset { get; set; }
            public string Unit { get; set; }
        }

        private class Textual : ITextualEncoding
        {
            public long LowerBound { get; set; }
            public long UpperBound { get; set; }
            public string Text { get; set; }
        }

        private readonly List<ILinearEncoding> mLinear = new List<ILinearEncoding>();
        private readonly List<ITextualEncoding> mTextual = new List<ITextualEncoding>();

        public Encodings AddLinear(double factor, double offset, string unit)
        {
            mLinear.Add(new Linear { Factor = factor, Offset = offset, Unit = unit });
            return this;
        }

        public Encodings AddText(long lowerBound, long upperBound, string text)
        {
            mTextual.Add(new Textual { LowerBound = lowerBound, UpperBound = upperBound, Text = text });
            return this;
        }

        public IEnumerable<ILinearEncoding> LinearEncodings { get { return mLinear; } }
        public IEnumerable<ITextualEncoding> TextualEncodings { get { return mTextual; } }
        public bool HasLinearEncodings { get { return mLinear.Count > 0; } }
        public ITextualEncodingAccess TextualEncodingAccess { get { return mTextual.Count > 0 ? this : null; } }
    }

    public interface ISignal
    {
        string Name { get; }
        RuntimeValueType ValueType { get; }
        uint Bitcount { get; }
        bool IsSigned { get; }
        bool HasLinearEncodings { get; }
        ILinearEncodingAccess LinearEncodingAccess { get; }
        ITextualEncodingAccess TextualEncodingAccess { get; }
        string Comment { get; }
        string GetHeuristicalUnit();
    }

    public class Signal : ISignal
    {
        public Signal(string name, RuntimeValueType valueType, uint bitcount, bool isSigned = false)
        {
            Name = name;
            ValueType = valueType;
            Bitcount = bitcount;
            IsSigned = isSigned;
            Encodings = new Encodings();
            Comment = string.Empty;
        }

        public string Name { get; private set; }
        public RuntimeValueType ValueType { get; private set; }
        public uint Bitcount { get; private set; }
        public bool IsSigned { get; private set; }
        public string Comment { get; set; }
        public Encodings Encodings { get; private set; }
        public bool HasLinearEncodings { get { return Encodings.HasLinearEncodings; } }
        public ILinearEncodingAccess LinearEncodingAccess { get { return Encodings; } }
        public ITextualEncodingAccess TextualEncodingAccess { get { return Encodings.TextualEncodingAccess; } }

        /// <summary>The unit of the first linear encoding that has one.</summary>
        public string GetHeuristicalUnit()
        {
            return Encodings.LinearEncodings.Select(e => e.Unit).FirstOrDefault(u => !string.IsNullOrEmpty(u)) ?? string.Empty;
        }
    }

    /// <summary>A signal as it is placed in one frame or PDU.</summary>
    public interface IMappedSignal
    {
        ISignal Signal { get; }
        IFrameOrPDU FrameOrPDU { get; }
    }

    public class MappedSignal : IMappedSignal
    {
        public MappedSignal(ISignal signal, IFrameOrPDU frameOrPDU)
        {
            Signal = signal;
            FrameOrPDU = frameOrPDU;
        }

        public ISignal Signal { get; private set; }
        public IFrameOrPDU FrameOrPDU { get; private set; }
    }

    public enum EnvVarDataType
    {
        eENVVAR_TYPE_UNDEF = 0,
        eENVVAR_TYPE_INT = 1,
        evInt = eENVVAR_TYPE_INT,
        eENVVAR_TYPE_FLOAT = 2,
        evFloat = eENVVAR_TYPE_FLOAT,
        eENVVAR_TYPE_STRING_UTF8 = 3,
        evString = eENVVAR_TYPE_STRING_UTF8,
        eENVVAR_TYPE_DATA = 4,
        evDouble = 5,
    }

    public interface IEnvVar
    {
        string Name { get; }
        EnvVarDataType DataType { get; }
        NodeSet Nodes { get; }
        ITextualEncodingAccess TextualEncodingAccess { get; }
        string Unit { get; }
        string Comment { get; }
        double Minimum { get; }
        double Maximum { get; }
    }

    public class EnvVar : IEnvVar
    {
        public EnvVar(string name, EnvVarDataType dataType, double minimum = 0, double maximum = 0)
        {
            Name = name;
            DataType = dataType;
            Minimum = minimum;
            Maximum = maximum;
            Nodes = new NodeSet();
            Encodings = new Encodings();
            Unit = string.Empty;
            Comment = string.Empty;
        }

        public string Name { get; private set; }
        public EnvVarDataType DataType { get; private set; }
        public double Minimum { get; private set; }
        public double Maximum { get; private set; }
        public NodeSet Nodes { get; private set; }
        public Encodings Encodings { get; private set; }
        public ITextualEncodingAccess TextualEncodingAccess { get { return Encodings.TextualEncodingAccess; } }
        public string Unit { get; set; }
        public string Comment { get; set; }
    }
    #endregion

    #region SOME/IP services
    public enum CommonBaseDataType
    {
        Boolean,
        SignedChar,
        UnsignedChar,
        SignedShort,
        UnsignedShort,
        SignedLong,
        UnsignedLong,
        SignedInteger64,
        Float,
        Double,
        String,
        WideString,
        BitArray,
        ByteArray,
    }

    public interface IDataType
    {
        string Name { get; }
    }

    public interface ICommonDataType : IDataType
    {
        CommonBaseDataType BaseDataType { get; }
    }

    public interface IComplexDataType : IDataType
    {
        ComplexDataTypeMemberSet Members { get; }
    }

    public interface IEnumElement
    {
        string Synonym { get; }
    }

    public interface IEnumElementUInt32 : IEnumElement
    {
        uint Value { get; }
    }

    public interface IEnumElementUInt64 : IEnumElement
    {
        ulong Value { get; }
    }

    public interface IEnumDataType : IDataType
    {
        IEnumerable<IEnumElement> EnumElements { get; }
        uint InternalBitLength { get; }
    }

    public interface IOptionalPropertyResult
    {
        bool PropertyOK { get; }
    }

    public interface IArrayDimension
    {
        IOptionalPropertyResult GetMaximumSize(ref uint maximumSize);
    }

    public interface IArrayDimensionSet
    {
        int Count { get; }
        IArrayDimension this[uint dimension] { get; }
        IArrayDimensionSet GetArrayDimensionsSortedByDimension(bool ascending);
    }

    public interface IDataTypeDeclaration
    {
        IDataType DataType { get; }
        ISignalEncodingAccess SignalEncodingAccess { get; }
        string Comment { get; }
    }

    public interface IComplexDataTypeMember : IDataTypeDeclaration
    {
        string Name { get; }
        IArrayDimensionSet ArrayDimensions { get; }
    }

    public interface IEthernetServiceParameter : IDataTypeDeclaration
    {
        string Name { get; }
    }

    public interface IEthernetServiceParameterSet : IEnumerable<IEthernetServiceParameter>
    {
    }

    public interface IEthernetField : IDataTypeDeclaration
    {
        string Name { get; }
    }

    public interface IEthernetMethod
    {
        string Name { get; }
        IEthernetServiceParameterSet InputParameters { get; }
    }

    public interface IEthernetEvent : IEthernetMethod
    {
    }

    public interface IEthernetPackage
    {
        string FullPath { get; }
    }

    public interface IEthernetServiceInterface
    {
        string Name { get; }
        IEthernetPackage EthernetPackage { get; }
        uint ApiMajorVersion { get; }
        IEnumerable<IEthernetMethod> Methods { get; }
        IEnumerable<IEthernetEvent> Events { get; }
        IEnumerable<IEthernetField> Fields { get; }
    }

    public interface IEthernetProvidedServiceInstance
    {
        uint InstanceID { get; }
        IEthernetServiceInterface ServiceInterface { get; }
    }

    public interface IApplicationEndPoint
    {
        IEnumerable<IEthernetProvidedServiceInstance> ProvidedServiceInstances { get; }
    }

    public interface IEthernetNode : INode
    {
        IEnumerable<IApplicationEndPoint> ApplicationEndPoints { get; }
    }

    public class CommonDataType : ICommonDataType
    {
        public CommonDataType(string name, CommonBaseDataType baseDataType)
        {
            Name = name;
            BaseDataType = baseDataType;
        }

        public string Name { get; private set; }
        public CommonBaseDataType BaseDataType { get; private set; }
    }

    public class ComplexDataType : IComplexDataType
    {
        public ComplexDataType(string name)
        {
            Name = name;
            Members = new ComplexDataTypeMemberSet();
        }

        public string Name { get; private set; }
        public ComplexDataTypeMemberSet Members { get; private set; }
    }

    public class EnumElement : IEnumElementUInt32
    {
        public EnumElement(uint value, string synonym)
        {
            Value = value;
            Synonym = synonym;
        }

        public uint Value { get; private set; }
        public string Synonym { get; private set; }
    }

    public class EnumDataType : IEnumDataType
    {
        public EnumDataType(string name, uint internalBitLength, params IEnumElement[] elements)
        {
            Name = name;
            InternalBitLength = internalBitLength;
            EnumElements = elements;
        }

        public string Name { get; private set; }
        public uint InternalBitLength { get; private set; }
        public IEnumerable<IEnumElement> EnumElements { get; private set; }
    }

    /// <summary>A named alias of another data type: a data type that declares another one.</summary>
    public class TypedefDataType : IDataType, IDataTypeDeclaration
    {
        public TypedefDataType(string name, IDataType dataType)
        {
            Name = name;
            DataType = dataType;
        }

        public string Name { get; private set; }
        public IDataType DataType { get; private set; }
        public ISignalEncodingAccess SignalEncodingAccess { get { return null; } }
        public string Comment { get { return string.Empty; } }
    }

    /// <summary>An array's dimensions, each with its maximum size; an empty set for no array.</summary>
    public class ArrayDimensions : IArrayDimensionSet
    {
        private class Dimension : IArrayDimension, IOptionalPropertyResult
        {
            public uint MaximumSize;
            public bool PropertyOK { get { return true; } }

            public IOptionalPropertyResult GetMaximumSize(ref uint maximumSize)
            {
                maximumSize = MaximumSize;
                return this;
            }
        }

        private readonly List<Dimension> mDimensions;

        public ArrayDimensions(params uint[] maximumSizes)
        {
            mDimensions = maximumSizes.Select(size => new Dimension { MaximumSize = size }).ToList();
        }

        public int Count { get { return mDimensions.Count; } }
        public IArrayDimension this[uint dimension] { get { return mDimensions[(int)dimension]; } }

        public IArrayDimensionSet GetArrayDimensionsSortedByDimension(bool ascending)
        {
            return this;
        }
    }

    /// <summary>A typed declaration: a service parameter, a field or a member of a complex type.</summary>
    public class DataTypeDeclaration : IEthernetServiceParameter, IEthernetField, IComplexDataTypeMember
    {
        public DataTypeDeclaration(string name, IDataType dataType, params uint[] arrayMaximumSizes)
        {
            Name = name;
            DataType = dataType;
            ArrayDimensions = new ArrayDimensions(arrayMaximumSizes);
            Encodings = new Encodings();
            Comment = string.Empty;
        }

        public string Name { get; private set; }
        public IDataType DataType { get; private set; }
        public IArrayDimensionSet ArrayDimensions { get; private set; }
        public Encodings Encodings { get; private set; }
        public ISignalEncodingAccess SignalEncodingAccess { get { return Encodings; } }
        public string Comment { get; set; }
    }

    public class ServiceParameterSet : List<IEthernetServiceParameter>, IEthernetServiceParameterSet
    {
    }

    public class ServiceMethod : IEthernetMethod
    {
        public ServiceMethod(string name, params IEthernetServiceParameter[] inputParameters)
        {
            Name = name;
            InputParameters = new ServiceParameterSet();
            ((ServiceParameterSet)InputParameters).AddRange(inputParameters);
        }

        public string Name { get; private set; }
        public IEthernetServiceParameterSet InputParameters { get; private set; }
    }

    public class ServiceEvent : ServiceMethod, IEthernetEvent
    {
        public ServiceEvent(string name, params IEthernetServiceParameter[] parameters) : base(name, parameters) { }
    }

    public class EthernetPackage : IEthernetPackage
    {
        public EthernetPackage(string fullPath)
        {
            FullPath = fullPath;
        }

        public string FullPath { get; private set; }
    }

    public class ServiceInterface : IEthernetServiceInterface
    {
        public ServiceInterface(string name, IEthernetPackage package, uint apiMajorVersion)
        {
            Name = name;
            EthernetPackage = package;
            ApiMajorVersion = apiMajorVersion;
            Methods = new List<IEthernetMethod>();
            Events = new List<IEthernetEvent>();
            Fields = new List<IEthernetField>();
        }

        public string Name { get; private set; }
        public IEthernetPackage EthernetPackage { get; private set; }
        public uint ApiMajorVersion { get; private set; }
        public List<IEthernetMethod> Methods { get; private set; }
        public List<IEthernetEvent> Events { get; private set; }
        public List<IEthernetField> Fields { get; private set; }
        IEnumerable<IEthernetMethod> IEthernetServiceInterface.Methods { get { return Methods; } }
        IEnumerable<IEthernetEvent> IEthernetServiceInterface.Events { get { return Events; } }
        IEnumerable<IEthernetField> IEthernetServiceInterface.Fields { get { return Fields; } }
    }

    public class ProvidedServiceInstance : IEthernetProvidedServiceInstance
    {
        public ProvidedServiceInstance(uint instanceId, IEthernetServiceInterface serviceInterface)
        {
            InstanceID = instanceId;
            ServiceInterface = serviceInterface;
        }

        public uint InstanceID { get; private set; }
        public IEthernetServiceInterface ServiceInterface { get; private set; }
    }

    public class ApplicationEndPoint : IApplicationEndPoint
    {
        public ApplicationEndPoint(params IEthernetProvidedServiceInstance[] instances)
        {
            ProvidedServiceInstances = instances;
        }

        public IEnumerable<IEthernetProvidedServiceInstance> ProvidedServiceInstances { get; private set; }
    }

    public class EthernetNode : Node, IEthernetNode
    {
        public EthernetNode(string name, params IApplicationEndPoint[] endPoints) : base(name)
        {
            ApplicationEndPoints = endPoints;
        }

        public IEnumerable<IApplicationEndPoint> ApplicationEndPoints { get; private set; }
    }
    #endregion
}

namespace Vector.COMdb
{
}
