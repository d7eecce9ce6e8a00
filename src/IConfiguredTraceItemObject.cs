namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for image trace item object configured in simulation setup. 
    /// </summary>
    public interface IConfiguredTraceItemObject : IConfiguredObject
    {
        /// <summary>
        /// Unique internal ID (GUID)
        /// </summary>
        string UniqueID
        {
            get;
        }
        /// <summary>
        /// The short ID for the trace item as shown in the source column of the trace window. An alternative ID can be set via the preference setting NameDisplaySettings.AlternativeTraceItemID
        /// </summary>
        string ReadableID
        {
            get;
        }
        /// <summary>
        /// The name with which the trace item is referenced, displayed e.g. in the simulation setup
        /// </summary>
        string DisplayName
        {
            get;
        }
    }
}
