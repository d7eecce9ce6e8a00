/*
 * Extends ISystemVariablesManager with a set of system variable definition files that can be
 * added, removed singly or removed all at once. It also provides unique-name lookup by path or by
 * namespace and name.
 */
using System;

using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Manages system variable definition files
    /// </summary>
    public interface IStandaloneSVManager : ISystemVariablesManager
    {
        void AddSVDefinitionFile(string file);

        void RemoveSVDefinitionFile(string file);

        void RemoveAllSVDefinitionFiles();

        void FireSVDefinitionsChanged();

        event EventHandler<EventArgs> SVDefinitionsChangedPrior;

        string GetUniqueName(string path);

        string GetUniqueName(string nameSpace, string name);

        string GetUniqueNSName(string nameSpace);

        INamespace GetNamespace(string path);

        string TestSystemVariableNamespace
        {
            get;
            set;
        }

        /// <summary>
        /// The out flag reports whether the returned variable is a test system variable.
        /// </summary>
        ISystemVariable GetSystemVariable(string nameSpace, string name, out bool isTestSysVar);
    }
}
