using System;
using Vector.ParameterServer;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Object representing one waveform to be placed on a trace window
    /// </summary>
    [Serializable, Versionable(1, 0, 1)]
    internal class ConfiguredWaveform : ConfiguredValueObjectBase, IConfiguredWaveform, IParameterScopeChangeClient
    {
        private const int PERSISTENCY_VERSION = 1;
        public const string PERSISTENCY_TAG = "Waveform";

        private IWaveform mWaveformObject;                 // The waveform object

        /// <summary>
        /// Creates a new configured waveform from the symbol item
        /// </summary>
        /// <param name="item">The symbol item for a waveform</param>
        public ConfiguredWaveform(SymbolSelectionItem item)
        {
            // The full name is preferred; an empty full name falls back to the short name, and a
            // null short name ends as the empty string, so FullQualifiedName is never null after
            // construction and Equals and GetHashCode can rely on it.
            FullQualifiedName = item.FullName;

            if (string.IsNullOrEmpty(FullQualifiedName))
            {
                FullQualifiedName = item.Name;
            }

            if (FullQualifiedName == null)
            {
                FullQualifiedName = string.Empty;
            }

            // The lookup runs once here so a waveform that already exists in the current parameter
            // scope is resolved at creation; otherwise the state starts as NotFound.
            CurrentState = DoCheckDbConnection();
        }

        /// <summary>
        /// Creates a new configured waveform from persistent data
        /// </summary>
        /// <param name="persistentString"></param>
        public ConfiguredWaveform(string persistentString)
        {
            FillDataFromPersistentString(persistentString);
            CurrentState = DoCheckDbConnection();
        }

        /// <summary>
        /// Constructor needed by the serialization engine
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        public ConfiguredWaveform(SerializationInfo info, StreamingContext context)
            : base(info,context)
        {
            // The serialized form stores only the persistent string under PERSISTENCY_KEY, so
            // restoring goes through the same parser as the string constructor.
            FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
            CurrentState = DoCheckDbConnection();
        }

        #region IConfiguredWaveform

        /// <summary>
        /// Gets the fully qualified name of the waveform
        /// </summary>
        public string FullQualifiedName { get; private set; }

        /// <summary>
        /// Gets the name of the waveform
        /// </summary>
        public string Name { get { return mWaveformObject != null ? mWaveformObject.Name : ConfiguredParameterHelper.SplitParameterFullName(FullQualifiedName, false); } }

        /// <summary>
        /// Gets the namespace of the waveform
        /// </summary>
        public string Namespace { get { return mWaveformObject != null ? mWaveformObject.Namespace : ConfiguredParameterHelper.SplitParameterFullName(FullQualifiedName, true); } }

        /// <summary>
        /// Gets the curve type of the waveform
        /// </summary>
        public WaveformCurveType CurveType { get { return mWaveformObject != null ? mWaveformObject.CurveType : default(WaveformCurveType); } }

        /// <summary>
        /// Gets the info string of the waveform
        /// </summary>
        internal string InfoString { get { return mWaveformObject != null ? mWaveformObject.InfoString : string.Empty; } }

        /// <summary>
        /// Gets the waveform object
        /// </summary>
        /// <remarks>DO NOT USE within ConfiguredObjects! For internal use of Panels only</remarks>
        public IWaveform WaveformObject { get { return mWaveformObject; } }

        #endregion IConfiguredWaveform

        #region IConfiguredObject

        /// <summary>
        /// Gets the configured object name
        /// </summary>
        /// <returns></returns>
        public override string GetObjectName()
        {
            return Name;
        }

        /// <summary>
        /// Sets the configured object name
        /// </summary>
        /// <param name="name"></param>
        public override void SetObjectName(string name)
        {
            // An unchanged name leaves the state alone and skips the lookup.
            if (name == Name)
            {
                return;
            }
            // The namespace is read before FullQualifiedName is replaced, so the new name keeps
            // the current namespace; for example namespace "A" and name "W" give "A" +
            // DEFAULT_QUAL + "W".
            if (string.IsNullOrEmpty(Namespace))
            {
                FullQualifiedName = name;
            }
            else
            {
                FullQualifiedName = Namespace + DEFAULT_QUAL + name;
            }

            CurrentState = DoCheckDbConnection();
        }

        /// <summary>
        /// Gets a string representing the object's data which can be used in cfg files
        /// </summary>
        /// <returns>The object data as a string</returns>
        public override string GetPersistentString()
        {
            PersistentDataWrite pdw = new PersistentDataWrite();
            pdw.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            pdw.AddPersValue(FullQualifiedName);
            pdw.EndObject();

            return pdw.GetPersistentString();
        }

        /// <summary>
        /// Gets the 2nd tooltip line
        /// </summary>
        /// <returns></returns>
        protected override string DoGetSecondTooltipLine()
        {
            return Resources.WaveformDisplayName;
        }

        /// <summary>
        /// The NameDisplayObjectType mapped to a ObjectTypeForNameDisplay enum value. This maps to the names used in the option dialog
        /// </summary>
        public override ObjectTypeForNameDisplay NameDisplayObjectType
        {
            get { return ObjectTypeForNameDisplay.Waveform; }
        }

        /// <summary>
        /// Gets the name of the object for name display in Trace or Graphics window
        /// </summary>
        /// <param name="displayType">Specifies whether the name or an symbolic identifier should be shown</param>
        /// <param name="qualification">Specifies if a fully qualified name is displayed</param>
        /// <param name="qualifiers">Specifies which qualifiers should be used for a signal name display</param>
        /// <returns></returns>
        protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
        {
            return FullQualifiedName;
        }

        /// <summary>
        /// Event that the context changes
        /// </summary>
        protected override void OnContextChanging()
        {
            // The client is detached from the old context's scope notifications before the context
            // is swapped, so it will not be notified by a context it no longer belongs to.
            Context.ParameterScopeChange.RemoveClient(this);
        }

        /// <summary>
        /// Fired when the associated IConfiguredAnalysePanel changes
        /// </summary>
        protected override void OnContextChanged(bool init)
        {
            // During initialization the constructor has already computed the state, so only a
            // later context change repeats the lookup against the new context's scope.
            Context.ParameterScopeChange.AddClient(this);
            if (!init)
            {
                CurrentState = DoCheckDbConnection();
            }
        }

        /// <summary>
        /// Gets the item type name
        /// </summary>
        /// <returns></returns>
        public override string GetItemTypeName()
        {
            return Resources.WaveformDisplayName;
        }

        /// <summary>
        /// Gets the symbol item for this waveform
        /// </summary>
        /// <returns></returns>
        public override SymbolSelectionItem GetSymbolicData()
        {
            SymbolSelectionItem item = new SymbolSelectionItem
            {
                FullName = FullQualifiedName,
                Name = Name,
                ID = 0,
                DatabaseName = FullQualifiedName,
                MessageName = string.Empty,
                NodeName = string.Empty,
                NetworkName = string.Empty,
                SignalName = string.Empty,
                ItemType = SymbolItemType.Waveform,
                ParamType = ParamType.Number
            };

            // Vector2D and Scalar2D map to ID 1 with Double values, Vector1D and Scalar1D to ID 2
            // with Int32 values; an unresolved waveform yields the default curve type and
            // therefore falls to the default branch unless that default equals one of these cases.
            switch (CurveType)
            {
                case WaveformCurveType.Vector2D:
                    item.ID = 1;
                    item.VariableType = SymbolVariableType.Double;
                    break;
                case WaveformCurveType.Vector1D:
                    item.ID = 2;
                    item.VariableType = SymbolVariableType.Int32;
                    break;
                case WaveformCurveType.Scalar1D:
                    item.ID = 2;
                    item.VariableType = SymbolVariableType.Int32;
                    break;
                case WaveformCurveType.Scalar2D:
                    item.ID = 1;
                    item.VariableType = SymbolVariableType.Double;
                    break;
                default:
                    item.ID = 0;
                    item.VariableType = SymbolVariableType.Unknown;
                    break;
            }
            return item;
        }

        /// <summary>
        /// Returns if the value object was created
        /// </summary>
        public override IValueObject CreateValueObject()
        {
            // No value object exists for a waveform that is not resolved in the current scope.
            if (mWaveformObject == null)
            {
                return null;
            }
            return new WaveformValueObject(this);
        }

        /// <summary>
        /// Compares to other IConfiguredWaveform instances
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public override bool Equals(IConfiguredValueObject other)
        {
            ConfiguredWaveform typedOther = other as ConfiguredWaveform;
            if (typedOther == null)
            {
                return false;
            }
            // Equality is by exact, case-sensitive full name, matching GetHashCode.
            return typedOther.FullQualifiedName.Equals(FullQualifiedName);
        }

        /// <summary>
        /// Gets the hash code of this
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return FullQualifiedName.GetHashCode();
        }

        #endregion IConfiguredObject

        /// <summary>
        /// Checks the database connection of this waveform and returns the state
        /// </summary>
        /// <returns></returns>
        private DBChangeResult DoCheckDbConnection()
        {
            // Clearing first means a failed lookup leaves no stale waveform behind, and Name,
            // Namespace, CurveType and InfoString fall back to values derived from
            // FullQualifiedName.
            mWaveformObject = null;
            // With no parameter scope there are no waveforms to search, so the result is NotFound.
            IParameterScope scope = Context.ParameterManager.ParameterScope; //Waveforms is null if there is no parameter scope

            if (scope != null)
            {
                mWaveformObject = scope.Waveforms.GetWaveformByFullyQualifiedName(FullQualifiedName);
            }

            if (mWaveformObject != null)
            {
                // The name is taken over from the found waveform so the stored text matches the
                // scope's own spelling of the fully qualified name.
                FullQualifiedName = mWaveformObject.FullyQualifiedName;
                // Changed is reported only when the waveform reappears after being NotFound; a
                // waveform that was already found and is found again counts as NoChange.
                return CurrentState == DBChangeResult.NotFound ? DBChangeResult.Changed : DBChangeResult.NoChange;
            }
            return DBChangeResult.NotFound;
        }

        /// <summary>
        /// Internal method to set the object properties from the persistent string
        /// </summary>
        /// <param name="persistentString">String that is acquired by a call of GetPersistentString</param>
        private void FillDataFromPersistentString(string persistentString)
        {
            PersistentDataRead pdr = new PersistentDataRead(persistentString);
            int version;
            // The version read here is not used, so all stored versions are parsed as the same
            // single value.
            pdr.BeginObject(PERSISTENCY_TAG, out version);
            String value;
            pdr.GetPersValue(out value);
            FullQualifiedName = value;

            pdr.EndObject();
        }


        #region IParameterScopeChangeClient

        /// <summary>
        /// Called when the global parameter scope changes
        /// </summary>
        public void ParameterScopeChanged()
        {
            // Clients are notified only when the state actually changes, so a scope refresh that
            // keeps the waveform found raises nothing.
            DBChangeResult oldResult = CurrentState;
            CurrentState = DoCheckDbConnection();
            if (CurrentState != oldResult)
            {
                FireConfiguredObjectChange(CurrentState);
            }
        }

        #endregion IParameterScopeChangeClient
    }
}
