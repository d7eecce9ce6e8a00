/*
 * Refers to a control variable in the current parameter scope by its fully qualified name and
 * looks it up again after scope or context changes. The name is the only persisted data. It comes
 * from symbol data, a persistent string or serialization info, and each constructor then runs
 * DoCheckDBConnection, which stores the match in mVarPropObject. While registered with the
 * context's ParameterScopeChange, a scope change triggers a new lookup and raises an event only if
 * the state differs. Name and Namespace come from the found variable when there is one, otherwise
 * they are split out of the stored name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using System.Runtime.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    [Serializable, Versionable(1, 0, 0)]
    internal class ConfiguredVariantProperty : ConfiguredValueObjectBase,
                                               IParameterScopeChangeClient,
                                               IEventProxyClient,
                                               IConfiguredVariantProperty
    {
        /// <summary>
        /// Tag and version used by FillDataFromPersistentString and GetPersistentString.
        /// </summary>
        public static readonly string PERSISTENCY_TAG = "VarProp";
        private const int PERSISTENCY_VERSION = 1;

        /// <summary>
        /// Last lookup result; null while the name is not found or no scope exists. It decides
        /// Name, Namespace and the type fields of the symbol data.
        /// </summary>
        private IControlVariable mVarPropObject;
        private string mFullQualifiedName;

        /// <summary>
        /// Uses the first non-empty of FullName, Name and DatabaseName.
        /// </summary>
        public ConfiguredVariantProperty(SymbolSelectionItem symbolData)
        {
            this.FullQualifiedName = symbolData.FullName;
            if (string.IsNullOrEmpty(this.FullQualifiedName))
            {
                this.FullQualifiedName = symbolData.Name;
            }
            if (string.IsNullOrEmpty(this.FullQualifiedName))
            {
                this.FullQualifiedName = symbolData.DatabaseName;
            }
            CurrentState = DoCheckDBConnection();
        }

        public ConfiguredVariantProperty(string persistentString)
        {
            FillDataFromPersistentString(persistentString);
            CurrentState = DoCheckDBConnection();
        }

        public ConfiguredVariantProperty(SerializationInfo info, StreamingContext context)
              : base(info, context)
        {
            FillDataFromPersistentString(info.GetString(ConfiguredObjectBase.PERSISTENCY_KEY));
            CurrentState = DoCheckDBConnection();
        }

        /// <summary>
        /// Unregisters from the old context's scope notifications; OnContextChanged registers with
        /// the new one, so the two calls stay paired.
        /// </summary>
        protected override void OnContextChanging()
        {
            Context.ParameterScopeChange.RemoveClient(this);
        }

        protected override void OnContextChanged(bool init)
        {
            Context.ParameterScopeChange.AddClient(this);
            // The initial setup skips the lookup; later context switches redo it.
            if (!init)
            {
                CurrentState = DoCheckDBConnection();
            }
        }


        /// <summary>
        /// Raises an event only when the state differs, e.g. NotFound to Changed when the variable
        /// appears in the new scope.
        /// </summary>
        public void ParameterScopeChanged()
        {
            DBChangeResult oldState = CurrentState;
            CurrentState = DoCheckDBConnection();
            if (CurrentState != oldState)
            {
                FireValueObjectChange(CurrentState);
            }
        }

        /// <summary>
        /// Reads the tag, the version and one value, the full name; the version read here is not
        /// checked.
        /// </summary>
        private void FillDataFromPersistentString(string persistentString)
        {
            PersistentDataRead persReader = new PersistentDataRead(persistentString);
            int objectVersion;
            persReader.BeginObject(PERSISTENCY_TAG, out objectVersion);
            string fullName;
            persReader.GetPersValue(out fullName);
            FullQualifiedName = fullName;
            persReader.EndObject();
        }

        public override string GetPersistentString()
        {
            PersistentDataWrite persWriter = new PersistentDataWrite();
            persWriter.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            persWriter.AddPersValue(FullQualifiedName);
            persWriter.EndObject();
            return persWriter.GetPersistentString();
        }

        /// <summary>
        /// Name and FullQualifiedName fill the common fields. ID and VariableType follow the found
        /// variable's value type: double 2, number 1 (int64), text 3, array 4, anything else 0
        /// (implicit). Without a variable only VT_implicit is set and ID is not assigned here.
        /// </summary>
        public override SymbolSelectionItem GetSymbolicData()
        {
            SymbolSelectionItem symbolData = new SymbolSelectionItem();
            ConfiguredParameterHelper.InitializeSSI(ref symbolData, Name, FullQualifiedName, SymbolItemType.VariantProperty);
            if (mVarPropObject != null)
            {
                switch(mVarPropObject.ValueType)
                {
                    case CtrlVarValueType.cvtDouble:
                        symbolData.ID = 2;
                        symbolData.VariableType = SymbolVariableType.VT_double;
                        break;
                    case CtrlVarValueType.cvtNumber:
                        symbolData.ID = 1;
                        symbolData.VariableType = SymbolVariableType.VT_int64;
                        break;
                    case CtrlVarValueType.cvtText:
                        symbolData.ID = 3;
                        symbolData.VariableType = SymbolVariableType.VT_string;
                        break;
                    case CtrlVarValueType.cvtArray:
                        symbolData.ID = 4;
                        symbolData.VariableType = SymbolVariableType.VT_implicitArray;
                        break;
                    default:
                        symbolData.ID = 0;
                        symbolData.VariableType = SymbolVariableType.VT_implicit;
                        break;
                }
            } else
            {
                symbolData.VariableType = SymbolVariableType.VT_implicit;
            }
            return symbolData;
        }

        public override bool Equals(IConfiguredValueObject other)
        {
            return ConfiguredParameterHelper.Equals(this, other as ConfiguredVariantProperty);
        }

        public override int GetHashCode()
        {
            return ConfiguredParameterHelper.GetHashCode(this);
        }

        public override string GetItemTypeName()
        {
            return Resources.VariantPropertyType;
        }

        protected override string DoGetSecondTooltipLine()
        {
            return GetItemTypeName();
        }

        #region IConfiguredVariantProperty

        public override ObjectTypeForNameDisplay NameDisplayObjectType
        {
            get 
            {
                return ConfiguredParameterHelper.ObjectTypeForNameDisplay_Parameter;
            }
        }

        protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
        {
            return ConfiguredParameterHelper.DoGetNameForDisplay(this, GetObjectName(), string.Empty, NameDisplayObjectType, displayType, qualification, qualifiers, Context);
        }

        public override string GetObjectName()
        {
            return Name;
        }

        /// <summary>
        /// Keeps the current namespace and joins it with the new name through DEFAULT_QUAL, e.g.
        /// namespace "A" and name "b" give "A"+DEFAULT_QUAL+"b". Renaming to the same name does
        /// nothing.
        /// </summary>
        public override void SetObjectName(string name)
        {
            if (name != Name)
            {
                if (!string.IsNullOrEmpty(Namespace))
                {
                    FullQualifiedName = Namespace + DEFAULT_QUAL + name;
                }
                else
                {
                    FullQualifiedName = name;
                }
                CurrentState = DoCheckDBConnection();
                // NoChange is reported as Changed, so that listeners are notified of the
                // rename even when the check itself reports no change.
                DBChangeResult change = CurrentState == DBChangeResult.NoChange ? DBChangeResult.Changed : CurrentState;
                FireValueObjectChange(change);
            }
        }
  
        /// <summary>
        /// Clears the cached variable and searches the current scope by full name. Returns NotFound
        /// if nothing is found, and Changed if found while CurrentState was NotFound, otherwise
        /// NoChange. This relies on CurrentState still holding the previous state, so callers
        /// assign the result only after the call.
        /// </summary>
        protected DBChangeResult DoCheckDBConnection()
        {
            mVarPropObject = null;
            IParameterScope scope = Context.ParameterManager.ParameterScope;
            if (scope != null)
            {
                mVarPropObject = scope.ControlVariables.GetControlVariableByFullyQualifiedName(mFullQualifiedName);
            }

            if (mVarPropObject != null)
            {
                return CurrentState != DBChangeResult.NotFound
                    ? DBChangeResult.NoChange
                    : DBChangeResult.Changed;
            }
            else
            {
                return DBChangeResult.NotFound;
            }
        }

        /// <summary>
        /// Variable's own name if found, otherwise the name part split from the stored full name.
        /// </summary>
        public string Name
        {
            get 
            {
                if (mVarPropObject != null)
                {
                    return mVarPropObject.Name;
                }
                else
                {
                    return ConfiguredParameterHelper.SplitParameterFullName(mFullQualifiedName, false);
                }
            }
        }
        
        /// <summary>
        /// Same fallback as Name, but taking the namespace part of the full name.
        /// </summary>
        public string Namespace
        {
            get
            {
                if (mVarPropObject != null)
                {
                    return mVarPropObject.Namespace;
                }
                else
                {
                    return ConfiguredParameterHelper.SplitParameterFullName(mFullQualifiedName, true);
                }
            }
        }

        public string FullQualifiedName
        {
            get
            {
                return mFullQualifiedName;
            }
            // Only stores the value; callers run DoCheckDBConnection themselves afterwards.
            protected set
            {
                mFullQualifiedName = value;
            }
        }

        public IControlVariable VarPropObject
        {
            get
            {
                return mVarPropObject;
            }
        }

        public override IValueObject CreateValueObject()
        {
            return new VariantPropertyValueObject(this);
        }

        #region IConfiguredParameterObject Members

        /// <summary>
        /// Fixed values: no default selector, Selectors returns null rather than an empty sequence,
        /// and the object is never multi-record.
        /// </summary>
        public bool HasDefaultSelector
        {
            get { return false; }
        }

        public IEnumerable<ISelector> Selectors
        {
            get { return null; }
        }

        public bool IsMultiRecord
        {
            get { return false; }
        }

        #endregion

        #endregion
    }
}
