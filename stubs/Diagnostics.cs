// Stand-in for the host's access to diagnostic descriptions (SymbolAccess). It reads a plain XML
// description of this stand-in's own format:
// <diagnostics>
//   <ecu name="Engine">                                    chosen by the ECU identifier (first if empty)
//     <variant name="Common"/>                             the variants GetForVariant knows
//     <class name="Session">
//       <service name="Session_Start">
//         <primitive name="Req" type="request">            request | positive | negative
//           <parameter name="Mode" type="INTEGER" unit="" value="1">   type: a VParameterType name
//             <enum value="1" text="Default"/>             enumeration values
//           </parameter>
//         </primitive>
//         <primitive name="Resp" selector="Sel" type="positive"/>      known as "Resp=Sel"
//       </service>
//     </class>
//     <dtc code="P0100" text="Mass air flow">               code in the notation GetDTCCode reads
//       <parameter name="Temperature" type="REAL" unit="degC"/>        environment data
//     </dtc>
//   </ecu>
// </diagnostics>
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Vector.Diagnostics
{
    public class SymbolAccess : IDisposable
    {
        /// <summary>Physical types of parameters; 0 means the parameter was not found.</summary>
        public enum VParameterType
        {
            INTEGER = 1,
            REAL = 2,
            STRING = 3,
            REAL_FIELD = 4,
            BIT_FIELD = 5,
            PARAMETER_TYPE_INT64 = 6,
            BINARY = 7,
        }

        private static readonly string[] sPrimitiveTypes = { "request", "positive", "negative" };

        private readonly List<XElement> mEcus = new List<XElement>();

        public SymbolAccess(string[] paths, string ecuIdentifier, string variantQualifier, string languageCode)
        {
            foreach (string path in paths ?? new string[0])
            {
                if (!File.Exists(path))
                {
                    mEcus.Clear();
                    return;
                }
                XElement ecu = XDocument.Load(path).Root.Elements("ecu")
                    .FirstOrDefault(e => string.IsNullOrEmpty(ecuIdentifier) || (string)e.Attribute("name") == ecuIdentifier);
                if (ecu != null)
                {
                    mEcus.Add(ecu);
                }
            }
            if (!string.IsNullOrEmpty(variantQualifier) && !HasVariant(variantQualifier))
            {
                mEcus.Clear();
            }
        }

        private SymbolAccess(List<XElement> ecus)
        {
            mEcus = ecus;
        }

        public bool IsInitialized()
        {
            return mEcus.Count > 0;
        }

        public void Dispose()
        {
            mEcus.Clear();
        }

        private bool HasVariant(string variant)
        {
            return mEcus.SelectMany(e => e.Elements("variant")).Any(v => (string)v.Attribute("name") == variant);
        }

        /// <summary>The description as one variant sees it; null for a variant it lacks.</summary>
        public SymbolAccess GetForVariant(string variant)
        {
            return HasVariant(variant) ? new SymbolAccess(mEcus) : null;
        }

        private IEnumerable<XElement> Named(IEnumerable<XElement> elements, string name)
        {
            return elements.Where(e => (string)e.Attribute("name") == name);
        }

        private XElement Service(string service)
        {
            return Named(mEcus.SelectMany(e => e.Elements("class")).SelectMany(c => c.Elements("service")), service).FirstOrDefault();
        }

        private static string PrimitiveInfo(XElement primitive)
        {
            string selector = (string)primitive.Attribute("selector");
            return (string)primitive.Attribute("name") + (string.IsNullOrEmpty(selector) ? string.Empty : "=" + selector);
        }

        private static int PrimitiveType(XElement primitive)
        {
            return Array.IndexOf(sPrimitiveTypes, (string)primitive.Attribute("type"));
        }

        private XElement Primitive(string service, string primitiveInfo)
        {
            XElement serviceElement = Service(service);
            return serviceElement == null ? null : serviceElement.Elements("primitive").FirstOrDefault(p => PrimitiveInfo(p) == primitiveInfo);
        }

        private XElement Parameter(string service, string primitiveInfo, string parameter)
        {
            XElement primitive = Primitive(service, primitiveInfo);
            return primitive == null ? null : Named(primitive.Elements("parameter"), parameter).FirstOrDefault();
        }

        private static VParameterType PhysType(XElement parameter)
        {
            VParameterType type;
            return parameter != null && Enum.TryParse((string)parameter.Attribute("type"), out type) ? type : 0;
        }

        public string GetClassName(string diagClass)
        {
            return Named(mEcus.SelectMany(e => e.Elements("class")), diagClass).Select(c => (string)c.Attribute("name")).FirstOrDefault();
        }

        public string GetServiceName(string service)
        {
            XElement serviceElement = Service(service);
            return serviceElement == null ? null : (string)serviceElement.Attribute("name");
        }

        /// <summary>0 request, 1 positive response, 2 negative response; -1 for an unknown primitive.</summary>
        public int GetPrimitiveType(string service, string primitiveInfo)
        {
            XElement primitive = Primitive(service, primitiveInfo);
            return primitive == null ? -1 : PrimitiveType(primitive);
        }

        public string[] GetPrimitives(string service)
        {
            XElement serviceElement = Service(service);
            return serviceElement == null ? null : serviceElement.Elements("primitive").Select(PrimitiveInfo).ToArray();
        }

        /// <summary>The primitives of a type (any type for -1) that hold the parameter.</summary>
        public string[] GetPrimitivesForParameter(string service, int primitiveType, string parameter)
        {
            XElement serviceElement = Service(service);
            return serviceElement == null ? null : serviceElement.Elements("primitive")
                .Where(p => (primitiveType < 0 || PrimitiveType(p) == primitiveType) && Named(p.Elements("parameter"), parameter).Any())
                .Select(PrimitiveInfo).ToArray();
        }

        public string GetParameterName(string service, string primitiveInfo, string parameter)
        {
            XElement parameterElement = Parameter(service, primitiveInfo, parameter);
            return parameterElement == null ? null : (string)parameterElement.Attribute("name");
        }

        public VParameterType GetParameterPhysType(string service, string primitiveInfo, string parameter)
        {
            return PhysType(Parameter(service, primitiveInfo, parameter));
        }

        public string GetParameterUnit(string service, string primitiveInfo, string parameter)
        {
            XElement parameterElement = Parameter(service, primitiveInfo, parameter);
            return parameterElement == null ? string.Empty : (string)parameterElement.Attribute("unit") ?? string.Empty;
        }

        public object GetParameterValue(string service, string primitiveInfo, string parameter)
        {
            XElement parameterElement = Parameter(service, primitiveInfo, parameter);
            return parameterElement == null ? null : (string)parameterElement.Attribute("value");
        }

        public Dictionary<long, string> EnumerationValues(string service, bool isRequest, string primitiveInfo, string parameter)
        {
            XElement parameterElement = Parameter(service, primitiveInfo, parameter);
            if (parameterElement == null)
            {
                return null;
            }
            return parameterElement.Elements("enum").ToDictionary(e => (long)e.Attribute("value"), e => (string)e.Attribute("text"));
        }

        private XElement Dtc(int dtc)
        {
            return mEcus.SelectMany(e => e.Elements("dtc")).FirstOrDefault(d => GetDTCCode((string)d.Attribute("code")) == dtc);
        }

        /// <summary>1 when the description holds the DTC, else 0.</summary>
        public int IsDTCDefined(int dtc)
        {
            return Dtc(dtc) != null ? 1 : 0;
        }

        public VParameterType GetEnvDataParameterPhysType(int dtc, int recordNumber, string parameter)
        {
            XElement dtcElement = Dtc(dtc);
            return dtcElement == null ? 0 : PhysType(Named(dtcElement.Elements("parameter"), parameter).FirstOrDefault());
        }

        /// <summary>
        /// The number of a DTC in the notation "P0100" (a letter P, C, B or U for the two top bits
        /// and four hex digits, optionally two more for the failure type), or as "0x..." hex or
        /// decimal; 0 for anything else.
        /// </summary>
        public static int GetDTCCode(string code)
        {
            int value;
            if (string.IsNullOrEmpty(code))
            {
                return 0;
            }
            int letter = "PCBU".IndexOf(char.ToUpperInvariant(code[0]));
            if (letter >= 0 && (code.Length == 5 || code.Length == 7)
                && int.TryParse(code.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return (letter << (code.Length == 5 ? 14 : 22)) | value;
            }
            if (code.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return int.TryParse(code.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value) ? value : 0;
            }
            return int.TryParse(code, NumberStyles.None, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
    }
}
