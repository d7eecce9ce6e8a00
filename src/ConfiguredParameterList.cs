/*
 * Binds a configured parameter list, identified only by its full qualified name, to the matching
 * list in the current parameter scope. The base calls DoCheckDBConnection on construction, on
 * context change and on scope change. It searches top-level lists first, then lists inside
 * structs, and records which one matched. That flag and the multi-record flag choose one of four
 * ParamType values. Members read the resolved list and fall back to the stored name or null while
 * it is missing.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using System.Collections.Generic;
using ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
  [Serializable]
  [Versionable(1, 0, 0)]
  internal class ConfiguredParameterList : ConfiguredParameterValueObjectBase, IConfiguredParameterList
  {
    public static readonly String PERSISTENCY_TAG = "ChParList"; 

    /// <summary>
    /// Null whenever the last lookup found nothing; every member below checks it before use.
    /// </summary>
    Vector.ParameterServer.IParameterList mParamObject;
    string mFullQualifiedName;

    /// <summary>
    /// True only when the last lookup found the list among ParameterListsInStructs.
    /// </summary>
    bool isStructListMember;

    public ConfiguredParameterList(string persistentString)
      : base(persistentString)
    {
    }

    public ConfiguredParameterList(SymbolSelectionItem symbolData)
      : base(symbolData)
    {
    }

    private ConfiguredParameterList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {

    }

    /// <summary>
    /// Clears both results first, so a failed lookup never leaves a stale list or struct flag
    /// behind. Returns Changed when a list is found after a NotFound state and NoChange when it was
    /// already found. It returns NotFound otherwise, including when the scope is null.
    /// </summary>
    protected override DBChangeResult DoCheckDBConnection()
    {
      mParamObject = null;
      isStructListMember = false;
      IParameterScope paramScope = Context.ParameterManager.ParameterScope;
      if (paramScope != null)
      {
        mParamObject = paramScope.ParameterLists.GetParameterListByFullyQualifiedName(mFullQualifiedName);
        if (mParamObject == null)
        {
          mParamObject = paramScope.ParameterListsInStructs.GetParameterListByFullyQualifiedName(mFullQualifiedName);
          if (mParamObject != null)
          {
            isStructListMember = true;
          }
        }
      }
      if (mParamObject != null)
      {
        return (CurrentState == DBChangeResult.NotFound) ? DBChangeResult.Changed : DBChangeResult.NoChange;
      }
      return DBChangeResult.NotFound;
    }

    protected override string _PERSISTENCY_TAG
    {
      get { return PERSISTENCY_TAG; }
    }

    protected override ParameterValueType ValueType
    {
      get { return (mParamObject == null) ? ParameterValueType.pvtUnknown : mParamObject.ValueType; }
    }


    protected override ParamType ParameterType
    {
      get
      {
        // Struct members and plain lists get separate types, and each is split again by the
        // multi-record flag.
        if (isStructListMember)
        {
          return IsMultiRecord ? ParamType.SymParamMultiListStructMemberSysVar : ParamType.SymParamListStructMemberSysVar;
        }
        else
        {
          return IsMultiRecord ? ParamType.SymParamMultiListSysVar : ParamType.SymParamListSysVar;
        }
      }
    }

    public IParameterList ParameterObject
    {
      get { return mParamObject; }
    }
    public override String Name
    {
      // A resolved list reports NameWithParent; an unresolved one reports the text after the last
      // qualifier of the stored name.
      get { return (mParamObject != null) ? mParamObject.NameWithParent : ConfiguredParameterHelper.SplitParameterFullName(FullQualifiedName, false); }
    }
    
    public override String Namespace
    {
      get { return (mParamObject != null) ? mParamObject.Namespace : ConfiguredParameterHelper.SplitParameterFullName(FullQualifiedName, true); }
    }

    public override String FullQualifiedName
    {
      get { return mFullQualifiedName; }
      protected set { mFullQualifiedName = value; }
    }

  

    public override IEnumerable<Vector.ParameterServer.ISelector> Selectors
    {
      get { return mParamObject == null ? null : mParamObject.Selectors; }
    }

    public override bool HasDefaultSelector
    {
      get { return mParamObject != null ? mParamObject.HasFixedDefaultSelector || mParamObject.IsDependentOnControlVariable : false; }
    }

    public override Boolean IsMultiRecord
    {
      get { return (mParamObject != null) && (mParamObject.ParameterFileSection.IsMultiRecord); }
    }

    /// <summary>
    /// Returns null while unresolved, so callers must handle a missing value object.
    /// </summary>
    public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueObject CreateValueObject()
    {
      return mParamObject == null ? null : new ParameterListValueObject(this);
    }
  }
}
