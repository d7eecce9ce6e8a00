// Stand-in for the host's system-variable definitions and their reader. The reader takes a plain
// XML file of this stand-in's own format (see SystemVariablesReader); the objects it returns answer
// from what was read. Only what the configured objects and their manager use is here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Vector.CANoe.SystemVariables
{
    /// <summary>Data types of system variables and members, in the two naming families of the host.</summary>
    public enum SVDataType
    {
        Undefined = 0,
        SVDataTypeNotInitialized = Undefined,
        SVDataTypeInteger = 1,
        Int64 = 2,
        SVDataTypeQuadWord = Int64,
        Double = 3,
        SVDataTypeFLOAT = Double,
        String = 4,
        SVDataTypeSTRING = String,
        DoubleArray = 5,
        SVDataTypeFLOATARRAY = DoubleArray,
        IntegerArray = 6,
        SVDataTypeIntegerArray = IntegerArray,
        DataBuffer = 7,
        SVDataTypeData = DataBuffer,
        Binary = 8,
        Struct = 9,
        SVDataTypeStruct = Struct,
        GenericArray = 10,
        SVDataTypeStructArray = GenericArray,
    }

    public interface IValueTable
    {
        Dictionary<long, string> GetAllEntries();
    }

    public class LinearEncoding
    {
        public string Unit { get; set; }
    }

    public interface IElement
    {
        SVDataType DataType { get; }
        string Comment { get; }
        double? Minimum { get; }
        double? Maximum { get; }
    }

    public interface ILongElement : IElement
    {
        IValueTable ValueTable { get; }
    }

    public interface ILongLongElement : IElement
    {
        IValueTable ValueTable { get; }
    }

    public interface ILongArrayElement : IElement
    {
        IValueTable ValueTable { get; }
    }

    public interface IGenericArrayElement : IElement
    {
        IElement ArrayElementPrototype { get; }
    }

    public interface IMember : IElement
    {
        LinearEncoding[] LinearEncodings { get; }
    }

    public interface ISystemVariable : IElement
    {
        string Name { get; }
        string Unit { get; }
        bool ReadOnly { get; }
        bool IsValueSequence { get; }
        IMember FindMember(string memberPath, ISystemVariablesManager manager);
    }

    public interface IStruct
    {
        string Name { get; }
    }

    public interface ISVClient
    {
    }

    public interface ISVInterface
    {
    }

    public interface INamespace
    {
        string Name { get; }
        ISystemVariable[] Variables { get; }
        IStruct[] Structs { get; }
        INamespace[] Subnamespaces { get; }
    }

    public interface ISystemVariables
    {
        INamespace RootNamespace { get; }
    }

    public interface ISystemVariablesManager : ISystemVariables, INamespace
    {
        ISystemVariable GetSystemVariable(string path);
        IStruct GetStructDefinition(string path);
        ISystemVariables GetSystemVariables();
        ISVClient GetClient(int handle);
        event EventHandler SVDefinitionsChanged;
    }

    /// <summary>A variable, a struct member or an array element as the file defines it.</summary>
    public class SVElement : ILongElement, ILongLongElement, ILongArrayElement, IGenericArrayElement, IValueTable
    {
        internal readonly Dictionary<long, string> mValueTable = new Dictionary<long, string>();

        public string Name { get; internal set; }
        public SVDataType DataType { get; internal set; }
        public string Comment { get; internal set; }
        public string Unit { get; internal set; }
        public double? Minimum { get; internal set; }
        public double? Maximum { get; internal set; }
        /// <summary>The struct type of a struct or of the elements of a generic array.</summary>
        public string StructName { get; internal set; }
        /// <summary>The number of elements of an array.</summary>
        public int Length { get; internal set; }
        /// <summary>The element type of a generic array that holds no structs.</summary>
        public SVDataType ElementType { get; internal set; }

        public IValueTable ValueTable { get { return mValueTable.Count > 0 ? this : null; } }

        public Dictionary<long, string> GetAllEntries()
        {
            return new Dictionary<long, string>(mValueTable);
        }

        public IElement ArrayElementPrototype
        {
            get { return ElementOf(this, 0); }
        }

        /// <summary>The element at an index of an array; null for what is no array or out of range.</summary>
        internal static SVMember ElementOf(SVElement array, int index)
        {
            if (index < 0 || index >= array.Length)
            {
                return null;
            }
            switch (array.DataType)
            {
                case SVDataType.IntegerArray:
                    return new SVMember(array, SVDataType.SVDataTypeInteger);
                case SVDataType.DoubleArray:
                    return new SVMember(array, SVDataType.Double);
                case SVDataType.GenericArray:
                    return new SVMember(array, string.IsNullOrEmpty(array.StructName) ? array.ElementType : SVDataType.Struct);
                default:
                    return null;
            }
        }

        /// <summary>Resolves a member path such as "a.b", "[3]" or "a[2].b" below this element.</summary>
        internal IMember Resolve(string memberPath, ISystemVariablesManager manager)
        {
            SVElement current = this;
            string rest = memberPath ?? string.Empty;
            while (rest.Length > 0 && current != null)
            {
                if (rest[0] == '.')
                {
                    rest = rest.Substring(1);
                }
                else if (rest[0] == '[')
                {
                    int close = rest.IndexOf(']');
                    int index;
                    if (close < 0 || !int.TryParse(rest.Substring(1, close - 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                    {
                        return null;
                    }
                    current = ElementOf(current, index);
                    rest = rest.Substring(close + 1);
                }
                else
                {
                    int end = rest.IndexOfAny(new[] { '.', '[' });
                    string name = end < 0 ? rest : rest.Substring(0, end);
                    rest = end < 0 ? string.Empty : rest.Substring(end);
                    SVStruct structDef = current.DataType == SVDataType.Struct ? manager.GetStructDefinition(current.StructName) as SVStruct : null;
                    SVElement memberDef = structDef == null ? null : structDef.Members.FirstOrDefault(m => m.Name == name);
                    current = memberDef == null ? null : new SVMember(memberDef, memberDef.DataType);
                }
            }
            return current == this ? null : current as IMember;
        }
    }

    public class SVMember : SVElement, IMember
    {
        internal SVMember(SVElement definition, SVDataType dataType)
        {
            Name = definition.Name;
            DataType = dataType;
            Comment = definition.Comment;
            Unit = definition.Unit;
            Minimum = definition.Minimum;
            Maximum = definition.Maximum;
            StructName = definition.StructName;
            Length = definition.Length;
            ElementType = definition.ElementType;
            foreach (var entry in definition.mValueTable)
            {
                mValueTable[entry.Key] = entry.Value;
            }
        }

        public LinearEncoding[] LinearEncodings
        {
            get { return new[] { new LinearEncoding { Unit = Unit } }; }
        }
    }

    public class SystemVariable : SVElement, ISystemVariable
    {
        public bool ReadOnly { get; internal set; }
        public bool IsValueSequence { get; internal set; }

        public IMember FindMember(string memberPath, ISystemVariablesManager manager)
        {
            return Resolve(memberPath, manager);
        }
    }

    public class SVStruct : IStruct
    {
        public string Name { get; internal set; }
        public List<SVElement> Members { get; internal set; }
    }

    public class SVNamespace : INamespace
    {
        public string Name { get; internal set; }
        public ISystemVariable[] Variables { get; internal set; }
        public IStruct[] Structs { get; internal set; }
        public INamespace[] Subnamespaces { get; internal set; }
    }
}

namespace Vector.CANoe.SystemVariables.Persistency
{
    /// <summary>
    /// Reads a system-variable definition file of this stand-in's XML format:
    /// <code>
    /// &lt;systemvariables&gt;                               the root namespace, without a name
    ///   &lt;namespace name="Vehicle"&gt;                      namespaces nest
    ///     &lt;struct name="Point"&gt;                         a struct definition with typed members
    ///       &lt;member name="x" type="double" unit="m"/&gt;
    ///     &lt;/struct&gt;
    ///     &lt;variable name="Speed" type="double" unit="km/h" min="0" max="300"
    ///               comment="..." readonly="true" valuesequence="false"/&gt;
    ///     &lt;variable name="Gear" type="int"&gt;&lt;entry value="0" text="Neutral"/&gt;&lt;/variable&gt;
    ///     &lt;variable name="Pos" type="struct" struct="Vehicle::Point"/&gt;
    ///     &lt;variable name="Samples" type="intarray" length="4"/&gt;
    ///     &lt;variable name="Track" type="genericarray" struct="Vehicle::Point" length="3"/&gt;
    ///   &lt;/namespace&gt;
    /// &lt;/systemvariables&gt;
    /// </code>
    /// Types: int, int64, double, string, data, intarray, doublearray, struct, genericarray
    /// (element type from "struct", or from "elementtype" for scalars). "struct" names the struct
    /// definition by its full path. Members are variables' children the same way (entry, min, max).
    /// </summary>
    public static class SystemVariablesReader
    {
        private static readonly Dictionary<string, SVDataType> sTypes = new Dictionary<string, SVDataType>
        {
            { "int", SVDataType.SVDataTypeInteger },
            { "int64", SVDataType.Int64 },
            { "double", SVDataType.Double },
            { "string", SVDataType.String },
            { "data", SVDataType.DataBuffer },
            { "intarray", SVDataType.IntegerArray },
            { "doublearray", SVDataType.DoubleArray },
            { "struct", SVDataType.Struct },
            { "genericarray", SVDataType.GenericArray },
        };

        public static INamespace ReadFile(string file, int clientHandle)
        {
            return ReadNamespace(XDocument.Load(file).Root);
        }

        private static SVNamespace ReadNamespace(XElement element)
        {
            return new SVNamespace
            {
                Name = (string)element.Attribute("name") ?? string.Empty,
                Variables = element.Elements("variable").Select(v => (ISystemVariable)Read(new SystemVariable
                {
                    ReadOnly = (bool?)v.Attribute("readonly") ?? false,
                    IsValueSequence = (bool?)v.Attribute("valuesequence") ?? false,
                }, v)).ToArray(),
                Structs = element.Elements("struct").Select(s => (IStruct)new SVStruct
                {
                    Name = (string)s.Attribute("name"),
                    Members = s.Elements("member").Select(m => Read(new SVElement(), m)).ToList(),
                }).ToArray(),
                Subnamespaces = element.Elements("namespace").Select(n => (INamespace)ReadNamespace(n)).ToArray(),
            };
        }

        private static T Read<T>(T target, XElement element) where T : SVElement
        {
            target.Name = (string)element.Attribute("name");
            target.DataType = TypeOf((string)element.Attribute("type"));
            target.ElementType = TypeOf((string)element.Attribute("elementtype"));
            target.Unit = (string)element.Attribute("unit") ?? string.Empty;
            target.Comment = (string)element.Attribute("comment") ?? string.Empty;
            target.Minimum = (double?)element.Attribute("min");
            target.Maximum = (double?)element.Attribute("max");
            target.StructName = (string)element.Attribute("struct");
            target.Length = (int?)element.Attribute("length") ?? 0;
            foreach (XElement entry in element.Elements("entry"))
            {
                target.mValueTable[(long)entry.Attribute("value")] = (string)entry.Attribute("text");
            }
            return target;
        }

        private static SVDataType TypeOf(string name)
        {
            SVDataType type;
            return name != null && sTypes.TryGetValue(name, out type) ? type : SVDataType.Undefined;
        }
    }
}
