namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for System Variable Namespaces as configured in Simulation Setup.
    /// </summary>
    public interface IConfiguredSysVarNamespace : IConfiguredObject
    {
        /// <summary>
        /// The Path of the Namespace
        /// </summary>
        string Path
        {
            get;
        }
    }
}
