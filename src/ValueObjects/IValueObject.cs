using System;

namespace Vector.CANalyzer.ConfiguredObjects.ValueObjects
{
    /// <summary>
    /// A Value Object can be used to read or write a numeric or symbolic value of a configured object.
    /// </summary>
    public interface IValueObject : IDisposable
    {
        /// <summary>
        /// The type (System.Type) of the object's value. This can be Int32, UInt32, Int64, Double, String, or byte[] (array of bytes)
        /// </summary>
        Type ValueType
        {
            // Value objects fall back to int or long when nothing is resolved, never to null.
            get;
        }

        /// <summary>
        /// The object value's unit, e.g. "°C" or "U/min". If there is no unit, an empty string is retrieved.
        /// </summary>
        string Unit
        {
            // Never null: an empty string when there is no unit.
            get;
        }

        /// <summary>
        /// Get the initial value of the object.
        /// </summary>
        /// <param name="initialValue">The returned initial value</param>
        /// <returns>True if a value could be determined, false if not</returns>
        bool GetInitialValue(out object initialValue);

        /// <summary>
        /// Get the initial value of the object.
        /// </summary>
        /// <param name="initialValue">The returned initial value</param>
        /// <returns>True if a value could be determined, false if not</returns>
        bool GetInitialValue(out double initialValue);

        /// <summary>
        /// The cody value table. If no value table is defined, null may be retrieved. The user may evaluate the type of enumeration of the value table afterwards.
        /// </summary>
        IValueTable ValueTable
        {
            // Null when there is no value table; callers must check before use.
            get;
        }

        /// <summary>
        /// The minimum value range value as it is defined in the database or parameter file. In CANoe 3.2.1 or newer this value is identical to DataTypeMin, before it does not seem to have much sense, because in several databases just some arbitrary values (0 or 4000) are defined.
        /// </summary>
        double RangeMin
        {
            // Value objects without a defined minimum report double.MinValue.
            get;
        }

        /// <summary>
        /// The maximum value range value as it is defined in the database or parameter file. In CANoe 3.2.1 or newer this value is identical to DataTypeMax, before it does not seem to have much sense, because in several databases just some arbitrary values (0 or 4000) are defined.
        /// </summary>
        double RangeMax
        {
            // Value objects without a defined maximum report double.MaxValue.
            get;
        }

        /// <summary>
        /// The range min type of physical view, can be one of the following: Defined, Calculated, Arbitrary
        /// </summary>
        MinMaxType RangeMinType
        {
            get;
        }

        /// <summary>
        /// The range max type of physical view, can be one of the following: Defined, Calculated, Arbitrary
        /// </summary>
        MinMaxType RangeMaxType
        {
            get;
        }

        /// <summary>
        /// The minimum value given by the object's data type. A typical example is the minimum value of a 10-bit signed integer: -512.
        /// </summary>
        double DataTypeMin
        {
            // E.g. a 10-bit signed integer gives -2^9 = -512.
            get;
        }

        /// <summary>
        /// The maximum value given by the object's data type. A typical example is the maximum value of a 10-bit signed integer: 511.
        /// </summary>
        double DataTypeMax
        {
            // E.g. a 10-bit signed integer gives 2^9 - 1 = 511.
            get;
        }

        /// <summary>
        /// The minimum value of the object at the physical interface. Retrieves an empty string if no physical minimum value is defined.
        /// </summary>
        string DisplayedMin
        {
            // An empty string, not null, when no physical minimum is defined.
            get;
        }

        /// <summary>
        /// The maximum value of the object at the physical interface. Retrieves an empty string if no physical maximum value is defined.
        /// </summary>
        string DisplayedMax
        {
            get;
        }

        /// <summary>
        /// Retrieves the object's type.
        /// </summary>
        ValueObjectType ObjectType
        {
            get;
        }

        /// <summary>
        /// Retrieves the underlying object: an IMappedSignal, etc.
        /// </summary>
        /// <returns>The underlying object</returns>
        object GetUnderlyingObject();

        /// <summary>
        /// Get the symbol selection data
        /// </summary>
        /// <returns></returns>
        SymbolSelectionItem GetSymbolicData();

        /// <summary>
        /// Get the comment associated with the value object. The comment may contain the unit.
        /// </summary>
        string Comment
        {
            // For parameters this is the info string, the same text as Unit.
            get;
        }

        /// <summary>
        /// Get the cycle time for the value object
        /// </summary>
        /// <param name="cycleTime"></param>
        /// <returns></returns>
        bool GetCycleTime(out double cycleTime);

        /// <summary>
        /// Heuristical factor to be used when showing physical values in SignalGraphic only. Should always be one for physical values that are directly calculated off the raw signals.
        /// The factor is calculated based on the cycle time, in case there are no value tables, no attributes and no Specfification file available
        /// </summary>
        double HeuristicalFactor
        {
            // The physical value shown is raw * factor + offset, e.g. raw 10 with factor 2 and
            // offset 0 gives 20.
            get;
        }

        /// <summary>
        /// Heuristical offset to be used when showing physical values in SignalGraphic only. Should always be zero for physical values that are directly calculated off the raw signals.
        /// </summary>
        double HeuristicalOffset
        {
            get;
        }

        /// <summary>
        /// Determines if the value object is read only.
        /// </summary>
        bool ReadOnly
        {
            // Writes should only be attempted when this is false.
            get;
        }
    }

    /// <summary>
    /// Interface for a single value table entry.
    /// </summary>
    public interface IValueTableEntry
    {
        /// <summary>
        /// The minimum value of the range defined for the value description.
        /// </summary>
        long MinValue
        {
            // Min and max mark an inclusive range described by one text, so a single value has
            // MinValue == MaxValue.
            get;
        }

        /// <summary>
        /// The maximum value of the range defined for the value description.
        /// </summary>
        long MaxValue
        {
            get;
        }

        /// <summary>
        /// The value description associated with the specified physical value range.
        /// </summary>
        string Description
        {
            get;
        }
    }

    /// <summary>
    /// Interface for an object that represents a value table, sometimes called enumeration, of a mapped signal, a system variable, etc.
    /// </summary>
    /// <remarks>
    /// The object is typically retrieved by calling IValueObject.ValueTable
    /// </remarks>
    public interface IValueTable
    {
        /// <summary>
        /// Retrieves a generic list of IValueTableEntry objects containing the complete enumeration/value table
        /// </summary>
        /// <returns>The list of value table entries</returns>
        System.Collections.Generic.IEnumerable<IValueTableEntry> GetEntries();

        /// <summary>
        /// Retrieves the value description for a specified value.
        /// </summary>
        /// <param name="value">The corresponding value</param>
        /// <returns>The value's description</returns>
        string GetDescription(long value);

        /// <summary>
        /// Retrieves the minimum value of a specified description.
        /// </summary>
        /// <param name="description">The corresponding description</param>
        /// <param name="minValue">return the value</param>
        /// <returns>true if a matching value has been found</returns>
        bool GetMinValue(string description, out long minValue);

        /// <summary>
        /// Retrieves the maximum value of a specified description.
        /// </summary>
        /// <param name="description">The corresponding description</param>
        /// <param name="maxValue">The returned value</param>
        /// <returns>true if a matching value has been found</returns>
        bool GetMaxValue(string description, out long maxValue);
    }
}
