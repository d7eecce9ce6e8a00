using System;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Parameter Struct Interface
    /// </summary>
    public interface IConfiguredParameterStruct : IConfiguredParameterObject, IConfiguredObject
    {
        /// <summary>
        /// Get the Parameter Struct Object
        /// </summary>
        IParameterStruct ParameterObject
        {
            get;
        }
    }
}
