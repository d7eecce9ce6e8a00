/*
 * Shared static routines used by both parameter base classes: splitting a fully qualified name at
 * its last DEFAULT_QUAL, equality and hashing by FullQualifiedName, looking up a type label in the
 * resources, building display names for several display modes, and filling a SymbolSelectionItem.
 * The display-name routine hands the Auto mode to GetAutoDisplayName. That method asks the
 * context's ParameterManager for a unique name and trims it. Apart from the shared
 * ObjectTypeForNameDisplay_Parameter value, nothing here keeps state.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Vector.CANalyzer.Serialization;
using Vector.ParameterServer;
using ParameterServer;
using Vector.ParameterServer.SystemVariables;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.BasicTypes;
using Vector.ParameterServer.Proxy;

namespace Vector.CANalyzer.ConfiguredObjects
{
  internal static class ConfiguredParameterHelper
  {
    /// <summary>
    /// With ns false, returns the part after the last DEFAULT_QUAL, or the whole string if there is
    /// none. With ns true, returns the part before it, or an empty string if there is none. Name
    /// and Namespace use this as their fallback while no parameter is resolved.
    /// </summary>
    public static string SplitParameterFullName(string fullQName, bool ns)
    {
      int lastDot = fullQName.LastIndexOf(ConfiguredObjectBase.DEFAULT_QUAL);
      if (!ns)
      {
        if (lastDot != -1)
        {
          // The name starts two characters after the match position, so the qualifier is treated
          // as two characters wide.
          return fullQName.Substring(lastDot + 2);
        }
        else return fullQName;
      }
      else
      {
        if (lastDot != -1)
        {
          return fullQName.Substring(0, lastDot);
        }
        else return String.Empty;

      }
    }

    /// <summary>
    /// Two null arguments are not equal. Otherwise this is an ordinal comparison of
    /// FullQualifiedName, which callers combine with a ParameterType check.
    /// </summary>
    internal static bool Equals(IConfiguredParameterObject o1, IConfiguredParameterObject o2)
    {
      return (o1 != null) && (o2 != null) && (o1.FullQualifiedName == o2.FullQualifiedName);
    }

    /// <summary>
    /// Requires o and its FullQualifiedName to be non-null. Hashing only the name keeps equal
    /// objects, which share that name, on the same hash.
    /// </summary>
    internal static int GetHashCode(IConfiguredParameterObject o)
    {
      return o.FullQualifiedName.GetHashCode();
    }
    /// <summary>
    /// Looks up a resource named "ParameterType" followed by the enum member's name, for example
    /// ParameterTypeSymParamScalarSysVar. When that entry is missing or empty, it falls back to the
    /// generic Resources.ParameterType label.
    /// </summary>
    internal static string DoGetParameterTypeName(IConfiguredParameterObject This, ParamType ParameterType)
    {
      string paramType = Resources.ResourceManager.GetString("ParameterType" + ParameterType);
      if (String.IsNullOrEmpty(paramType))
      {
        paramType = Resources.ParameterType;
      }
      return paramType;
    }

    internal delegate string QualificationString(NameQualificationPosition qualification);
    /// <summary>
    /// Custom with no qualifiers is treated as OnlyObjectName, which returns ObjectName without a
    /// selector. Custom and MoreObjectInfo put the namespace either before the name or after
    /// BEFORE_RIGHT_QUAL, depending on qualification. Every other mode goes through
    /// GetAutoDisplayName.
    /// </summary>
    internal static String DoGetNameForDisplay(IConfiguredParameterObject param, string ObjectName, String SelectorString, ObjectTypeForNameDisplay NameDisplayObjectType, NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers, IDataBaseContext context)
    {
      if (displayType == NameDisplayType.Custom && qualifiers == QualifiersForNameDisplay.None)
      {
        displayType = NameDisplayType.OnlyObjectName;
      }
      string ret = String.Empty;
      switch (displayType)
      {
        case NameDisplayType.OnlyObjectName:
          ret = ObjectName;
          break;
        case NameDisplayType.Custom:
          {
            // Namespace prefixes are tested cumulatively. For tokens A, B, C the settings are
            // asked about A, then A and B joined by the qualifier, then all three. Only tokens
            // whose prefix is shown go into the visible namespace, so showing only the first and
            // third prefixes yields A and C joined.
            string[] nameTokens = param.Namespace.Split(new string[] { ConfiguredObjectBase.DEFAULT_QUAL }, StringSplitOptions.RemoveEmptyEntries);
            int nameTokensLength = nameTokens.Length;
            string tempNameSpace = String.Empty;
            string tempVisibleNameSpace = String.Empty;
            for (int tokenIndex = 0; tokenIndex < nameTokensLength; tokenIndex++)
            {
              if (!String.IsNullOrEmpty(tempNameSpace))
              {
                tempNameSpace += ConfiguredObjectBase.DEFAULT_QUAL;
              }
              tempNameSpace += nameTokens[tokenIndex];
              if (NameDisplaySettings.Instance.ISVNamespaceShownInCustomSetting(tempNameSpace))
              {
                if (!String.IsNullOrEmpty(tempVisibleNameSpace))
                {
                  tempVisibleNameSpace += ConfiguredObjectBase.DEFAULT_QUAL;
                }
                tempVisibleNameSpace += nameTokens[tokenIndex];
              }
            }

            if (qualification == NameQualificationPosition.Before)
            {
              if (!String.IsNullOrEmpty(tempVisibleNameSpace))
              {
                ret += tempVisibleNameSpace;
                ret += ConfiguredObjectBase.DEFAULT_QUAL;
              }
              ret += ObjectName;
              ret += SelectorString;
            }
            else
            {
              // In the after-position layout, the name and selector come first, then
              // BEFORE_RIGHT_QUAL and the visible namespace, but only when a visible namespace
              // remains.
              ret = ObjectName;
              ret += SelectorString;

              if (!String.IsNullOrEmpty(tempVisibleNameSpace))
              {
                ret += ConfiguredObjectBase.BEFORE_RIGHT_QUAL;
                ret += tempVisibleNameSpace;
              }
            }
            break;
          }
        case NameDisplayType.MoreObjectInfo:
          {
            // Variant properties are labelled varprop and every other parameter syspar. The Before
            // form uses param.Name rather than the ObjectName that was passed in.
            string sysVarTokenStr = (param is IConfiguredVariantProperty)? "varprop" : "syspar";
            if (qualification == NameQualificationPosition.Before)
            {
              ret = sysVarTokenStr + ConfiguredObjectBase.DEFAULT_QUAL;
              if (!String.IsNullOrEmpty(param.Namespace))
              {
                ret += param.Namespace;
                ret += ConfiguredObjectBase.DEFAULT_QUAL;
              }
              ret += param.Name;
              ret += SelectorString;
            }
            else
            {
              ret = ObjectName;
              ret += ConfiguredObjectBase.BEFORE_RIGHT_QUAL;
              ret += sysVarTokenStr;

              // The selector is appended to the namespace before the emptiness test, so a
              // non-empty selector on its own still adds the qualifier.
              string tempNameSpace = param.Namespace;
              tempNameSpace += SelectorString;
              if(!String.IsNullOrEmpty(tempNameSpace))
              {
                ret += ConfiguredObjectBase.DEFAULT_QUAL;
                ret += tempNameSpace;
              }
            }
            break;
          }
        case NameDisplayType.Unused1:
        case NameDisplayType.Auto:
        default:
          {
            {
              // Auto, Unused1 and any unlisted value are all resolved through the parameter
              // manager's unique name.
              ret = GetAutoDisplayName(param, qualification, ObjectName, context);
              break;
            }
          }
      }
      return ret;
    }
    /// <summary>
    /// Shared value returned by NameDisplayObjectType in both parameter base classes.
    /// </summary>
    static internal ObjectTypeForNameDisplay ObjectTypeForNameDisplay_Parameter = ObjectTypeForNameDisplay.Parameter;

    /// <summary>
    /// Returns ObjectName unchanged when param is not an IConfiguredObject, when its database check
    /// reports NotFound, or when the manager has no unique name. For Before, the unique name is
    /// returned as is. Otherwise the last ObjectName.Length + 2 characters are cut off and the rest
    /// follows BEFORE_RIGHT_QUAL; for example, a 12-character unique name with a 4-character object
    /// name keeps its first 6 characters.
    /// </summary>
    private static String GetAutoDisplayName(IConfiguredParameterObject param, NameQualificationPosition qualification, string ObjectName, IDataBaseContext context)
    {
      IConfiguredObject iConfigedObj = param as IConfiguredObject;
      if (iConfigedObj == null || iConfigedObj.CheckDBConnection() == DBChangeResult.NotFound)
      {
        return ObjectName;
      }
      String UniqueName = context.ParameterManager.GetUniqueName(param);
      if (String.IsNullOrEmpty(UniqueName))
      {
        return ObjectName;
      }
      if (qualification == NameQualificationPosition.Before)
      {
        return UniqueName;
      }
      else
      {
        string ret = ObjectName;
        if (UniqueName != ObjectName)
        {
          ret += ConfiguredObjectBase.BEFORE_RIGHT_QUAL;
          // When the names differ, UniqueName must be at least ObjectName.Length + 2 characters
          // long, or Substring throws ArgumentOutOfRangeException.
          ret += UniqueName.Substring(0, UniqueName.Length - ObjectName.Length - 2);
        }
        return ret;
      }
    }
    /// <summary>
    /// Clears the message, node, network and signal names, sets ID to 0, and stores fullName as
    /// both DatabaseName and FullName. Callers fill ParamType and the variable fields afterwards.
    /// </summary>
    static internal void InitializeSSI(ref SymbolSelectionItem item, string name, string fullName, SymbolItemType itemType)
    {
      item.DatabaseName = fullName;
      item.MessageName = item.NodeName = item.NetworkName = item.SignalName = String.Empty;
      item.ID = 0;
      item.FullName = fullName;
      item.Name = name;
      item.ItemType = itemType;
    }

    /// <summary>
    /// Returns an empty string for every input, so the selector suffix that display names and
    /// object names append adds nothing.
    /// </summary>
    internal static string GetSelectorString(IConfiguredParameterObject This, IEnumerable<ISelector> Selectors)
    {
      return String.Empty;
    }
  }
}
