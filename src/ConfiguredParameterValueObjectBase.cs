/*
 * Base for parameter wrappers that expose a value object, such as the scalar and list types. It
 * keeps the same name-based identity, persistence layout, constructor order and scope-change
 * registration as the non-value parameter base. Changes are reported through
 * FireValueObjectChange, and equality is defined against IConfiguredValueObject. GetSymbolicData
 * turns the subclass's ValueType into a variable type and a parameter item type, then packs both
 * into the item ID. Object names here append the selector string to Name.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using Vector.ParameterServer.Proxy;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;

namespace Vector.CANalyzer.ConfiguredObjects
{
  [Serializable]
  internal abstract class ConfiguredParameterValueObjectBase : ConfiguredValueObjectBase, IConfiguredParameterObject, IParameterScopeChangeClient, IEventProxyClient
  {
    /// <summary>
    /// Version written by GetPersistentString.
    /// </summary>
    private const Int32 PERSISTENCY_VERSION = 1;


    protected abstract DBChangeResult DoCheckDBConnection();

    /// <summary>
    /// Falls back to symbolData.Name when FullName is empty. DoCheckDBConnection runs before the
    /// subclass constructor body, so overrides may rely only on the name just set.
    /// </summary>
    protected ConfiguredParameterValueObjectBase(SymbolSelectionItem symbolData)
    {
      FullQualifiedName = symbolData.FullName;
      if (string.IsNullOrEmpty(FullQualifiedName))
      {
        FullQualifiedName = symbolData.Name;
      }
      CurrentState = DoCheckDBConnection();
    }

    protected ConfiguredParameterValueObjectBase(string persistentString)
    {
      FillDataFromPersistentString(persistentString);
      CurrentState = DoCheckDBConnection();
    }

    protected ConfiguredParameterValueObjectBase(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      FillDataFromPersistentString(info.GetString(ConfiguredObjectBase.PERSISTENCY_KEY));
      CurrentState = DoCheckDBConnection();
    }

    protected override void OnContextChanging()
    {
      Context.ParameterScopeChange.RemoveClient(this);
    }

    /// <summary>
    /// On the initial assignment the constructor has already resolved the name. Later switches
    /// re-resolve without firing a change event.
    /// </summary>
    protected override void OnContextChanged(bool init)
    {
      Context.ParameterScopeChange.AddClient(this);
      if (!init)
      {
        CurrentState = DoCheckDBConnection();
      }
    }

    /// <summary>
    /// Raises FireValueObjectChange only when the resolved state differs from the previous one.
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


        
    protected abstract string _PERSISTENCY_TAG { get; }

    /// <summary>
    /// Reads exactly the layout GetPersistentString writes: one object under the subclass tag,
    /// holding the full qualified name.
    /// </summary>
    private void FillDataFromPersistentString(string persistentString)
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

    /// <summary>
    /// First maps ValueType to a variable type, and for list, struct-member and special kinds also
    /// to a ParamSymbolType; plain scalars keep SymParamItemInvalid. It then stores the variable
    /// type code in ID and ORs in the item type code shifted left 16 bits. For codes v = 3 and t =
    /// 2 that gives 3 + 2 * 65536 = 131075.
    /// </summary>
    public override SymbolSelectionItem GetSymbolicData()
    {
      SymbolSelectionItem item = new SymbolSelectionItem();
      ConfiguredParameterHelper.InitializeSSI(ref item, Name, FullQualifiedName, SymbolItemType.SymParameter);
      item.ParamType = ParameterType;
      item.ParamSymbolType = SymbolVariableItemType.SymParamItemInvalid;
      switch (ValueType)
      {
        // scalar parameter
        case ParameterValueType.pvtFloat:
          item.VariableType = SymbolVariableType.SymDWord;
          break;
        case ParameterValueType.pvtDouble:
          item.VariableType = SymbolVariableType.SymFloat;
          break;
        case ParameterValueType.pvtInteger:
          item.VariableType = SymbolVariableType.SymSWord;
          break;
        case ParameterValueType.pvtUnsigned:
          item.VariableType = SymbolVariableType.SymWord;
          break;

        // list parameter
        case ParameterValueType.pvtFloatList:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemSysVarList;
          item.VariableType = SymbolVariableType.SymDWord;
          break;
        case ParameterValueType.pvtIntegerList:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemEnvVarList;
          item.VariableType = SymbolVariableType.SymSWord;
          break;
        case ParameterValueType.pvtDoubleList:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemEnvVarDataList;
          item.VariableType = SymbolVariableType.SymFloat;
          break;
        case ParameterValueType.pvtUnsignedList:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemEnvVarUserDefinedList;
          item.VariableType = SymbolVariableType.SymWord;
          break;

        // struct member parameter
        case ParameterValueType.pvtFloatStructListMember:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemSysVarStructListMember;
          item.VariableType = SymbolVariableType.SymDWord;
          break;
        case ParameterValueType.pvtIntegerStructListMember:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemEnvVarStructListMember;
          item.VariableType = SymbolVariableType.SymSWord;
          break;
        case ParameterValueType.pvtDoubleStructListMember:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemBusStatusStructListMember;
          item.VariableType = SymbolVariableType.SymFloat;
          break;
        case ParameterValueType.pvtUnsignedStructListMember:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemStructListMember;
          item.VariableType = SymbolVariableType.SymWord;
          break;
        case ParameterValueType.pvtSysVarStruct:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemSysVarStruct;
          item.VariableType = SymbolVariableType.SymInvalid;
          break;
        // An unresolved wrapper reports pvtUnknown, so it ends up here with item type
        // SymParamItemSource.
        case ParameterValueType.pvtUnknown:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemSource;
          item.VariableType = SymbolVariableType.SymInvalid;
          break;
        case ParameterValueType.pvtCalPrmStruct:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemCalPrmStructListMember;
          item.VariableType = SymbolVariableType.SymInvalid;
          break;
        case ParameterValueType.pvtBypassObject:
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemBypassObject;
          item.VariableType = SymbolVariableType.SymInvalid;
          break;
        case ParameterValueType.pvtStringLayoutList:
        case (ParameterValueType.pvtUnsignedListMixedStructMember + 1):
          item.ParamSymbolType = SymbolVariableItemType.SymParamItemParameterLayout;
          item.VariableType = SymbolVariableType.SymInvalid;
          break;

        // Any other value type keeps the invalid item type and gets SymInvalid.
        default:
          item.VariableType = SymbolVariableType.SymInvalid;
          break;
      }

      // Every variable type assigned above has a case here, so ID becomes the int value of
      // VariableType. A type without a case would leave the 0 set by InitializeSSI.
      switch (item.VariableType)
      {
        case SymbolVariableType.SymInvalid:
          item.ID = (int)SymbolVariableType.SymInvalid;
          break;
        case SymbolVariableType.SymDWord:
          item.ID = (int)SymbolVariableType.SymDWord;
          break;
        case SymbolVariableType.SymFloat:
          item.ID = (int)SymbolVariableType.SymFloat;
          break;
        case SymbolVariableType.SymSWord:
          item.ID = (int)SymbolVariableType.SymSWord;
          break;

        case SymbolVariableType.SymWord:
          item.ID = (int)SymbolVariableType.SymWord;
          break;

        case SymbolVariableType.SymInt64:
          item.ID = (int)SymbolVariableType.SymInt64;
          break;

        default:
          break;
      }
      // The variable type code stays separable only while it fits in the low 16 bits; a code of
      // 65536 or more would overlap the item type.
      item.ID = item.ID | ((int)item.ParamSymbolType << 16);

      return item;
    }

    /// <summary>
    /// Equal only to another value-object parameter with the same full name and ParameterType, so a
    /// list and a scalar sharing a name differ.
    /// </summary>
    public override bool Equals(IConfiguredValueObject other)
    {
      ConfiguredParameterValueObjectBase otherParam = other as ConfiguredParameterValueObjectBase;
      if (otherParam == null)
        return false;

      return ConfiguredParameterHelper.Equals(this, otherParam) && this.ParameterType == otherParam.ParameterType;
    }

    /// <summary>
    /// Hashes only the full name, which equal objects always share.
    /// </summary>
    public override int GetHashCode()
    {
      return ConfiguredParameterHelper.GetHashCode(this);
    }

    protected abstract ParameterValueType ValueType { get; }
    protected abstract ParamType ParameterType { get; }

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

    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get { return ConfiguredParameterHelper.ObjectTypeForNameDisplay_Parameter; }
    }

    protected override String DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
    {
      return ConfiguredParameterHelper.DoGetNameForDisplay(this, GetObjectName(), GetSelectorString(), NameDisplayObjectType, displayType, qualification, qualifiers, Context);
    }
    private string GetSelectorString()
    {
      return ConfiguredParameterHelper.GetSelectorString(this, Selectors);
    }

    /// <summary>
    /// Appends the selector suffix, which GetSelectorString returns as an empty string.
    /// </summary>
    public override string GetObjectName()
    {
      return Name + GetSelectorString();
    }

    /// <summary>
    /// Compares against Name, not GetObjectName, and keeps the namespace while replacing the last
    /// segment. A rename that still resolves is reported as Changed so listeners hear of it;
    /// NotFound is passed through unchanged.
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
        FireValueObjectChange(change);
      }
    }
  }
}
