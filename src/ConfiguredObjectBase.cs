using System;
using System.Drawing;
using System.Runtime.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
   /// <summary>
   /// Basic implementation of an IConfiguredObject
   /// </summary>
   [Serializable]
    internal abstract class ConfiguredObjectBase : IConfiguredObject, IConfiguredEvent, IDisposable, INameDisplaySettingsClient, IEventProxyClient, ISerializable
    {
        /// <summary>
        /// GetObjectData stores the persistent string under this key, and the subclass
        /// serialization constructors read it back by the same key, so renaming it makes stored
        /// data unreadable.
        /// </summary>
        protected static readonly string PERSISTENCY_KEY = "PersistentString";

        // needed for constructing the default display name
       internal static readonly string DEFAULT_QUAL = "::";

       /// <summary>
       /// The separator of qualifiers that shall be contained in brackets
       /// </summary>
       internal static readonly string BEFORE_RIGHT_QUAL = " //";

        /// <summary>
        /// Backing delegate for ConfiguredObjectChanged. It is replaced only through the lock-free
        /// accessors below.
        /// </summary>
        private EventHandler<ConfiguredObjectChangedEventArgs> m_configuredObjectChanged = null;

        /// <summary>
        /// The add and remove accessors are lock-free. They never take a lock, so a handler can
        /// subscribe from any thread without risking a deadlock.
        /// </summary>
        public event EventHandler<ConfiguredObjectChangedEventArgs> ConfiguredObjectChanged
        {
          add
          {
            EventHandler<ConfiguredObjectChangedEventArgs> compare;
            EventHandler<ConfiguredObjectChangedEventArgs> previous = m_configuredObjectChanged;
            // Delegate.Combine builds a new delegate. CompareExchange stores it only if the field
            // still holds the value that was read. If another thread changed the field in between,
            // 'previous' receives the newer value and the loop retries, so no concurrent
            // subscription is lost.
            do
            {
              compare = previous;
              EventHandler<ConfiguredObjectChangedEventArgs> temp = (EventHandler<ConfiguredObjectChangedEventArgs>)Delegate.Combine(compare, value);
              previous = System.Threading.Interlocked.CompareExchange<EventHandler<ConfiguredObjectChangedEventArgs>>(ref m_configuredObjectChanged, temp, compare);
            } while (previous != compare);
          }
          remove
          {
            EventHandler<ConfiguredObjectChangedEventArgs> compare;
            EventHandler<ConfiguredObjectChangedEventArgs> previous = m_configuredObjectChanged;
            // Same retry scheme as add. Removing a handler that was never added gives back the
            // same delegate, so the loop ends after one pass.
            do
            {
              compare = previous;
              EventHandler<ConfiguredObjectChangedEventArgs> temp = (EventHandler<ConfiguredObjectChangedEventArgs>)Delegate.Remove(compare, value);
              previous = System.Threading.Interlocked.CompareExchange<EventHandler<ConfiguredObjectChangedEventArgs>>(ref m_configuredObjectChanged, temp, compare);
            } while (previous != compare);
          }
        }

        /// <summary>
        /// Get the type of this object within the bus.
        /// </summary>
        /// <returns>some text that describes this type of item</returns>
        public abstract string GetItemTypeName();

        /// <summary>
        /// Retrieves all relevant data for the SymbolWindow and packs them into a SymbolItemData structure.
        /// </summary>
        /// <returns>All relevant data </returns>
        public abstract SymbolSelectionItem GetSymbolicData();

        /// <summary>
        /// To find out whether two IConfiguredObjects have the same content (value!), rather than reference
        /// </summary>
        /// <param name="other">the object to compare with</param>
        /// <returns>Whether the objects are equal</returns>
        public abstract bool Equals(IConfiguredObject other);

        /// <summary>
        /// Get the name of the symbol on its own, not combined with other qualifiers
        /// </summary>
        /// <returns>the name</returns>
        public abstract string GetObjectName();

        /// <summary>
        /// sets the name (e.g. when renamed within the configuration
        /// Might throw InvalidArgumentException if not supported
        /// </summary>
        /// <param name="name">the new value</param>
        public abstract void SetObjectName(string name);

        /// <summary>
        /// Reverse of constructor. This returns a string which can be used to construct the object at a later time
        /// </summary>
        /// <returns>the string</returns>
        public abstract string GetPersistentString();

        /// <summary>
        /// Subclasses return the second tooltip line here. GetSecondTooltipLine and
        /// GetThirdTooltipLine decide when it is shown.
        /// </summary>
        protected abstract string DoGetSecondTooltipLine();

        /// <summary>
        /// The object type for NameDisplay. 
        /// For the time being different kind of CompuMethods will result in the same type 
        /// </summary>
        public abstract ObjectTypeForNameDisplay NameDisplayObjectType
        {
            get;
        }
        /// <summary>
        /// Implementation of the name display computation
        /// True overrides get the chance to modify according to their own rules. They may use NameDisplaySettings, too
        /// </summary>
        /// <param name="displayType">display type, may be overwritten in this procedure</param>
        /// <param name="qualification">Within the grouped this is the position of the secondary qualification ([Speed//::</param>
        /// <param name="qualifiers">the depth of qualification</param>
        /// <returns>the display name</returns>
        protected abstract string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers);


        /// <summary>
        /// Called while the old context is still assigned, so a subclass can unregister from it.
        /// </summary>
        protected abstract void OnContextChanging();
        /// <summary>
        /// init is true only when the object had no context before, which is the first assignment
        /// in the constructor.
        /// </summary>
        protected abstract void OnContextChanged(bool init);


        /// <summary>
        /// provide a name for display. This implementation uses the name display settings.
        /// You may overwrite it for localized objects.
        /// </summary>
        /// <returns>The name for display</returns>
        public string GetNameForDisplay()
        {
            // Uses the global display type configured for this object type.
            return GetNameForDisplay(NameDisplaySettings.Instance.DisplayType[NameDisplayObjectType]);
        }

        /// <summary>
        /// provide a name for display, overriding the display settings
        /// 
        /// </summary>
        /// <param name="displayType">display type. only used if NOT NameDisplayType.Default (default value)</param>
        /// <returns>The name for display</returns>
        public string GetNameForDisplay(NameDisplayType displayType)
        {
          // Default means "follow the settings". Any other value overrides the settings for this
          // call only.
          if (displayType == NameDisplayType.Default)
          {
            displayType = NameDisplaySettings.Instance.DisplayType[NameDisplayObjectType];
          }

          // The qualifier set and the qualification position always come from the settings, even
          // when the display type is overridden.
          QualifiersForNameDisplay quals = NameDisplaySettings.Instance.QualifiersForCustomDisplay[NameDisplayObjectType];

          return DoGetNameForDisplay(displayType, NameDisplaySettings.Instance.QualificationPosition[this.NameDisplayObjectType], quals);
        }

        /// <summary>
        /// returns the first tooltip line. If this object wasn't found, it returns the info text "Symbol not found"
        /// </summary>
        /// <returns>first tooltip line</returns>
        public string GetFirstTooltipLine()
        {
            // An unresolved object shows the not-found text instead of its qualified name.
            if (CurrentState == DBChangeResult.NotFound)
            {
                return Resources.ObjectNotFound;
            }
            return DoGetFirstTooltipLine();
        }

        /// <summary>
        /// returns the second tooltip line. If this object wasn't found, it returns the first tooltip line, which 
        /// passes the info text, whether the object was found or not.
        /// </summary>
        /// <returns>second tooltip line</returns>
      public virtual string GetSecondTooltipLine()
        {
            // When the object is not found, each tooltip line moves down by one. The qualified
            // name that the first line would normally show appears here instead.
            if (CurrentState == DBChangeResult.NotFound)
            {
                return DoGetFirstTooltipLine();
            }
            return DoGetSecondTooltipLine();
        }

      /// <summary>
      /// returns the third tooltip line. If this object wasn't found, it returns the second tooltip line, which the object type.
      /// </summary>
      /// <returns>thitrd tooltip line</returns>
      public virtual string GetThirdTooltipLine()
      {
        // Only unresolved objects have a third line. Resolved ones return an empty string.
        if (CurrentState == DBChangeResult.NotFound)
        {
          return DoGetSecondTooltipLine();
        }
        return string.Empty;
      }

        /// <summary>
        /// Language dependent function; no conversion to constants possible.
        /// </summary>
        /// <param name="displayType">display style - default or custom</param>
        /// <param name="graphics"></param>
        /// <param name="font"></param>
        /// <param name="maxWidth">maximum width of name used for display</param>
        /// <returns>The name for display</returns>
        public string GetShortenedNameForDisplay(NameDisplayType displayType, Graphics graphics, Font font, int maxWidth)
        {
          return GetShortenedNameForDisplay(displayType, graphics, font, maxWidth, string.Empty);
        }

        /// <summary>
        /// Language dependent function; no conversion to constants possible.
        /// </summary>
        /// <param name="displayType">display style - default or custom</param>
        /// <param name="graphics"></param>
        /// <param name="font"></param>
        /// <param name="maxWidth">maximum width of name used for display</param>
        /// <param name="additionalText">Additional char(s) that should be displayed seperately</param>
        /// <returns>The name for display</returns>
        public string GetShortenedNameForDisplay(NameDisplayType displayType, Graphics graphics, Font font, int maxWidth, string additionalText)
        {
            // Shortening gets both the full display name and the bare object name, so the object
            // name can be kept when the rest is cut.
            string name = GetNameForDisplay(displayType);
            string objectName = GetObjectName();
          return NameDisplay.GetShortenedName(name, objectName, graphics, font, maxWidth, NameDisplayObjectType, additionalText);
        }

        /// <summary>
        /// Check whether the database connection is still available. This may be used to easily
        /// get information why a symbol could be resolved or not
        /// </summary>
        /// <returns>the state of the Configured Object</returns>
        public DBChangeResult CheckDBConnection()
        {
            return CurrentState;
        }

        /// <summary>
        /// The reason why the database connection failed
        /// </summary>
        public virtual DBFailureReason DBConnectionFailure
        {
            get
            {
                if (CurrentState == DBChangeResult.NotFound)
                {
                    return DBFailureReason.DoesNotExist;
                }
                return DBFailureReason.None;
            }
        }

        private IDataBaseContext m_dBContext;
        public IDataBaseContext Context
        {
            get
            {
                return m_dBContext;
            }
            set
            {
                // No previous context means this is the first assignment, made from the
                // constructor. Subclasses use this flag to skip re-resolving fields that are not
                // filled yet.
                bool initialization = false;
                if (m_dBContext != null)
                {
                    // Detach from the old context before replacing it, so change notifications
                    // from the old databases stop.
                    OnContextChanging();
                }
                else
                {
                    initialization = true;
                }
                m_dBContext = value;
                // Assigning null, as Dispose does, only detaches and notifies nothing.
                if (m_dBContext != null)
                {
                    OnContextChanged(initialization);
                }
            }
        }

        /// <summary>
        /// To find out whether two IConfiguredEvents have the same content
        /// </summary>
        /// <param name="other">the object to compare with</param>
        /// <returns>Whether the objects are equal</returns>
        public bool Equals(IConfiguredEvent other)
        {
            // Only IConfiguredObject instances can compare equal. A null or another event type
            // gives false.
            IConfiguredObject configuredObject = other as IConfiguredObject;
            return configuredObject != null && Equals(configuredObject);
        }

        /// <summary>
        /// Very basic storage form of an object containing relevant information that allows
        /// generation of an description of the object up to a certain degree.
        /// Details like whether the object could be resolved or not cannot be serialized as the source
        /// for this information is a specific database/symbolic file
        /// </summary>
        protected DBChangeResult CurrentState { get; set; }

        /// <summary>
        /// This runs before the subclass constructor body. OnContextChanged(true) is therefore
        /// called while subclass fields are still unset.
        /// </summary>
        protected ConfiguredObjectBase()
        {
            Context = Databases.DefaultContext;

            // Registration here must be matched by RemoveClient in Dispose. Otherwise the settings
            // singleton keeps this object alive.
            NameDisplaySettingsChange.Instance.AddClient(this);
        }

        protected ConfiguredObjectBase(SerializationInfo info, StreamingContext context)
        {
            // Deserialized objects are always bound to the default context. The stream never
            // carries a context.
            Context = Databases.DefaultContext;

            NameDisplaySettingsChange.Instance.AddClient(this);
        }

       /// <summary>
        /// gets the string information and adds it the given info element
       /// This method gets overwritten in subclasses that have additional fields to persist
        /// </summary>
        /// <param name="info">info object where information is to be stored</param>
        /// <param name="context">streaming context</param>
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the persistent string is serialized. Resolution state is rebuilt against the
            // current databases after loading.
            info.AddValue(PERSISTENCY_KEY, GetPersistentString());
        }

        /// <summary>
        /// NameDisplaySettings have changed: Signal the event
        /// </summary>
        public void NameDisplaySettingsChanged()
        {
          // A settings change is reported as NoChange. FireConfiguredObjectChange upgrades it to
          // DefaultDisplayNameChanged if the name actually changed.
          FireConfiguredObjectChange(DBChangeResult.NoChange);
        }

        /// <summary>
        /// Checks for the current value of default display name. Used for detecting change effects
        /// </summary>
        private string GetDefaultDisplayName()
        {
          return this.GetNameForDisplay(NameDisplaySettings.Instance.DisplayType[this.NameDisplayObjectType]);
        }

        public void Dispose()
        {
            // The first call passes true and sets m_bDisposed. Later calls pass false, so
            // unregistering happens only once.
            Dispose(!m_bDisposed);
            GC.SuppressFinalize(this);
        }

        ~ConfiguredObjectBase()
        {
            // The finalizer passes false, so it never touches the settings singleton or the
            // context.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
          {
            NameDisplaySettingsChange.Instance.RemoveClient(this);

            // Assigning null runs OnContextChanging, which unregisters from the current context.
            Context = null;

            m_bDisposed = true;
          }
        }

        #region Private stuff    -------------------------------------------------------------------------
        private bool m_bDisposed;
        protected string m_defaultDisplayName;
        #endregion

        /// <summary>
        /// Returns the tooltip set that is informative in an engineering context
        /// </summary>
        protected virtual string DoGetFirstTooltipLine()
        {
          // Only the position comes from the settings. The qualifier set below is fixed to the
          // full set, so the tooltip always shows everything available.
          NameQualificationPosition pos = NameDisplaySettings.Instance.QualificationPosition[NameDisplayObjectType];

          return this.DoGetNameForDisplay(NameDisplayType.Custom, pos, QualifiersForNameDisplay.Network | QualifiersForNameDisplay.Database |
            QualifiersForNameDisplay.Node | QualifiersForNameDisplay.FrameOrPDU | QualifiersForNameDisplay.SignalGroup |
            QualifiersForNameDisplay.FBlock | QualifiersForNameDisplay.DiagEcu | QualifiersForNameDisplay.DiagClass |
            QualifiersForNameDisplay.DiagService | QualifiersForNameDisplay.DiagPrimitive | QualifiersForNameDisplay.DiagParameter | QualifiersForNameDisplay.DiagDtc | QualifiersForNameDisplay.DiagDtcText);
        }

        public bool Disposed { get { return m_bDisposed; } }

        /// <summary>
        /// enhanced implementation with default name consideration
        /// </summary>
        /// <param name="changeResult"></param>
        protected virtual void FireConfiguredObjectChange(DBChangeResult changeResult)
        {
          // The cached name is refreshed on every call, even without subscribers, so the next
          // comparison has a current baseline.
          string oldDisplayName = m_defaultDisplayName;
          m_defaultDisplayName = GetDefaultDisplayName();

          EventHandler<ConfiguredObjectChangedEventArgs> configuredObjectChanged = m_configuredObjectChanged;
          if (configuredObjectChanged != null)
          {
            // Only NoChange is upgraded. A real database result such as Changed or NotFound is
            // passed on unchanged.
            if (changeResult == DBChangeResult.NoChange && oldDisplayName != m_defaultDisplayName)
            {
              changeResult = DBChangeResult.DefaultDisplayNameChanged;
            }

            configuredObjectChanged(this, new ValueObjectChangedEventArgs(changeResult));
          }
        }

        /// <summary>
        /// The qualifier is added only when shallAdd is not None. Example: "Net" plus "DB" gives
        /// "Net::DB". If either side is empty, the parts are joined with no separator, so no stray
        /// "::" appears.
        /// </summary>
        protected static void AddQualifier(ref string combinedQualifier, string singleQualifier , QualifiersForNameDisplay shallAdd)
        {
          if (shallAdd != QualifiersForNameDisplay.None)
          {
            if (!string.IsNullOrEmpty(combinedQualifier) && !string.IsNullOrEmpty(singleQualifier))
            {
              combinedQualifier = combinedQualifier + DEFAULT_QUAL + singleQualifier;
            }
            else
            {
              combinedQualifier = combinedQualifier + singleQualifier;
            }
          }
        }

        /// <summary>
        /// After puts the name first with " //" before the qualifiers. Example: "Speed //Net::DB".
        /// Otherwise the name goes last: "Net::DB::Speed". With no qualifiers the result is just
        /// the name.
        /// </summary>
        protected void AddObjectName(NameQualificationPosition pos, ref string combinedQualifier, string objectName)
        {
          if (pos == NameQualificationPosition.After)
          {
            if (!string.IsNullOrEmpty(combinedQualifier) && !string.IsNullOrEmpty(objectName))
            {
              combinedQualifier = objectName + BEFORE_RIGHT_QUAL + combinedQualifier;
            }
            else
            {
              combinedQualifier = objectName + combinedQualifier;
            }
          }
          else
          {
            if (!string.IsNullOrEmpty(combinedQualifier) && !string.IsNullOrEmpty(objectName))
            {
              combinedQualifier = combinedQualifier + DEFAULT_QUAL + objectName;
            }
            else
            {
              combinedQualifier = combinedQualifier + objectName;
            }
          }
        }
    }
}
