namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// The kind of a selected symbol. Names that stand for the same kind share one value, so
    /// that what an object's GetSymbolicData writes leads the factory back to its class; all
    /// values fit in 16 bits.
    /// </summary>
    public enum SymbolItemType
    {
        Signal = 1,
        EnvVar = 2,
        Message = 3,
        LIN_Frame = Message,
        PDU = 4,
        J1939_PDU = PDU,
        Node = 5,
        Network = 6,
        SomeIPServiceParameter = 7,
        ServiceSignal = SomeIPServiceParameter,
        SysVar = 9,
        SysVarNamespace = 12,
        ECU = 20,
        DiagnosticEcu = ECU,
        EcuQualifier = 21,
        DiagnosticClass = EcuQualifier,
        CodingVariantgroup = 22,
        DiagnosticTroubleCode = CodingVariantgroup,
        CodingVariant = 23,
        DiagnosticPrimitive = CodingVariant,
        DiagRequest = 24,
        DiagnosticService = DiagRequest,
        DiagRequestParamData = 25,
        DiagnosticTroubleCodeParameter = DiagRequestParamData,
        DiagResponseParamData = 26,
        DiagnosticParameter = DiagResponseParamData,
        Parameter = 30,
        SymParameter = Parameter,
        VariantProperty = 31,
        TraceItem = 32,
        ValueTableValue = 33,
        ValueTableEntry = ValueTableValue,
        Waveform = 34,
    }

    /// <summary>
    /// The bus of a symbol or channel; persisted as int and shown to the user by its name.
    /// </summary>
    public enum BusType
    {
        None = 0,
        CAN = 1,
        LIN = 2,
        FlexRay = 3,
        MOST = 4,
        Eth = 5,
        BUS_DIAG = 6,
        Invalid = 7,
        Unknown = 8,
    }

    /// <summary>
    /// The data type of a symbol. Each family belongs to one kind of object; the codes of the
    /// e_ and Sym families are the numeric IDs the objects write.
    /// </summary>
    public enum SymbolVariableType
    {
        e_UNKNOWN = 0,
        e_REAL = 1,
        e_INTEGER = 2,
        e_STRING = 3,
        e_REAL_ARR = 4,
        e_INTEGER_ARR = 5,
        e_ANYTYPE = 6,
        e_DATA = 7,
        e_STRUCT = 98,
        e_GENERIC_ARR = 99,

        SymInvalid = 0,
        SymDWord = 1,
        SymFloat = 2,
        SymSWord = 3,
        SymWord = 4,
        SymInt64 = 6,

        VT_double = 101,
        VT_int64 = 102,
        VT_string = 103,
        VT_implicitArray = 104,
        VT_implicit = 105,

        ValueTypeFloat = 111,
        ValueTypeInt = 112,
        ValueTypeDouble = 113,
        ValueTypeString = 114,

        Double = 121,
        Int32 = 122,
        Int64 = 123,
        String = 124,
        Array = 125,
        Unknown = 126,
    }

    /// <summary>
    /// The item kind of a parameter symbol.
    /// </summary>
    public enum SymbolVariableItemType
    {
        Scalar = 0,
        SymParamItemInvalid = 1,
        SymParamItemSysVarList,
        SymParamItemEnvVarList,
        SymParamItemEnvVarDataList,
        SymParamItemEnvVarUserDefinedList,
        SymParamItemSysVarStructListMember,
        SymParamItemEnvVarStructListMember,
        SymParamItemBusStatusStructListMember,
        SymParamItemStructListMember,
        SymParamItemSysVarStruct,
        SymParamItemSource,
        SymParamItemCalPrmStructListMember,
        SymParamItemBypassObject,
        SymParamItemParameterLayout,
    }

    /// <summary>
    /// The kind of a parameter symbol. The factory tells the parameter classes apart by the
    /// first names; the names the parameter objects write share their values, so that they lead
    /// the factory back to the same class.
    /// </summary>
    public enum ParamType
    {
        Application = 0,
        SymParamScalarSysVar = Application,
        Vehicle = 1,
        SymParamMultiScalarSysVar = Vehicle,
        StatusScalarList = 2,
        SymParamListSysVar = StatusScalarList,
        ControlScalarList = 3,
        SymParamMultiListSysVar = ControlScalarList,
        StatusStruct = 4,
        SymParamStructSysVar = StatusStruct,
        ControlStruct = 5,
        StatusStructList = 6,
        ControlStructList = 7,
        WaveformList = 8,
        SymParamListStructMemberSysVar = WaveformList,
        NotificationList = 9,
        SymParamMultiListStructMemberSysVar = NotificationList,
        Number = 10,
    }
}
