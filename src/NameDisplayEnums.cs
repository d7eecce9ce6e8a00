using System;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Defines which parts of a name are displayed
    /// </summary>
    public enum NameDisplayType
    {
        /// <summary>
        /// Unused1 and Unused2 keep their numbers so that the values after them stay the same.
        /// </summary>
        Default = 0,
        OnlyObjectName = 1,
        Unused1 = 2,
        Unused2 = 3,
        Auto = 4,
        MoreObjectInfo = 5,
        Custom = 6,
    }

    /// <summary>
    /// Position of the qualification relative to the name
    /// </summary>
    public enum NameQualificationPosition
    {
        Before = 0,
        After = 1,
    }

    /// <summary>
    /// Rule for shortening names
    /// </summary>
    public enum NameShortenizationRule
    {
        None = 0,
        FromRight = 1,
        Middle = 2,
        FromLeft = 3,
    }

    /// <summary>
    /// Qualifiers of an object
    /// </summary>
    [Flags]
    internal enum ObjectQualifiers
    {
        None = 0,
        /// <summary>
        /// Flag values may be combined, e.g. SignalName | NodeName = 17.
        /// </summary>
        SignalName = 1,
        BusType = 2,
        FrameOrPDUName = 4,
        FrameOrPDUID = 8,
        NodeName = 16,
        DBName = 32,
        NetworkName = 64,
        ChannelNumber = 128,
    }

    /// <summary>
    /// Object types used for name display
    /// </summary>
    public enum ObjectTypeForNameDisplay
    {
        Signal = 0,
        SysVar = 1,
        XCPVar = 2,
        VTSVar = 3,
        EnvVar = 4,
        MostSignal = 5,
        BusstatisticSignal = 6,
        FrameStatisticSignal = 7,
        UserDefinedSignal = 8,
        DiagEcu = 9,
        DiagClass = 10,
        DiagMessage = 11,
        DiagMessageParameter = 12,
        DiagDtc = 13,
        DiagDtcParameter = 14,
        LINSignal = 15,
        FlexRaySignal = 16,
        DBFrame = 17,
        LINFrame = 18,
        FlexRayFrame = 19,
        DBNode = 20,
        StatisticsVar = 21,
        Network = 22,
        Parameter = 23,
        TraceItem = 24,
        Waveform = 25,
        ServiceParameter = 26,
        /// <summary>
        /// Always last: the number of object types, not a type itself.
        /// </summary>
        NrOfObjectTypes = 27,
    }

    /// <summary>
    /// Qualifiers that may be shown with a name
    /// </summary>
    [Flags]
    public enum QualifiersForNameDisplay
    {
        None = 0,
        Network = 1,
        Database = 2,
        Node = 4,
        FrameOrPDU = 8,
        SignalGroup = 16,
        FBlock = 32,
        DiagPrefix = 64,
        DiagEcu = 128,
        DiagClass = 256,
        DiagService = 512,
        /// <summary>
        /// DiagPrimitive (2048) and DiagParameter (1024) are out of declaration order; the values
        /// count, not the order.
        /// </summary>
        DiagPrimitive = 2048,
        DiagParameter = 1024,
        DiagDtc = 4096,
        DiagDtcText = 8192,
        TraceItemName = 16384,
        TraceItemID = 32768,
        DiagVariant = 65536,
    }
}
