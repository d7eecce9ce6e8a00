using System;

using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured instances of environment variables which have a value.
    /// </summary>
    public interface IConfiguredEnvVar : IConfiguredValueObject, IConfiguredComDBObject
    {
        /// <summary>
        /// Name of the Environment Variable
        /// </summary>
        string EnvVarName
        {
            get;
        }

        /// <summary>
        /// Retrieves the Environment Variable Object
        /// </summary>
        IEnvVar EnvVar
        {
            get;
        }
    }
}
