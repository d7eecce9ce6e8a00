namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Registers clients for change notifications.
    /// </summary>
    public interface IEventProxy<in T> where T : IEventProxyClient
    {
        /// <summary>
        /// The type parameter is contravariant, so a proxy for a base client type also accepts
        /// derived clients.
        /// </summary>
        void AddClient(T client);

        /// <summary>
        /// Clients should be removed when they are disposed.
        /// </summary>
        void RemoveClient(T client);
    }

    /// <summary>
    /// Client notified before a database change.
    /// </summary>
    public interface IDatabaseChangePriorClient : IEventProxyClient
    {
        void DatabaseChangedPrior();
    }

    /// <summary>
    /// Client notified on changes of the diagnostic descriptions.
    /// </summary>
    public interface IDiagDescriptionsChangeClient : IEventProxyClient
    {
        void DiagnosticsDescriptionsChanged();
    }

    /// <summary>
    /// Client notified on changes of the name display settings.
    /// </summary>
    internal interface INameDisplaySettingsClient : IEventProxyClient
    {
        void NameDisplaySettingsChanged();
    }

    /// <summary>
    /// Client notified on changes of the parameter scope.
    /// </summary>
    public interface IParameterScopeChangeClient : IEventProxyClient
    {
        void ParameterScopeChanged();
    }

    /// <summary>
    /// Client notified on changes of the system variable definitions.
    /// </summary>
    public interface ISVDefinitionChangeClient : IEventProxyClient
    {
        void SVDefinitionsChanged();
    }

    /// <summary>
    /// Client notified on changes of trace items.
    /// </summary>
    public interface ITraceItemChangeClient : IEventProxyClient
    {
        void TraceItemChanged();
    }
}
