using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    // Note: the type names are saved by name in workspaces and in Simulation Setups. Do not change any of these values
    public enum VServiceMethodType
    {
        /// <summary>
        /// Not-applicable comes first and stays the default value 0.
        /// </summary>
        kMethodTypeNotApplicable,
        kMethodTypeMethod,
        kMethodTypeEvent,
        kMethodTypeField
    }

    /// <summary>
    /// Common data of configured SOME/IP service items, identified by package, interface, method,
    /// instance ID and major version.
    /// </summary>
    public interface IConfiguredSomeIPServiceBase : IConfiguredValueObject, IConfiguredComDBObject
    {
        /// <summary>
        /// Package token of the configured object
        /// </summary>
        string PackageName { get; }

        /// <summary>
        /// Interface token of the configured object
        /// </summary>
        string InterfaceName { get; }

        /// <summary>
        /// Method token of the configured object
        /// </summary>
        string MethodName{ get; }

        /// <summary>
        /// InstanceId of the configured object
        /// </summary>
        uint InstanceId { get; }

        /// <summary>
        /// MajorVersion of the configured object
        /// </summary>
        uint MajorVersion { get; }

        /// <summary>
        /// Method type of the configured object
        /// </summary>
        VServiceMethodType MethodType { get; }
    }
}
