/*
 * Represents a configured environment variable by its name and database name, and looks up the
 * matching database entry through the context's database manager each time EnvVar is read. The
 * constructors, context changes that are not initial, renames and prior-database-change
 * notifications set CurrentState to NotFound or NoChange, depending on whether that lookup finds
 * the variable. Renames and database notifications also fire a value-object change. Persistence
 * writes the name and then the database name inside a tagged, versioned object, and reads them
 * back in the same order. Display names, tooltips and symbol data are built from the names, the
 * first node of the resolved variable and the qualifier strings.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    [Versionable(1, 0, 0)]
    [Serializable]
    internal class ConfiguredEnvVar : ConfiguredValueObjectBase, IConfiguredEnvVar, IDatabaseChangePriorClient
    {
        #region construction
        /// <summary>
        /// The tag is written by GetPersistentString and required by BeginObject in
        /// FillDataFromPersistentString, so both sides must use the same value.
        /// </summary>
        static public readonly String PERSISTENCY_TAG = "EnvVar";
        private const int PERSISTENCY_VERSION = 1;
        /// <summary>
        /// This prefix starts MoreObjectInfo display names and the first tooltip line. It is a
        /// separate constant from the persistence tag even though the text is the same.
        /// </summary>
        private const String cQualifierPrefix = "EnvVar";
        /// <summary>
        /// Only mName is used in the database lookup; mDBName is kept for display, persistence and
        /// symbol data.
        /// </summary>
        public ConfiguredEnvVar(String name, String dbName)
        {
            mName = name;
            mDBName = dbName;
            // A name that no longer resolves in the database marks the object NotFound from the
            // start.
            this.CurrentState = (EnvVar == null) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
        }

        /// <summary>
        /// The string is expected in the format that GetPersistentString produces. The state check
        /// must come after the fill because EnvVar looks up mName.
        /// </summary>
        public ConfiguredEnvVar(String persistentString)
        {
            FillDataFromPersistentString(persistentString);
            this.CurrentState = (EnvVar == null) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
        }

        /// <summary>
        /// The base class restores its own data first. The persisted string stored under the base
        /// class key is then parsed the same way as in the string constructor.
        /// </summary>
        private ConfiguredEnvVar(SerializationInfo info, StreamingContext context)
            :
            base(info, context)
        {
            FillDataFromPersistentString(info.GetString(ConfiguredObjectBase.PERSISTENCY_KEY));
            this.CurrentState = (EnvVar == null) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
        }

        #endregion

        #region context change handling
        /// <summary>
        /// Unregisters from the outgoing context's prior-change notifier. This pairs with AddClient
        /// in OnContextChanged, so the object is registered with only one context at a time.
        /// </summary>
        protected override void OnContextChanging()
        {
            Context.DBPriorChange.RemoveClient(this);
        }

        /// <summary>
        /// Registers with the new context's notifier. When init is false, the variable is resolved
        /// again because EnvVar reads through Context, and a different context can hold a different
        /// database.
        /// </summary>
        protected override void OnContextChanged(bool init)
        {
            Context.DBPriorChange.AddClient(this);
            if (init == false)
                this.CurrentState = (EnvVar == null) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
        }
        #endregion

        #region persistance handling
        /// <summary>
        /// Fields are written in this order (name, then database name), which must match the read
        /// order in FillDataFromPersistentString.
        /// </summary>
        public override string GetPersistentString()
        {
            PersistentDataWrite pdw = new PersistentDataWrite();
            pdw.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            pdw.AddPersValue(mName);
            pdw.AddPersValue(mDBName);
            pdw.EndObject();
            return pdw.GetPersistentString();
        }

        /// <summary>
        /// Values are read by position, so mName and mDBName must be read in the order
        /// GetPersistentString wrote them.
        /// </summary>
        private void FillDataFromPersistentString(string persistentString)
        {
            PersistentDataRead pdr = new PersistentDataRead(persistentString);
            int version;
            pdr.BeginObject(PERSISTENCY_TAG, out version);
            pdr.GetPersValue(out mName);
            pdr.GetPersValue(out mDBName);
            pdr.EndObject();
        }
        #endregion

        #region value object
        public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueObject CreateValueObject()
        {
            // Returns null when the name does not resolve, so a NotFound variable yields no value
            // object and callers must handle null.
            if (this.EnvVar == null)
                return null;
            return new EnvVarValueObject(this);
        }
        #endregion

        #region properties
        /// <summary>
        /// object name as in database
        /// </summary>
        public String EnvVarName
        {
            get
            {
                return mName;
            }
        }

        /// <summary>
        /// database name, used together with object name to
        /// identify object
        /// </summary>
        public String DBName
        {
            get
            {
                return mDBName;
            }
        }

        /// <summary>
        /// always null, since environment var doesn't have a network
        /// </summary>
        public String NetworkName
        {
            get
            {
                return null;
            }
        }

        /// <summary>
        /// always NoVariant
        /// </summary>
        public ProtocolType ProtocolType
        {
            get
            {
                return Vector.CANalyzer.ConfiguredObjects.ProtocolType.NoVariant;
            }
        }

        /// <summary>
        /// always invalid type
        /// </summary>
        public BusType BusType
        {
            get
            {
                return Vector.CANalyzer.ConfiguredObjects.BusType.Invalid;
            }
        }

        /// <summary>
        /// searches the environment variable in the configured objects
        /// context
        /// </summary>
        public Vector.COMdbLib.IEnvVar EnvVar
        {
            get
            {
                // Nothing is cached. Each read reflects the current Context and the current mName,
                // and a missing manager gives null just as an unknown name does.
                DatabaseUtils.DBLibManager dbManager = DatabaseHelpers.DBLibManager(Context);
                return (dbManager == null)
                    ? null
                    : dbManager.EnvVars.GetEnvVarByName(mName);
            }
        }
        #endregion

        #region NameDisplay
        public override Vector.CANalyzer.ConfiguredObjects.SymbolSelectionItem GetSymbolicData()
        {
            // These fields are filled from the stored names first, so they are set even when the
            // variable does not resolve. FullName joins the two names; for example, database
            // "Body" and name "EvLight" give "Body::EvLight".
            SymbolSelectionItem result = new SymbolSelectionItem();
            result.BusType = Vector.CANalyzer.ConfiguredObjects.BusType.Invalid;
            result.DatabaseName = mDBName;
            result.Description = String.Empty;
            result.EnvVarName = mName;
            result.FullName = mDBName + "::" + mName;
            result.ItemType = SymbolItemType.EnvVar;
            result.MessageName = String.Empty;
            result.Name = mName;
            result.NeedsNessage = false;
            result.NodeName = String.Empty;
            result.SignalName = String.Empty;
            result.Signals = null;

            Vector.COMdbLib.IEnvVar ev = EnvVar;
            if (ev != null)
            {
                switch (ev.DataType)
                {
                    case Vector.COMdbLib.EnvVarDataType.evFloat:
                        result.VariableType = SymbolVariableType.ValueTypeFloat;
                        break;
                    case Vector.COMdbLib.EnvVarDataType.evInt:
                        result.VariableType = SymbolVariableType.ValueTypeInt;
                        break;
                    case Vector.COMdbLib.EnvVarDataType.evDouble:
                        result.VariableType = SymbolVariableType.ValueTypeDouble;
                        break;
                    case Vector.COMdbLib.EnvVarDataType.evString:
                        result.VariableType = SymbolVariableType.ValueTypeString;
                        break;
                    default:
                        result.VariableType = SymbolVariableType.Unknown;
                        break;
                }
                // The ID is the numeric value of the resolved data-type enum, so unmapped types
                // still carry a distinct ID while their VariableType is Unknown.
                result.ID = (int) ev.DataType;
            }
            else
            {
                // Without a resolved variable, the item falls back to a double type and ID 0.
                result.VariableType = SymbolVariableType.ValueTypeDouble;
                result.ID = 0;
            }

            return result;
        }
        #endregion
        #region Non-trivial Equals and IConfiguredValueObject implemenation
        /// <summary>
        /// Only the variable name is compared, so two instances with the same name and different
        /// database names are equal. GetHashCode hashes mName alone to stay consistent with this.
        /// </summary>
        public override bool Equals(IConfiguredValueObject other)
        {
            ConfiguredEnvVar castedOther = other as ConfiguredEnvVar;
            if (castedOther == null)
                return false;
            return castedOther.mName == mName;
        }
        #endregion
        #region hashing
        public override int GetHashCode()
        {
            // mName must not be null here, or the call throws NullReferenceException.
            return mName.GetHashCode();
        }
        #endregion
        #region name display handling
        public override ObjectTypeForNameDisplay NameDisplayObjectType
        {
            get
            {
                return ObjectTypeForNameDisplay.EnvVar;
            }
        }

        /// <summary>
        /// Qualifiers are collected into result and then placed before or after the name. For
        /// example, with Custom, the Database and Node flags, database "Body" and node "Gw", Before
        /// gives "Body" + DEFAULT_QUAL + "Gw" + DEFAULT_QUAL + name, and After gives name +
        /// BEFORE_RIGHT_QUAL + "Body" + DEFAULT_QUAL + "Gw".
        /// </summary>
        protected override String DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
        {
            Vector.COMdbLib.IEnvVar ev = this.EnvVar;
            String result = String.Empty;
            // Only MoreObjectInfo gets the fixed prefix. The prefix already ends with
            // DEFAULT_QUAL, so a database name is appended directly after it.
            if (displayType == NameDisplayType.MoreObjectInfo)
                result = result + cQualifierPrefix + DEFAULT_QUAL;
            switch (displayType)
            {
                case NameDisplayType.Custom:
                case NameDisplayType.MoreObjectInfo:
                    {
                        if (qualifiers.HasFlag(QualifiersForNameDisplay.Database))
                            result += mDBName;

                        // Only the first node is shown. Its separator is added only when something
                        // comes before it.
                        if(qualifiers.HasFlag(QualifiersForNameDisplay.Node)
                            && (ev != null )
                            && (ev.Nodes.Count > 0))
                        {
                            string nodeInfo = ev.Nodes[0].Name;
                            if (!String.IsNullOrEmpty(nodeInfo))
                            {                                
                                if (!String.IsNullOrEmpty(result))
                                    result += DEFAULT_QUAL;
                                result += nodeInfo;
                            }
                        }

                        // Before qualification gives "qualifiers + separator + name"; otherwise the
                        // name comes first, then BEFORE_RIGHT_QUAL and the qualifiers.
                        if (qualification == NameQualificationPosition.Before)
                        {
                            if(!String.IsNullOrEmpty(result))
                                result += DEFAULT_QUAL;                            
                            result  += this.mName;
                            return result;
                        }
                        
                        String qualifiedName = mName;
                        // With no qualifiers the bare name is returned, without a trailing
                        // BEFORE_RIGHT_QUAL.
                        if (!String.IsNullOrEmpty(result))
                        {
                            qualifiedName += BEFORE_RIGHT_QUAL;
                            qualifiedName += result;
                        }
                        return qualifiedName;
                    }
                // Auto, and any display type not listed above, returns just the name with no
                // qualifiers.
                case NameDisplayType.Auto:
                default:
                    return mName;
            }
        }

        /// <summary>
        /// The database name is persisted and shown, but the EnvVar lookup never uses it.
        /// </summary>
        private String mDBName;
        #endregion
        
        #region overrides

        public override String GetObjectName()
        {
            return mName;
        }

        public override void SetObjectName(String name)
        {
            // An unchanged name returns early and fires no event. Otherwise the new name is
            // resolved at once; for example, a rename to an unknown name sets NotFound and fires
            // NotFound.
            if (mName != name)
            {
                mName = name;
                if (EnvVar == null)
                    CurrentState = DBChangeResult.NotFound;
                else
                    CurrentState = DBChangeResult.NoChange;
                // A rename that still resolves is reported as Changed so listeners refresh, while
                // CurrentState itself stays NoChange.
                DBChangeResult sendState = (CurrentState == DBChangeResult.NoChange) ? DBChangeResult.Changed : CurrentState;
                FireValueObjectChange(sendState);
            }
        }

        /// <summary>
        /// This name is the key for the database lookup, equality and hashing. In the shown code it
        /// is set only by the constructors, the persistence read and SetObjectName.
        /// </summary>
        private String mName;
        #endregion

        /// <summary>
        /// Built like a MoreObjectInfo name with the node qualifier but without the database name.
        /// The qualification position comes from the global NameDisplaySettings for this object
        /// type, not from a parameter.
        /// </summary>
        protected override String DoGetFirstTooltipLine()
        {
            String firstLine = cQualifierPrefix;
            Vector.COMdbLib.IEnvVar ev = EnvVar;
            if (ev != null && ev.Nodes.Count > 0)
            {
                String nodeInfo = ev.Nodes[0].Name;
                if (!String.IsNullOrEmpty(nodeInfo))
                {
                    firstLine += DEFAULT_QUAL;
                    firstLine += nodeInfo;
                }
            }
                                    
            if (NameDisplaySettings.Instance.QualificationPosition[NameDisplayObjectType] == NameQualificationPosition.Before)
            {
                firstLine += DEFAULT_QUAL;
                firstLine += mName;
                return firstLine;
            }

            // The prefix is never empty, so in the after form BEFORE_RIGHT_QUAL is always added.
            // For example, node "Gw" gives name + BEFORE_RIGHT_QUAL + "EnvVar" + DEFAULT_QUAL +
            // "Gw".
            String qualifiedName = mName;
            qualifiedName += BEFORE_RIGHT_QUAL;
            qualifiedName += firstLine;
            
            return qualifiedName;
        }

        public override String GetItemTypeName()
        {
            return Resources.EnvVarType;
        }

        protected override String DoGetSecondTooltipLine()
        {
            // The item type name is followed by the database name in parentheses only when one is
            // set; for example, "(Body)" is appended for database "Body".
            String result = GetItemTypeName();
            if (!String.IsNullOrEmpty(mDBName))
                result += " (" + mDBName + ")";
            return result;
        }
        public void DatabaseChangedPrior()
        {
            //the environment variables cannot be "changed",
            //they just get renamed...
            DBChangeResult newState = (EnvVar == null) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
            // Here a resolving variable reports NoChange, not Changed, unlike SetObjectName.
            CurrentState = newState;
            // The event fires on every notification, even when the state is the same as before, so
            // listeners are told about every prior database change.
            FireValueObjectChange(newState);
        }
    }
}
