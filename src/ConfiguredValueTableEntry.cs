/*
 * Wraps another configured value object and picks one entry of its value table, matched by
 * description text. Each constructor (from symbol data, a persistent string or serialization info)
 * fills mDescription and mValueObject, subscribes to the wrapped object's change event, and then
 * runs DoCheckDBConnection. That method looks up the entry and caches it in mValueTableEntry. In
 * both symbol data and the persistent form, the description travels next to the wrapped object's
 * own data, and GetSymbolicData reverses the packing done by InitFromSymbolicData.
 */
using System;
using System.Linq;
using System.Text;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;
using System.Runtime.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    [Serializable, Versionable(1, 0, 0)]
    internal class ConfiguredValueTableEntry: ConfiguredValueObjectBase, IConfiguredValueTableEntry
    {
        #region Fields

        /// <summary>
        /// Splits description from the wrapped object's name at the first occurrence, e.g. FullName
        /// "Desc.Sig" gives description "Desc" and wrapped FullName "Sig".
        /// </summary>
        internal static readonly string VTE_SEPARATOR = ".";

        /// <summary>
        /// Tag and version written by GetPersistentString and expected by
        /// InitDataFromPersistentString.
        /// </summary>
        public static readonly string PERSISTENCY_TAG = "VTE";
        private const int PERSISTENCY_VERSION = 1;

        /// <summary>
        /// Key compared with == (ordinal string equality) against each entry's Description; it also
        /// serves as this object's name.
        /// </summary>
        private string mDescription;

        /// <summary>
        /// Object whose value table is searched; its change event is subscribed in every
        /// constructor and removed in Dispose.
        /// </summary>
        private IConfiguredValueObject mValueObject;

        /// <summary>
        /// Result of the last lookup; cleared at the start of each DoCheckDBConnection, so it is
        /// null whenever the state is NotFound.
        /// </summary>
        private IValueTableEntry mValueTableEntry;

        #endregion // Fields

        #region Constructors/Destructor
        
        public ConfiguredValueTableEntry(SymbolSelectionItem symbolData)
        {
            InitFromSymbolicData(symbolData);
            mValueObject.ConfiguredObjectChanged += new EventHandler<ConfiguredObjectChangedEventArgs>(mValueObject_ConfiguredObjectChanged);
            CurrentState = DoCheckDBConnection();
        }

        /// <summary>
        /// Re-resolves the entry and always forwards the new state, even when it equals the
        /// previous one.
        /// </summary>
        void mValueObject_ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs e)
        {
            CurrentState = DoCheckDBConnection();
            FireValueObjectChange(CurrentState);
        }

        public ConfiguredValueTableEntry(string persistentString)
        {
            InitDataFromPersistentString(persistentString);
            mValueObject.ConfiguredObjectChanged += new EventHandler<ConfiguredObjectChangedEventArgs>(mValueObject_ConfiguredObjectChanged);
            CurrentState = DoCheckDBConnection();
        }

        /// <summary>
        /// Reads the same persistent string format that GetPersistentString produces, stored under
        /// PERSISTENCY_KEY.
        /// </summary>
        public ConfiguredValueTableEntry(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            InitDataFromPersistentString(info.GetString(ConfiguredObjectBase.PERSISTENCY_KEY));
            mValueObject.ConfiguredObjectChanged += new EventHandler<ConfiguredObjectChangedEventArgs>(mValueObject_ConfiguredObjectChanged);
            CurrentState = DoCheckDBConnection();
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            if (disposing)
            {
                // Detaching the handler stops the wrapped object from calling back into a disposed
                // instance.
                mValueObject.ConfiguredObjectChanged -= mValueObject_ConfiguredObjectChanged;
            }
        }

        #endregion // Constructors/Destructor

        #region Methods
        
        /// <summary>
        /// Returns NotFound if the wrapped object is missing or its own check reports NotFound;
        /// otherwise it searches a temporary value object's table. Returns NoChange when an entry
        /// is found, NotFound otherwise, and never returns Changed. If several entries share the
        /// description, the first wins.
        /// </summary>
        private DBChangeResult DoCheckDBConnection()
        {
            mValueTableEntry = null;
            if (mValueObject == null)
            {
                return DBChangeResult.NotFound; // not created yet
            }
            if (mValueObject.CheckDBConnection() == DBChangeResult.NotFound)
            {
                return DBChangeResult.NotFound;
            }

            // The temporary value object is disposed after the lookup; only the entry reference is
            // kept.
            using (IValueObject valueObject = mValueObject.CreateValueObject() )
            {
                if (valueObject != null)
                {
                    IValueTable table = valueObject.ValueTable;
                    if ( table != null)
                    {
                        mValueTableEntry = table.GetEntries().FirstOrDefault(vte => vte.Description == mDescription);
                    }
                }
            }
            return mValueTableEntry != null ? DBChangeResult.NoChange : DBChangeResult.NotFound;
        }

        /// <summary>
        /// Expected layout: tag and version, description, a count, then that many values. The
        /// values are re-joined into the wrapped object's persistent string with SEPARATOR after
        /// each one, e.g. count 2 with "a","b" gives "a"+SEP+"b"+SEP.
        /// </summary>
        private void InitDataFromPersistentString(string persistentString)
        {
            PersistentDataRead persReader = new PersistentDataRead(persistentString);
            int objectVersion;
            persReader.BeginObject(PERSISTENCY_TAG, out objectVersion);
            persReader.GetPersValue(out mDescription);
            uint valueCount;
            persReader.GetPersValue(out valueCount);
            
            string valueObjectPersistentString = string.Empty;
            for (uint veLoop = 0; veLoop < valueCount; ++veLoop)
            {
                string valueData;
                persReader.GetPersValue(out valueData);
                valueObjectPersistentString += valueData + PersistentData.SEPARATOR;
            }

            // The factory rebuilds the wrapped object from the re-joined string; a result of
            // another type becomes null through the as-cast.
            mValueObject = StandaloneConfiguredValueObjectFactory.CreateObjectFromPersistentStringInternal(valueObjectPersistentString) as IConfiguredValueObject;

            persReader.EndObject();
        }

        #endregion // Methods

        #region IConfiguredValueObject Members

        /// <summary>
        /// Writes the wrapped object's whole string as a single value, preceded by the number of
        /// SEPARATOR-delimited pieces it contains; the reader uses that number to know how many
        /// values to collect. Returns null without a wrapped object.
        /// </summary>
        public override string GetPersistentString()
        {
            if (mValueObject == null)
            {
                return null;
            }
            string valueObjectPersistentString = mValueObject.GetPersistentString();
            // E.g. a string "x"+SEP+"y" splits into 2 pieces.
            int valueCount = valueObjectPersistentString.Split(PersistentData.SEPARATOR).Count();
            
            PersistentDataWrite persWriter = new PersistentDataWrite();
            persWriter.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
            persWriter.AddPersValue(mDescription);
            persWriter.AddPersValue(valueCount);
            persWriter.AddPersValue(valueObjectPersistentString);
            persWriter.EndObject();
            return persWriter.GetPersistentString();
        }

        /// <summary>
        /// Input BusType packs the wrapped item type in its upper 16 bits and the real bus type in
        /// the lower 16, e.g. 0x00030001 gives ItemType 3 and BusType 1. The description prefix is
        /// then cut from FullName and DatabaseName before the wrapped object is created.
        /// </summary>
        private void InitFromSymbolicData(SymbolSelectionItem symbolData)
        {
	        uint busTypeVal;
            SymbolSelectionItem newSymbolData = new SymbolSelectionItem();
            busTypeVal = (uint)symbolData.BusType;
            newSymbolData.ItemType = (SymbolItemType)((busTypeVal >> 16) & 0xFFFF);
            newSymbolData.ID = symbolData.ID;
            newSymbolData.BusType = (BusType)(busTypeVal & 0xFFFF);
            newSymbolData.DatabaseName = symbolData.DatabaseName;
            newSymbolData.EnvVarName = symbolData.EnvVarName;
            newSymbolData.MessageName = symbolData.MessageName;
            newSymbolData.NodeName = symbolData.NodeName;
            newSymbolData.SignalName = symbolData.SignalName;
            newSymbolData.NetworkName = symbolData.NetworkName;

            int vteIndex;
            if (!String.IsNullOrEmpty(symbolData.FullName))
            {
                // Everything before the first separator is the description; the remainder becomes
                // the wrapped FullName.
                vteIndex = symbolData.FullName.IndexOf(VTE_SEPARATOR);
                mDescription = symbolData.FullName.Substring(0, vteIndex);
                newSymbolData.FullName = symbolData.FullName.Substring(vteIndex + VTE_SEPARATOR.Length);
            }
            vteIndex = symbolData.DatabaseName.IndexOf(VTE_SEPARATOR);
            // Requires a non-empty prefix, so a separator at index 0 leaves DatabaseName
            // unchanged; the DatabaseName prefix supplies the description only when FullName gave
            // none.
            if (vteIndex > 0)
            {
                if (String.IsNullOrEmpty(mDescription))
                {
                    mDescription = symbolData.DatabaseName.Substring(0, vteIndex);
                }
                // Same index is valid here because newSymbolData.DatabaseName was copied from
                // symbolData.DatabaseName above.
                newSymbolData.DatabaseName = newSymbolData.DatabaseName.Substring(vteIndex + VTE_SEPARATOR.Length);
            }
            mValueObject = StandaloneConfiguredValueObjectFactory.CreateConfiguredObjectInternal(newSymbolData, SysVarHandling.Default) as IConfiguredValueObject;
        }

        /// <summary>
        /// Reverses InitFromSymbolicData: the wrapped item type goes into the upper 16 bits
        /// (ItemType 3, BusType 1 gives 0x00030001), the item type becomes ValueTableEntry, and the
        /// description plus separator is prefixed to FullName and DatabaseName.
        /// </summary>
        public override SymbolSelectionItem GetSymbolicData()
        {
            if (mValueObject == null)
            {
                return null;
            }
            SymbolSelectionItem ret = mValueObject.GetSymbolicData();
            uint busTypeVal = (uint)ret.BusType & 0xFFFF | (((uint)ret.ItemType & 0xFFFFu) << 16);
            ret.ItemType = SymbolItemType.ValueTableEntry;
            ret.BusType = (BusType)busTypeVal;
            ret.FullName = mDescription + VTE_SEPARATOR + ret.FullName;
            ret.DatabaseName = mDescription + VTE_SEPARATOR + ret.DatabaseName;
            return ret;
        }
 
        public override IValueObject CreateValueObject()
        {
            return new ValueTableEntryValueObject(this);
        }

        /// <summary>
        /// Needs the same type, the same description and equal wrapped objects; a null wrapped
        /// object on this side yields false.
        /// </summary>
        public override bool Equals(IConfiguredValueObject other)
        {
            ConfiguredValueTableEntry otherVTE = other as ConfiguredValueTableEntry;
            if (otherVTE == null)
            {
                return false;
            }
            return this.mDescription == otherVTE.mDescription && this.mValueObject != null && this.mValueObject.Equals(otherVTE.mValueObject);
        }

        /// <summary>
        /// XORs the description hash with the wrapped object's hash, using -1 when there is no
        /// wrapped object.
        /// </summary>
        public override int GetHashCode()
        {
            return this.mDescription.GetHashCode() ^ (this.mValueObject != null ? this.mValueObject.GetHashCode() : -1);
        }

        public override string GetObjectName()
        {
            return mDescription;
        }

        /// <summary>
        /// A new description selects a different entry, so the lookup is redone; no change event is
        /// fired here.
        /// </summary>
        public override void SetObjectName(string name)
        {
            mDescription = name;
            CurrentState = DoCheckDBConnection();
        }

        /// <summary>
        /// Wrapped object's first tooltip line, then "." and the description.
        /// </summary>
        protected override string DoGetFirstTooltipLine()
        {
            return mValueObject.GetFirstTooltipLine() + "." + mDescription;
        }
        public override string GetItemTypeName()
        {
            return Resources.ValueTableEntryType;
        }

        protected override string DoGetSecondTooltipLine()
        {
            return this.GetItemTypeName();
        }
        #endregion // IConfiguredValueObject Members

        #region IConfiguredValueTableEntry Members

        public override ObjectTypeForNameDisplay NameDisplayObjectType
        {
            get
            {
                return ObjectTypeForNameDisplay.SysVar;
            }
        }

        /// <summary>
        /// The description alone is shown whatever display type or qualification is requested; null
        /// without a wrapped object.
        /// </summary>
        protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
        {
            if (mValueObject == null)
            {
                return null;
            }
            return mDescription;
        }

        protected override void OnContextChanging()
        {
            // empty
        }
       
        /// <summary>
        /// The initial context setup skips the lookup; later context changes re-resolve the entry.
        /// </summary>
        protected override void OnContextChanged(bool init)
        {
            if (!init)
            {
                CurrentState = DoCheckDBConnection();
            }
        }

        public IValueTableEntry ValueTableEntry
        {
            get { return mValueTableEntry; }
        }

        public IConfiguredValueObject ValueObject
        {
            get { return mValueObject; }
        }

        #endregion // IConfiguredValueTableEntry Members
    }
}
