/*
 * Base for configured parameter objects that are not value objects, such as the struct wrapper.
 * Its identity is the full qualified name, taken from a persistent string, serialization data or a
 * symbol selection item. Each constructor then calls the subclass's DoCheckDBConnection to resolve
 * that name. The object registers with the context's parameter-scope notifier and re-resolves on
 * scope or context changes, raising FireConfiguredObjectChange when the state moves. Persistence
 * writes one tagged object, version 1, that holds only the name.
 */
using System;
using System.Collections.Generic;

#region Additional usings for serialization
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using Vector.ParameterServer.Proxy;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
#endregion

namespace Vector.CANalyzer.ConfiguredObjects
{
  [Serializable]
  internal abstract class ConfiguredParameterObjectBase : ConfiguredObjectBase, IConfiguredParameterObject, IParameterScopeChangeClient, IEventProxyClient
  {
    private const Int32 PERSISTENCY_VERSION = 1;

    protected abstract DBChangeResult DoCheckDBConnection();

    /// <summary>
    /// DoCheckDBConnection is a virtual call made here, before the subclass constructor body runs.
    /// Overrides may therefore rely only on the name set through FullQualifiedName.
    /// </summary>
    protected ConfiguredParameterObjectBase(String persistentString)
    {
      FillDataFromPersistentString(persistentString);   
      CurrentState = DoCheckDBConnection();
    }

    protected ConfiguredParameterObjectBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
      CurrentState = DoCheckDBConnection();

    }

    /// <summary>
    /// Uses FullName, falling back to Name when FullName is null or empty.
    /// </summary>
    protected ConfiguredParameterObjectBase(SymbolSelectionItem symbolData)
    {
      FullQualifiedName = symbolData.FullName;
      if (string.IsNullOrEmpty(FullQualifiedName))
      {
        FullQualifiedName = symbolData.Name;
      }

      CurrentState = DoCheckDBConnection();
    }


    /// <summary>
    /// Removes this object from the old context's notifier before the context is replaced;
    /// OnContextChanged then adds it to the new one.
    /// </summary>
    protected override void OnContextChanging()
    {
      Context.ParameterScopeChange.RemoveClient(this);
    }

    protected override void OnContextChanged(bool init)
    {
      Context.ParameterScopeChange.AddClient(this);
        // On the initial assignment the constructor has already resolved the name, so only later
        // context switches re-check, and they do so without firing an event.
        if (!init)
      {
        CurrentState = DoCheckDBConnection();
      }
    }


    /// <summary>
    /// Fires only when the state actually differs, so repeated scope notifications with the same
    /// outcome stay silent.
    /// </summary>
    public void ParameterScopeChanged()
    {
      DBChangeResult oldState = CurrentState;
      CurrentState = DoCheckDBConnection();
      if (CurrentState != oldState)
      {
        FireConfiguredObjectChange(CurrentState);
      }
    }

    protected abstract string _PERSISTENCY_TAG { get; }

    /// <summary>
    /// The tag must match the subclass's _PERSISTENCY_TAG. Exactly one string, the full qualified
    /// name, is read between BeginObject and EndObject, mirroring GetPersistentString.
    /// </summary>
    private void FillDataFromPersistentString(String persistentString)
    {
      PersistentDataRead persData = new PersistentDataRead(persistentString);
      int ver;
      persData.BeginObject(_PERSISTENCY_TAG, out ver);
      string tempParString;
      persData.GetPersValue(out tempParString);
      FullQualifiedName = tempParString;
      persData.EndObject();
    }


    public override string GetPersistentString()
    {
      PersistentDataWrite persData = new PersistentDataWrite();
      persData.BeginObject(_PERSISTENCY_TAG, PERSISTENCY_VERSION);

      persData.AddPersValue<string>(FullQualifiedName);

      persData.EndObject();
      return persData.GetPersistentString();
    }

    public override SymbolSelectionItem GetSymbolicData()
    {
      SymbolSelectionItem item = new SymbolSelectionItem();
      // This base sets VariableType to SymInvalid for every subclass; no value type is mapped
      // here.
      ConfiguredParameterHelper.InitializeSSI(ref item, Name, FullQualifiedName, SymbolItemType.SymParameter);
      item.ParamType = ParameterType;
      item.VariableType = SymbolVariableType.SymInvalid;
      return item;
    }

    /// <summary>
    /// Equal only to another object of this base with the same full name and the same
    /// ParameterType, so value-object parameters never compare equal to these.
    /// </summary>
    public override bool Equals(IConfiguredObject other)
    {
      ConfiguredParameterObjectBase otherParam = other as ConfiguredParameterObjectBase;
      if (otherParam == null)
        return false;

      return ConfiguredParameterHelper.Equals(this, otherParam) && this.ParameterType == otherParam.ParameterType;
    }

    public override int GetHashCode()
    {
      return ConfiguredParameterHelper.GetHashCode(this);
    }

    /// <summary>
    /// Returns the bare Name, without the selector suffix that the value-object base appends.
    /// </summary>
    public override string GetObjectName()
    {
      return Name;
    }

    /// <summary>
    /// Keeps the current namespace and replaces only the last segment. A rename that still resolves
    /// is reported as Changed instead of NoChange, so listeners always hear about it; NotFound is
    /// passed through unchanged.
    /// </summary>
    public override void SetObjectName(string name)
    {
      if (name != Name)
      {
        if (!String.IsNullOrEmpty(Namespace))
        {
          FullQualifiedName = Namespace + ConfiguredObjectBase.DEFAULT_QUAL + name;
        }
        else
        {
          FullQualifiedName = name;
        }
        CurrentState = DoCheckDBConnection();
        DBChangeResult change = (CurrentState == DBChangeResult.NoChange) ? DBChangeResult.Changed : CurrentState;
        FireConfiguredObjectChange(change);
      }
    }


    #region IConfiguredParameterObject Members

    public override string GetItemTypeName()
    {
      return ConfiguredParameterHelper.DoGetParameterTypeName(this, ParameterType);
    }
    protected override String DoGetSecondTooltipLine()
    {
      return GetItemTypeName();
    }

    public abstract String Name { get; }
    public abstract String Namespace { get; }
    public abstract String FullQualifiedName { get; protected set; }

    public abstract Boolean HasDefaultSelector { get; }

    public abstract IEnumerable<Vector.ParameterServer.ISelector> Selectors { get; }

    public abstract Boolean IsMultiRecord { get; }

    #endregion

    protected abstract ParamType ParameterType { get; }

    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get { return ConfiguredParameterHelper.ObjectTypeForNameDisplay_Parameter; }
    }

    protected override String DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
    {
      return ConfiguredParameterHelper.DoGetNameForDisplay(this, GetObjectName(), GetSelectorString(), NameDisplayObjectType, displayType, qualification, qualifiers, Context);
    }
    protected string GetSelectorString()
    {
      return ConfiguredParameterHelper.GetSelectorString(this, Selectors);
    }
  }
}
