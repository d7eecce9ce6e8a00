using System;

using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Derived from ValueObject for addressing a IControlVariable resp. ConfiguredVariantProperty
    /// </summary>
    internal class VariantPropertyValueObject : ValueObject
    {
        /// <summary>
        /// Refreshed on every configured object change and may be null; every getter has a default
        /// for that case.
        /// </summary>
        private IControlVariable mVarPropObject = null;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ctrlVar"></param>
        public VariantPropertyValueObject(ConfiguredVariantProperty ctrlVar)
            : base(ctrlVar)
        {
            // Initial control variable taken from the configured variant property passed in.
            mVarPropObject = ctrlVar.VarPropObject;
        }

        /// <summary>
        /// Get the value type
        /// </summary>
        public override Type ValueType => mVarPropObject == null
                ? typeof(long)
                : mVarPropObject.ValueType switch
                {
                    CtrlVarValueType.Integer => typeof(long),
                    CtrlVarValueType.DecimalFloatingPoint => typeof(double),
                    CtrlVarValueType.String => typeof(string),
                    CtrlVarValueType.Binary => typeof(byte[]),
                    _ => typeof(long),
                };

        /// <summary>
        /// Get the value unit
        /// </summary>
        public override string Unit => string.Empty;

        /// <summary>
        /// Get the comment
        /// </summary>
        public override string Comment
        {
            // Unit is always empty, so the comment is always empty as well.
            get => Unit;
        }

        /// <summary>
        /// Get the Range Minimum
        /// </summary>
        public override double RangeMin => (mVarPropObject == null || mVarPropObject.Min == null)
            ? double.MinValue
            : mVarPropObject.Min.DoubleValue;

        /// <summary>
        /// Get Range Maximum
        /// </summary>
        public override double RangeMax => (mVarPropObject == null || mVarPropObject.Max == null)
            ? double.MaxValue
            : mVarPropObject.Max.DoubleValue;

        /// <summary>
        /// Get Value Table
        /// </summary>
        public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ValueTable
        {
            // Null when no control variable is resolved.
            get => mVarPropObject == null
                ? null
                : ParameterValueObjectBase.ConfiguredValueTableFromParameterVT(mVarPropObject.ValueTable);
        }

        /// <summary>
        /// Get the type of the object
        /// </summary>
        public override ValueObjectType ObjectType => ValueObjectType.ControlVariable;

        /// <summary>
        /// Get Access to the Underlying IControlVariable
        /// </summary>
        /// <returns></returns>
        public override object GetUnderlyingObject()
        {
            // May be null after the configured object changed to one without a control variable.
            return mVarPropObject;
        }

        /// <summary>
        /// Get Read Only Flag
        /// </summary>
        public override bool ReadOnly => true;

        protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
        {
            // A change to a configured object that is not a ConfiguredVariantProperty leaves the
            // variable null.
            mVarPropObject = (mConfiguredObject as ConfiguredVariantProperty)?.VarPropObject;
        }
    }
}
