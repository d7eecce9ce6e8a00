/*
 * Creates configured objects in two ways. A symbol selection is turned into an object by switching
 * on its item type, and a persisted string by matching its leading tag against a table of
 * constructors. The public overloads without a SysVarHandling pass the default, and all of them
 * lead into two internal static methods that the assembly can also call directly. Unknown item
 * types, unhandled parameter kinds and unmatched strings yield null.
 */
using System;
using System.Collections.Generic;
using Vector.CANalyzer.BasicTypes;

namespace Vector.CANalyzer.ConfiguredObjects
{
  public class StandaloneConfiguredValueObjectFactory : IConfiguredValueObjectFactory
  {
    private delegate IConfiguredEvent CreateFromPersistentString(string persStr);
    /// <summary>
    /// Maps each class's persistence tag to a constructor that takes the full persisted string.
    /// </summary>
    private static readonly Dictionary<string, CreateFromPersistentString> CreateObjectFromPersistentStringMap =
      new Dictionary<string, CreateFromPersistentString>()
      {
        {ConfiguredEnvVar.PERSISTENCY_TAG, (persStr) =>{
         return new ConfiguredEnvVar(persStr);}},
        {ConfiguredSysVar.PERSISTENCY_TAG, (persStr) =>{
        return new ConfiguredSysVar(persStr); } },
        {ConfiguredSysVarMember.PERSISTENCY_TAG, (persStr) =>{
        return  new ConfiguredSysVarMember(persStr); } },
        {ConfiguredSignal.PERSISTENCY_TAG, (persStr) =>{
        return  new ConfiguredSignal(persStr); } },
        {ConfiguredFrameOrPDU.PERSISTENCY_TAG, (persStr) =>{
        return  new ConfiguredFrameOrPDU(persStr); } },
        {ConfiguredNode.PERSISTENCY_TAG, (persStr) =>{
        return  new ConfiguredNode(persStr); } },
        {ConfiguredSysVarNamespace.PERSISTENCY_TAG, (persStr ) =>{ // legacy version 2.0.6 to 2.0.10
        return  new ConfiguredSysVarNamespace(persStr, true); } },
        {ConfiguredNetwork.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredNetwork(persStr, true); } },
        {ConfiguredSomeIPServiceParameter.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredSomeIPServiceParameter(persStr); } },
        {ConfiguredDiagObject.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredDiagObject(persStr); } },
        {ConfiguredDiagnosticValueObject.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredDiagnosticValueObject(persStr); } },
        {ConfiguredParameterScalar.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredParameterScalar(persStr); } },
        {ConfiguredParameterList.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredParameterList(persStr); } },
        {ConfiguredParameterStruct.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredParameterStruct(persStr); } },
        {ConfiguredParameterStructList.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredParameterStructList(persStr); } },
        {ConfiguredVariantProperty.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredVariantProperty(persStr); } },
        {ConfiguredTraceItemObject.PERSISTENCY_TAG, (persStr) =>{
        return new ConfiguredTraceItemObject(persStr); } },
        {ConfiguredValueTableEntry.PERSISTENCY_TAG, (persStr) =>{
        return new ConfiguredValueTableEntry(persStr); } },
        {ConfiguredWaveform.PERSISTENCY_TAG, (persStr ) =>{
        return  new ConfiguredWaveform(persStr); } },
      };
    public IList<IConfiguredValueObject> CreateValueObjects(SymbolSelectionItem symbolData)
    {
      return CreateValueObjects(symbolData, SysVarHandling.Default);
    }

    public IList<IConfiguredValueObject> CreateValueObjects(SymbolSelectionItem symbolData, SysVarHandling svHandling)
    {
      // Only item types that carry a value produce an entry; other types give an empty list. The
      // entry is null if creation returns null or returns an object that is not a value object.
      List<IConfiguredValueObject> resultList = new List<IConfiguredValueObject>();
      switch (symbolData.ItemType)
      {
        case SymbolItemType.Signal:
        case SymbolItemType.EnvVar:
        case SymbolItemType.SysVar:
        case SymbolItemType.DiagRequestParamData:
        case SymbolItemType.DiagResponseParamData:
        case SymbolItemType.Parameter:
        case SymbolItemType.VariantProperty:
        case SymbolItemType.ValueTableValue:
        case SymbolItemType.Waveform:
          {
            resultList.Add(CreateConfiguredEvent(symbolData, svHandling) as IConfiguredValueObject);
            break;
          }
      }
      return resultList;
    }

    public IConfiguredEvent CreateConfiguredEvent(SymbolSelectionItem symbolData)
    {
      return CreateConfiguredEvent(symbolData, SysVarHandling.Default);
    }

    public IConfiguredEvent CreateConfiguredEvent(SymbolSelectionItem symbolData, SysVarHandling svHandling)
    {
      return CreateConfiguredObject(symbolData, svHandling);
    }

    public IConfiguredObject CreateConfiguredObject(SymbolSelectionItem symbolData)
    {
      return CreateConfiguredObject(symbolData, SysVarHandling.Default);
    }

    public IConfiguredObject CreateConfiguredObject(SymbolSelectionItem symbolData, SysVarHandling svHandling)
    {
      return CreateConfiguredObjectInternal(symbolData, svHandling);
    }

    internal static IConfiguredObject CreateConfiguredObjectInternal(SymbolSelectionItem symbolData, SysVarHandling svHandling)
    {
      switch (symbolData.ItemType)
      {
        case SymbolItemType.EnvVar:
          return new ConfiguredEnvVar(symbolData.EnvVarName, symbolData.DatabaseName);
        case SymbolItemType.SysVar:
          string theFullName = symbolData.FullName;
          // For "NS::Sub::Var.Field" the last "::" splits off namespace "NS::Sub" and leaves
          // "Var.Field". The first '.' then makes member "Field" of "Var". For "Arr[2]" the
          // bracket is kept, giving member "[2]". Without "::" the namespace is empty.
          int idxNSSeparator = theFullName.LastIndexOf("::");
          string baseNS = (idxNSSeparator != -1) ? theFullName.Substring(0, idxNSSeparator) : string.Empty;
          string baseName = (idxNSSeparator != -1) ? theFullName.Substring(idxNSSeparator + 2) : theFullName;
          int busType = (int)symbolData.BusType;
          int idxMemberSeparator = baseName.IndexOfAny(new char[] { '[', '.' });
          // No '[' or '.' in the base name means a whole variable rather than a member.
          if (idxMemberSeparator == -1)
            return new ConfiguredSysVar(baseNS, baseName, busType, svHandling);
          else
            return new ConfiguredSysVarMember(baseNS, baseName.Substring(0, idxMemberSeparator),
              (baseName[idxMemberSeparator] == '[') ? baseName.Substring(idxMemberSeparator) : baseName.Substring(idxMemberSeparator + 1), busType, svHandling);
        case SymbolItemType.SysVarNamespace:
          // Objects built from a selection pass false for the flag that the persisted-string table
          // passes as true.
          return new ConfiguredSysVarNamespace(symbolData.FullName, false);
        case SymbolItemType.Signal:
          return new ConfiguredSignal(symbolData);
        case SymbolItemType.Message:
        case SymbolItemType.PDU:
          return new ConfiguredFrameOrPDU(symbolData);
        case SymbolItemType.Node:
          return new ConfiguredNode(symbolData);
        case SymbolItemType.SomeIPServiceParameter:
          return new ConfiguredSomeIPServiceParameter(symbolData);
        case SymbolItemType.ECU:
        case SymbolItemType.EcuQualifier:
        case SymbolItemType.CodingVariantgroup:
        case SymbolItemType.CodingVariant:
        case SymbolItemType.DiagRequest:
          // DiagObject is needed for diag observer / final result object
          // and diag object is simpler again as diag request as of no further interaction
          // do not use ConfiguredDiagRequestObject
          return new ConfiguredDiagObject(symbolData);
        case SymbolItemType.DiagRequestParamData:
        case SymbolItemType.DiagResponseParamData:
          // DiagData is needed for Diag Observers / Final result diag observer (messages and response param value
          return new ConfiguredDiagnosticValueObject(symbolData);
        case SymbolItemType.Network:
          return new ConfiguredNetwork(symbolData.NetworkName, false);
        case SymbolItemType.Parameter:
          // Parameter kinds not listed here fall through to the break, and the method returns
          // null.
          switch (symbolData.ParamType)
          {
            case ParamType.Application:
            case ParamType.Vehicle:
              return new ConfiguredParameterScalar(symbolData);
            case ParamType.StatusScalarList:
            case ParamType.ControlScalarList:
              return new ConfiguredParameterList(symbolData);
            case ParamType.StatusStruct:
            case ParamType.ControlStruct:
              return new ConfiguredParameterStruct(symbolData);
            case ParamType.StatusStructList:
            case ParamType.ControlStructList:
              return new ConfiguredParameterStructList(symbolData);
            case ParamType.WaveformList:
            case ParamType.NotificationList:
              return new ConfiguredParameterList(symbolData);
          }
          break;
          // parameter body types are not handled here <-- because of lacking support in observers
        case SymbolItemType.VariantProperty:
          return new ConfiguredVariantProperty(symbolData);
        case SymbolItemType.TraceItem:
          return new ConfiguredTraceItemObject(symbolData);
        case SymbolItemType.ValueTableValue:
          return new ConfiguredValueTableEntry(symbolData);
        case SymbolItemType.Waveform:
          return new ConfiguredWaveform(symbolData);
      }
      return null; // invalid symbol data item
    }

    public IConfiguredEvent CreateObjectFromPersistentString(string persistentString)
    {
      return CreateObjectFromPersistentStringInternal(persistentString);
    }
    internal static IConfiguredEvent CreateObjectFromPersistentStringInternal(string persistentString)
    {
      // The first tag in dictionary enumeration order that is a prefix of the string picks the
      // constructor. A null string throws on StartsWith.
      foreach (string classType in CreateObjectFromPersistentStringMap.Keys)
      {
        if (persistentString.StartsWith(classType))
          return CreateObjectFromPersistentStringMap[classType].Invoke(persistentString);
      }
      return null; // invalid persistent String
    }
    public string GetObjectNameFromPersistentString(string persistentString)
    {
      // Only extracts the class name; no object is created.
      return PersistentDataRead.ExtractClassnameOnly(persistentString);
    }
  }
}
