using Vector.Diagnostics;

namespace Vector.CANalyzer.ConfiguredObjects
{
    // Note: the type is saved by number in workspaces and in Simulation Setups. Do not change the order of the enum entries. New entries may only be appended.
    /// <summary>
    /// Types of objects accessible through diagnostics
    /// </summary>
    public enum DiagnosticObjectType
    {
        /// <summary>
        /// Displaying an ECU
        /// </summary>
        Ecu,

        /// <summary>
        /// Displaying a Class
        /// </summary>
        Class,

        /// <summary>
        /// Displaying a diagnostic Service
        /// </summary>
        Service,

        /// <summary>
        /// Displaying a Primitive
        /// </summary>
        Primitive,

        /// <summary>
        /// Displaying a Parameter
        /// </summary>
        Parameter,

        /// <summary>
        /// Displaying a DTC
        /// </summary>
        DTC,

        /// <summary>
        /// Displaying DTC data (DTC status bits)
        /// </summary>
        DTCData,
    }

    /// <summary>
    /// Interface for configured instances of Diagnostic objects.
    /// </summary>
    public interface IConfiguredDiagnosticObject : IConfiguredObject
    {
        /// <summary>
        /// Defines, what type of Object is referenced
        /// </summary>
        DiagnosticObjectType Type
        {
            get;
        }

        /// <summary>
        /// Name of the addressed Ecu
        /// </summary>
        string Ecu
        {
            get;
        }

        /// <summary>
        /// Name of the addressed Class
        /// </summary>
        string Class
        {
            get;
        }

        /// <summary>
        /// Name of the addressed Service
        /// </summary>
        string Service
        {
            get;
        }

        /// <summary>
        /// Name of the addressed Primitive
        /// </summary>
        string Primitive
        {
            get;
        }

        /// <summary>
        /// Selector of the addressed Primitive (currently this is the SID)
        /// </summary>
        string PrimitiveSelector
        {
            get;
        }

        /// <summary>
        /// Name of the addressed Parameter
        /// </summary>
        string Parameter
        {
            get;
        }

        /// <summary>
        /// False in case of a response
        /// </summary>
        bool IsRequest
        {
            get;
        }

        /// <summary>
        /// True in case of a positive response
        /// </summary>
        bool IsPositiveResponse
        {
            get;
        }

        /// <summary>
        /// True in case of a negative response
        /// </summary>
        bool IsNegativeResponse
        {
            get;
        }

        /// <summary>
        /// DTC / DTC Status Mask / Freeze Frame Data Identifier
        /// </summary>
        int Dtc
        {
            get;
        }

        /// <summary>
        /// String identifier for the DTC as given in the diagnostic description.
        /// </summary>
        string DtcCode
        {
            get;
        }

        /// <summary>
        /// Gets the symbol access object that allows accessing diagnostic numeric and symbolic data.
        /// </summary>
        /// <returns></returns>
        SymbolAccess GetSymbolAccess();
    }
}
