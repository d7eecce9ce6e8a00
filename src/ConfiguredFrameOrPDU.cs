namespace Vector.CANalyzer.ConfiguredObjects
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  using Vector.CANalyzer.DatabaseUtils;
  using Vector.CANalyzer.Serialization;
  using Vector.COMdbLib;

  /// <summary>
  /// Configured frame or PDU object
  /// </summary>
  [VersionableAttribute(1, 0, 0)]
  [Serializable]
  internal class ConfiguredFrameOrPDU : ConfiguredObjectBase, IConfiguredFrameOrPDU, IDeserializationCallback, IDatabaseChangePriorClient
  {
    #region Public members

    /// <summary>
    /// FrameOrPDU tag for persistency
    /// </summary>
    public static readonly string PERSISTENCY_TAG = "DBFrameOrPDU";

    /// <summary>
    /// Gets a value indicating whether the member is a PDU.
    /// </summary>
    /// <value>
    ///   <c>true</c> if this instance is a PDU; otherwise FALSE if this instance is a frame.
    /// </value>
    public bool IsPDU
    {
      get
      {
        // Reads straight through to the frame data, so a record restored from an older format
        // reports a frame unless the stored flag said otherwise.
        return this.mFrameData.mIsPDU;
      }
    }

    /// <summary>
    /// Get a object containing the symbol data of this instance
    /// </summary>
    /// <returns>
    /// Object with symbol data of this instance
    /// </returns>
    public override SymbolSelectionItem GetSymbolicData()
    {
      SymbolSelectionItem item = new SymbolSelectionItem();

      // Only two item types are used here: a PDU maps to the J1939 PDU type and everything else to
      // the LIN frame type, whatever the bus really is.
      item.ItemType = this.IsPDU ? SymbolItemType.J1939_PDU : SymbolItemType.LIN_Frame;
      item.SignalName = String.Empty;
      item.MessageName = this.mFrameData.mFrameOrPDUName;
      item.NodeName = this.mFrameData.mNodeName;
      item.DatabaseName = this.mFrameData.mDBName;
      item.NetworkName = this.mFrameData.mNetworkName;
      item.BusType = this.mFrameData.mBusType;
      // The protocol type is carried in the numeric ID field; after loading from a record it stays
      // Invalid until a unique match sets it.
      item.ID = (int)this.mProtocolType;
      // The network name is also placed in the environment variable name field, so consumers
      // reading either field see the same value.
      item.EnvVarName = item.NetworkName;
      item.Name = item.MessageName;
      // The full name always holds all three parts, even when node or database is empty, e.g. "db"
      // + qualifier + "" + qualifier + "Msg1".
      item.FullName = this.mFrameData.mDBName + DEFAULT_QUAL + this.mFrameData.mNodeName + DEFAULT_QUAL + this.mFrameData.mFrameOrPDUName;

      return item;
    }
    #endregion

    /// <summary>
    /// Determines whether the specified <see cref="IConfiguredObject" /> is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="IConfiguredObject" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="IConfiguredObject" /> is equal to this instance; otherwise, FALSE.
    /// </returns>
    public override bool Equals(IConfiguredObject other)
    {
      ConfiguredFrameOrPDU frameOrPDU = other as ConfiguredFrameOrPDU;

      if (frameOrPDU == null)
      {
        return false;
      }

      // Equality rests wholly on the frame data, so two objects describing the same frame compare
      // equal regardless of match state or qualification depth.
      return this.mFrameData.Equals(frameOrPDU.mFrameData);
    }

    /// <summary>
    /// Serves as a hash function for this type.
    /// </summary>
    /// <returns>
    /// A hash code for this instance that is suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
      // Must stay consistent with Equals, which also compares only the frame data.
      return this.mFrameData.GetHashCode();
    }

    /// <summary>
    /// Return the name of this instance
    /// </summary>
    /// <returns>
    /// Name of this instance
    /// </returns>
    public override string GetObjectName()
    {
      return this.mFrameData.mFrameOrPDUName;
    }

    /// <summary>
    /// Set the name of this instance
    /// </summary>
    /// <param name="name">
    /// New name of this instance
    /// </param>
    public override void SetObjectName(string name)
    {
      if (this.mFrameData.mFrameOrPDUName != name)
      {
        // Renaming clears the depth so that IdentifyFrame below runs the full initial
        // identification instead of a reidentification under the old qualifiers.
        this.mFrameData.mFrameOrPDUName = name;
        this.mQualificationDepth = ObjectQualifiers.None;
        // The id search is turned off here to keep renaming cheap; a name that only matches by id
        // stays unresolved.
        this.IdentifyFrame(false);
        // A successful rename is still a change for listeners, so NoChange is turned into Changed;
        // NotFound is passed on as it is.
        DBChangeResult change = this.CurrentState == DBChangeResult.NoChange ? DBChangeResult.Changed : this.CurrentState;

        this.FireConfiguredObjectChange(change);
      }
    }

    /// <summary>
    /// Returns the first line of the tool tip for this instance.
    /// </summary>
    /// <returns>
    /// First line of the tool tip for this instance
    /// </returns>
    /// <remarks>
    /// This method has to be overloaded by derived classes instead of the exported functions <see cref="ConfiguredObjectBase.GetFirstTooltipLine"/>
    /// or <see cref="ConfiguredObjectBase.DoGetNameForDisplay"/> to avoid the need for additional checks on the internal state.
    /// </remarks>
    protected override string DoGetFirstTooltipLine()
    {
      string networkPart = this.mFrameData.NetworkNameForDisplay;
      string nodePart = this.mFrameData.NodeNameForDisplay;

      // The node is appended to the network part only when present, so an empty node leaves no
      // trailing qualifier.
      if (!String.IsNullOrEmpty(nodePart))
      {
        if (networkPart.Length > 0)
        {
          networkPart += DEFAULT_QUAL;
        }

        networkPart += nodePart;
      }

      string firstLine = string.Empty;

      // The qualification side follows the global setting for this object type, not the argument
      // used for display names.
      if (NameDisplaySettings.Instance.QualificationPosition[this.NameDisplayObjectType] == NameQualificationPosition.Before)
      {
        if (networkPart.Length > 0)
        {
          networkPart += DEFAULT_QUAL;
        }

        networkPart += this.mFrameData.mFrameOrPDUName;
        firstLine = networkPart;
      }
      else
      {
        firstLine = this.mFrameData.mFrameOrPDUName;

    if (networkPart.Length > 0)
    {
          firstLine += BEFORE_RIGHT_QUAL;
          firstLine += networkPart;
        }
      }

      // Protocol details are added only for CAN; the helper also receives the matched frame, which
      // may be null when no unique match exists.
      if (this.mFrameData.mBusType == BusType.CAN)
      {
        DBLibObjectHelpers.AppendCANProtocolInfo(this.mFrameData, this.mDBFrame, ref firstLine);
      }

      return firstLine;
    }

    /// <summary>
    /// Returns a descriptive name of the tooltip or translations of it for the concrete instance.
    /// </summary>
    /// <returns>
    /// Type of this instance as readable string
    /// </returns>
    public override string GetItemTypeName()
    {
      string name = NameDisplay.InterfaceName(this.mFrameData.mBusType, this.mProtocolType) + " ";

      // The type word depends on the PDU flag first; a J1939 frame that is not a PDU shows the PG
      // type name.
      name += this.IsPDU ? Resources.PDUType : this.mProtocolType == ProtocolType.J1939 ? Resources.PGType : Resources.FrameType;

      return name;
    }

    /// <summary>
    /// Overload from the template function of <see cref="M:Vector.CANalyzer.ConfiguredObjects.ConfiguredObjectBase.GetSecondTooltipLine"/>
    /// </summary>
    /// <returns>
    /// The second line of the tool tip for this instance.
    /// </returns>
    protected override string DoGetSecondTooltipLine()
    {
      string item = GetItemTypeName();

      if (!string.IsNullOrEmpty(this.mFrameData.mDBName))
      {
        // The database name is appended only when known, e.g. "CAN Frame (db1)".
        item += " (" + this.mFrameData.mDBName + ")";
      }

      return item;
    }

    /// <summary>
    /// Returns the string, that is used by the environment to display this object. <para/>
    /// This function should be overwritten by all classes, that want to do a standard display. <para/>
    /// (A standard display is a string that should be generated from some properties of the system automatically e.g. the name. <para/>
    /// A non standard display is a string explicitly given by the user e.g. a alias server symbol name)
    /// </summary>
    /// <param name="displayType">
    /// Type of the display name, that should be returned.
    /// </param>
    /// <param name="qualificationPos">
    /// Position of the qualification.
    /// </param>
    /// <param name="qualifiers">
    /// Which qualifiers should be used.
    /// </param>
    /// <returns>
    /// The string, that is used by the environment to display this object
    /// </returns>
    protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualificationPos, QualifiersForNameDisplay qualifiers)
    {
      string networkPart = this.mFrameData.NetworkNameForDisplay;
      string nodePart = this.mFrameData.NodeNameForDisplay;

      string qualificationPart = string.Empty;

      // Qualifiers are gathered only for Custom and MoreObjectInfo; for Explicit-style types the
      // name stays unqualified, and Auto uses the stored depth further below.
      if ((displayType == NameDisplayType.Custom) || (displayType == NameDisplayType.MoreObjectInfo))
      {
        if (qualifiers.HasFlag(QualifiersForNameDisplay.Network))
        {
          qualificationPart = networkPart;
        }

        if (qualifiers.HasFlag(QualifiersForNameDisplay.Database))
        {
          BusType bt = this.mFrameData.mBusType;

          // LIN names never carry the database qualifier, even when one is requested and known.
          if ((bt != BusType.LIN) && (!String.IsNullOrEmpty(this.mFrameData.mDBName)))
          {
            if (qualificationPart.Length > 0)
            {
              qualificationPart += DEFAULT_QUAL;
            }

            qualificationPart += this.mFrameData.mDBName;
          }
        }

        if (qualifiers.HasFlag(QualifiersForNameDisplay.Node) && (!String.IsNullOrEmpty(nodePart)))
        {
          if (qualificationPart.Length > 0)
          {
            qualificationPart += DEFAULT_QUAL;
          }

          qualificationPart += nodePart;
        }
      }

      string name = string.Empty;

      if (displayType != NameDisplayType.Auto)
      {
        if (qualificationPos == NameQualificationPosition.Before)
        {
          name = qualificationPart;

          if (name.Length > 0)
          {
            name += DEFAULT_QUAL;
          }

          name += this.GetObjectName();
        }
        else
        {
          name = this.GetObjectName();

          if (qualificationPart.Length > 0)
          {
            name += BEFORE_RIGHT_QUAL;
            name += qualificationPart;
          }
        }

        // Protocol details are added only for the detailed display and only for CAN, after the
        // qualifiers.
        if ((displayType == NameDisplayType.MoreObjectInfo) && (this.mFrameData.mBusType == BusType.CAN))
        {
          DBLibObjectHelpers.AppendCANProtocolInfo(this.mFrameData, this.mDBFrame, ref name);
        }
      }
      else
      {
        bool prependNetwork = false;
        bool prependDatabase = false;

        // A stored network or channel qualifier means the frame can only be found again with the
        // network, so it is always shown.
        if ((this.mQualificationDepth & (ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0)
        {
          prependNetwork = true;
        }
        else
        {
          // With bus type but no database qualifier, the search is repeated without the bus type
          // flag to see whether the network alone resolves the frame; anything but one hit
          // forces the network into the name.
          if (((this.mQualificationDepth & ObjectQualifiers.BusType) != 0) && ((this.mQualificationDepth & ObjectQualifiers.DBName) == 0))
          {
            // Determine whether the network is not qualified because it is unique, there might be a more exact match in a
            // database that isn't loaded though.
            ObjectQualifiers qualificationDepthForSearch = this.mQualificationDepth & ~ObjectQualifiers.BusType;
            var helper = DatabaseHelpers.DBLibManager(this.Context);
            int nrOfNetworks;
            IFrameOrPDU ignoreFrame;

            // Without a database manager the count defaults to 1, so no network is prepended.
            nrOfNetworks = (helper != null) ? DBLibObjectHelpers.FindUniqueObjectInDBs(qualificationDepthForSearch, helper.Networks, out ignoreFrame, this.FindUniqueFrameInDB) : 1;

            if (nrOfNetworks != 1)
            {
              prependNetwork = true;
            }
          }
        }

        // FlexRay and LIN are qualified by network, other buses by database, once any wider
        // qualification is needed.
        if (((this.mQualificationDepth & (ObjectQualifiers.DBName | ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0) || prependNetwork)
        {
          switch (this.mFrameData.mBusType)
          {
            case BusType.FlexRay:
            case BusType.LIN:
              prependNetwork = true;
              break;

            default:
              prependDatabase = true;
              break;
          }
        }

        if (prependNetwork)
        {
          qualificationPart += networkPart;
        }

        if (prependDatabase)
        {
          if (qualificationPart.Length > 0)
          {
            qualificationPart += DEFAULT_QUAL;
          }

          qualificationPart += this.mFrameData.mDBName;
        }

        // The node is shown whenever any qualifier above it is, so a node name always appears
        // together with its parent qualifier; an empty node still adds a separator.
        if (((this.mQualificationDepth & (ObjectQualifiers.NodeName | ObjectQualifiers.DBName | ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0) || prependNetwork)
        {
          if (qualificationPart.Length > 0)
          {
            qualificationPart += DEFAULT_QUAL;
          }

          qualificationPart += this.mFrameData.mNodeName;
        }

        if (qualificationPos == NameQualificationPosition.Before)
        {
          name = qualificationPart;

          if (name.Length > 0)
          {
            name += DEFAULT_QUAL;
          }

          name += this.mFrameData.mFrameOrPDUName;
        }
        else
        {
          name = this.mFrameData.mFrameOrPDUName;

          if (qualificationPart.Length > 0)
          {
            name += BEFORE_RIGHT_QUAL;
            name += qualificationPart;
          }
        }
      }

      return name;
    }

    #region Protected members

    /// <summary>
    /// Type of display information used by this class.
    /// </summary>
    /// <value>
    /// Type of display information needed for name display by this class. <para/>
    /// </value>
    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get
      {
        // The bus type picks which name display settings apply; every bus other than LIN and
        // FlexRay uses the database frame settings.
        switch (this.mFrameData.mBusType)
        {
          case BusType.LIN:
            return ObjectTypeForNameDisplay.LINFrame;
          case BusType.FlexRay:
            return ObjectTypeForNameDisplay.FlexRayFrame;
          default:
            return ObjectTypeForNameDisplay.DBFrame;
        }
      }
    }
    #endregion

    /// <summary>
    /// Generate a string allowing to recreate this instance
    /// </summary>
    /// <returns>
    /// String allowing to recreate this instance
    /// </returns>
    public override string GetPersistentString()
    {
      // The field order written here must match FillDataFromPersistentString: frame data,
      // qualification depth, then the PDU flag added in version 2.
      PersistentDataWrite stringStream = new PersistentDataWrite();
      stringStream.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
      this.mFrameData.AddToPersistentString(stringStream);
      stringStream.AddPersValue((int)this.mQualificationDepth);
      stringStream.AddPersValue(this.mFrameData.mIsPDU ? 1 : 0);
      stringStream.EndObject();
      return stringStream.GetPersistentString();
    }

    #region Private methods

    /// <summary>
    /// Fills the data from a persistent string.
    /// </summary>
    /// <param name="persistentString">The persistent string.</param>
    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead stringStream = new PersistentDataRead(persistentString);

      int persVersion;
      stringStream.BeginObject(PERSISTENCY_TAG, out persVersion);
      this.mFrameData = new FrameData(stringStream);
      // The depth is restored as stored, so a later IdentifyFrame reidentifies with it instead of
      // starting over, unless it was None.
      stringStream.GetFlagsEnumPersValue(out this.mQualificationDepth);

      // Version 1 records have no PDU flag; the value from the frame data is kept for them.
      if (persVersion >= 2)
      {
        int isPdu;
        stringStream.GetPersValue(out isPdu);

        // Only the value 1 sets the flag; any other stored value leaves the frame data as read.
        if (isPdu == 1)
        {
          this.mFrameData.mIsPDU = true;
        }
      }

      // The protocol type is not stored and becomes known only after a unique match during
      // identification.
      this.mProtocolType = ProtocolType.Invalid;

      stringStream.EndObject();
    }

    #endregion

    /// <summary>
    /// Gets type of the connection failure.
    /// </summary>
    /// <value>
    /// Type of the connection failure.
    /// </value>
    public override DBFailureReason DBConnectionFailure
    {
      get
      {
        // Ambiguity outranks the base reason, because an ambiguous frame also has the state
        // NotFound.
        if (this.mIsAmbiguous)
        {
          return DBFailureReason.AmbiguousDefinition;
        }

        return base.DBConnectionFailure;
      }
    }

    /// <summary>
    /// Implements the callback function for serialization.
    /// </summary>
    /// <param name="sender">The object, where the serialization event was called.</param>
    public void OnDeserialization(object sender)
    {
      // Runs after the serialization constructor, which only fills data; identification is
      // deferred until the object graph is complete.
      this.IdentifyFrame(true);
    }

    /// <summary>
    /// Gets the DB frame or PDU.
    /// </summary>
    /// <returns>The DB frame or NULL if not found.</returns>
    public IFrameOrPDU GetFrameOrPDU()
    {
      return this.mDBFrame;
    }

    #region Private members

    /// <summary>
    /// Representation of the message data
    /// </summary>
    private FrameData mFrameData;

    /// <summary>
    /// Current persistency version
    /// </summary>
    private const int PERSISTENCY_VERSION = 2;

    /// <summary>
    /// The protocol type.
    /// </summary>
    private ProtocolType mProtocolType;

    /// <summary>
    /// The identified database frame or PDU
    /// </summary>
    private IFrameOrPDU mDBFrame;

    /// <summary>
    /// Qualification depth needed to identify the frame
    /// </summary>
    private ObjectQualifiers mQualificationDepth;

    /// <summary>
    /// Flag, if the frame definition is ambiguous
    /// </summary>
    private bool mIsAmbiguous;

    /// <summary>
    /// Name of the message
    /// </summary>
    /// <value>Name of the message</value>
    public string MessageName
    {
      get
      {
        return this.mFrameData.mFrameOrPDUName;
      }
    }

    /// <summary>
    /// Name of the node in which the message is defined
    /// </summary>
    /// <value>Name of the node in which the message is defined</value>
    public string NodeName
    {
      get
      {
        return this.mFrameData.mNodeName;
      }
    }

    public string DBName
    {
      get
      {
        return this.mFrameData.mDBName;
      }
    }

    public string NetworkName
    {
      get
      {
        return this.mFrameData.mNetworkName;
      }
    }

    public ProtocolType ProtocolType
    {
      get
      {
        return this.mProtocolType;
      }
    }

    public BusType BusType
    {
      get
      {
        return this.mFrameData.mBusType;
      }
    }

    /// <summary>
    /// Initializes a new instance of the ConfiguredFrameOrPDU class.
    /// </summary>
    /// <param name="symbolData">The symbol data.</param>
    public ConfiguredFrameOrPDU(SymbolSelectionItem symbolData)
    {
      // The depth must be None before identification so that the initial search is used.
      this.mFrameData = new FrameData(symbolData, this.Context);
      // A selection carries no frame ID, so the search by name does not fall back to one.
      this.mQualificationDepth = ObjectQualifiers.None;
      this.InitIdentification(false);
    }

    /// <summary>
    /// Initializes a new instance of the ConfiguredFrameOrPDU class for serialization.
    /// </summary>
    /// <param name="info">Serialization info with persistent string of the object.</param>
    /// <param name="context">Streaming context.</param>
    [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
    private ConfiguredFrameOrPDU(SerializationInfo info, StreamingContext context)
    {
      // Only the data is restored here; the frame is identified later in OnDeserialization.
      this.FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
    }

    /// <summary>
    /// Initializes a new instance of the ConfiguredFrameOrPDU class.
    /// </summary>
    /// <param name="persistentString">
    /// The persistent string.
    /// </param>
    public ConfiguredFrameOrPDU(string persistentString)
    {
      this.FillDataFromPersistentString(persistentString);
      this.IdentifyFrame(true);
    }

    /// <summary>
    /// Called when the context is changing.
    /// </summary>
    protected override void OnContextChanging()
    {
      this.Context.DBPriorChange.RemoveClient(this);
    }

    /// <summary>
    /// Called when the context has changed.
    /// </summary>
    /// <param name="init">If set to <c>true</c> the function is called during the initialization.</param>
    protected override void OnContextChanged(bool init)
    {
      // During initialization the constructors have already identified the frame, so it is only
      // repeated when the context really changes.
      if (!init)
      {
        this.IdentifyFrame(true);
      }

      // Registering after identification keeps database change notifications from arriving before
      // the object has a state for the new context.
      this.Context.DBPriorChange.AddClient(this);
    }

    /// <summary>
    /// This method is called when the database settings have changed. <para/>
    /// It is called prior to any GUI call by the Application.
    /// </summary>
    public void DatabaseChangedPrior()
    {
      // The state and a copy of the data are taken before reidentifying, so changes made by a
      // match in the database can be detected.
      DBChangeResult previousState = this.CurrentState;

      // Save the original data
      FrameData originalData = this.mFrameData.Clone();

      this.IdentifyFrame(true);

      bool objectChanged = false;
      // Data or state differences are reported only when the frame was found; NotFound and other
      // states are passed on as they are.
      if (this.CurrentState == DBChangeResult.NoChange)
      {
        objectChanged = objectChanged || !originalData.Equals(this.mFrameData);
        objectChanged = objectChanged || !(previousState == this.CurrentState);
      }

      // Did something change?
      DBChangeResult change = objectChanged ? DBChangeResult.Changed : this.CurrentState;

      this.FireConfiguredObjectChange(change);
    }

    /// <summary>
    /// This method tries to identify the message to a locally installed database. <para/>
    /// A function overload is chosen by the depth of the qualifiers.
    /// </summary>
    /// <param name="allowIdSearch">
    /// If set to TRUE, a uniqueness search is allowed if the object is not found or not unique.
    /// Setting this parameter to TRUE may cause a performance issue when setup contains alot of symbols,
    /// so use with care.
    /// </param>
    private void IdentifyFrame(bool allowIdSearch)
    {
      // None means there was never a successful match, so the wide initial search is used instead
      // of the stored qualifiers.
      if (this.mQualificationDepth == ObjectQualifiers.None)
      {
        // first init
        this.InitIdentification(allowIdSearch);
      }
      else
      {
        this.ReidentifyFrame(false, allowIdSearch);
      }
    }

    /// <summary>
    /// Initial identification of the frame.
    /// </summary>
    /// <param name="allowIdSearch">If set to TRUE, a uniqueness search is allowed if the object is not found or not unique.
    /// Setting this parameter to TRUE may cause a performance issue when setup contains alot of symbols,
    /// so use with care.</param>
    private void InitIdentification(bool allowIdSearch)
    {
      // when manually loading, try qualified search first, then the unqualified search
      this.mQualificationDepth = ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.NetworkName | ObjectQualifiers.BusType;

      // never qualify by node if the message is from CANoe osn file
      if (!string.IsNullOrEmpty(this.mFrameData.mNodeName))
      {
        this.mQualificationDepth |= ObjectQualifiers.NodeName;
      }

      // never qualify by database if the message is from CANoe osn file
      if (!string.IsNullOrEmpty(this.mFrameData.mDBName))
      {
        this.mQualificationDepth |= ObjectQualifiers.DBName;
      }

      // The search starts with every known qualifier; DetermineQualificationDepth then narrows the
      // depth to what is needed after a match.
      this.ReidentifyFrame(true, allowIdSearch);
      if (this.CurrentState == DBChangeResult.NotFound)
      {
        // Resetting to None makes the next identification start again from the initial search.
        this.mQualificationDepth = ObjectQualifiers.None;
      }
    }

    /// <summary>
    /// Reidentifies the frame in the current DB settings.
    /// </summary>
    /// <param name="firstIdentification">
    /// If set to <c>true</c> it is the first identification.
    /// </param>
    /// <param name="allowIdSearch">If set to TRUE, a uniqueness search is allowed if the object is not found or not unique.
    /// Setting this parameter to TRUE may cause a performance issue when setup contains alot of symbols,
    /// so use with care.</param>
    private void ReidentifyFrame(bool firstIdentification, bool allowIdSearch)
    {
      // Cleared first so that only the ambiguous branch below can set it.
      this.mIsAmbiguous = false;

      if ((this.Context == null) || (DatabaseHelpers.DBLibManager(this.Context) == null))
      {
        this.CurrentState = DBChangeResult.NotFound;
        this.mDBFrame = null;
        this.FireConfiguredObjectChange(DBChangeResult.NotFound);
        return;
      }

      // First step: Reidentify the assigned object (NOTE: the [Local variable <uniqueObj>] will be taken over as [mDBFrame] if valid).
      IFrameOrPDU uniqueObj = null;
      ObjectQualifiers foundQualifiers = this.mQualificationDepth;

      // The return value is the number of matches: 0 is not found, 1 unique, more than 1
      // ambiguous.
      int nrOfChannelsOrNetworks = DBLibObjectHelpers.ReidentifyObject(
        this.mFrameData,
        this.mQualificationDepth,
        allowIdSearch,
        out uniqueObj,
        out foundQualifiers,
        this.FindUniqueFrameInDB,
        this.Context);

      if (nrOfChannelsOrNetworks == 0)
      {
        this.CurrentState = DBChangeResult.NotFound;
        this.mDBFrame = null;
        this.FireConfiguredObjectChange(DBChangeResult.NotFound);
        return;
      }

      if (nrOfChannelsOrNetworks == 1)
      {
        this.mDBFrame = uniqueObj;

        // Second step: Get the correct relevant information from the found object
        this.GetChannelOrNetworkSettings(foundQualifiers);
        // The parameters come from the matched frame, so stored data is refreshed from the
        // database on every unique match.
        this.mFrameData.SetMessageParameters(this.mDBFrame, this.Context);
        this.mProtocolType = DBLibObjectHelpers.GetProtocolType(this.mFrameData.mBusType, this.mDBFrame);

        // Last step: Determine the qualification depth that is needed in the current system to find the frame again safely.
        this.DetermineQualificationDepth(ObjectQualifiers.None);
        this.CurrentState = DBChangeResult.NoChange;
        return;
      }

      // Not unique.
      this.CurrentState = DBChangeResult.NotFound;
      this.mIsAmbiguous = true;

      // Try to determine a qualification depth which make the object unique (do not request a new unique search)
      this.mDBFrame = null;
      // Passing the current depth lets DetermineQualificationDepth take over a unique frame it
      // finds and clear the ambiguity.
      this.DetermineQualificationDepth(this.mQualificationDepth);

      if (this.mDBFrame != null)
      {
        this.mFrameData.SetMessageParameters(this.mDBFrame, this.Context);
      }
    }

    /// <summary>
    /// Get the channel (CAN or LIN) or network settings
    /// </summary>
    /// <param name="qualificationDepth">
    /// Given qualification depth.
    /// </param>
    private void GetChannelOrNetworkSettings(ObjectQualifiers qualificationDepth)
    {
      this.mFrameData.GetChannelOrNetworkSettings(qualificationDepth, this.mDBFrame, this.Context);
    }

    /// <summary>
    /// Determine the needed qualification depth to be able to identify the found message unambiguously.
    /// </summary>
    /// <param name="lessRequiredQualificationDepth">
    /// Qualification to start looking for less qualification depth if necessary.
    /// </param>
    private void DetermineQualificationDepth(ObjectQualifiers lessRequiredQualificationDepth)
    {
      this.mQualificationDepth = ObjectQualifiers.None;

      // Depth combinations are tried in this order from the least to the most qualified; the first
      // one with a unique hit wins.
      int[] qualificationDepths = new int[] { 4, 6, 22, 54, 86, 118, 150, 182 };

      IFrameOrPDU foundFrame;
      int discoveredObjectQualifiers = DBLibObjectHelpers.DetermineQualificationDepth(
        (int)lessRequiredQualificationDepth,
        qualificationDepths,
        this.mFrameData,
        out foundFrame,
        this.FindUniqueFrameInDB,
        this.Context);

      // -1 means no combination was unique; the depth then stays None, so the next identification
      // starts over.
      if (discoveredObjectQualifiers != -1)
      {
        this.mQualificationDepth = (ObjectQualifiers)discoveredObjectQualifiers;

        // Only the ambiguous path passes a depth; there the found frame is adopted as the match
        // and the state set back to NoChange.
        if (lessRequiredQualificationDepth != ObjectQualifiers.None)
        {
          this.CurrentState = DBChangeResult.NoChange;

          // update channels and values
          this.mIsAmbiguous = false;
          this.mDBFrame = foundFrame;
          this.mFrameData.GetChannelOrNetworkSettings(this.mQualificationDepth, this.mDBFrame, this.Context);
        }
      }
    }

    /// <summary>
    /// Find the unique frame in a database.
    /// </summary>
    /// <param name="depth">
    /// Qualification depth.
    /// </param>
    /// <param name="dbNetwork">
    /// Network to search in.
    /// </param>
    /// <param name="frameOrPDU">
    /// Unique found frame or NULL if not found or not unique.
    /// </param>
    /// <returns>
    /// Number of matching frames: 0 if none is found, 1 if unique.
    /// </returns>
    private int FindUniqueFrameInDB(ObjectQualifiers depth, IDBNetwork dbNetwork, out IFrameOrPDU frameOrPDU)
    {
      frameOrPDU = null;
      bool isJ1939Network = J1939.IsJ1939(dbNetwork);
      int frameCount = 0;
      IFrameOrPDU firstFrame = null;
      AppChannelMapping chanMapping = DatabaseHelpers.DBLibManager(this.Context).GetAppChannelMapping(dbNetwork);

      // Channel 0 is skipped; channels run from 1 up to but not including the maximum number.
      for (ushort ch = 1; ch < DBLibObjectHelpers.MAX_CHANNEL_NR; ch++)
      {
        if (!DBLibObjectHelpers.MatchesChannel(chanMapping, ch, this.mFrameData, depth, this.Context))
        {
          continue;
        }

        // can be an ECU, linslave or a Cluster
        IEnumerable<IFrameOrPDU> framesEnumerable;

        // a cluster can have FlexRayFrames or PDUs
        // we filter to unique frames first
        if (this.mFrameData.mIsPDU)
        {
          // PDUs are searched in the common list of the network; frames are searched in the list
          // of the matching bus kind.
          framesEnumerable = dbNetwork.FrameOrPDUs;
        }
        else
        {
          IFlexRayCluster cluster = dbNetwork as IFlexRayCluster;
          ICANBus canBus = dbNetwork as ICANBus;
          ILINBus linBus = dbNetwork as ILINBus;

          if (cluster != null)
          {
            framesEnumerable = cluster.FlexRayFrames;
          }
          else if (canBus != null)
          {
            framesEnumerable = canBus.CANFrames;
          }
          else if (linBus != null)
          {
            framesEnumerable = linBus.LINFrames;
          }
          else
          {
            // A network of an unknown kind contributes no frames on this channel.
            continue;
          }
        }

        foreach (IFrameOrPDU frame in framesEnumerable)
        {
          // get the number of PDUs from multiple network nodes (i.e. with different PGNs) in the frame
          // or up to two matching (Frame and PDU) for non-J1939
          uint numberOfMatchingFrames = DBLibObjectHelpers.GetNrOfMatchingFrames(
            frame,
            depth,
            chanMapping.BusType,
            isJ1939Network && J1939.IsJ1939(frame),
            this.mFrameData);

          // One frame can count more than once, e.g. for J1939 PDUs of several nodes, so the total
          // may exceed the number of frames.
          frameCount += (int)numberOfMatchingFrames;

          // The first frame is kept only while the count is exactly 1; a later frame never
          // replaces it.
          if ((frameCount == 1) && (firstFrame == null))
          {
            firstFrame = frame;
          }
        }
      }

      // Any count other than 1 leaves the out value null, so callers may use it only when 1 is
      // returned.
      if (frameCount == 1)
      {
        frameOrPDU = firstFrame;
      }

      return frameCount;
    }

    #endregion

  }
}
