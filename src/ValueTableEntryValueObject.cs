namespace Vector.CANalyzer.ConfiguredObjects
{
    using System;

    using Vector.CANalyzer.ConfiguredObjects.ValueObjects;

    /// <summary>
    /// Derived from ValueObject for addressing a IConfiguredValueObject resp. ConfiguredValueTableEntry
    /// </summary>
    internal class ValueTableEntryValueObject : ValueObject
    {
        /// <summary>
        /// The configured object whose value table holds this entry; replaced or cleared on change.
        /// </summary>
        IConfiguredValueObject mValueObject;
        /// <summary>
        /// Owned by this instance: created here and disposed on change and on Dispose, so it must
        /// not be handed out for others to keep.
        /// </summary>
        IValueObject mNestedVo;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="vte"></param>
        public ValueTableEntryValueObject(ConfiguredValueTableEntry vte)
            : base(vte)
        {
            // The constructor assumes the entry has a value object; a null here throws on the next
            // line.
            mValueObject = vte.ValueObject;

            // The nested value object supplies the value type, because an entry has the type of
            // the object it belongs to.
            mNestedVo = mValueObject.CreateValueObject();
        }

        /// <inheritdoc/>
        protected override void Dispose(bool disposing)
        {
            // The base is disposed first, then the nested value object this class created.
            base.Dispose(disposing);

            if (disposing)
            {
                // Null-conditional because a change may have left no nested object.
                mNestedVo?.Dispose();
            }
        }

        /// <summary>
        /// Get the value type
        /// </summary>
        public override Type ValueType
        {
            // Delegates to the nested object; int when the owner could not be resolved.
            get => mNestedVo == null
                ? typeof(int)
                : mNestedVo.ValueType;
        }

        /// <summary>
        /// Get the value unit
        /// </summary>
        public override string Unit => string.Empty;

        /// <summary>
        /// Get the comment
        /// </summary>
        public override string Comment => string.Empty;

        /// <summary>
        /// Get the Value Table
        /// </summary>
        public override IValueTable ValueTable => null;

        /// <summary>
        /// Gets the type of the object
        /// </summary>
        public override ValueObjectType ObjectType => ValueObjectType.ValueTableEntry;

        /// <summary>
        /// Gets the Underlying IConfiguredValueObject
        /// </summary>
        /// <returns></returns>
        public override object GetUnderlyingObject()
        {
            // Returns the owning configured object, not the table entry.
            return mValueObject;
        }

        /// <summary>
        /// Get the Read Only Flag
        /// </summary>
        public override bool ReadOnly => true;

        /// <summary>
        /// The order matters: the old nested object is disposed before a new one is created, so at
        /// most one is alive at a time.
        /// </summary>
        protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
        {
            // Any other configured object type clears the owner.
            if (mConfiguredObject is ConfiguredValueTableEntry vte)
            {
                mValueObject = vte.ValueObject;
            }
            else
            {
                mValueObject = null;
            }

            // Disposed even when the owner is unchanged, so every change re-creates the nested
            // object.
            mNestedVo?.Dispose();

            if (mValueObject != null)
            {
                mNestedVo = mValueObject.CreateValueObject();
            }
            else
            {
                // Cleared so Dispose and ValueType do not touch a disposed object.
                mNestedVo = null;
            }
        }
    }
}
