using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.DatabaseUtils;
using Vector.CANalyzer.BasicTypes;
using Vector.COMdbLib;
using System.Runtime.InteropServices;
using Vector.CANalyzer.ValueObjects;

namespace Vector.CANalyzer.ConfiguredObjects
{
  /// <summary>
  /// Implements the ValueTable interface for symbolically encoded values.
  /// </summary>
  class ValueTable : IValueTable
  {
    // Table that maps the symbolic names to the corresponding values.
    // This is to be used when the value belonging to a symbolic name is required.
    private readonly Dictionary<string, ValueTableEntry> mNamesToValues;

    // Sorted list of value table entries ordered by the list's values.
    // This is to be used when the symbolic name belonging to some value is required.
    private readonly List<ValueTableEntry> mSortedEntries;

    #region Public methods required by the ValueTable interface
    public IEnumerable<IValueTableEntry> GetEntries()
    {
      return mSortedEntries;
    }

    public string GetDescription(long value)
    {
      // Search for a range that contains the value.
      foreach (var entry in mSortedEntries)
      {
        // Bounds are inclusive on both ends, so an entry with MinValue equal to MaxValue matches
        // exactly one value.
        if (value >= entry.MinValue && value <= entry.MaxValue)
        {
          return entry.Description;
        }

        // If the value is smaller than the min value of some range,
        // we don't need to search any further because the ranges are sorted in ascending order.
        if (value < entry.MinValue)
        {
          // Relies on mSortedEntries being in ascending order. An unsorted list handed to the list
          // constructor can make this return empty even though a later entry would match.
          return String.Empty;
        }
      }
      // value is bigger than all max values.
      return String.Empty;
    }

    public bool GetMinValue(string description, out long minValue)
    {
      // Lookup is by exact description text, case-sensitive under the default comparer. A null
      // description throws from the dictionary.
      if (mNamesToValues.ContainsKey(description))
      {
        minValue = mNamesToValues[description].MinValue;
        return true;
      }
      // On a miss the out value is 0, which can't be told apart from a real 0; only the return
      // value says whether the name was found.
      minValue = 0;
      return false;
    }
    public bool GetMaxValue(string description, out long maxValue)
    {
      if (mNamesToValues.ContainsKey(description))
      {
        maxValue = mNamesToValues[description].MaxValue;
        return true;
      }
      maxValue = 0;
      return false;
    }
    #endregion


    #region constructors
    /// <summary>
    /// Creates a value table for a symbolically rescaled signal.
    /// </summary>
    /// <param name="textualEncodings"> Textual encodings to create the ValueTable from.
    /// This parameter may be <c>null</c>, in which case an empty ValueTable is generated.</param>
    public ValueTable(ITextualEncodingAccess textualEncodings)
    {
      // Both collections always exist after this constructor, so a null source gives an empty
      // table rather than a null one.
      mNamesToValues = new Dictionary<string, ValueTableEntry>();
      mSortedEntries = new List<ValueTableEntry>();

      if (textualEncodings != null)
      {
        // initialize our internal structure by entries from a signals textual encoding
        foreach (var textualEncoding in textualEncodings.TextualEncodings)
        {
          // Text that repeats across encodings keeps only the last range for name lookups.
          var entry = new ValueTableEntry(textualEncoding.LowerBound, textualEncoding.UpperBound, textualEncoding.Text);

          AddEntry(entry);
        }
      }
    }

    public ValueTable(Vector.CANoe.SystemVariables.IValueTable svValueTable)
    {
      mNamesToValues = new Dictionary<string, ValueTableEntry>();
      mSortedEntries = new List<ValueTableEntry>();

      if (svValueTable != null)
      {
        // Each key becomes a single-value range whose bounds are both the key.
        System.Collections.Generic.Dictionary<long, string> entries = svValueTable.GetAllEntries();
        foreach (var entry in entries)
        {
          ValueTableEntry vt_entry = new ValueTableEntry(entry.Key, entry.Key, entry.Value);
          AddEntry(vt_entry);
        }
      }
    }

    /// <summary>
    /// Creates a ValueTable from an existing sorted list of ValueTables. In case of an empty list, an empty ValueTable is generated. 
    /// </summary>
    /// <param name="sortedList"></param>
    public ValueTable(List<ValueTableEntry> sortedList)
    {
      // The caller's list is kept as it is, without copying or sorting, so later changes to it
      // show up in this table. An unsorted list breaks the early exit in GetDescription.
      mSortedEntries = sortedList;
      mNamesToValues = new Dictionary<string, ValueTableEntry>();

      // A null list leaves mSortedEntries null, and GetEntries and GetDescription then fail on it.
      // An empty list gives an empty table.
      if (sortedList != null)   // In case of an empty list, don't do anything.
      {
        foreach (var entry in sortedList)
        {
          // Duplicate descriptions overwrite the earlier one, so name lookups find the last entry
          // with that text, while every entry stays in the sorted list.
          mNamesToValues[entry.Description] = entry;
        }
      }
    }

    /// <summary>
    /// Creates a value table for a symbolically encoded variable.
    /// </summary>
    /// <param name="enumDataType"> The enum data type to create the ValueTable from.
    /// This parameter may be <c>null</c>, in which case an empty ValueTable is generated.</param>
    public ValueTable(IEnumDataType enumDataType)
    {
      mNamesToValues = new Dictionary<string, ValueTableEntry>();
      mSortedEntries = new List<ValueTableEntry>();

      if (enumDataType != null)
      {
        // Elements with neither a 32-bit nor a 64-bit unsigned value take the previous element's
        // value plus one, starting at 0; for values 10, then untyped, the untyped one gets 11.
        long currentValue = 0;
        // initialize our internal structure by entries from a enum (maps names to their integral value)
        foreach (var enumelement in enumDataType.EnumElements)
        {
          long value = currentValue;

          // for pragmatical reasons, ignore that the enum element could specify a signed integral type
          IEnumElementUInt32 enumelement32 = enumelement as IEnumElementUInt32;
          IEnumElementUInt64 enumelement64 = enumelement as IEnumElementUInt64;

          if (enumelement32 != null)
          {
            // Unsigned values are cast to long. A 64-bit value above long.MaxValue wraps to a
            // negative number and is then sorted as negative.
            value = (long)enumelement32.Value;
          }
          else if (enumelement64 != null)
          {
            value = (long)enumelement64.Value;
          }
          currentValue = value + 1;

          // The entry is keyed by Synonym, so enum elements with the same synonym overwrite each
          // other in the name map.
          var entry = new ValueTableEntry(value, value, enumelement.Synonym);

          AddEntry(entry);
        }
      }
    }
    #endregion


    #region private helper methods

    /// <summary>
    /// Adds an entry, sorted in ascending order.
    /// </summary>
    /// <param name="entry"></param>
    void AddEntry(ValueTableEntry entry)
    {
      // first, handle the map of names
      mNamesToValues[entry.Description] = entry;

      // now find the correct slot in the list for sorting
      int iInsertAtPos = 0;
      // Scans for the first entry whose MaxValue is at or above the new MinValue, so entries stay
      // ordered by range for the early exit in GetDescription. Example: with ranges [0..0] and
      // [5..9], a new [3..3] stops at [5..9] and goes in between. Overlapping ranges are not
      // rejected; the new entry is placed before the one it overlaps.
      while (iInsertAtPos < mSortedEntries.Count)
      {
        if (entry.MinValue <= mSortedEntries[iInsertAtPos].MaxValue)
        {
          break;
        }

        ++iInsertAtPos;
      }
      mSortedEntries.Insert(iInsertAtPos, entry);
    }
    #endregion
  }

  /// <summary>
  /// Base class for all ValueObject implementations
  /// </summary>
  abstract class ValueObject : IValueObject, IDisposable
  {
    protected ConfiguredValueObjectBase mConfiguredObject;

    #region IValueObjects required by the interface

    public abstract Type ValueType
    {
      get;
    }

    public abstract string Unit
    {
      get;
    }

    public abstract IValueTable ValueTable
    {
      get;
    }

    public abstract ValueObjectType ObjectType
    {
      get;
    }

    public abstract object GetUnderlyingObject();


    public abstract string Comment
    {
      get;
    }

    public abstract bool ReadOnly
    {
      get;
    }
    #endregion

    #region private event handler

    protected abstract void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args);

    #endregion

    #region GetInitialValue
    public bool GetInitialValue(out object initialValue)
    {
      throw new NotImplementedException();
    }

    public bool GetInitialValue(out double initialValue)
    {
      throw new NotImplementedException();
    }

    #endregion

    #region Min/Max virtual functions, implemented by specializations only
    public virtual double RangeMin
    {
      get { throw new NotImplementedException(); }
    }

    public virtual double RangeMax
    {
      get { throw new NotImplementedException(); }
    }

    public virtual MinMaxType RangeMinType
    {
      get { throw new NotImplementedException(); }
    }

    public virtual MinMaxType RangeMaxType
    {
      get { throw new NotImplementedException(); }
    }

    public virtual double DataTypeMin
    {
      get { throw new NotImplementedException(); }
    }

    public virtual double DataTypeMax
    {
      get { throw new NotImplementedException(); }
    }

    public virtual string DisplayedMin
    {
      get { throw new NotImplementedException(); }
    }

    public virtual string DisplayedMax
    {
      get { throw new NotImplementedException(); }
    }

    #endregion

    #region GetSymbolicData
    public SymbolSelectionItem GetSymbolicData()
    {
      return mConfiguredObject.GetSymbolicData();
    }
    #endregion

    #region GetCycleTime
    public virtual bool GetCycleTime(out double cycleTime)
    {
      throw new NotImplementedException();
    }
    #endregion

    #region Heuristic encodings virtual functions, implemented by specializations only.
    public virtual double HeuristicalFactor
    {
      get { throw new NotImplementedException(); }
    }

    public virtual double HeuristicalOffset
    {
      get { throw new NotImplementedException(); }
    }
    #endregion

    #region IDispose
    /// <summary>
    /// Frees managed/unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      // GC.SuppressFinalize is not called, so the finalizer still runs later, with disposing set
      // to false.
      Dispose(true);
    }

    /// <summary>
    /// Finalizer
    /// </summary>
    ~ValueObject()
    {
      Dispose(false);
    }

    /// <summary>
    /// Frees managed/unmanaged resources.
    /// </summary>
    /// <param name="disposing">Set to <c>true</c> in order to release both managed and 
    /// unmanaged resources, and to <c>false</c> in order to only release unmanaged 
    /// resources.</param>
    protected virtual void Dispose(bool disposing)
    {
      // The finalizer passes false and skips unsubscribing, because the configured object may
      // already have been finalized. Only an explicit Dispose detaches the handler.
      if (disposing)
      {
        // Unregister events
        mConfiguredObject.ConfiguredObjectChanged -= ConfiguredObjectChanged;
      }
    }
    #endregion

    #region Constructor, protected

    protected ValueObject(ConfiguredValueObjectBase configuredObject)
    {
      mConfiguredObject = configuredObject;
      // Subscribing here keeps this object reachable from the configured object until Dispose
      // detaches the handler. Subclasses must not use their own fields in ConfiguredObjectChanged
      // before their constructors have set them.
      mConfiguredObject.ConfiguredObjectChanged += ConfiguredObjectChanged;
    }

    #endregion


    // We need our MinMaxType for our ValueObject public interface but MinMaxInfo we use to access 
    // the minimum and maximum information is from API level.
    // We need therefore a conversion method:
    protected MinMaxType ConvMinMaxType(RangeMinMaxType t)
    {
      switch (t)
      {
        case RangeMinMaxType.Defined:
          return MinMaxType.Defined;

        case RangeMinMaxType.Calculated:
          return MinMaxType.Calculated;

        case RangeMinMaxType.Arbitrary:
        // Any value not mapped here, including future enum members, is reported as Arbitrary.
        default:
          return MinMaxType.Arbitrary;
      }
    }
  }

  #region ValueObject for system variables
  // The ValueObjectImplementations derived from SysVarValueObjectBase, therefore combine aspects of IConfiguredObject and IValueObject
  abstract class SysVarValueObjectBase : ValueObject
  {
    protected Vector.CANoe.SystemVariables.IElement mDBObjectBase;
    protected ValueTable mValueTable;

    public override Type ValueType
    {
      get
      {
        // With no underlying element, Int32 is reported, the same as for an uninitialized data
        // type.
        if (mDBObjectBase == null)
        {
          return typeof(Int32);
        }

        switch (mDBObjectBase.DataType)
        {
          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeData:
            return typeof(byte[]);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeFLOAT:
            return typeof(double);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeFLOATARRAY:
            return typeof(double[]);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeInteger:
            return typeof(int);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeIntegerArray:
            return typeof(int[]);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeQuadWord:
            return typeof(long);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeSTRING:
            return typeof(string);

          // Structs and struct arrays are exposed as raw bytes, the same as plain data.
          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeStruct:
            return typeof(byte[]);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeStructArray:
            return typeof(byte[]);

          case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeNotInitialized:
          default:
            return typeof(Int32);
        }
      }
    }

    /// <summary>
    /// Returns the IValueTable interface for valid system variables.
    /// </summary>
    /// <returns></returns>
    static private ValueTable GetValueTable(Vector.CANoe.SystemVariables.IElement element)
    {
      ValueTable vt = null;

      // Only integer, quad-word, integer-array and struct-array variables get a table. Every other
      // data type gives null, which callers must accept.
      switch (element.DataType)
      {
        case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeInteger:
          Vector.CANoe.SystemVariables.ILongElement intVar = (Vector.CANoe.SystemVariables.ILongElement)element;
          vt = new ValueTable(intVar.ValueTable);
          break;

        case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeQuadWord:
          Vector.CANoe.SystemVariables.ILongLongElement longVar = (Vector.CANoe.SystemVariables.ILongLongElement)element;
          vt = new ValueTable(longVar.ValueTable);
          break;

        case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeIntegerArray:
          Vector.CANoe.SystemVariables.ILongArrayElement intArrayVar = (Vector.CANoe.SystemVariables.ILongArrayElement)element;
          vt = new ValueTable(intArrayVar.ValueTable);
          break;

        case Vector.CANoe.SystemVariables.SVDataType.SVDataTypeStructArray:
          Vector.CANoe.SystemVariables.IGenericArrayElement arrayVar = (Vector.CANoe.SystemVariables.IGenericArrayElement)element;
          // For struct arrays the table comes from the array's element prototype, so the method
          // recurses once per array level.
          vt = GetValueTable(arrayVar.ArrayElementPrototype);
          break;

        default:
          // No ValueTable implemented
          break;
      }

      return vt;
    }

    public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ValueTable
    {
      get
      {
        // Built lazily and cached. ConfiguredObjectChanged clears the cache so that the next read
        // rebuilds it from the new element. A null result is not cached, so it is looked up again
        // on every read.
        if (mValueTable == null && mDBObjectBase != null)
        {
          mValueTable = GetValueTable(mDBObjectBase);
        }
        return mValueTable;
      }
    }

    public override object GetUnderlyingObject()
    {
      return mDBObjectBase;
    }

    public override string Comment
    {
      get
      {
        if (mDBObjectBase == null)
        {  // In case of an empty sysvar, return no comment.
          return string.Empty;
        }
        return mDBObjectBase.Comment;
      }
    }

    protected SysVarValueObjectBase(ConfiguredValueObjectBase configuredObject, Vector.CANoe.SystemVariables.IElement dbObject)
      : base(configuredObject)
    {
      mDBObjectBase = dbObject;
    }

    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      ConfiguredSysVar sysVarConfiguredObject = mConfiguredObject as ConfiguredSysVar;
      // A variable gives its system variable, a member its member element; an element that is
      // not found becomes null and the getters fall back to their empty defaults.
      mDBObjectBase = sysVarConfiguredObject != null ? sysVarConfiguredObject.SysVar : (mConfiguredObject as ConfiguredSysVarMember)?.SysVarMember;

      // Clearing the cache forces the next ValueTable read to rebuild from the new element.
      mValueTable = null;
    }
  }

  // The SysVarValueObject contains value objects for ISystemVariable.
  // All properties are forwarded to the internal member variables as necessary.
  class SysVarValueObject : SysVarValueObjectBase
  {
    protected Vector.CANoe.SystemVariables.ISystemVariable mDBObject;

    #region Properties required by IValueObject that differ from base class.

    public override ValueObjectType ObjectType
    {
      get
      {
        return ValueObjectType.SystemVariable;
      }
    }

    public override string Unit
    {
      get
      {
        if (mDBObject == null)
        {  // In case of an empty sysvar, return no unit.
          return string.Empty;
        }
        return mDBObject.Unit;
      }
    }

    public override bool ReadOnly
    {
      get
      {
        if (mDBObject != null)
        {
          return mDBObject.ReadOnly;
        }
        else
        {
          return false;
        }
      }
    }

    public override double RangeMin
    {
      get
      {
        // Called even when mDBObject is null; the null handling is left to MinMaxInfo.
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double RangeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override MinMaxType RangeMinType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMinType(mDBObject) );
      }
    }

    public override MinMaxType RangeMaxType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMaxType(mDBObject) );
      }
    }

    public override double DataTypeMin
    {
      get
      {
        // Gives the same value as RangeMin, because both call GetRangeMin.
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double DataTypeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override string DisplayedMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMin(mDBObject);
      }
    }

    public override string DisplayedMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMax(mDBObject);
      }
    }

    #endregion

    public SysVarValueObject(ConfiguredSysVar sysVar)
      : base(sysVar, sysVar.SysVar)
    {
      // Holds the same object as mDBObjectBase, typed as ISystemVariable, for the unit, read-only
      // and range lookups.
      mDBObject = sysVar.SysVar;
    }

    // recalculate mDBObject if mConfiguredSysVar has changed.
    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      // The base call must run first, because it refreshes mDBObjectBase, which the cast below
      // reads.
      base.ConfiguredObjectChanged(sender, args);
      // Becomes null when the new element is not an ISystemVariable, even if mDBObjectBase is not
      // null.
      mDBObject = mDBObjectBase as Vector.CANoe.SystemVariables.ISystemVariable;
    }
  }

  // The SysVarMemberValueObject contains ValueObject behaviour for ISystemVariable members.
  // All properties are forwarded to the mDBObject internal object.
  class SysVarMemberValueObject : SysVarValueObjectBase
  {
    protected Vector.CANoe.SystemVariables.IMember mDBObject;

    #region Properties required by IValueObject that differ from base class.

    public override ValueObjectType ObjectType
    {
      get
      {
        return ValueObjectType.SystemVariableMember;
      }
    }

    public override string Unit
    {
      get
      {
        // member variables only supports a single encoding:
        const int iEncoding = 0;

        if (mDBObject != null)
        {
          Vector.CANoe.SystemVariables.LinearEncoding[] encodings = mDBObject.LinearEncodings;

          // Only the first linear encoding's unit is used; a null or empty encoding list gives an
          // empty unit.
          if ((encodings != null) && (encodings.Length > iEncoding))
          {
            return encodings[iEncoding].Unit;
          }
        }

        return string.Empty;
      }
    }

    public override bool ReadOnly
    {
      get
      {
        if (mConfiguredObject != null)
        {
          // The read-only state comes from the parent system variable, not from the member itself.
          // The cast throws if the configured object is not a ConfiguredSysVarMember.
          Vector.CANoe.SystemVariables.ISystemVariable parentSysVar = ((ConfiguredSysVarMember)mConfiguredObject).SysVar;
          if (parentSysVar!=null)
          {
            return parentSysVar.ReadOnly;
          }
        }
        return false;
      }
    }

    public override double RangeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double RangeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override MinMaxType RangeMinType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMinType(mDBObject) );
      }
    }

    public override MinMaxType RangeMaxType
    {
      get
      {
        return ConvMinMaxType(Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMaxType(mDBObject));
      }
    }

    public override double DataTypeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double DataTypeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override string DisplayedMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMin(mDBObject);
      }
    }

    public override string DisplayedMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMax(mDBObject);
      }
    }

    #endregion

    public SysVarMemberValueObject(ConfiguredSysVarMember sysVarMember)
      : base(sysVarMember, sysVarMember.SysVarMember)
    {
      // Null when the element given by the configured member is not an IMember.
      mDBObject = mDBObjectBase as Vector.CANoe.SystemVariables.IMember;
    }
   

    // recalculate mDBObject if mConfiguredSysVar has changed.
    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      base.ConfiguredObjectChanged(sender, args);
      // The base call must run first, because it refreshes mDBObjectBase before this cast reads
      // it.
      mDBObject = mDBObjectBase as Vector.CANoe.SystemVariables.IMember;
    }
  }
  #endregion

  #region ValueObject for environment variables

  // The EnvVarValueObject implements IValueObject for envvars.
  class EnvVarValueObject : ValueObject
  {
    Vector.COMdbLib.IEnvVar mDBObject;
    ValueTable mValueTable;

    #region Properties required by IValueObject that differ from base class.

    public override Type ValueType
    {
      get
      {
        if (mDBObject == null)
        {
          return typeof(Int32);
        }

        switch (mDBObject.DataType)
        {
          case EnvVarDataType.eENVVAR_TYPE_INT:
            return typeof(Int32);

          case EnvVarDataType.eENVVAR_TYPE_FLOAT:
            return typeof(double);

          case EnvVarDataType.eENVVAR_TYPE_STRING_UTF8:
            return typeof(string);

          case EnvVarDataType.eENVVAR_TYPE_DATA:
            return typeof(byte[]);

          // Undefined and unknown data types fall back to Int32, the same as a missing variable.
          case EnvVarDataType.eENVVAR_TYPE_UNDEF:
          default:
            return typeof(Int32);
        }
      }
    }

    public override IValueTable ValueTable
    {
      get
      {
        // Built lazily and cached; ConfiguredObjectChanged clears it so the next read uses the new
        // variable.
        if (mValueTable == null && mDBObject != null)
        {
          mValueTable = new ValueTable(mDBObject.TextualEncodingAccess);
        }
        return mValueTable;
      }
    }

    public override ValueObjectType ObjectType
    {
      get
      {
        return ValueObjectType.EnvironmentVariable;
      }
    }

    public override object GetUnderlyingObject()
    {
      return mDBObject;
    }

    public override string Unit
    {
      get
      {
        if (mDBObject == null)
        {  // In case of an empty env var, return no unit.
          return string.Empty;
        }
        return mDBObject.Unit;
      }
    }

    public override string Comment
    {
      get
      {
        if (mDBObject == null)
        {  // In case of an empty env var, return no comment.
          return string.Empty;
        }
        return mDBObject.Comment;
      }
    }

    public override bool ReadOnly
    {
      get
      {
        // Envvars are never read-only.
        return false;
      }
    }
    public override double RangeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double RangeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override MinMaxType RangeMinType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMinType(mDBObject) );
      }
    }

    public override MinMaxType RangeMaxType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMaxType(mDBObject) );
      }
    }

    public override double DataTypeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mDBObject);
      }
    }

    public override double DataTypeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mDBObject);
      }
    }

    public override string DisplayedMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMin(mDBObject);
      }
    }

    public override string DisplayedMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMax(mDBObject);
      }
    }
    #endregion

    public EnvVarValueObject(ConfiguredEnvVar envVar)
      : base(envVar)
    {
      mDBObject = envVar.EnvVar;
    }

    // recalculate mDBObject if mConfiguredEnvVar has changed.
    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      ConfiguredEnvVar envVarConfiguredObject = mConfiguredObject as ConfiguredEnvVar;
      // If the configured object is not a ConfiguredEnvVar, the variable becomes null and the
      // getters return empty defaults.
      mDBObject = envVarConfiguredObject != null ? envVarConfiguredObject.EnvVar : null;

      mValueTable = null;
    }
  }
  #endregion

  #region ValueObject for signals

  // The SignalValueObject implements IValueObject for signals.
  class SignalValueObject : ValueObject
  {
    Vector.COMdbLib.IMappedSignal mDBObject;
    ValueTable mValueTable;

    #region Properties required by IValueObject that differ from base class.

    public override Type ValueType
    {
      get
      {
        if (mDBObject == null)
        {
          return typeof(Int32);
        }
        // The value type is worked out by DBLibObjectHelpers from the signal's definition.
        return DBLibObjectHelpers.GetSignalValueType(mDBObject.Signal);
      }
    }

    public override string Unit
    {
      get
      {
        if (mDBObject == null)
        {  // In case of an empty signal, return no unit.
          return string.Empty;
        }
        // Throws if the mapped signal exists but its Signal is null; only mDBObject is checked
        // here.
        return mDBObject.Signal.GetHeuristicalUnit();
      }
    }

    public override IValueTable ValueTable
    {
      get
      {
        if (mValueTable == null && mDBObject != null)
        {
          // Cached until ConfiguredObjectChanged clears it.
          mValueTable = new ValueTable(mDBObject.Signal.TextualEncodingAccess);
        }
        return mValueTable;
      }
    }

    public override ValueObjectType ObjectType
    {
      get
      {
        return ValueObjectType.DBSignal;
      }
    }

    public override object GetUnderlyingObject()
    {
      return mDBObject;
    }

    public override string Comment
    {
      get
      {
        if (mDBObject == null)
        {  // In case of an empty signal, return no comment.
          return string.Empty;
        }
        return mDBObject.Signal.Comment;
      }
    }

    public override bool ReadOnly
    {
      get
      {
        // Signals are never read-only.
        return false;
      }
    }

    public override double RangeMin
    {
      get
      {
        // Goes through the Signal property, so a missing mapped signal reaches MinMaxInfo as null.
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(Signal);
      }
    }

    public override double RangeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(Signal);
      }
    }

    public override MinMaxType RangeMinType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMinType(Signal) );
      }
    }

    public override MinMaxType RangeMaxType
    {
      get
      {
        return ConvMinMaxType( Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMaxType(Signal) );
      }
    }

    public override double DataTypeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(Signal);
      }
    }

    public override double DataTypeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(Signal);
      }
    }

    public override string DisplayedMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMin(Signal);
      }
    }

    public override string DisplayedMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMax(Signal);
      }
    }

    #endregion

    public SignalValueObject(ConfiguredSignal signal)
      : base(signal)
    {
      mDBObject = signal.DBSignal;
    }

    // recalculate mDBObject if mConfiguredSignal has changed.
    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      ConfiguredSignal signalConfiguredObject = mConfiguredObject as ConfiguredSignal;
      // If the configured object is not a ConfiguredSignal, the signal becomes null and the
      // getters return empty defaults.
      mDBObject = signalConfiguredObject != null ? signalConfiguredObject.DBSignal : null;

      mValueTable = null;
    }

    /// <summary>
    /// Gets the Signal object or null if there is no underlying COMdb object.
    /// </summary>
    private Vector.COMdbLib.ISignal Signal
    {
      get
      {
        if ( mDBObject == null )
          return null;
        return mDBObject.Signal;
      }
    }
  }
  #endregion


  #region ValueObject for Service Signals

  // The ServiceSignalValueObject implements IValueObject for service parameters.
  // It is currently an example of how to do value tables from a IDataTypeDeclaration:
  // It could be re-used to create new value objects for other things that may have data type declarations.
  class ServiceSignalValueObject : ValueObject
  {
    Vector.COMdbLib.IDataTypeDeclaration mParameterDataTypeDecl;
    ValueTable mValueTable;

    #region Properties required by IValueObject that differ from base class.

    public override Type ValueType
    {
      get
      {
        // Unlike the other getters, this one hands a null declaration straight to IPBServiceData
        // with no check here.
        return IPBServiceData.GetValueType(mParameterDataTypeDecl);
      }
    }

    public override string Unit
    {
      get
      {
        return String.Empty;
      }
    }

    public override IValueTable ValueTable
    {
      get
      {
        if (mValueTable == null && mParameterDataTypeDecl != null)
        {
          // First: use a possible signal encoding access to get Symbolic values:
          ISignalEncodingAccess signalEncoding = mParameterDataTypeDecl.SignalEncodingAccess;

          // A signal encoding's textual values take priority. The enum type is consulted only when
          // there are none.
          if ((signalEncoding != null) && (signalEncoding.TextualEncodingAccess != null))
          {
            mValueTable = new ValueTable(signalEncoding.TextualEncodingAccess);
          }
          else
          {
            // To get here, we did not find the value table on the signal encoding, try to find it where it could be: declared enumerated data type
            IEnumDataType enumDataType = mParameterDataTypeDecl.DataType as IEnumDataType;
            
            // If neither source exists, mValueTable stays null and the lookup is repeated on every
            // read.
            if (enumDataType != null)
            {
              mValueTable = new ValueTable(enumDataType);
            }
          }
        }

        return mValueTable;
      }
    }

    public override ValueObjectType ObjectType
    {
      get
      {
        return ValueObjectType.ServiceParameter;
      }
    }

    public override object GetUnderlyingObject()
    {
      return mParameterDataTypeDecl;
    }

    public override string Comment
    {
      get
      {
        if (mParameterDataTypeDecl == null)
        {
          return string.Empty;
        }
        return mParameterDataTypeDecl.Comment;
      }
    }

    public override bool ReadOnly
    {
      get
      {
        // For now, ServiceSignal is never read-only.
        return false;
      }
    }

    public override double RangeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mParameterDataTypeDecl);
      }
    }

    public override double RangeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mParameterDataTypeDecl);
      }
    }

    public override MinMaxType RangeMinType
    {
      get
      {
        return ConvMinMaxType(Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMinType(mParameterDataTypeDecl));
      }
    }

    public override MinMaxType RangeMaxType
    {
      get
      {
        return ConvMinMaxType(Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMaxType(mParameterDataTypeDecl));
      }
    }

    public override double DataTypeMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMin(mParameterDataTypeDecl);
      }
    }

    public override double DataTypeMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetRangeMax(mParameterDataTypeDecl);
      }
    }

    public override string DisplayedMin
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMin(mParameterDataTypeDecl);
      }
    }

    public override string DisplayedMax
    {
      get
      {
        return Vector.CANalyzer.ValueObjects.MinMaxInfo.GetDisplayedMax(mParameterDataTypeDecl);
      }
    }

    #endregion

    public ServiceSignalValueObject(ConfiguredSomeIPServiceParameter servSig)
      : base(servSig)
    {
      mParameterDataTypeDecl = servSig.ParameterTypeDeclaration;
    }

    // recalculate mDBObject if mConfigured has changed.
    protected override void ConfiguredObjectChanged(object sender, ConfiguredObjectChangedEventArgs args)
    {
      ConfiguredSomeIPServiceParameter psc = mConfiguredObject as ConfiguredSomeIPServiceParameter;

      // If the configured object is not a SOME/IP service parameter, the declaration becomes null.
      mParameterDataTypeDecl = psc != null ? psc.ParameterTypeDeclaration : null;

      mValueTable = null;
    }
  }
  #endregion


  #region Helper class for ValueObject for ServiceEvent arguments and ParameterSets of ServiceCommands.
  class ParameterValueObjectBase
  {
    /// <summary>
    /// Maps a parameter server value type to the .NET type used for values. Unsigned 32- and 64-bit
    /// types share the signed .NET type, so values above the signed maximum don't fit.
    /// </summary>
    public static System.Type ValueTypeForParameterValueType( Vector.ParameterServer.ParameterValueType pvt )
    {
      switch( pvt )
      {
      case Vector.ParameterServer.ParameterValueType.Float:
      case Vector.ParameterServer.ParameterValueType.Double:
        return typeof( double );

      case Vector.ParameterServer.ParameterValueType.String:
        return typeof( string );

      case Vector.ParameterServer.ParameterValueType.RawData:
        return typeof( byte[] );

      case Vector.ParameterServer.ParameterValueType.Int32:
      case Vector.ParameterServer.ParameterValueType.UInt32:
        return typeof( Int32 );

      case Vector.ParameterServer.ParameterValueType.Int64:
      case Vector.ParameterServer.ParameterValueType.UInt64:
        return typeof( Int64 );
      case Vector.ParameterServer.ParameterValueType.Float32:
      case Vector.ParameterServer.ParameterValueType.Float64:
        return typeof( double );
      case Vector.ParameterServer.ParameterValueType.String8:
        return typeof( string );
      case Vector.ParameterServer.ParameterValueType.RawData8:
        return typeof( byte[] );
      case Vector.ParameterServer.ParameterValueType.Int32Array:
        return typeof( Int32[] );
      case Vector.ParameterServer.ParameterValueType.Float64Array:
        return typeof( double[] );

      // AR 83443: Classic Parameter Server does not (yet) deliver information about the ranges of predefined types.
      // For the moment we only deliver the psT_ prefixed ones:

      case Vector.ParameterServer.ParameterValueType.psT_INT8_T:
      case Vector.ParameterServer.ParameterValueType.psT_UINT8_T:
      case Vector.ParameterServer.ParameterValueType.psT_INT16_T:
      case Vector.ParameterServer.ParameterValueType.psT_UINT16_T:
      case Vector.ParameterServer.ParameterValueType.psT_INT32_T:
      case Vector.ParameterServer.ParameterValueType.psT_UINT32_T:
      case Vector.ParameterServer.ParameterValueType.psT_INT64_T:
      case Vector.ParameterServer.ParameterValueType.psT_UINT64_T:
        return typeof(long);

      case Vector.ParameterServer.ParameterValueType.psT_FLOAT_T:
      case Vector.ParameterServer.ParameterValueType.psT_DOUBLE_T:
        return typeof(double);

      case Vector.ParameterServer.ParameterValueType.psT_CHAR_T:
      case Vector.ParameterServer.ParameterValueType.psT_STRING_T:
        return typeof(string);

      case Vector.ParameterServer.ParameterValueType.psT_RAW_BYTE_T:
        return typeof(byte[]);

      case Vector.ParameterServer.ParameterValueType.psT_INT32_ARRAY_T:
        return typeof(int[]);

      case Vector.ParameterServer.ParameterValueType.psT_DOUBLE_ARRAY_T:
        return typeof(double[]);

      // Compound types have no single scalar type and are reported as void.
      case Vector.ParameterServer.ParameterValueType.Enumeration:
      case Vector.ParameterServer.ParameterValueType.UserDefType:
      case Vector.ParameterServer.ParameterValueType.SparseArray:
      case Vector.ParameterServer.ParameterValueType.FixedArray:
      case Vector.ParameterServer.ParameterValueType.VariableArray:
        return typeof(void);
      // Any unlisted value type, including new enum members, is treated as long.
      default:
        return typeof(long);
      }
    }


    /// <summary>
    /// The entries are sorted here because the list constructor of ValueTable keeps the list in the
    /// order given. A null table gives null, not an empty table.
    /// </summary>
    public static Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueTable ConfiguredValueTableFromParameterVT(Vector.ParameterServer.IValueTable paramVt)
    {
      if ( paramVt != null )
      {
        List<ValueTableEntry> list = new List<ValueTableEntry>();

        foreach( Vector.ParameterServer.IValueTableEntry vte in paramVt.ValueTableEntries )
        {
          // Each parameter value becomes a single-value range.
          list.Add( new ValueTableEntry( vte.Value, vte.Value, vte.Text ) );
        }

        // OrderBy is a stable sort, so entries with equal values keep the source order.
        return new ValueTable( list.OrderBy( e => e.MinValue ).ToList() );
      }

      return null;
    }
  }
  #endregion
}
