/*
 * Declares a factory that builds configured objects, configured events or lists of value objects
 * from a SymbolSelectionItem or from a persistent string. Overloads that take a SysVarHandling
 * accept flags that can combine DontAllowArrays and DontAllowValueSequences; the other overloads
 * take no such argument.
 */
using System.Collections.Generic;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Factory for configured objects created from symbol selection data or persistent strings.
    /// </summary>
    public interface IConfiguredValueObjectFactory
    {
        /// <summary>
        /// Returns a list, so one selection item can yield several value objects.
        /// </summary>
        IList<IConfiguredValueObject> CreateValueObjects(SymbolSelectionItem symbolData);

        IList<IConfiguredValueObject> CreateValueObjects(SymbolSelectionItem symbolData, SysVarHandling svHandling);

        IConfiguredEvent CreateConfiguredEvent(SymbolSelectionItem symbolData);

        IConfiguredObject CreateConfiguredObject(SymbolSelectionItem symbolData);

        IConfiguredObject CreateConfiguredObject(SymbolSelectionItem symbolData, SysVarHandling svHandling);

        IConfiguredEvent CreateConfiguredEvent(SymbolSelectionItem symbolData, SysVarHandling svHandling);

        IConfiguredEvent CreateObjectFromPersistentString(string persistentString);

        string GetObjectNameFromPersistentString(string persistentString);
    }
}
