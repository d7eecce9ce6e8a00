using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Configured Waveform Interface
    /// </summary>
    public interface IConfiguredWaveform : IConfiguredValueObject
    {
        /// <summary>
        /// Get the Waveform Object
        /// </summary>
        IWaveform WaveformObject
        {
            get;
        }
    }
}
