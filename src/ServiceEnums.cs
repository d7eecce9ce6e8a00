namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Direction flags of a communication object
    /// </summary>
    internal enum VDirFlags
    {
        /// <summary>
        /// Flag values are powers of two and may be combined, e.g. kRX | kTX = 3.
        /// </summary>
        kNO_DIR = 0,
        kRX = 1,
        kTX = 2,
        kTXRQ = 4,
        kData = 8,
        kRemote = 16,
    }

    /// <summary>
    /// Result codes of parsing and resolving a qualifier
    /// </summary>
    internal enum VQualifierError
    {
        /// <summary>
        /// Parse errors lie in 16..31 and resolve errors in 32..47, so the category can be read
        /// from the range, e.g. 36 is a resolve error.
        /// </summary>
        kQualifierOk = 0,
        /// <summary>
        /// The base value of the parse error range; the detailed parse errors follow it.
        /// </summary>
        kParseError = 16,
        kParseError_QualifierEmpty = 17,
        kParseError_PartEmpty = 18,
        kParseError_InvalidIndex = 19,
        kParseError_CloseBracketMissing = 20,
        /// <summary>
        /// The base value of the resolve error range; the detailed resolve errors follow it.
        /// </summary>
        kResolveError = 32,
        kResolveError_Package = 33,
        kResolveError_Ambiguous = 34,
        kResolveError_ToManyParts = 35,
        kResolveError_DbObjectNotFound = 36,
        kResolveError_InvalidDbObject = 37,
        kResolveError_ParameterExpected = 38,
        kResolveError_UnknownMember = 39,
        kResolveError_MemberNotCommonType = 40,
        kResolveError_Max3ArrayDimSupported = 41,
        kResolveError_ArrayIndexExpected = 42,
        kResolveError_ArrayIndexOutOfBound = 43,
        kResolveError_ArrayIndexNotAllowed = 44,
    }

    /// <summary>
    /// Types of qualifier parts
    /// </summary>
    internal enum VQualifierType
    {
        /// <summary>
        /// Zero means the part type could not be determined.
        /// </summary>
        kDbUnknown = 0,
        kNetwork = 1,
        kChannel = 2,
        kDbDatabaseName = 3,
        kDbPackage = 4,
        kDbService = 5,
        kDbServiceVersion = 6,
        kDbServiceInstance = 7,
        kDbField = 8,
        kDbEvent = 9,
    }

    /// <summary>
    /// Types of service fields
    /// </summary>
    internal enum VServiceFieldType
    {
        /// <summary>
        /// Zero marks a field type that does not apply, e.g. for a method.
        /// </summary>
        kFieldTypeNotApplicable = 0,
        kFieldTypeNotifier = 1,
        kFieldTypeGetter = 2,
        kFieldTypeSetter = 3,
    }

    /// <summary>
    /// Direction of a service method parameter
    /// </summary>
    internal enum VServiceMethodDirection
    {
        /// <summary>
        /// Here, unlike the other service enums, not-applicable is 2 rather than 0, so a default
        /// value means input.
        /// </summary>
        kDirectionInput = 0,
        kDirectionOutput = 1,
        kDirectionNotApplicable = 2,
    }

    /// <summary>
    /// Technology of a service
    /// </summary>
    internal enum VServiceTechnology
    {
        /// <summary>
        /// Zero means no service technology applies.
        /// </summary>
        kTechnologyNotApplicable = 0,
        kTechnologySOMEIP = 1,
        kTechnologyGmFsa = 2,
    }
}
