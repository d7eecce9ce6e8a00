using System;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Parameter Struct List Interface
    /// </summary>
    public interface IConfiguredParameterStructList : IConfiguredParameterObject, IConfiguredObject
    {
        /// <summary>
        /// Get the Parameter Struct List Object
        /// </summary>
        IParameterStructList ParameterObject
        {
            get;
        }
    }
}
