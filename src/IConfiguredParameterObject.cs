using System.Collections.Generic;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for Parameter configurations
    /// </summary>
    public interface IConfiguredParameterObject
    {
        /// <summary>
        /// Get Name of the Parameter without Namespace
        /// </summary>
        string Name
        {
            get;
        }

        /// <summary>
        /// Get the namespace of the Parameter.
        /// </summary>
        string Namespace
        {
            get;
        }

        /// <summary>
        /// Get the Parameters Fully Qualified Name. The FQN looks like
        /// This::is::a::namespace::Parameter::This[.That]
        /// </summary>
        string FullQualifiedName
        {
            get;
        }

        /// <summary>
        /// Get used Selectors
        /// </summary>
        IEnumerable<ISelector> Selectors
        {
            get;
        }

        /// <summary>
        /// Get whether the Parameter supports Default configuration
        /// </summary>
        bool HasDefaultSelector
        {
            get;
        }

        /// <summary>
        /// Get whether the parameter is multi record
        /// </summary>
        bool IsMultiRecord
        {
            get;
        }
    }
}
