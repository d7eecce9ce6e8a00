using System;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Parameter Interface
    /// </summary>
    public interface IConfiguredParameter : IConfiguredValueObject, IConfiguredParameterObject
    {
        /// <summary>
        /// Get the Parameter Object
        /// </summary>
        IParameter ParameterObject
        {
            get;
        }
    }
}
