using System;

using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Derived from ValueObject for addressing a IWaveform resp. ConfiguredWaveform
    /// </summary>
    internal class WaveformValueObject : ValueObject
    {
        /// <summary>
        /// May be null; refreshed on each configured object change.
        /// </summary>
        private IWaveform mWaveform = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="waveformObject"></param>
        public WaveformValueObject(ConfiguredWaveform waveformObject)
            : base(waveformObject)
        {
            // Initial waveform taken from the configured waveform passed in.
            mWaveform = waveformObject.WaveformObject;
        }

        /// <summary>
        /// Get the value type
        /// </summary>
        public override Type ValueType => mWaveform == null
                ? typeof(int)
                : mWaveform.CurveType switch
                {
                    WaveformCurveType.Linear => typeof(int),
                    WaveformCurveType.Discrete => typeof(int),
                    WaveformCurveType.SquareRoot => typeof(double),
                    WaveformCurveType.Sinus => typeof(double),
                    _ => typeof(int),
                };

        /// <summary>
        /// Get the value unit
        /// </summary>
        public override string Unit => string.Empty;

        /// <summary>
        /// Get the ValueTable
        /// </summary>
        public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ValueTable => null;

        /// <summary>
        /// Get the object type
        /// </summary>
        public override ValueObjectType ObjectType => ValueObjectType.Waveform;

        /// <summary>
        /// Get access to the underlying IWaveform
        /// </summary>
        /// <returns></returns>
        public override object GetUnderlyingObject()
        {
            // Null once a change left no waveform.
            return mWaveform;
        }

        /// <summary>
        /// Get the comment
        /// </summary>
        public override string Comment
        {
            // Unlike parameters, a waveform's info string is its comment, while Unit stays empty.
            get => mWaveform == null
                ? string.Empty
                : mWaveform.InfoString;
        }

        /// <summary>
        /// Tells whether the value object is read only
        /// </summary>
        public override bool ReadOnly => true;

        protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
        {
            // Cleared to null if the configured object is no longer a ConfiguredWaveform.
            mWaveform = (mConfiguredObject as ConfiguredWaveform)?.WaveformObject;
        }
    }
}
