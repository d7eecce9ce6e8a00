/*
 * Bundles what a configured object needs to resolve its data: database library access, simulation
 * setup network names, and managers for system variables, diagnostics, parameters and trace items.
 * Each manager is paired with an event proxy, where clients register for change notifications. A
 * configured object receives this context through the write-only IConfiguredObject.Context
 * property.
 */
using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Database context used by configured objects to resolve their data.
    /// </summary>
    public interface IDataBaseContext
    {
        DBLibAccess DBLibAccess
        {
            get;
        }

        /// <summary>
        /// Clients registered here implement DatabaseChangedPrior.
        /// </summary>
        IEventProxy<IDatabaseChangePriorClient> DBPriorChange
        {
            get;
        }

        SimSetupNetworkNames SimSetupNetworkNames
        {
            get;
        }

        IStandaloneSVManager SVManager
        {
            get;
        }

        IEventProxy<ISVDefinitionChangeClient> SVPriorChange
        {
            get;
        }

        IStandaloneDiagnosticManager DiagnosticManager
        {
            get;
        }

        IEventProxy<IDiagDescriptionsChangeClient> DiagnosticsDescriptionChange
        {
            get;
        }

        IStandaloneParameterManager ParameterManager
        {
            get;
        }

        IEventProxy<IParameterScopeChangeClient> ParameterScopeChange
        {
            get;
        }

        IStandaloneTraceItemsManager TraceItemsManager
        {
            get;
        }

        IEventProxy<ITraceItemChangeClient> TraceItemsChange
        {
            get;
        }
    }
}
