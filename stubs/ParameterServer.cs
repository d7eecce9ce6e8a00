// Stand-in for the host's parameter server: the scope of parameters, parameter lists, structs,
// struct lists, waveforms and control variables that the host hands to
// Databases.DefaultContext.ParameterManager.FireParameterScopeChanged. A caller fills it in code.
// Each object is found by its fully qualified name: "Ns::Sub::Name", a struct member "Ns::Struct.Member".
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Vector.ParameterServer
{
    /// <summary>Value types of parameters, in the two naming families of the host; a parameter's
    /// own type (pvt...) shares its value with the type of the value it holds.</summary>
    public enum ParameterValueType
    {
        pvtUnknown = 0,
        Float = 1,
        pvtFloat = Float,
        Double = 2,
        pvtDouble = Double,
        String = 3,
        RawData = 4,
        Int32 = 5,
        pvtInteger = Int32,
        UInt32 = 6,
        pvtUnsigned = UInt32,
        Int64 = 7,
        UInt64 = 8,
        Float32 = 9,
        pvtFloatStructListMember = Float32,
        Float64 = 10,
        pvtDoubleStructListMember = Float64,
        String8 = 11,
        pvtStringLayoutList = String8,
        RawData8 = 12,
        Int32Array = 13,
        pvtIntegerList = Int32Array,
        Float64Array = 14,
        pvtFloatList = Float64Array,
        psT_INT8_T = 20,
        psT_UINT8_T = 21,
        psT_INT16_T = 22,
        psT_UINT16_T = 23,
        psT_INT32_T = 24,
        pvtIntegerStructListMember = psT_INT32_T,
        psT_UINT32_T = 25,
        pvtUnsignedStructListMember = psT_UINT32_T,
        psT_INT64_T = 26,
        psT_UINT64_T = 27,
        psT_FLOAT_T = 28,
        psT_DOUBLE_T = 29,
        psT_CHAR_T = 30,
        psT_STRING_T = 31,
        psT_RAW_BYTE_T = 32,
        psT_INT32_ARRAY_T = 33,
        pvtUnsignedList = psT_INT32_ARRAY_T,
        psT_DOUBLE_ARRAY_T = 34,
        pvtDoubleList = psT_DOUBLE_ARRAY_T,
        Enumeration = 40,
        UserDefType = 41,
        pvtSysVarStruct = UserDefType,
        SparseArray = 42,
        FixedArray = 43,
        pvtCalPrmStruct = FixedArray,
        VariableArray = 44,
        pvtBypassObject = VariableArray,
        pvtUnsignedListMixedStructMember = 50,
    }

    /// <summary>Value types of control variables, in the two naming families of the host.</summary>
    public enum CtrlVarValueType
    {
        Integer = 0,
        cvtNumber = Integer,
        DecimalFloatingPoint = 1,
        cvtDouble = DecimalFloatingPoint,
        String = 2,
        cvtText = String,
        Binary = 3,
        cvtArray = Binary,
    }

    /// <summary>Curve types of waveforms; the names of one row share a value.</summary>
    public enum WaveformCurveType
    {
        Unknown = 0,
        Vector1D = 1,
        Linear = Vector1D,
        Scalar1D = 2,
        Discrete = Scalar1D,
        Vector2D = 3,
        SquareRoot = Vector2D,
        Scalar2D = 4,
        Sinus = Scalar2D,
    }

    public interface ISelector
    {
        string Name { get; }
    }

    public interface IParameterFileSection
    {
        bool IsMultiRecord { get; }
    }

    public interface IValueTableEntry
    {
        long Value { get; }
        string Text { get; }
    }

    public interface IValueTable
    {
        IEnumerable<IValueTableEntry> ValueTableEntries { get; }
    }

    public interface IControlVariableValue
    {
        double DoubleValue { get; }
    }

    /// <summary>A scalar parameter or a parameter list.</summary>
    public interface IParameter
    {
        string FullyQualifiedName { get; }
        string NameWithParent { get; }
        string Namespace { get; }
        IEnumerable<ISelector> Selectors { get; }
        bool HasFixedDefaultSelector { get; }
        bool IsDependentOnControlVariable { get; }
        IParameterFileSection ParameterFileSection { get; }
        ParameterValueType ValueType { get; }
        string InfoString { get; }
        IValueTable ValueTable { get; }
    }

    public interface IParameterList : IParameter
    {
    }

    public interface IParameterStruct
    {
        string FullyQualifiedName { get; }
        string Name { get; }
        string Namespace { get; }
        IEnumerable Parameters { get; }
        IParameterFileSection ParameterFileSection { get; }
    }

    public interface IParameterStructList
    {
        string FullyQualifiedName { get; }
        string Name { get; }
        string Namespace { get; }
        IParameterFileSection ParameterFileSection { get; }
    }

    public interface IWaveform
    {
        string FullyQualifiedName { get; }
        string Name { get; }
        string Namespace { get; }
        WaveformCurveType CurveType { get; }
        string InfoString { get; }
    }

    public interface IControlVariable
    {
        string Name { get; }
        string Namespace { get; }
        CtrlVarValueType ValueType { get; }
        IValueTable ValueTable { get; }
        IControlVariableValue Min { get; }
        IControlVariableValue Max { get; }
    }

    /// <summary>What every object of the scope has: its fully qualified name and the parts of it.</summary>
    public abstract class ScopeObject : IParameterFileSection, IValueTable
    {
        private readonly List<IValueTableEntry> mEntries = new List<IValueTableEntry>();

        private class Entry : IValueTableEntry
        {
            public long Value { get; set; }
            public string Text { get; set; }
        }

        protected ScopeObject(string fullyQualifiedName)
        {
            FullyQualifiedName = fullyQualifiedName;
            int separator = fullyQualifiedName.LastIndexOf("::");
            Namespace = separator < 0 ? string.Empty : fullyQualifiedName.Substring(0, separator);
            NameWithParent = separator < 0 ? fullyQualifiedName : fullyQualifiedName.Substring(separator + 2);
            Name = NameWithParent.Substring(NameWithParent.LastIndexOf('.') + 1);
            InfoString = string.Empty;
        }

        public string FullyQualifiedName { get; private set; }
        public string Namespace { get; private set; }
        public string NameWithParent { get; private set; }
        public string Name { get; private set; }
        public string InfoString { get; set; }
        public bool IsMultiRecord { get; set; }
        public IParameterFileSection ParameterFileSection { get { return this; } }
        public IValueTable ValueTable { get { return mEntries.Count > 0 ? this : null; } }
        public IEnumerable<IValueTableEntry> ValueTableEntries { get { return mEntries; } }

        public void AddValueTableEntry(long value, string text)
        {
            mEntries.Add(new Entry { Value = value, Text = text });
        }
    }

    public class Parameter : ScopeObject, IParameterList
    {
        public Parameter(string fullyQualifiedName, ParameterValueType valueType) : base(fullyQualifiedName)
        {
            ValueType = valueType;
        }

        public ParameterValueType ValueType { get; private set; }
        public IEnumerable<ISelector> Selectors { get; set; }
        public bool HasFixedDefaultSelector { get; set; }
        public bool IsDependentOnControlVariable { get; set; }
    }

    public class ParameterStruct : ScopeObject, IParameterStruct
    {
        public ParameterStruct(string fullyQualifiedName, params IParameter[] parameters) : base(fullyQualifiedName)
        {
            Parameters = parameters;
        }

        public IEnumerable Parameters { get; private set; }
    }

    public class ParameterStructList : ScopeObject, IParameterStructList
    {
        public ParameterStructList(string fullyQualifiedName) : base(fullyQualifiedName) { }
    }

    public class Waveform : ScopeObject, IWaveform
    {
        public Waveform(string fullyQualifiedName, WaveformCurveType curveType) : base(fullyQualifiedName)
        {
            CurveType = curveType;
        }

        public WaveformCurveType CurveType { get; private set; }
    }

    public class ControlVariable : ScopeObject, IControlVariable
    {
        private class Limit : IControlVariableValue
        {
            public double DoubleValue { get; set; }
        }

        public ControlVariable(string fullyQualifiedName, CtrlVarValueType valueType, double? min = null, double? max = null)
            : base(fullyQualifiedName)
        {
            ValueType = valueType;
            Min = min.HasValue ? new Limit { DoubleValue = min.Value } : null;
            Max = max.HasValue ? new Limit { DoubleValue = max.Value } : null;
        }

        public CtrlVarValueType ValueType { get; private set; }
        public IControlVariableValue Min { get; private set; }
        public IControlVariableValue Max { get; private set; }
    }

    /// <summary>The objects of one kind in a scope, found by their fully qualified names.</summary>
    public class ScopeObjectSet<T> : List<T> where T : class
    {
        protected T Get(string fullyQualifiedName)
        {
            return this.OfType<ScopeObject>().Where(o => o.FullyQualifiedName == fullyQualifiedName).OfType<T>().FirstOrDefault();
        }
    }

    public class ParameterSet : ScopeObjectSet<IParameter>
    {
        public IParameter GetParameterByFullyQualifiedName(string name) { return Get(name); }
    }

    public class ParameterListSet : ScopeObjectSet<IParameterList>
    {
        public IParameterList GetParameterListByFullyQualifiedName(string name) { return Get(name); }
    }

    public class ParameterStructSet : ScopeObjectSet<IParameterStruct>
    {
        public IParameterStruct GetParameterStructByFullyQualifiedName(string name) { return Get(name); }
    }

    public class ParameterStructListSet : ScopeObjectSet<IParameterStructList>
    {
        public IParameterStructList GetParameterStructListByFullyQualifiedName(string name) { return Get(name); }
    }

    public class WaveformSet : ScopeObjectSet<IWaveform>
    {
        public IWaveform GetWaveformByFullyQualifiedName(string name) { return Get(name); }
    }

    public class ControlVariableSet : ScopeObjectSet<IControlVariable>
    {
        public IControlVariable GetControlVariableByFullyQualifiedName(string name) { return Get(name); }
    }

    public interface IParameterScope
    {
        ParameterSet Parameters { get; }
        ParameterSet ParametersInStructs { get; }
        ParameterListSet ParameterLists { get; }
        ParameterListSet ParameterListsInStructs { get; }
        ParameterStructSet ParameterStructs { get; }
        ParameterStructListSet ParameterStructLists { get; }
        WaveformSet Waveforms { get; }
        ControlVariableSet ControlVariables { get; }
    }

    /// <summary>A scope that a caller fills in code.</summary>
    public class ParameterScope : IParameterScope
    {
        public ParameterScope()
        {
            Parameters = new ParameterSet();
            ParametersInStructs = new ParameterSet();
            ParameterLists = new ParameterListSet();
            ParameterListsInStructs = new ParameterListSet();
            ParameterStructs = new ParameterStructSet();
            ParameterStructLists = new ParameterStructListSet();
            Waveforms = new WaveformSet();
            ControlVariables = new ControlVariableSet();
        }

        public ParameterSet Parameters { get; private set; }
        public ParameterSet ParametersInStructs { get; private set; }
        public ParameterListSet ParameterLists { get; private set; }
        public ParameterListSet ParameterListsInStructs { get; private set; }
        public ParameterStructSet ParameterStructs { get; private set; }
        public ParameterStructListSet ParameterStructLists { get; private set; }
        public WaveformSet Waveforms { get; private set; }
        public ControlVariableSet ControlVariables { get; private set; }
    }
}

namespace Vector.ParameterServer.Proxy
{
}

namespace Vector.ParameterServer.SystemVariables
{
}

namespace ParameterServer
{
}
