using System;

using Vector.CANalyzer.ConfiguredObjects.ValueObjects;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface of all configured objects that may be used to retrieve a value, either by reading a value or by setting one.
    /// </summary>
    public interface IConfiguredValueObject : IConfiguredObject
    {
        /// <summary>
        /// The obsolete valueObjectChanged event
        /// </summary>
        [Obsolete("Use ConfiguredEventChanged instead")]
        event EventHandler<ValueObjectChangedEventArgs> ValueObjectChanged;

        /// <summary>
        /// Checks whether the other configured object is equal to this one.
        /// </summary>
        /// <param name="other">The other configured object to be checked for equality</param>
        /// <returns><b>true</b> if the other object is equal; <b>false</b> if not</returns>
        bool Equals(IConfiguredValueObject other);

        /// <summary>
        /// Creates an instance of a value object, a device allowing access to the retrievable value of the configured object.
        /// </summary>
        /// <returns>The Value Object</returns>
        IValueObject CreateValueObject();

        /// <summary>
        /// Retrieves an object containing all symbol configuration attributes needed to display the name given by GetNameForDisplay.
        /// </summary>
        /// <returns>An object containing pane-defined symbol configuration attributes</returns>
        object GetPanelSymbolConfigurationObject();
    }
}
