/*
 * Binds a configured parameter struct, identified by its full qualified name, to the matching
 * struct in the current parameter scope, searching only ParameterStructs. It derives from the
 * non-value base, so it has no value type and no value object. Selector facts are gathered from
 * its member parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using ParameterServer;
using Vector.ParameterServer.SystemVariables;
using System.Collections;

namespace Vector.CANalyzer.ConfiguredObjects
{
  [Serializable]
  [Versionable(1, 0, 0)]
  internal class ConfiguredParameterStruct : ConfiguredParameterObjectBase, IConfiguredParameterStruct
  {
    public static readonly String PERSISTENCY_TAG = "ChParStruct";

    Vector.ParameterServer.IParameterStruct mParamObject;
    string mFullQualifiedName;
    
    public ConfiguredParameterStruct(String persistentString)
      : base(persistentString)
    {
    }

    public ConfiguredParameterStruct(SymbolSelectionItem symbolData)
      : base(symbolData)
    {
    }

    private ConfiguredParameterStruct(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
    }


    public override String Name
    {
      // Uses the struct's Name rather than the NameWithParent used by the list and scalar
      // wrappers.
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

    #region IConfiguredParameterObject Members

    public override Boolean HasDefaultSelector
    {
      // True if any member parameter has a fixed default selector or depends on a control
      // variable. Cast throws InvalidCastException if a member is not an IParameter.
      get { return mParamObject != null && mParamObject.Parameters.Cast<IParameter>().Any(item => item.HasFixedDefaultSelector || item.IsDependentOnControlVariable); }
    }

    public override IEnumerable<ISelector> Selectors
    {
      // Returns the selectors of the first member whose Selectors is non-null and ignores the
      // rest. Returns null when the struct is unresolved or no member has selectors.
      get { return
          mParamObject != null ? mParamObject.Parameters.Cast<IParameter>().Where(item => item.Selectors != null).Select(item => item.Selectors).FirstOrDefault() : null; }
    }

    public override Boolean IsMultiRecord
    {
      get { return mParamObject != null && mParamObject.ParameterFileSection.IsMultiRecord; }
    }

    public IParameterStruct ParameterObject
    {
      get { return mParamObject; }
    }

    #endregion


    protected override string _PERSISTENCY_TAG
    {
      get { return PERSISTENCY_TAG; }
    }


    protected override ParamType ParameterType
    {
      // Fixed regardless of the multi-record flag, unlike the list and scalar types.
      get { return ParamType.SymParamStructSysVar; }
    }

    /// <summary>
    /// Clears the old result first. Returns Changed on recovery from NotFound and NoChange when
    /// still found. It returns NotFound otherwise, including when the scope is null.
    /// </summary>
    protected override DBChangeResult DoCheckDBConnection()
    {
      mParamObject = null;
      IParameterScope paramScope = Context.ParameterManager.ParameterScope;
      if (paramScope != null)
      {
        mParamObject = paramScope.ParameterStructs.GetParameterStructByFullyQualifiedName(mFullQualifiedName);
      }
      if (mParamObject != null)
      {
        return (CurrentState == DBChangeResult.NotFound) ? DBChangeResult.Changed : DBChangeResult.NoChange;
      }
      return DBChangeResult.NotFound;
    }
  }
}
