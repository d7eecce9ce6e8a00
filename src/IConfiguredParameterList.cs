using System;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Parameter List Interface
    /// </summary>
    public interface IConfiguredParameterList : IConfiguredValueObject, IConfiguredParameterObject
    {
        /// <summary>
        /// Get the Parameter List Object
        /// </summary>
        IParameterList ParameterObject
        {
            get;
        }
    }
}
