/*
 * Looks up trace items by unique ID and declares FireTraceItemsChanged next to the
 * TraceItemsChanged event. Each ITraceItem exposes a unique ID, a display name and a readable ID,
 * plus a fully qualified name.
 */
using System;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Manages trace items
    /// </summary>
    public interface IStandaloneTraceItemsManager
    {
        ITraceItem FindTraceItemByUniqueID(string uniqueID);

        event EventHandler TraceItemsChanged;

        void FireTraceItemsChanged();
    }

    /// <summary>
    /// A single trace item
    /// </summary>
    public interface ITraceItem
    {
        string UniqueID
        {
            get;
        }

        string DisplayName
        {
            get;
        }

        string ReadableID
        {
            get;
        }

        string FullQualifiedName
        {
            get;
        }

        bool Equals(ITraceItem traceItem);
    }
}
