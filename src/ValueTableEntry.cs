/*
 * Holds one entry of a value table, a range from MinValue to MaxValue with its description, fixed
 * at construction and exposed read-only through IValueTableEntry.
 */
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Class represents a single value range description as part of a value table.
    /// </summary>
    internal class ValueTableEntry : IValueTableEntry
    {
        private readonly long mMinValue;
        private readonly long mMaxValue;
        private readonly string mDescription;

        #region IValueTableEntry Members

        public long MinValue { get { return this.mMinValue; } }

        public long MaxValue { get { return this.mMaxValue; } }

        public string Description { get { return this.mDescription; } }

        #endregion

        /// <summary>
        /// The values are stored as given; the constructor does not check that min is at most max.
        /// </summary>
        public ValueTableEntry(long min, long max, string description)
        {
            this.mMinValue = min;
            this.mMaxValue = max;
            this.mDescription = description;
        }
    }
}
