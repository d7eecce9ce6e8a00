/*
 * Keeps a database signal picked by the user as a configured value object: the signal name, frame
 * data (database, network, node, frame, bus) and an ObjectQualifiers depth. Building from a
 * selection or a persistent string, deserialization, renames, context changes and database changes
 * all run IdentifySignal. IdentifySignal has DBLibObjectHelpers search the networks with
 * FindUniqueSignalInDB as callback and tries deeper qualification when a search is ambiguous. On a
 * single hit it refreshes the frame data and protocol and narrows the depth to the least that
 * still finds the signal. That depth decides the qualifiers of the Auto display name and is
 * persisted with the name and the frame data.
 */
namespace Vector.CANalyzer.ConfiguredObjects
{
  using System;
  using System.Runtime.Serialization;
  using System.Security.Permissions;

  using Vector.CANalyzer.DatabaseUtils;
  using Vector.CANalyzer.Serialization;
  using Vector.COMdbLib;

  /// <summary>
  /// A signal of a database, identified like its frame (network or database, node, frame) plus the
  /// signal name, with the fewest qualifiers that find it again unambiguously.
  /// </summary>
  [VersionableAttribute(1, 0, 0)]
  [Serializable]
  internal class ConfiguredSignal : ConfiguredValueObjectBase, IConfiguredDBSignal, IDatabaseChangePriorClient, IDeserializationCallback
  {
    public static readonly string PERSISTENCY_TAG = "DBSignal";

    /// <summary>
    /// Written with the tag at the start of every persistent string.
    /// </summary>
    private const int PERSISTENCY_VERSION = 1;

    // Qualification depths tried from the least to the most qualified; the signal name is always part.
    private static readonly int[] sQualificationDepths = new int[] { 1, 5, 7, 23, 55, 87, 119, 151, 183 };

    private string mSignalName;

    private FrameData mFrameData;

    /// <summary>
    /// None means not yet identified; IdentifySignal then builds the search mask from the names it
    /// knows. After a hit, this holds the depth that DetermineQualificationDepth found, which is
    /// persisted as an int.
    /// </summary>
    private ObjectQualifiers mQualificationDepth;

    private ProtocolType mProtocolType;

    /// <summary>
    /// Null while the signal is not found or is ambiguous, and then CreateValueObject gives no
    /// value object.
    /// </summary>
    private IMappedSignal mDBSignal;

    /// <summary>
    /// Set only when even the deepest qualification still finds several signals;
    /// DBConnectionFailure then reports AmbiguousDefinition.
    /// </summary>
    private bool mIsAmbiguous;

    public ConfiguredSignal(SymbolSelectionItem symbolData)
    {
      this.mSignalName = symbolData.SignalName;
      this.mFrameData = new FrameData(symbolData, this.Context);
      this.mQualificationDepth = ObjectQualifiers.None;
      // A selection has no frame ID, so the frame is searched by name only.
      this.IdentifySignal(false);
    }

    public ConfiguredSignal(string persistentString)
    {
      this.FillDataFromPersistentString(persistentString);
      // A depth read back from the string that is not None makes IdentifySignal search with
      // exactly those qualifiers instead of every known name.
      this.IdentifySignal();
    }

    [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
    private ConfiguredSignal(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Only the data is restored here; the signal is identified in OnDeserialization.
      this.FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
    }

    public void OnDeserialization(object sender)
    {
      this.IdentifySignal();
    }

    #region IConfiguredDBSignal

    public string SignalName
    {
      get { return this.mSignalName; }
    }

    public string MessageName
    {
      get { return this.mFrameData.mFrameOrPDUName; }
    }

    public string NodeName
    {
      get { return this.mFrameData.mNodeName; }
    }

    public IMappedSignal DBSignal
    {
      get { return this.mDBSignal; }
    }

    public BusType BusType
    {
      get { return this.mFrameData.mBusType; }
    }

    public ProtocolType ProtocolType
    {
      get { return this.mProtocolType; }
    }

    public string DBName
    {
      get { return this.mFrameData.mDBName; }
    }

    public string NetworkName
    {
      get { return this.mFrameData.mNetworkName; }
    }

    #endregion

    public override ValueObjects.IValueObject CreateValueObject()
    {
      // No value object is created for a signal missing from the databases.
      return this.mDBSignal == null ? null : new SignalValueObject(this);
    }

    public override bool Equals(IConfiguredValueObject other)
    {
      ConfiguredSignal signal = other as ConfiguredSignal;
      // Only the signal name and the frame data are compared; depth and protocol are left out, so
      // a restored object can equal one whose depth has since narrowed.
      return signal != null && signal.mSignalName == this.mSignalName && signal.mFrameData.Equals(this.mFrameData);
    }

    public override int GetHashCode()
    {
      // Hashes the same two parts that Equals compares; a null name counts as empty.
      return this.mFrameData.GetHashCode() ^ (this.mSignalName ?? string.Empty).GetHashCode();
    }

    public override SymbolSelectionItem GetSymbolicData()
    {
      SymbolSelectionItem item = new SymbolSelectionItem();
      item.ItemType = SymbolItemType.Signal;
      item.SignalName = this.mSignalName;
      item.MessageName = this.mFrameData.mFrameOrPDUName;
      item.NodeName = this.mFrameData.mNodeName;
      item.DatabaseName = this.mFrameData.mDBName;
      item.NetworkName = this.mFrameData.mNetworkName;
      item.BusType = this.mFrameData.mBusType;
      // ID carries the protocol type as its int value.
      item.ID = (int)this.mProtocolType;
      item.Name = this.mSignalName;
      // Empty parts keep their place: with no node name, two DEFAULT_QUAL follow each other.
      item.FullName = this.mFrameData.mDBName + DEFAULT_QUAL + this.mFrameData.mNodeName + DEFAULT_QUAL + this.mFrameData.mFrameOrPDUName + DEFAULT_QUAL + this.mSignalName;
      SymbolVariableType variableType;
      // An unresolved signal is passed on as null. VariableType is set only when the mapping knows
      // the value type; otherwise it keeps its default.
      if (ConversionUtils.TypeToVariableType.TryGetValue(DBLibObjectHelpers.GetSignalValueType(this.mDBSignal == null ? null : this.mDBSignal.Signal), out variableType))
      {
        item.VariableType = variableType;
      }
      return item;
    }

    public override string GetObjectName()
    {
      return this.mSignalName;
    }

    public override void SetObjectName(string name)
    {
      if (this.mSignalName != name)
      {
        // A new name is identified from scratch, as the frame class does.
        this.mSignalName = name;
        this.mQualificationDepth = ObjectQualifiers.None;
        this.IdentifySignal();
        // A signal that is found again is reported as Changed, and a NotFound state is passed on
        // as it is.
        this.FireValueObjectChange(this.CurrentState == DBChangeResult.NoChange ? DBChangeResult.Changed : this.CurrentState);
      }
    }

    public override DBFailureReason DBConnectionFailure
    {
      get { return this.mIsAmbiguous ? DBFailureReason.AmbiguousDefinition : base.DBConnectionFailure; }
    }

    #region Name display

    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get
      {
        // LIN, FlexRay and MOST have their own display types; CAN, Ethernet and every other bus
        // use the generic signal type.
        switch (this.mFrameData.mBusType)
        {
          case BusType.LIN:
            return ObjectTypeForNameDisplay.LINSignal;
          case BusType.FlexRay:
            return ObjectTypeForNameDisplay.FlexRaySignal;
          case BusType.MOST:
            return ObjectTypeForNameDisplay.MostSignal;
          default:
            return ObjectTypeForNameDisplay.Signal;
        }
      }
    }

    public override string GetItemTypeName()
    {
      return NameDisplay.InterfaceName(this.mFrameData.mBusType, this.mProtocolType) + " " + Resources.SignalType;
    }

    protected override string DoGetSecondTooltipLine()
    {
      string item = this.GetItemTypeName();
      if (!string.IsNullOrEmpty(this.mFrameData.mDBName))
      {
        item += " (" + this.mFrameData.mDBName + ")";
      }
      return item;
    }

    private string FrameNameForDisplay
    {
      get { return string.IsNullOrEmpty(this.mFrameData.mFrameOrPDUName) ? Resources.NoFrameName : this.mFrameData.mFrameOrPDUName; }
    }

    protected override string DoGetFirstTooltipLine()
    {
      // Network, node and frame are always shown here, whatever the depth, and an empty frame name
      // is replaced by Resources.NoFrameName.
      string qualification = this.mFrameData.NetworkNameForDisplay;
      AddQualifier(ref qualification, this.mFrameData.NodeNameForDisplay, QualifiersForNameDisplay.Node);
      AddQualifier(ref qualification, this.FrameNameForDisplay, QualifiersForNameDisplay.FrameOrPDU);
      this.AddObjectName(NameDisplaySettings.Instance.QualificationPosition[this.NameDisplayObjectType], ref qualification, this.mSignalName);
      return qualification;
    }

    protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualificationPos, QualifiersForNameDisplay qualifiers)
    {
      if (displayType == NameDisplayType.Auto)
      {
        // Only the qualifiers needed to find the signal again are shown: the network for LIN and
        // FlexRay, else the database, then node and frame.
        ObjectQualifiers depth = this.mQualificationDepth;
        // Worked case: a CAN signal with a depth of SignalName, FrameOrPDUName and DBName gives
        // Database and FrameOrPDU. The same depth on LIN gives Network and FrameOrPDU instead.
        bool wider = (depth & (ObjectQualifiers.DBName | ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0;
        bool byNetwork = this.mFrameData.mBusType == BusType.LIN || this.mFrameData.mBusType == BusType.FlexRay;
        qualifiers = QualifiersForNameDisplay.None;
        qualifiers |= (wider && byNetwork) ? QualifiersForNameDisplay.Network : QualifiersForNameDisplay.None;
        qualifiers |= (wider && !byNetwork) ? QualifiersForNameDisplay.Database : QualifiersForNameDisplay.None;
        qualifiers |= (depth & ObjectQualifiers.NodeName) != 0 ? QualifiersForNameDisplay.Node : QualifiersForNameDisplay.None;
        qualifiers |= (depth & ObjectQualifiers.FrameOrPDUName) != 0 ? QualifiersForNameDisplay.FrameOrPDU : QualifiersForNameDisplay.None;
      }
      else if (displayType != NameDisplayType.Custom && displayType != NameDisplayType.MoreObjectInfo)
      {
        qualifiers = QualifiersForNameDisplay.None;
      }

      string name = string.Empty;
      AddQualifier(ref name, this.mFrameData.NetworkNameForDisplay, qualifiers & QualifiersForNameDisplay.Network);
      // LIN names never carry the database qualifier, as with frames.
      AddQualifier(ref name, this.mFrameData.mDBName, this.mFrameData.mBusType == BusType.LIN ? QualifiersForNameDisplay.None : qualifiers & QualifiersForNameDisplay.Database);
      AddQualifier(ref name, this.mFrameData.mNodeName, qualifiers & QualifiersForNameDisplay.Node);
      AddQualifier(ref name, this.mFrameData.mFrameOrPDUName, qualifiers & QualifiersForNameDisplay.FrameOrPDU);
      this.AddObjectName(qualificationPos, ref name, this.mSignalName);
      return name;
    }

    #endregion

    #region Persistence

    public override string GetPersistentString()
    {
      PersistentDataWrite stringStream = new PersistentDataWrite();
      // The values are read back in this order by FillDataFromPersistentString: name, frame data,
      // then depth.
      stringStream.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
      stringStream.AddPersValue(this.mSignalName);
      this.mFrameData.AddToPersistentString(stringStream);
      stringStream.AddPersValue((int)this.mQualificationDepth);
      stringStream.EndObject();
      return stringStream.GetPersistentString();
    }

    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead stringStream = new PersistentDataRead(persistentString);
      int persVersion;
      stringStream.BeginObject(PERSISTENCY_TAG, out persVersion);
      stringStream.GetPersValue(out this.mSignalName);
      this.mFrameData = new FrameData(stringStream);
      stringStream.GetFlagsEnumPersValue(out this.mQualificationDepth);
      // The protocol is not persisted; it stays Invalid until an identification succeeds.
      this.mProtocolType = ProtocolType.Invalid;
      stringStream.EndObject();
    }

    #endregion

    #region Database changes and identification

    protected override void OnContextChanging()
    {
      // Leaves the old context's prior-change list before the switch; OnContextChanged joins the
      // new one.
      this.Context.DBPriorChange.RemoveClient(this);
    }

    protected override void OnContextChanged(bool init)
    {
      if (!init)
      {
        // An object that moves to another context is re-identified against that context's
        // databases; at init it is not.
        this.IdentifySignal();
      }
      this.Context.DBPriorChange.AddClient(this);
    }

    public void DatabaseChangedPrior()
    {
      DBChangeResult previousState = this.CurrentState;
      // Cloned because IdentifySignal updates mFrameData in place, so the old data is needed for
      // the comparison.
      FrameData originalData = this.mFrameData.Clone();
      this.IdentifySignal();
      // Changed when the signal is found now and either its frame data moved or it was in another
      // state before, e.g. NotFound. Otherwise the event carries NoChange or NotFound.
      bool changed = this.CurrentState == DBChangeResult.NoChange && (!originalData.Equals(this.mFrameData) || previousState != this.CurrentState);
      this.FireValueObjectChange(changed ? DBChangeResult.Changed : this.CurrentState);
    }

    private void IdentifySignal(bool allowIdSearch = true)
    {
      this.mIsAmbiguous = false;
      bool firstIdentification = this.mQualificationDepth == ObjectQualifiers.None;
      if (firstIdentification)
      {
        // Search with every qualifier that is known first; the depth is narrowed after a match.
        this.mQualificationDepth = ObjectQualifiers.SignalName | ObjectQualifiers.FrameOrPDUName | ObjectQualifiers.NetworkName | ObjectQualifiers.BusType;
        // Worked case: the CAN pick in Program has a database name but no node name, so the mask
        // gets DBName but not NodeName.
        this.mQualificationDepth |= string.IsNullOrEmpty(this.mFrameData.mNodeName) ? ObjectQualifiers.None : ObjectQualifiers.NodeName;
        this.mQualificationDepth |= string.IsNullOrEmpty(this.mFrameData.mDBName) ? ObjectQualifiers.None : ObjectQualifiers.DBName;
      }

      IMappedSignal found = null;
      ObjectQualifiers foundQualifiers = this.mQualificationDepth;
      // Without a context or a DBLib manager, the count stays 0 and the signal is NotFound without
      // any search.
      int count = (this.Context == null || DatabaseHelpers.DBLibManager(this.Context) == null) ? 0
        : DBLibObjectHelpers.ReidentifyObject(this.mFrameData, this.mQualificationDepth, allowIdSearch, out found, out foundQualifiers, this.FindUniqueSignalInDB, this.Context);
      if (count > 1)
      {
        // Ambiguous: a deeper qualification may still single the signal out.
        int depth = DBLibObjectHelpers.DetermineQualificationDepth((int)this.mQualificationDepth, sQualificationDepths, this.mFrameData, out found, this.FindUniqueSignalInDB, this.Context);
        // -1 means that no depth was unique; the signal is then dropped as ambiguous.
        this.mIsAmbiguous = depth == -1;
        foundQualifiers = (ObjectQualifiers)depth;
      }

      this.mDBSignal = this.mIsAmbiguous ? null : found;
      if (this.mDBSignal == null)
      {
        this.CurrentState = DBChangeResult.NotFound;
        if (firstIdentification)
        {
          // Only a first attempt resets the depth to None, so the next attempt again searches with
          // every known name; a stored depth is kept.
          this.mQualificationDepth = ObjectQualifiers.None;
        }
        return;
      }

      IFrameOrPDU frame = this.mDBSignal.FrameOrPDU;
      // The frame data is refreshed from the frame that was found, using the qualifiers that
      // matched it.
      this.mFrameData.GetChannelOrNetworkSettings(foundQualifiers, frame, this.Context);
      this.mFrameData.SetMessageParameters(frame, this.Context);
      this.mProtocolType = DBLibObjectHelpers.GetProtocolType(this.mFrameData.mBusType, frame);

      // The depth that is needed to find the signal again safely.
      IMappedSignal ignore;
      // Starts from 0 to find the least depth that finds the signal uniquely; when no depth does,
      // the search depth is kept.
      int needed = DBLibObjectHelpers.DetermineQualificationDepth(0, sQualificationDepths, this.mFrameData, out ignore, this.FindUniqueSignalInDB, this.Context);
      this.mQualificationDepth = needed == -1 ? this.mQualificationDepth : (ObjectQualifiers)needed;
      this.CurrentState = DBChangeResult.NoChange;
    }

    /// <summary>
    /// Counts, over the channels that match the channel mapping at this depth, each frame of the
    /// network that has a mapped signal of this name and matches the frame qualifiers. A frame that
    /// matches on two channels counts twice. The first hit is kept, but it is given out only when
    /// the count is exactly 1. For example, two matching frames give a count of 2 and a null
    /// signal, and the caller then qualifies deeper.
    /// </summary>
    private int FindUniqueSignalInDB(ObjectQualifiers depth, IDBNetwork dbNetwork, out IMappedSignal signal)
    {
      signal = null;
      int count = 0;
      bool isJ1939Network = J1939.IsJ1939(dbNetwork);
      AppChannelMapping chanMapping = DatabaseHelpers.DBLibManager(this.Context).GetAppChannelMapping(dbNetwork);

      // Channel 0 is never tried; the numbers run from 1 up to one below MAX_CHANNEL_NR.
      for (ushort ch = 1; ch < DBLibObjectHelpers.MAX_CHANNEL_NR; ch++)
      {
        if (!DBLibObjectHelpers.MatchesChannel(chanMapping, ch, this.mFrameData, depth, this.Context))
        {
          continue;
        }

        foreach (IFrameOrPDU frame in dbNetwork.FrameOrPDUs)
        {
          IMappedSignal mappedSignal = frame.MappedSignals.GetMappedSignalByName(this.mSignalName);
          // The J1939 matching applies only when both the network and the frame are J1939.
          if (mappedSignal != null && DBLibObjectHelpers.GetNrOfMatchingFrames(frame, depth, chanMapping.BusType, isJ1939Network && J1939.IsJ1939(frame), this.mFrameData) > 0)
          {
            signal = (++count == 1) ? mappedSignal : signal;
          }
        }
      }

      signal = (count == 1) ? signal : null;
      return count;
    }

    #endregion
  }
}
