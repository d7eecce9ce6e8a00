/*
 * Refers to a trace item by a unique ID string and resolves it through the context's
 * TraceItemsManager, caching the item found. The ID comes from the DatabaseName of symbol data or
 * from a persistent string, and each constructor then resolves it into CurrentState. The base
 * constructor's context assignment subscribes the object to trace item change notices. Each notice
 * and each later context switch re-resolves the item. Names and tooltips come from the cached item
 * when it is found and fall back to the raw ID otherwise.
 */
using System;
using System.Text;
using System.Runtime.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
  internal class ConfiguredTraceItemObject : ConfiguredObjectBase, IConfiguredTraceItemObject, ITraceItemChangeClient
  {
    public static readonly string PERSISTENCY_TAG = "TraceItem";
    private const int PERSISTENCY_VERSION = 1;
    private ITraceItem mTraceItemRef;
    private string mUniqueID = String.Empty;

    public ConfiguredTraceItemObject(SymbolSelectionItem symbolData)
    {
      mUniqueID = symbolData.DatabaseName;
      CurrentState = DoCheckDBConnection();
    }

    /// <summary>
    /// With no manager or no matching item, the cache is cleared and the result is NotFound. The
    /// first item found is cached as NoChange. An item that differs by Equals from the cached one
    /// replaces it and yields Changed. The same item yields NoChange.
    /// </summary>
    private DBChangeResult DoCheckDBConnection()
    {
      if (Context.TraceItemsManager == null)
      {
        mTraceItemRef = null;
        return DBChangeResult.NotFound;
      }
      ITraceItem trcItmRef = Context.TraceItemsManager.FindTraceItemByUniqueID(mUniqueID);
      if (trcItmRef == null)
      {
        mTraceItemRef = null;
        return DBChangeResult.NotFound;
      }
      else
      {
        if (mTraceItemRef == null)
        {
          mTraceItemRef = trcItmRef;
          return DBChangeResult.NoChange;
        }
        else
        {
          if (!mTraceItemRef.Equals(trcItmRef))
          {
            mTraceItemRef = trcItmRef;
            return DBChangeResult.Changed;
          }
        }
      }
      return DBChangeResult.NoChange;
    }

    public ConfiguredTraceItemObject(string persistentString)
    {
      FillDataFromPersistentString(persistentString);
      CurrentState = DoCheckDBConnection();
    }

    public ConfiguredTraceItemObject(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
      CurrentState = DoCheckDBConnection();
    }

    protected override void OnContextChanging()
    {
      // The context may lack trace item change support, so subscription is skipped in that case.
      if (Context.TraceItemsChange != null)
      {
        Context.TraceItemsChange.RemoveClient(this);
      }
    }

    protected override void OnContextChanged(bool init)
    {
      if (Context.TraceItemsChange != null)
      {
        Context.TraceItemsChange.AddClient(this);
      }
      if (!init)
      {
        CurrentState = DoCheckDBConnection();
      }
    }

    public void TraceItemChanged()
    {
      // Only updates CurrentState; no change event is raised here.
      CurrentState = DoCheckDBConnection();
    }

    /// <summary>
    /// Retrieves all relevant data for the SymbolWindow and packs them into a SymbolItemData structure.
    /// </summary>
    /// <returns>All relevant data </returns>
    public override SymbolSelectionItem GetSymbolicData()
    {
      // DatabaseName carries the unique ID, which the SymbolSelectionItem constructor reads back.
      return new SymbolSelectionItem() { ItemType = SymbolItemType.TraceItem , DatabaseName = UniqueID, FullName = DisplayName };
    }

    /// <summary>
    /// To find out whether two IConfiguredObjects have the same content (value!), rather than reference
    /// </summary>
    /// <param name="other">the object to compare with</param>
    /// <returns>Whether the objects are equal</returns>
    public override bool Equals(IConfiguredObject other)
    {
      ConfiguredTraceItemObject otherObject = other as ConfiguredTraceItemObject;
      if (otherObject == null)
      { // This includes other==NULL
        return false;
      }

      // Identity is the unique ID alone, matching GetHashCode.
      return UniqueID == otherObject.UniqueID;
    }

    /// <summary>
    /// HashCode
    /// </summary>
    /// <returns>Hash code int</returns>
    public override int GetHashCode()
    {
      return UniqueID.GetHashCode();
    }

    /// <summary>
    /// Get the name of the symbol on its own, not combined with other qualifiers
    /// </summary>
    /// <returns>the name</returns>
    public override string GetObjectName()
    {
      return DisplayName;
    }

    /// <summary>
    /// sets the name, e.g. when renamed within the configuration
    /// </summary>
    /// <param name="name">the new value</param>
    public override void SetObjectName(string name)
    {
    }

    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead data = new PersistentDataRead(persistentString);
      int versionNumber;
      data.BeginObject(PERSISTENCY_TAG, out versionNumber);

      // Reads exactly the single value that GetPersistentString writes after the tag.
      data.GetPersValue(out mUniqueID);

      data.EndObject();
    }

    /// <summary>
    /// The persistentString that can be used to recreate the object
    /// </summary>
    /// <returns></returns>
    public override string GetPersistentString()
    {
      PersistentDataWrite data = new PersistentDataWrite();
      data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);

      data.AddPersValue(mUniqueID);

      data.EndObject();

      return data.GetPersistentString();
    }

    /// <summary>
    /// Hides the base non-virtual method rather than overriding it. A call through a base-typed
    /// reference still returns the not-found text for NotFound, while this one returns the ID.
    /// </summary>
    public string GetFirstTooltipLine()
    {
      return DoGetFirstTooltipLine();
    } // end GetFirstTooltipLine()

    /// <summary>
    /// Returns the tooltip set that is informative in an engineering context
    /// </summary>
    protected override string DoGetFirstTooltipLine()
    {
      // When unresolved, shows the raw ID. Otherwise it shows the qualified name, followed by "
      // (ReadableID)" when a readable ID exists.
      if (mTraceItemRef == null)
      {
        return mUniqueID;
      }
      else
      {
        if (String.IsNullOrEmpty(mTraceItemRef.ReadableID))
        {
          return mTraceItemRef.FullQualifiedName;
        }
        else
        {
          return String.Format("{0} ({1})", mTraceItemRef.FullQualifiedName, mTraceItemRef.ReadableID);
        }
      }
    }

    public override string GetItemTypeName()
    {
      return Resources.TraceItemType;
    }

    protected override string DoGetSecondTooltipLine()
    {
      return GetItemTypeName();
    }

    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get { return ObjectTypeForNameDisplay.TraceItem; }
    }

    protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
    {
      // Custom with no qualifier flags set is treated as OnlyObjectName.
      if ((displayType == NameDisplayType.Custom) && (qualifiers == QualifiersForNameDisplay.None))
      {
        displayType = NameDisplayType.OnlyObjectName;
      }
      switch (displayType)
      {
        case NameDisplayType.Custom:
          // Custom: the ID and name flags together give "Display (Readable)", the ID flag alone
          // gives ReadableID, and anything else gives DisplayName.
          if (qualifiers.HasFlag(QualifiersForNameDisplay.TraceItemID))
          {
            if (qualifiers.HasFlag(QualifiersForNameDisplay.TraceItemName))
            {
              return DisplayNameAndUniqueId;
            }
            return ReadableID;
          }
          return DisplayName;
        case NameDisplayType.MoreObjectInfo:
          return DisplayNameAndUniqueId;
        default:
          return this.DisplayName;
      }
    }

    public string UniqueID
    {
      get
      {
        return mUniqueID;
      }
    }

    /// <summary>
    /// DisplayName, ReadableID and DisplayNameAndUniqueId all fall back to the unique ID while no
    /// item is cached.
    /// </summary>
    public string DisplayName
    {
      get
      {
        if (mTraceItemRef == null)
        {
          return mUniqueID;
        }
        else
        {
          return mTraceItemRef.DisplayName;
        }
      }
    }

    public string ReadableID
    {
      get
      {
        if (mTraceItemRef == null)
        {
          return mUniqueID;
        }
        else
        {
          return mTraceItemRef.ReadableID;
        }
      }
    }

    private string DisplayNameAndUniqueId
    {
      get
      {
        if (mTraceItemRef == null)
        {
          return mUniqueID;
        }
        else
        {
          return String.Format("{0} ({1})", mTraceItemRef.DisplayName, mTraceItemRef.ReadableID);
        }
      }
    }
  }
}
