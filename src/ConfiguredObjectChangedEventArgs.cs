/*
 * Event arguments carrying one DBChangeResult, fixed at construction and read through
 * ChangeResult; ValueObjectChangedEventArgs derives from it.
 */
using System;

namespace Vector.CANalyzer.ConfiguredObjects
{
    public class ConfiguredObjectChangedEventArgs : EventArgs
    {
        private readonly DBChangeResult mResult;

        public ConfiguredObjectChangedEventArgs(DBChangeResult result)
        {
            this.mResult = result;
        }

        public DBChangeResult ChangeResult
        {
            get { return mResult; }
        }
    }
}
