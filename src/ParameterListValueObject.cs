using System;

using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Derived from ValueObject for addressing a IParameterList resp. ConfiguredParameterList
    /// </summary>
    internal class ParameterListValueObject : ValueObject
    {
        /// <summary>
        /// Replaced on each configured object change and may become null; all getters fall back to
        /// defaults in that case.
        /// </summary>
        private IParameterList mParamObject = null;
        /// <summary>
        /// Set once in the constructor and not updated on change, so writability follows the symbol
        /// type seen at creation.
        /// </summary>
        private readonly bool mIsSymbolic = false;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parameter"></param>
        public ParameterListValueObject(ConfiguredParameterList parameter)
            : base(parameter)
        {
            // The list object is read from the concrete ConfiguredParameterList, while later
            // updates go through IConfiguredParameterList.
            mParamObject = parameter.ParameterObject;

            // Only a non-Scalar symbol type makes this value object writable.
            mIsSymbolic = parameter.GetSymbolicData().ParamSymbolType != SymbolVariableItemType.Scalar;
        }

        /// <summary>
        /// Get the type of the value
        /// </summary>
        public override Type ValueType
        {
            // An unresolved list reports int as its value type instead of throwing.
            get => mParamObject == null
                ? typeof(int)
                : ParameterValueObjectBase.ValueTypeForParameterValueType(mParamObject.ValueType);
        }

        /// <summary>
        /// Get the unit
        /// </summary>
        public override string Unit
        {
            // Info string serves as unit; an empty string when no list is resolved.
            get => mParamObject == null
                ? string.Empty
                : mParamObject.InfoString;
        }

        /// <summary>
        /// Get the comment
        /// </summary>
        public override string Comment
        {
            // Comment mirrors Unit, so both change together.
            get => Unit;
        }

        /// <summary>
        /// Get the Value Table
        /// </summary>
        public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ValueTable
        {
            // Null when the list is unresolved as well as when it has no value table.
            get => mParamObject == null
                ? null
                : ParameterValueObjectBase.ConfiguredValueTableFromParameterVT(mParamObject.ValueTable);
        }

        /// <summary>
        /// Get the object type
        /// </summary>
        public override ValueObjectType ObjectType => ValueObjectType.Parameter;

        /// <summary>
        /// Get access to the underlying IParameterList
        /// </summary>
        /// <returns></returns>
        public override object GetUnderlyingObject()
        {
            // Can be null after a change removed the underlying list.
            return mParamObject;
        }

        /// <summary>
        /// Tells whether the value object is read only or not
        /// </summary>
        public override bool ReadOnly => !mIsSymbolic;

        /// <summary>
        /// On change the list is reloaded through the interface cast; a non-matching configured
        /// object clears it to null.
        /// </summary>
        protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
        {
            // The null-conditional keeps this from throwing when the configured object is not a
            // parameter list.
            mParamObject = (mConfiguredObject as IConfiguredParameterList)?.ParameterObject;
        }
    }
}
