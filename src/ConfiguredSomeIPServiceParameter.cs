/*
 * Represents one parameter of a SomeIP service event or field on an Ethernet network. It is
 * identified by a config event (database, network, package, interface, instance, major version,
 * method) plus a parameter qualifier string. Each constructor fills these two parts, from symbol
 * selection data or from a persistent string, and then calls IdentifySignal. IdentifySignal
 * resolves them against the current database context and stores the found data type declaration,
 * the failure reason and CurrentState. CreateValueObject and GetSymbolicData depend on that
 * resolved declaration. A database prior-change notice re-resolves the parameter and fires the
 * value object change events.
 */
using Vector.COMdbLib;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.DatabaseUtils;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
  /// <summary>
  /// A ConfiguredSomeIPServiceParameter represents a service parameter and contains all the relevant runtime
  /// data an application needs to access it.
  /// </summary>
  [Serializable]
  [Versionable(1, 0, 0)]
  internal class ConfiguredSomeIPServiceParameter : ConfiguredValueObjectBase, IConfiguredSomeIPServiceParameter, IDatabaseChangePriorClient, IDeserializationCallback
  {
    public BusType BusType
    {
      get { return BusType.Eth; }
    }

    public ProtocolType ProtocolType
    {
      get { return ProtocolType.SomeIP; }
    }

    /// <summary>
    /// These pass-through properties read m_ConfigEvent, so they are only usable once a constructor
    /// has assigned it.
    /// </summary>
    public string DBName
    {
      get { return m_ConfigEvent.DbName; }
    }

    public string NetworkName
    {
      get { return m_ConfigEvent.NetworkName; }
    }

    public string PackageName
    {
      get { return m_ConfigEvent.PackageName; }
    }

    public string InterfaceName
    {
      get { return m_ConfigEvent.InterfaceName; }
    }

    public string MethodName
    {
      get { return m_ConfigEvent.MethodName; }
    }

    public UInt32 InstanceId
    {
      get { return m_ConfigEvent.InstanceId; }
    }

    public UInt32 MajorVersion
    {
      get { return m_ConfigEvent.MajorVersion; }
    }

    public VServiceMethodType MethodType
    {
      get { return m_ConfigEvent.MethodType; }
    }

    /// <summary>
    /// The raw qualifier: a member name, or for fields possibly an index such as "[2]", as
    /// CreateParameterQualifier shows.
    /// </summary>
    public string ParameterName
    {
      get { return m_ParameterQualifier; }
    }

    public IDataTypeDeclaration ParameterTypeDeclaration
    {
      get { return m_ParameterDataTypeDecl; }
    }

    /// <summary>
    /// NodeName and Name both get the parameter name, and the constructor taking
    /// SymbolSelectionItem reads NodeName back as the qualifier, so the data round-trips.
    /// VariableType stays at its default when the declared type has no mapping.
    /// </summary>
    public override SymbolSelectionItem GetSymbolicData()
    {
      var symSel = new SymbolSelectionItem();
      symSel.ItemType = SymbolItemType.ServiceSignal;
      symSel.BusType = BusType;
      m_ConfigEvent.FillSymbolicData(symSel);

      symSel.NodeName = ParameterName;
      symSel.Name = ParameterName;
      symSel.FullName = DoGetFirstTooltipLine();
      SymbolVariableType varType;
      if (ConversionUtils.TypeToVariableType.TryGetValue(IPBServiceData.GetValueType(m_ParameterDataTypeDecl), out varType))
      {
        symSel.VariableType = varType;
      }
      return symSel;
    }

    /// <summary>
    /// To find out whether two IConfiguredValueObjects have the same content (value!), rather than reference
    /// </summary>
    /// <param name="other">the object to compare with</param>
    /// <returns>Whether the objects are equal</returns>
    public override bool Equals(IConfiguredValueObject other)
    {
      ConfiguredSomeIPServiceParameter item = other as ConfiguredSomeIPServiceParameter;
      if (item == null)
      { // This includes other==NULL
        return false;
      }
      // Equality looks only at the config event and the parameter name, not at whether the
      // parameter resolved.
      return m_ConfigEvent.Equals(item.m_ConfigEvent) && ParameterName == item.ParameterName;
    }

    /// <summary>
    /// HashCode
    /// </summary>
    /// <returns>Hash code int</returns>
    public override int GetHashCode()
    {
      // Combines the same two parts that Equals compares, so equal objects hash alike.
      return m_ConfigEvent.GetHashCode() ^ ParameterName.GetHashCode();
    }
    /// <summary>
    /// Get the name of the symbol on its own, not combined with other qualifiers
    /// </summary>
    /// <returns>the name</returns>
    public override string GetObjectName()
    {
      return ParameterName;
    }

    /// <summary>
    /// sets the name, e.g. when renamed within the configuration
    /// </summary>
    /// <param name="name">the new value</param>
    public override void SetObjectName(string name)
    {
      // Only an actual rename re-resolves and notifies. A rename that still resolves (NoChange) is
      // reported as Changed so listeners see it, while NotFound is passed on unchanged.
      if (name!= this.ParameterName)
      {
          m_ParameterQualifier = name;
          IdentifySignal();

          var changeResult = CurrentState == DBChangeResult.NoChange ? DBChangeResult.Changed : CurrentState;

          FireConfiguredObjectChange(changeResult);
      }
    }

    /// <summary>
    /// Skips null or empty parts and puts "::" only between non-empty parts. For example, appending
    /// "", "Net", "" yields just "Net".
    /// </summary>
    private void AppendQual(StringBuilder sb, string qual)
    {
      if (!String.IsNullOrEmpty(qual))
      {
        if (sb.Length > 0)
        {
          sb.Append(DEFAULT_QUAL);
        }
        sb.Append(qual);
      }
    }

    protected override string DoGetFirstTooltipLine()
    {
      StringBuilder tooltip = new StringBuilder();
      AppendQual(tooltip, this.NetworkName);
      AppendQual(tooltip, this.DBName);
      AppendQual(tooltip, this.PackageName);
      AppendQual(tooltip, this.InterfaceName);
      // Instance id and major version are numbers, so their text is never empty and both always
      // appear. For example: "Eth1::Db::If::3::1::M::p" when the package is empty.
      AppendQual(tooltip, m_ConfigEvent.InstanceId.ToString());
      AppendQual(tooltip, m_ConfigEvent.MajorVersion.ToString());
      AppendQual(tooltip, this.MethodName);
      AppendQual(tooltip, this.ParameterName);
      return tooltip.ToString();
    }

    /// <summary>
    /// Get the type of this object within the bus.
    /// </summary>
    /// <returns>some text that describes this type of item</returns>
    public override string GetItemTypeName()
    {
      // Combines the interface name for Eth/SomeIP with the localized service signal type text.
      return NameDisplay.InterfaceName(BusType, ProtocolType) + " " + Resources.ServiceSignalType;
    }

    protected override string DoGetSecondTooltipLine()
    {
      string secLine = GetItemTypeName();

      // The database name is added in parentheses only when present, for example "... (Db)".
      if (!string.IsNullOrEmpty(this.DBName))
      {
        secLine = secLine + " (" + this.DBName + ")";
      }

      return secLine;
    }

    public static readonly string PERSISTENCY_TAG = "ServiceParam";

    private const int PERSISTENCY_VERSION = 1;

    /// <summary>
    /// Writes the tag and version, then the config event fields, then the qualifier.
    /// FillDataFromPersistentString reads in this same order, so both must change together.
    /// </summary>
    public override string GetPersistentString()
    {
      // be careful with changes in this method that break downwards compatibility
      // (not to be confused with the good practise of always ensuring backwards compatibility)
      PersistentDataWrite data = new PersistentDataWrite();
      data.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
      
      m_ConfigEvent.AddToPersistentString(data);

      data.AddPersValue(m_ParameterQualifier);

      data.EndObject();

      return data.GetPersistentString();
    }

    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead data = new PersistentDataRead(persistentString);
      int versionNumber;
      // Must match the write order of GetPersistentString exactly: tag, config event, qualifier.
      data.BeginObject(PERSISTENCY_TAG, out versionNumber);

      m_ConfigEvent = new IPBServicePDUConfigEvent(data);
      data.GetPersValue(out m_ParameterQualifier);

      data.EndObject();
    }

    /// <summary>
    /// Compute the name for display
    /// </summary>
    /// <param name="displayType">DisplayType if not DisplayType.Default</param>
    /// <param name="qualificationPos">Position of the object name qualifier</param>
    /// <param name="qualifiers">Qualifiers, only if display type is DisplayType.Custom</param>
    /// <returns>The name for display</returns>
    protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualificationPos, QualifiersForNameDisplay qualifiers)
    {
      // The display type, qualification position and qualifiers are not used here. The name is
      // always the method-plus-parameter form.
      return CreateParameterQualifier();
    }

    /// <summary>
    /// Events join with "::" (Ev and p give "Ev::p"). Fields append an index directly (Speed and
    /// "[2]" give "Speed[2]") or a member with a dot (Speed and x give "Speed.x"). Method types and
    /// an empty parameter give the bare method name.
    /// </summary>
    private string CreateParameterQualifier()
    {
      StringBuilder sb = new StringBuilder();
      sb.Append(MethodName);
      if (!String.IsNullOrEmpty(ParameterName))
      {
        if (m_ConfigEvent.MethodType == VServiceMethodType.kMethodTypeEvent)
        {
          sb.Append(DEFAULT_QUAL);
          sb.Append(ParameterName);
        }
        else if (m_ConfigEvent.MethodType == VServiceMethodType.kMethodTypeField)
        {
          if (ParameterName.StartsWith("["))
          {
            sb.Append(ParameterName);
          }
          else
          {
            sb.Append(".");
            sb.Append(ParameterName);
          }
        }
      }
      return sb.ToString();
    }

    /// <summary>
    /// The object type for NameDisplay. 
    /// For the time being different kind of CompuMethods will result in the same type
    /// </summary>
    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get
      {
        // ProtocolType is fixed to SomeIP in this class, so this getter yields ServiceParameter.
        if (this.ProtocolType == ProtocolType.SomeIP)
        {
          return ObjectTypeForNameDisplay.ServiceParameter;
        }
        return ObjectTypeForNameDisplay.Signal;
      }
    }

    public override IValueObject CreateValueObject()
    {
      // Null whenever the last resolution did not find a data type declaration, so callers must
      // handle a null value object.
      if (m_ParameterDataTypeDecl == null)
      {
        return null;
      }
      return new ServiceSignalValueObject(this);
    }

    public ConfiguredSomeIPServiceParameter(SymbolSelectionItem symbolData)
    {
      m_ConfigEvent = new IPBServicePDUConfigEvent(symbolData);
      m_ParameterQualifier = symbolData.NodeName;
      InitIdentification();
    }

    /// <summary>
    /// Reads the persistent string that the base GetObjectData stored under PERSISTENCY_KEY.
    /// </summary>
    ConfiguredSomeIPServiceParameter(SerializationInfo info, StreamingContext context)
    {
      FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
      IdentifySignal();
    }

    public ConfiguredSomeIPServiceParameter(string persistentString)
    {
      FillDataFromPersistentString(persistentString);
      IdentifySignal();
    }

    public void OnDeserialization(object sender)
    {
      // Resolves again once the whole object graph has been deserialized.
      IdentifySignal();
    }

    protected override void OnContextChanging()
    {
      // Unsubscribes from the old context before the base class replaces it.
      Context.DBPriorChange.RemoveClient(this);
    }

    protected override void OnContextChanged(bool init)
    {
      // When the base constructor assigns the default context, init is true and m_ConfigEvent is
      // still unset. Skipping IdentifySignal avoids resolving before the fields are filled.
      if (!init)
      {
        IdentifySignal();
      }
      Context.DBPriorChange.AddClient(this);
    }


    public void DatabaseChangedPrior()
    {
      // Takes snapshots of the name, a copy of the config event and the state, so they can be
      // compared after re-resolving.
      var oldParamName = this.ParameterName;
      var oldCEvent = new IPBServicePDUConfigEvent(this.m_ConfigEvent);
      var oldState = this.CurrentState;
      IdentifySignal();
      bool changed = false;
      // A parameter that resolves now counts as Changed if it did not resolve before (NotFound to
      // NoChange) or if its identity differs. It stays NoChange if it resolved before and is
      // unchanged. Any NotFound result is passed on as NotFound.
      if (this.CurrentState == DBChangeResult.NoChange)
      {
        // the signal was resolved in both; although a rename, package move or such should never be true
        // that would have resulted in a different database state during 
        changed = (this.ParameterName != oldParamName || !oldCEvent.Equals(this.m_ConfigEvent) || oldState != this.CurrentState);
      }
      var resultState = (changed ? DBChangeResult.Changed : this.CurrentState);

      // Goes through FireValueObjectChange, so both ConfiguredObjectChanged and ValueObjectChanged
      // listeners are notified.
      FireValueObjectChange(resultState);
    }



    private void InitIdentification()
    {
      IdentifySignal();
    }

    private void IdentifySignal()
    {
      CurrentState = DoCheckDbConnection();
    }

    private DBChangeResult DoCheckDbConnection()
    {
      // Starts from the failed state: NotFound, DoesNotExist and no declaration. Only a successful
      // lookup overwrites these values.
      DBChangeResult newDbState = DBChangeResult.NotFound;
      m_eDBConnectionFailure = DBFailureReason.DoesNotExist;
      m_ParameterDataTypeDecl = null;

      IDBNetwork dbNetwork = DatabaseHelpers.DBLibManager(Context).GetNetwork(m_ConfigEvent.DbName);
      // The as-cast yields null when the named network is not an Ethernet cluster.
      m_DbEthernetBus = dbNetwork as IEthernetCluster;

      // find service interface
      IEthernetServiceInterface dbServiceInterface;
      IEthernetNode dbEthernetServiceProvider;
      IApplicationEndPoint dbApplicationEndPoint;
      if (IPBServiceData.FindDbServiceInterface(m_DbEthernetBus, m_ConfigEvent.InstanceId, true, m_ConfigEvent.PackageName, m_ConfigEvent.InterfaceName, 
        m_ConfigEvent.MajorVersion, out dbServiceInterface, out dbEthernetServiceProvider, out dbApplicationEndPoint))
      {
        switch (m_ConfigEvent.MethodType)
        {
          case VServiceMethodType.kMethodTypeEvent:
            {
              IEthernetEvent dbEthEvent;
              if (IPBServiceData.FindDbServiceEvent(dbServiceInterface, m_ConfigEvent.MethodName, out dbEthEvent))
              {
                IDataTypeDeclaration dataTypeDeclOfEventParam;
                if (IPBServiceData.FindDbDataTypeDecl(dbEthEvent, m_ParameterQualifier, out dataTypeDeclOfEventParam) && (dataTypeDeclOfEventParam != null))
                {
                  m_ParameterDataTypeDecl = dataTypeDeclOfEventParam;
                  newDbState = DBChangeResult.NoChange;
                }
                else
                {
                  newDbState = DBChangeResult.NotFound;
                }
              }
            }
            break;
          case VServiceMethodType.kMethodTypeField:
            {
              IEthernetField dbEthField;
              if (IPBServiceData.FindDbServiceField(dbServiceInterface, m_ConfigEvent.MethodName, out dbEthField))
              {
                IDataTypeDeclaration dataTypeDeclOfFieldParam;
                bool indexOutOfRange;
                if (IPBServiceData.FindDbDataTypeDecl(dbEthField, m_ParameterQualifier, out dataTypeDeclOfFieldParam, out indexOutOfRange) && (dataTypeDeclOfFieldParam != null))
                {
                  m_ParameterDataTypeDecl = dataTypeDeclOfFieldParam;
                  newDbState = DBChangeResult.NoChange;
                }
                else
                {
                  // The field was found but the qualifier's index exceeds its range, so that more
                  // specific reason replaces DoesNotExist.
                  if (indexOutOfRange)
                  {
                    m_eDBConnectionFailure = DBFailureReason.IndexOutOfRange;
                  }
                  newDbState = DBChangeResult.NotFound;
                }
              }
            }
            break;
          // Method-type parameters are not resolved here and stay NotFound with DoesNotExist.
          case VServiceMethodType.kMethodTypeMethod:
          default:
            break;
        }
      }

      if (newDbState != DBChangeResult.NotFound)
      {
        // Any successful resolution clears the failure reason.
        m_eDBConnectionFailure = DBFailureReason.None;
      }
      return newDbState;
    }

    public override DBFailureReason DBConnectionFailure
    {
      get
      {
        // Overrides the base value, which is derived only from the state, so IndexOutOfRange can
        // be reported.
        return m_eDBConnectionFailure;
      }
    }

    #region Private members    ---------------------------------------------------------
    private IPBServicePDUConfigEvent m_ConfigEvent;
    private string m_ParameterQualifier;
    /// <summary>
    /// Null unless the last resolution succeeded; CreateValueObject tests it.
    /// </summary>
    private IDataTypeDeclaration m_ParameterDataTypeDecl;
    private IEthernetCluster m_DbEthernetBus;
    private DBFailureReason m_eDBConnectionFailure;
    #endregion
  }
}
