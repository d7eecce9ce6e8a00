using System;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Protocol type of a database object
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// Invalid is -1, so the default value 0 means NoVariant.
        /// </summary>
        Invalid = -1,
        NoVariant = 0,
        J1939 = 1,
        SomeIP = 2,
        PDUStreaming = 3,
    }

    /// <summary>
    /// Type of a diagnostic primitive
    /// </summary>
    public enum SymbolItemPrimitiveType
    {
        /// <summary>
        /// Unknown is -1, so a default value means Request.
        /// </summary>
        Unknown = -1,
        Request = 0,
        PositiveResponse = 1,
        NegativeResponse = 2,
    }

    /// <summary>
    /// Handling of system variables when creating configured objects
    /// </summary>
    [Flags]
    public enum SysVarHandling
    {
        /// <summary>
        /// Flags; both restrictions together are 3.
        /// </summary>
        Default = 0,
        DontAllowArrays = 1,
        DontAllowValueSequences = 2,
    }

    /// <summary>
    /// Special system variable indices
    /// </summary>
    public enum SysVarIndex
    {
        /// <summary>
        /// A special index, -2, that stands for the last element of a value sequence rather than a
        /// position.
        /// </summary>
        LastSequenceElement = -2,
    }
}
