using System;

using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Derived from ValueObject for addressing a IParameter resp. ConfiguredParameter
    /// </summary>
    internal class ParameterValueObject : ValueObject
    {
        /// <summary>
        /// Replaced whenever the configured object reports a change, so every getter below must
        /// cope with it being null.
        /// </summary>
        private IParameter mParamObject = null;
        /// <summary>
        /// Fixed at construction; a later change of the configured object does not recompute it, so
        /// ReadOnly keeps its first answer.
        /// </summary>
        private readonly bool mIsSymbolic = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter"></param>
        public ParameterValueObject(ConfiguredParameterScalar parameter)
            : base(parameter)
        {
            mParamObject = parameter.ParameterObject;

            // Any symbol type other than Scalar counts as symbolic, and only a symbolic parameter
            // is writable (see ReadOnly).
            mIsSymbolic = parameter.GetSymbolicData().ParamSymbolType != SymbolVariableItemType.Scalar;
        }

        /// <summary>
        /// Get the type of the parameter value
        /// </summary>
        public override Type ValueType
        {
            // With no parameter resolved, the value type falls back to int so callers always get a
            // usable type.
            get => mParamObject == null
                ? typeof(int)
                : ParameterValueObjectBase.ValueTypeForParameterValueType(mParamObject.ValueType);
        }

        /// <summary>
        /// Get the parameter unit
        /// </summary>
        public override string Unit
        {
            // The parameter's info string doubles as unit and comment; with no parameter the
            // result is an empty string, never null.
            get => mParamObject == null
                ? string.Empty
                : mParamObject.InfoString;
        }

        /// <summary>
        /// Get the parameter comment
        /// </summary>
        public override string Comment
        {
            // Comment and Unit always return the same text for parameters.
            get => Unit;
        }

        /// <summary>
        /// Get the value table for the parameter
        /// </summary>
        public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ValueTable
        {
            // Null with no parameter resolved; callers must treat a missing value table and an
            // unresolved parameter alike.
            get => mParamObject == null
                ? null
                : ParameterValueObjectBase.ConfiguredValueTableFromParameterVT(mParamObject.ValueTable);
        }

        /// <summary>
        /// Get the object type
        /// </summary>
        public override ValueObjectType ObjectType => ValueObjectType.Parameter;

        /// <summary>
        /// Get access to the underlying IParameter
        /// </summary>
        /// <returns></returns>
        public override object GetUnderlyingObject()
        {
            // May return null once a change left the configured object without a parameter.
            return mParamObject;
        }

        /// <summary>
        /// Get whether the value object is read only 
        /// </summary>
        public override bool ReadOnly => !mIsSymbolic;

        /// <summary>
        /// Re-reads the parameter after a configured object change; if the object no longer
        /// implements IConfiguredParameter the reference becomes null rather than keeping the old
        /// one.
        /// </summary>
        protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
        {
            // The cast target is the interface, not the concrete ConfiguredParameterScalar used in
            // the constructor.
            mParamObject = (mConfiguredObject as IConfiguredParameter)?.ParameterObject;
        }
    }
}
