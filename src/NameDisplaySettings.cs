/*
 * Holds per-object-type name display settings in one shared instance, created on first access to
 * Instance and filled with defaults by its constructor. Each kind of setting is a
 * SettingsByType<T> with one slot per ObjectTypeForNameDisplay value. The public properties
 * forward to the SerializableSettings object in AllSettings, so assigning AllSettings, for example
 * a deserialized one, swaps every setting at once. Both nested types implement ISerializable with
 * a version entry, and when stored data lacks entries they fill them through GetDefaultValue on
 * the shared instance. The setters announce nothing; callers raise SettingsChanged through
 * FireSettingsChanged.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
    public class NameDisplaySettings
    {
        #region Private Variables
        /// <summary>
        /// Set by the Instance getter on first use; no shown code replaces it afterwards.
        /// </summary>
        private static NameDisplaySettings sInstance;
        #endregion

        #region Public Accessors
        public static NameDisplaySettings Instance
        {
            get
            {
                if (sInstance == null)
                {
                    sInstance = new NameDisplaySettings();
                }

                return sInstance;
            }
        }

        /// <summary>
        /// Each access reads AllSettings anew, so a table reference kept by a caller still points
        /// at the old table after AllSettings is replaced.
        /// </summary>
        public SettingsByType<NameDisplayType> DisplayType
        {
            get
            {
                return AllSettings.DisplayTypeSettings;
            }
        }

        public SettingsByType<NameQualificationPosition> QualificationPosition
        {
            get
            {
                return AllSettings.QualificationPositionSettings;
            }
        }

        public SettingsByType<NameShortenizationRule> ObjectNameShortenizationRule
        {
            get
            {
                return AllSettings.ObjectNameShortenizationRuleSettings;
            }
        }

        /// <summary>
        /// Kept apart from ObjectNameShortenizationRule with tag 1 instead of 0, since both hold
        /// NameShortenizationRule and GetDefaultValue can only tell their defaults apart by tag.
        /// </summary>
        public SettingsByType<NameShortenizationRule> QualifiersShortenizationRule
        {
            get
            {
                return AllSettings.QualifiersShortenizationRuleSettings;
            }
        }
        /// <summary>
        /// The only table created as a flags enum, so any combination of bits can be stored and
        /// serialized per object type.
        /// </summary>
        public SettingsByType<QualifiersForNameDisplay> QualifiersForCustomDisplay
        {
            get
            {
                return AllSettings.QualifiersForCustomDisplay;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Makes "::Ns::Sub" and "Ns::Sub" the same key by dropping one leading "::"; only the
        /// first pair goes, so "::::X" becomes "::X".
        /// </summary>
        private static string CutFirstColons(string svNamespace)
        {
            return svNamespace.StartsWith("::") ? svNamespace.Substring(2) : svNamespace;
        }

        /// <summary>
        /// Normalizes the argument the same way entries are stored, so both spellings of a
        /// namespace find the same entry.
        /// </summary>
        public bool ISVNamespaceShownInCustomSetting(string svNamespace)
        {
            return !AllSettings.InvisibleSVNamespacesInCustom.Contains(CutFirstColons(svNamespace));
        }

        /// <summary>
        /// Returns a copy, so changes to the list do not reach the stored set; entries come out in
        /// the set's sorted order and without a leading "::".
        /// </summary>
        public IList<string> GetSVNamespacesNotShownInCustomSetting()
        {
            return new List<string>(AllSettings.InvisibleSVNamespacesInCustom);
        }

        /// <summary>
        /// Replaces the whole set: it is cleared first, then each name is added without a leading
        /// "::", so names differing only in that prefix collapse to one entry. No SettingsChanged
        /// is raised.
        /// </summary>
        public void SetSVNamespacesNotShownInCustomSetting(IList<string> namespacesNotShown)
        {
            AllSettings.InvisibleSVNamespacesInCustom.Clear();
            foreach (string svNamespace in namespacesNotShown)
            {
                AllSettings.InvisibleSVNamespacesInCustom.Add(CutFirstColons(svNamespace));
            }
        }

        /// <summary>
        /// Overwrites all five per-type tables with defaults through SetDefaults; the set of hidden
        /// namespaces is left unchanged.
        /// </summary>
        public void ResetToDefaults()
        {
            // Every object type before NrOfObjectTypes has a slot in the arrays of SettingsByType.
            for (int objectType = 0; objectType < (int)ObjectTypeForNameDisplay.NrOfObjectTypes; objectType++)
            {
                SetDefaults((ObjectTypeForNameDisplay)objectType);
            }
        }
        #endregion

        #region Inner Settings Types
        /// <summary>
        /// One value of T per object type, stored in an array indexed by the enum's integer value.
        /// The tag picks which default GetDefaultValue supplies when two tables share T, and the
        /// flags switch chooses the serialized form: integers for flags enums, member names for
        /// others.
        /// </summary>
        [Serializable]
        [Versionable(1, 1, 0)]
        public class SettingsByType<T> : ISerializable where T : struct
        {
            #region Private Variables
            /// <summary>
            /// Field initializers also run before the serialization constructor, so the array
            /// always has NrOfObjectTypes slots whatever count the stored data holds.
            /// </summary>
            private readonly T[] mSettings = new T[(int)ObjectTypeForNameDisplay.NrOfObjectTypes];
            private readonly int mTag;
            private readonly bool mIsFlagsEnum;
            #endregion

            #region Public Accessors
            /// <summary>
            /// Casts the object type to an array index; a value outside 0 to NrOfObjectTypes − 1
            /// throws IndexOutOfRangeException.
            /// </summary>
            public T this[ObjectTypeForNameDisplay objectType]
            {
                get
                {
                    return mSettings[(int)objectType];
                }
                set
                {
                    mSettings[(int)objectType] = value;
                }
            }
            #endregion

            #region Serialization
            /// <summary>
            /// Writes version 1.1.0, tag, flags switch and slot count, then one entry per slot
            /// under "Type0", "Type1" and so on; the deserialization constructor reads the same
            /// keys.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("SerializationVersion", new SerializationVersion(1, 1, 0));
                info.AddValue("Tag", mTag);
                info.AddValue("IsFlagsEnum", mIsFlagsEnum);
                info.AddValue("NrOfTypes", mSettings.Length);
                for (int i = 0; i < mSettings.Length; ++i)
                {
                    if (mIsFlagsEnum)
                    {
                        // Stored as Int32 so bit combinations that have no single member name
                        // still round-trip.
                        info.AddValue("Type" + i, ((IConvertible)mSettings[i]).ToInt32(CultureInfo.InvariantCulture));
                    }
                    else
                    {
                        // Enum.GetName gives null for a value that is no defined member; on
                        // reading, a name that does not parse falls back to the default for that
                        // slot.
                        info.AddValue("Type" + i, Enum.GetName(typeof(T), mSettings[i]));
                    }
                }
            }
            #endregion

            #region Serialization Constructor
            /// <summary>Constructor</summary>
            /// <param name="tag">To distinguish two BYTE-based Enum sets</param>
            /// <param name="isFlagsEnum">Flag for the value treatment</param>
            /// <remarks>
            /// FlagsEnum can contain every combination.
            /// Invalid values are not checked with Enum.IsDefined when deserialized.
            /// </remarks>
            public SettingsByType(int tag, bool isFlagsEnum)
            {
                mTag = tag;
                mIsFlagsEnum = isFlagsEnum;
            }

            /// <summary>
            /// Fills every slot from GetDefaultValue with this table's tag; going through
            /// NameDisplaySettings.Instance creates the shared instance if it does not exist yet.
            /// </summary>
            public void Reset()
            {
                for (int i = 0; i < mSettings.Length; ++i)
                {
                    mSettings[i] = NameDisplaySettings.Instance.GetDefaultValue<T>((ObjectTypeForNameDisplay)i, mTag);
                }
            }

            private SettingsByType(SerializationInfo info, StreamingContext context)
            {
                SerializationVersion version = (SerializationVersion)info.GetValue("SerializationVersion", typeof(SerializationVersion));
                // Data older than 1.1.0 has no Tag or IsFlagsEnum entries, so tag 0 and name-based
                // values are assumed.
                if (version >= new SerializationVersion(1, 1, 0))
                {
                    mTag = info.GetInt32("Tag");
                    mIsFlagsEnum = info.GetBoolean("IsFlagsEnum");
                }
                else
                {
                    // old serialization string does not contain the tag
                    mTag = 0;
                    mIsFlagsEnum = false;
                }
                int numberOfTypesInStorage = info.GetInt32("NrOfTypes");
                // Stored data may hold fewer types than NrOfObjectTypes. Missing entries get
                // defaults, and stored entries beyond it are ignored.
                for (int i = 0; i < mSettings.Length; ++i)
                {
                    if (i < numberOfTypesInStorage)
                    {
                        if (mIsFlagsEnum)
                        {
                            // Flags Enums are not checked with Enum.IsDefined on purpose
                            // because we want to be able to read all legal combinations
                            mSettings[i] = (T)Enum.ToObject(typeof(T), info.GetInt32("Type" + i));
                        }
                        else
                        {
                            T parsedEnum;
                            var parsedValue = info.GetString("Type" + i);
                            // A string that names no member falls back to the default for this
                            // object type and tag instead of failing the whole load.
                            if (Enum.TryParse(parsedValue, out parsedEnum))
                            {
                                mSettings[i] = parsedEnum;
                            }
                            else
                            {
                                mSettings[i] = NameDisplaySettings.Instance.GetDefaultValue<T>((ObjectTypeForNameDisplay)i, mTag);
                            }
                        }
                    }
                    else
                    {
                        mSettings[i] = NameDisplaySettings.Instance.GetDefaultValue<T>((ObjectTypeForNameDisplay)i, mTag);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Groups the five per-type tables and the set of namespaces hidden in custom display into
        /// one object; this is what AllSettings holds and what is serialized.
        /// </summary>
        [Serializable]
        [Versionable(1, 1, 0)]
        public class SerializableSettings : ISerializable
        {
            #region Private Variables
            private readonly SettingsByType<NameDisplayType> mDisplayTypeSettings;
            private readonly SettingsByType<NameQualificationPosition> mQualificationPositionSettings;
            private readonly SettingsByType<NameShortenizationRule> mObjectNameShortenizationRuleSettings;
            private readonly SettingsByType<NameShortenizationRule> mQualifiersShortenizationRuleSettings;
            private readonly SettingsByType<QualifiersForNameDisplay> mQualifiersForCustomDisplay;
            private readonly SortedSet<string> mInvisibleSVNamespacesInCustom;
            #endregion

            #region Internal Accessors
            internal SettingsByType<NameDisplayType> DisplayTypeSettings
            {
                get { return mDisplayTypeSettings; }
            }

            internal SettingsByType<NameQualificationPosition> QualificationPositionSettings
            {
                get { return mQualificationPositionSettings; }
            }

            internal SettingsByType<NameShortenizationRule> ObjectNameShortenizationRuleSettings
            {
                get { return mObjectNameShortenizationRuleSettings; }
            }

            internal SettingsByType<NameShortenizationRule> QualifiersShortenizationRuleSettings
            {
                get { return mQualifiersShortenizationRuleSettings; }
            }

            internal SettingsByType<QualifiersForNameDisplay> QualifiersForCustomDisplay
            {
                get { return mQualifiersForCustomDisplay; }
            }

            internal SortedSet<string> InvisibleSVNamespacesInCustom
            {
                get { return mInvisibleSVNamespacesInCustom; }
            }
            #endregion

            #region Constructor
            /// <summary>
            /// Creates the tables without filling them, so slots hold the enum's zero value until
            /// ResetToDefaults or Reset runs. Tag 1 marks the qualifier rules so their defaults
            /// differ from the object-name rules.
            /// </summary>
            internal SerializableSettings()
            {
                mDisplayTypeSettings = new SettingsByType<NameDisplayType>(0, false);
                mQualificationPositionSettings = new SettingsByType<NameQualificationPosition>(0, false);
                mObjectNameShortenizationRuleSettings = new SettingsByType<NameShortenizationRule>(0, false);
                mQualifiersShortenizationRuleSettings = new SettingsByType<NameShortenizationRule>(1, false);
                mQualifiersForCustomDisplay = new SettingsByType<QualifiersForNameDisplay>(0, true);

                mInvisibleSVNamespacesInCustom = new SortedSet<string>();
            }
            #endregion

            #region Serialization
            /// <summary>
            /// These key names must match the ones the deserialization constructor reads; renaming
            /// one makes data written with the old key unreadable there.
            /// </summary>
            public void GetObjectData(SerializationInfo info, StreamingContext context)
            {
                info.AddValue("SerializationVersion", new SerializationVersion(1, 1, 0));
                info.AddValue("DisplayTypes", mDisplayTypeSettings);
                info.AddValue("QualificationPositions", mQualificationPositionSettings);
                info.AddValue("ShortenizationRules", mObjectNameShortenizationRuleSettings);
                info.AddValue("QualifierShortenizationRules", mQualifiersShortenizationRuleSettings);
                info.AddValue("QualifiersForCustomDisplay", mQualifiersForCustomDisplay);
                info.AddValue("InvisibleSVNamespacesInCustom", mInvisibleSVNamespacesInCustom);
            }
            #endregion

            #region Serialization Constructor
            private SerializableSettings(SerializationInfo info, StreamingContext context)
            {
                mDisplayTypeSettings = (SettingsByType<NameDisplayType>)info.GetValue("DisplayTypes", typeof(SettingsByType<NameDisplayType>));
                mQualificationPositionSettings = (SettingsByType<NameQualificationPosition>)info.GetValue("QualificationPositions", typeof(SettingsByType<NameQualificationPosition>));
                mObjectNameShortenizationRuleSettings = (SettingsByType<NameShortenizationRule>)info.GetValue("ShortenizationRules", typeof(SettingsByType<NameShortenizationRule>));
                // The first three tables are read for every version; the version decides whether
                // the other three are read or rebuilt.
                SerializationVersion version = (SerializationVersion)info.GetValue("SerializationVersion", typeof(SerializationVersion));
                if (version >= new SerializationVersion(1, 1, 0))
                {
                    mQualifiersShortenizationRuleSettings = (SettingsByType<NameShortenizationRule>)info.GetValue("QualifierShortenizationRules", typeof(SettingsByType<NameShortenizationRule>));
                    mQualifiersForCustomDisplay = (SettingsByType<QualifiersForNameDisplay>)info.GetValue("QualifiersForCustomDisplay", typeof(SettingsByType<QualifiersForNameDisplay>));
                    mInvisibleSVNamespacesInCustom = (SortedSet<string>)info.GetValue("InvisibleSVNamespacesInCustom", typeof(SortedSet<string>));
                }
                else
                {
                    // Rebuilt with the same tags and flags switch as the normal constructor and
                    // reset to defaults, since the stored data holds none of them; the
                    // hidden-namespace set starts empty.
                    mQualifiersShortenizationRuleSettings = new SettingsByType<NameShortenizationRule>(1, false);
                    mQualifiersShortenizationRuleSettings.Reset();
                    mQualifiersForCustomDisplay = new SettingsByType<QualifiersForNameDisplay>(0, true);
                    mQualifiersForCustomDisplay.Reset();
                    mInvisibleSVNamespacesInCustom = new SortedSet<string>();
                }

            }
            #endregion
        }
        #endregion

        #region Events
        /// <summary>
        /// No member of this class raises it by itself; code that changes settings must call
        /// FireSettingsChanged.
        /// </summary>
        public event EventHandler<EventArgs> SettingsChanged;

        public void FireSettingsChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot leave a null to invoke.
            var handler = SettingsChanged;
            if (handler != null)
            {
                handler(this, new EventArgs());
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Private, so the only instance is the one Instance creates. AllSettings must be assigned
        /// before ResetToDefaults, because the properties SetDefaults writes through read
        /// AllSettings.
        /// </summary>
        private NameDisplaySettings()
        {
            AllSettings = new SerializableSettings();
            ResetToDefaults();
        }

        /// <summary>
        /// Uses the same default getters as GetDefaultValue, so constructor defaults and defaults
        /// filled in during deserialization agree.
        /// </summary>
        private void SetDefaults(ObjectTypeForNameDisplay objectType)
        {
            DisplayType[objectType] = GetDefaultDisplayType(objectType);
            QualificationPosition[objectType] = GetDefaultQualificationPosition(objectType);
            ObjectNameShortenizationRule[objectType] = GetDefaultObjectNameShortenizationRule(objectType);
            QualifiersShortenizationRule[objectType] = GetDefaultQualifiersShortenizationRule(objectType);
            QualifiersForCustomDisplay[objectType] = GetDefaultQualifiersForCustomDisplay(objectType);
        }

        /// <summary>
        /// Public setter: replacing this object changes what every property returns, but fires no
        /// SettingsChanged.
        /// </summary>
        public SerializableSettings AllSettings { get; set; }
        #endregion

        /// <summary>
        /// EnvVar and MostSignal default to showing only the object name; every other type uses
        /// Auto.
        /// </summary>
        public NameDisplayType GetDefaultDisplayType(ObjectTypeForNameDisplay objectType)
        {
            switch (objectType)
            {
                case ObjectTypeForNameDisplay.EnvVar:
                case ObjectTypeForNameDisplay.MostSignal:
                    return NameDisplayType.OnlyObjectName;
                default:
                    return NameDisplayType.Auto;
            }
        }

        public NameQualificationPosition GetDefaultQualificationPosition(ObjectTypeForNameDisplay objectType)
        {
            return NameQualificationPosition.Before;
        }

        public NameShortenizationRule GetDefaultObjectNameShortenizationRule(ObjectTypeForNameDisplay objectType)
        {
            return NameShortenizationRule.FromRight;
        }

        /// <summary>
        /// FromLeft for SysVar, XCPVar, VTSVar, StatisticsVar and Parameter, FromRight for the
        /// rest. With FromLeft, ShortenName keeps the qualifier's right end, the part next to the
        /// object name when qualifiers come before it.
        /// </summary>
        public NameShortenizationRule GetDefaultQualifiersShortenizationRule(ObjectTypeForNameDisplay objectType)
        {
            switch (objectType)
            {
                case ObjectTypeForNameDisplay.SysVar:
                    return NameShortenizationRule.FromLeft;
                case ObjectTypeForNameDisplay.XCPVar:
                    return NameShortenizationRule.FromLeft;
                case ObjectTypeForNameDisplay.VTSVar:
                    return NameShortenizationRule.FromLeft;
                case ObjectTypeForNameDisplay.StatisticsVar:
                    return NameShortenizationRule.FromLeft;
                case ObjectTypeForNameDisplay.Parameter:
                    return NameShortenizationRule.FromLeft;
                default:
                    return NameShortenizationRule.FromRight;
            }
        }

        /// <summary>
        /// -1 has all bits set, so by default every flag is on for every object type.
        /// </summary>
        public QualifiersForNameDisplay GetDefaultQualifiersForCustomDisplay(ObjectTypeForNameDisplay objectType)
        {
            return (QualifiersForNameDisplay)(-1);
        }

        /// <summary>
        /// Picks the default getter by comparing T with each settings enum; NameShortenizationRule
        /// also needs the tag, 0 for object names and 1 for qualifiers. Any other type or tag gets
        /// new T(), the enum's zero value. The cast through object is needed because a concrete
        /// enum cannot be converted to T directly.
        /// </summary>
        internal T GetDefaultValue<T>(ObjectTypeForNameDisplay objectType, int tag) where T : struct
        {
            if(typeof(T) == typeof(NameDisplayType))
            {
                return (T)(object)GetDefaultDisplayType(objectType);
            }
            else if(typeof(T) == typeof(NameQualificationPosition))
            {
                return (T)(object)GetDefaultQualificationPosition(objectType);
            }
            else if (typeof(T) == typeof(NameShortenizationRule) && tag == 0)
            {
                return (T)(object)GetDefaultObjectNameShortenizationRule(objectType);
            }
            else if (typeof(T) == typeof(NameShortenizationRule) && tag == 1)
            {
                return (T)(object)GetDefaultQualifiersShortenizationRule(objectType);
            }
            else if (typeof(T) == typeof(QualifiersForNameDisplay))
            {
                return (T)(object)GetDefaultQualifiersForCustomDisplay(objectType);
            }
            return new T();
        }        
    }
}
