using Vector.CANalyzer.ConfiguredObjects.ValueObjects;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for configured value table entries.
    /// </summary>
    public interface IConfiguredValueTableEntry : IConfiguredValueObject
    {
        /// <summary>
        /// The value table entry
        /// </summary>
        IValueTableEntry ValueTableEntry
        {
            get;
        }

        /// <summary>
        /// The configured object the value table belongs to
        /// </summary>
        IConfiguredValueObject ValueObject
        {
            get;
        }
    }
}
