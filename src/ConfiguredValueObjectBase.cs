/*
 * Adds a second change event, ValueObjectChanged, for configured objects that create value
 * objects. Every configured-object change is routed through it. FireConfiguredObjectChange is
 * overridden to call FireValueObjectChange. That method first raises the base
 * ConfiguredObjectChanged, which refreshes the cached default display name, and then raises
 * ValueObjectChanged with the same promotion of NoChange to DefaultDisplayNameChanged. Subclasses
 * supply CreateValueObject and value equality over IConfiguredValueObject.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;


namespace Vector.CANalyzer.ConfiguredObjects
{
  internal abstract class ConfiguredValueObjectBase : ConfiguredObjectBase
  {
        public abstract IValueObject CreateValueObject();
        public abstract bool Equals(IConfiguredValueObject other);

        public object GetPanelSymbolConfigurationObject()
        {
            // Always null at this level.
            return null;
        }

        private EventHandler<ValueObjectChangedEventArgs> m_valueObjectChanged = null;

        /// <summary>
        /// Add and remove swap the delegate with CompareExchange and retry whenever another thread
        /// changed it in between, so no subscription is lost without a lock.
        /// </summary>
        public event EventHandler<ValueObjectChangedEventArgs> ValueObjectChanged
        {
          add
          {
            EventHandler<ValueObjectChangedEventArgs> compare;
            EventHandler<ValueObjectChangedEventArgs> previous = m_valueObjectChanged;
            do
            {
              compare = previous;
              EventHandler<ValueObjectChangedEventArgs> temp = (EventHandler<ValueObjectChangedEventArgs>)Delegate.Combine(compare, value);
              previous = System.Threading.Interlocked.CompareExchange<EventHandler<ValueObjectChangedEventArgs>>(ref m_valueObjectChanged, temp, compare);
            } while (previous != compare);
          }
          remove
          {
            EventHandler<ValueObjectChangedEventArgs> compare;
            EventHandler<ValueObjectChangedEventArgs> previous = m_valueObjectChanged;
            do
            {
              compare = previous;
              EventHandler<ValueObjectChangedEventArgs> temp = (EventHandler<ValueObjectChangedEventArgs>)Delegate.Remove(compare, value);
              previous = System.Threading.Interlocked.CompareExchange<EventHandler<ValueObjectChangedEventArgs>>(ref m_valueObjectChanged, temp, compare);
            } while (previous != compare);
          }
        }

        /// <summary>
        /// To find out whether two IConfiguredObjects have the same content (value!), rather than reference
        /// </summary>
        /// <param name="other">the object to compare with</param>
        /// <returns>Whether the objects are equal</returns>
        public override bool Equals(IConfiguredObject other)
        {
            // Objects that are not value objects are never equal to this one. The rest goes to the
            // abstract IConfiguredValueObject overload.
            IConfiguredValueObject valueObject = other as IConfiguredValueObject;
            if (valueObject == null)
            { // This includes other==NULL
                return false;
            }
            return Equals(valueObject);
        }

        /// <summary>
        /// signal change to subclients
        /// </summary>
        /// <param name="changeResult"></param>
        protected override void FireConfiguredObjectChange(DBChangeResult changeResult)
        {
          FireValueObjectChange(changeResult);
        }

        protected void FireValueObjectChange(DBChangeResult changeResult)
        {
          // Captured before the base call, because the base overwrites m_defaultDisplayName with
          // the current default name.
          string oldDisplayName = m_defaultDisplayName;

          base.FireConfiguredObjectChange(changeResult);

          if (m_valueObjectChanged != null)
          {
            // For example, a NoChange notice after the default name changed from "A" to "B"
            // reaches ValueObjectChanged listeners as DefaultDisplayNameChanged.
            if (changeResult == DBChangeResult.NoChange && oldDisplayName != m_defaultDisplayName)
            {
              changeResult = DBChangeResult.DefaultDisplayNameChanged;
            }

            m_valueObjectChanged(this, new ValueObjectChangedEventArgs(changeResult));
          }
        }

        protected ConfiguredValueObjectBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        protected ConfiguredValueObjectBase()
        {
        }
    }
}
