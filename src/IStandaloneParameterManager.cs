/*
 * Exposes the current parameter scope and declares FireParameterScopeChanged, which takes the
 * scope, next to the ParameterScopeChanged event.
 */
using System;

using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Manages the parameter scope
    /// </summary>
    public interface IStandaloneParameterManager
    {
        void FireParameterScopeChanged(IParameterScope scope);

        IParameterScope ParameterScope
        {
            get;
        }

        event EventHandler<EventArgs> ParameterScopeChanged;

        /// <summary>
        /// Builds a unique name for a configured parameter object.
        /// </summary>
        string GetUniqueName(IConfiguredParameterObject param);
    }
}
