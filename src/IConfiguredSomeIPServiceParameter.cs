using System;
using System.Linq;

using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured instances of SomeIP service parameter from Simulation Setups.
    /// </summary>
    public interface IConfiguredSomeIPServiceParameter : IConfiguredSomeIPServiceBase
    {
        /// <summary>
        /// Name of the service parameter
        /// </summary>
        string ParameterName { get; }

        /// <summary>
        /// Type declaration of the service parameter
        /// </summary>
        IDataTypeDeclaration ParameterTypeDeclaration { get; }
    }
}
