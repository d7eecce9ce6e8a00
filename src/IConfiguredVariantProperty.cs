using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Variant Property Interface
    /// </summary>
    public interface IConfiguredVariantProperty : IConfiguredParameterObject, IConfiguredValueObject
    {
        /// <summary>
        /// Get the Control Variable Object
        /// </summary>
        IControlVariable VarPropObject
        {
            get;
        }
    }
}
