/*
 * Binds a configured scalar parameter, identified by its full qualified name, to the matching
 * parameter in the current parameter scope. The base calls DoCheckDBConnection on construction, on
 * context change and on scope change. It searches top-level parameters first, then parameters
 * inside structs. Name, namespace, selectors and value type are read from the resolved parameter,
 * falling back to the stored name, null or pvtUnknown while it is missing.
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
  internal class ConfiguredParameterScalar : ConfiguredParameterValueObjectBase, IConfiguredParameter
  {
    public static readonly String PERSISTENCY_TAG = "ChParScalar";

    /// <summary>
    /// Null whenever the last lookup found nothing.
    /// </summary>
    Vector.ParameterServer.IParameter mParamObject;
    
    string mFullQualifiedName;

    public ConfiguredParameterScalar(string persistentString)
      : base(persistentString)
    {
    }

    public ConfiguredParameterScalar(SymbolSelectionItem symbolData)
      : base(symbolData)
    {
    }

    private ConfiguredParameterScalar(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }
    
    /// <summary>
    /// A match inside a struct is not recorded, so ParameterType is the same for both sources.
    /// Returns Changed on recovery from NotFound and NoChange when still found. It returns NotFound
    /// otherwise, including when the scope is null.
    /// </summary>
    protected override DBChangeResult DoCheckDBConnection()
    {
      mParamObject = null;
      IParameterScope paramScope = Context.ParameterManager.ParameterScope;
      if (paramScope != null)
      {
        mParamObject = paramScope.Parameters.GetParameterByFullyQualifiedName(mFullQualifiedName);
        if (mParamObject == null)
        {
          mParamObject = paramScope.ParametersInStructs.GetParameterByFullyQualifiedName(mFullQualifiedName);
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
        // Only the multi-record flag of the parameter's file section chooses the type; that flag
        // is false while unresolved.
        return IsMultiRecord ? ParamType.SymParamMultiScalarSysVar : ParamType.SymParamScalarSysVar;
      }
    }

    public IParameter ParameterObject
    {
      get { return mParamObject; }
    }
    public override String Name
    {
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
      // True when the parameter has a fixed default selector or depends on a control variable;
      // false while unresolved.
      get { return mParamObject != null ? mParamObject.HasFixedDefaultSelector || mParamObject.IsDependentOnControlVariable : false; }
    }

    public override Boolean IsMultiRecord
    {
      get { return (mParamObject != null) && (mParamObject.ParameterFileSection.IsMultiRecord); }
    }


    /// <summary>
    /// Returns null while unresolved.
    /// </summary>
    public override Vector.CANalyzer.ConfiguredObjects.ValueObjects.IValueObject CreateValueObject()
    {
      return mParamObject == null ? null : new ParameterValueObject(this);
    }
  }
}
