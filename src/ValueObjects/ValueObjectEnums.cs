namespace Vector.CANalyzer.ConfiguredObjects.ValueObjects
{
    /// <summary>
    /// Kind of a range minimum or maximum
    /// </summary>
    public enum MinMaxType
    {
        /// <summary>
        /// Defined comes from the description, Calculated is derived, Arbitrary has no source.
        /// </summary>
        Defined = 0,
        Calculated = 1,
        Arbitrary = 2,
    }

    /// <summary>
    /// Type of a value object
    /// </summary>
    public enum ValueObjectType
    {
        /// <summary>
        /// The values are fixed numbers; Unknown is 10, not 0, so a default value means DBSignal.
        /// </summary>
        DBSignal = 0,
        SystemVariable = 1,
        EnvironmentVariable = 2,
        Parameter = 3,
        DiagnosticParameter = 4,
        ControlVariable = 5,
        SystemVariableMember = 6,
        ValueTableEntry = 7,
        Waveform = 8,
        ServiceParameter = 9,
        Unknown = 10,
    }
}
