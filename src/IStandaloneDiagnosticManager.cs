/*
 * Opens and closes diagnostic descriptions keyed by an ECU qualifier, renames qualifiers and
 * returns a SymbolAccess for an ECU. It also declares FireDiagnosticDescriptionsChanged next to
 * the DiagnosticDescriptionsChanged event.
 */
using System;

using Vector.Diagnostics;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Manages diagnostic descriptions
    /// </summary>
    public interface IStandaloneDiagnosticManager
    {
        int OpenDatabase(string ecuQualifier, string path, string ecuIdentifier, string variantQualifier, string languageCode);

        /// <summary>
        /// Takes an array of description paths instead of a single path.
        /// </summary>
        int OpenDatabase(string ecuQualifier, string[] paths, string ecuIdentifier, string variantQualifier, string languageCode);

        int CloseDatabase(string ecuQualifier);

        int CloseDatabases();

        event EventHandler DiagnosticDescriptionsChanged;

        void FireDiagnosticDescriptionsChanged();

        void ChangeQualifier(string oldQualifier, string newQualifier);

        SymbolAccess GetEcu(string ecuQualifier);
    }
}
