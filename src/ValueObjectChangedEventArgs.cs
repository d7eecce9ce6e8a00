/*
 * Adds nothing to ConfiguredObjectChangedEventArgs; the constructor only forwards the change
 * result.
 */
namespace Vector.CANalyzer.ConfiguredObjects
{
    public class ValueObjectChangedEventArgs : ConfiguredObjectChangedEventArgs
    {
        public ValueObjectChangedEventArgs(DBChangeResult result) : base(result)
        { 
        }
    }
}
