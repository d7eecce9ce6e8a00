/*
 * Configured object for a parameter struct list, known only by its fully qualified name.
 * DoCheckDBConnection looks that name up in the context's parameter scope and keeps the hit in
 * mParamObject. While nothing is found, Name and Namespace are split from the full name and
 * IsMultiRecord is false. Building the object from a persistent string, a selection or
 * serialization data is left to the base constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;

namespace Vector.CANalyzer.ConfiguredObjects
{
  [Serializable]
  [Versionable(1, 0, 0)]
  internal class ConfiguredParameterStructList : ConfiguredParameterObjectBase, IConfiguredParameterStructList
  {
    public static readonly String PERSISTENCY_TAG = "ChParStList";

    Vector.ParameterServer.IParameterStructList mParamObject;
    string mFullQualifiedName;

    public ConfiguredParameterStructList(String persistentString)
      : base(persistentString)
    {
    }

    public ConfiguredParameterStructList(SymbolSelectionItem symbolData)
      : base(symbolData)
    {
    }

    private ConfiguredParameterStructList(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }

    public override String Name
    {
      get { return (mParamObject != null) ? mParamObject.Name : ConfiguredParameterHelper.SplitParameterFullName(FullQualifiedName, false); }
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

    public override Boolean HasDefaultSelector
    {
      get { return false; }
    }

    public override IEnumerable<ISelector> Selectors
    {
      // No selectors at all: this gives null rather than an empty sequence, and HasDefaultSelector
      // is false to match.
      get { return null; }
    }

    public override Boolean IsMultiRecord
    {
      get { return mParamObject != null && mParamObject.ParameterFileSection.IsMultiRecord; }
    }

    public IParameterStructList ParameterObject
    {
      get { return mParamObject; }
    }

    protected override string _PERSISTENCY_TAG
    {
      get { return PERSISTENCY_TAG; }
    }

    protected override ParamType ParameterType
    {
      get { return ParamType.StatusStructList; }
    }

    protected override DBChangeResult DoCheckDBConnection()
    {
      // Cleared before each search so that a list that has left the scope is not kept; a missing
      // scope also ends in NotFound.
      mParamObject = null;
      IParameterScope paramScope = Context.ParameterManager.ParameterScope;
      if (paramScope != null)
      {
        mParamObject = paramScope.ParameterStructLists.GetParameterStructListByFullyQualifiedName(mFullQualifiedName);
      }
      if (mParamObject != null)
      {
        // Changed is reported only for a first find after a NotFound state; a list that is found
        // again reports NoChange.
        return (CurrentState == DBChangeResult.NotFound) ? DBChangeResult.Changed : DBChangeResult.NoChange;
      }
      return DBChangeResult.NotFound;
    }
  }
}
