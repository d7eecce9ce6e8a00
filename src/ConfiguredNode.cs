/*
 * Represents a database node chosen in the configuration and keeps it linked to the loaded
 * databases. The object is built from a symbol selection or from a persisted string, and
 * IdentifyNode then locates the node. IdentifyNode either starts a fresh search with a default
 * qualifier set or reuses the stored qualification depth. ReidentifyNode counts matches across
 * networks and channels through FindUniqueNode, and DetermineQualificationDepth records a
 * qualifier set that names the node; GetPersistentString saves that set and DoGetNameForDisplay
 * uses it to choose a network or database prefix. The object registers with the context's
 * prior-change notifier and re-identifies itself on database changes, reporting NotFound, NoChange
 * or Changed.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Serialization;
using Vector.COMdbLib;
using Vector.CANalyzer.DatabaseUtils;

namespace Vector.CANalyzer.ConfiguredObjects
{
  /// <summary>
  /// Configured DBC Node
  /// </summary>
  [Serializable]
  internal class ConfiguredNode : ConfiguredObjectBase, IConfiguredNode, ISerializable, IDatabaseChangePriorClient, IDeserializationCallback
  {
    #region Persistency
    /// <summary>
    /// Leading tag of every persisted string of this class; the value-object factory matches it as
    /// a prefix to pick this constructor.
    /// </summary>
    public static readonly string PERSISTENCY_TAG = "DBNode";
    /// <summary>
    /// Written into the object header; from version 1 the qualification depth follows the node
    /// data.
    /// </summary>
    private static readonly int PERSISTENCY_VERSION = 1;
    #endregion
    #region construction/destruction
    /// <summary>
    /// Restores node data and qualification depth, then locates the node at once; a stored depth of
    /// None makes IdentifyNode run a fresh initial search.
    /// </summary>
    public ConfiguredNode(string persistentString)
    {
      FillDataFromPersistentString(persistentString);
      IdentifyNode();
    }

    /// <summary>
    /// A selection carries no stored depth, so identification always starts from the initial
    /// qualifier set.
    /// </summary>
    public ConfiguredNode(SymbolSelectionItem symbolData)
    {
      mNodeData = new NodeData(symbolData, Context);
      mQualificationDepth = ObjectQualifiers.None;
      InitIdentification();
    }

    #region ISerializable members

    /// <summary>
    /// Only restores the data; locating the node waits for OnDeserialization, which runs once the
    /// whole object graph is rebuilt.
    /// </summary>
    private ConfiguredNode(SerializationInfo info, StreamingContext context)
    {
      FillDataFromPersistentString((string)info.GetValue(ConfiguredObjectBase.PERSISTENCY_KEY, typeof(string)));
    }
    #endregion
    #endregion

    #region implementation of IConfiguredObject
    /// <summary>
    /// FullName joins database and node name with the default qualifier. ID carries the protocol
    /// type as an int, which is Invalid after loading from a string until the node has been found.
    /// </summary>
    public override SymbolSelectionItem GetSymbolicData()
    {
      SymbolSelectionItem item = new SymbolSelectionItem();
      item.ItemType = SymbolItemType.Node;
      item.DatabaseName = mNodeData.mDBName;
      item.NodeName = mNodeData.mNodeName;
      item.FullName = mNodeData.mDBName + DEFAULT_QUAL + mNodeData.mNodeName;
      item.ID = (int)mProtocolType;
      item.SignalName = string.Empty;
      item.MessageName = string.Empty;
      item.EnvVarName = string.Empty;
      item.BusType = mNodeData.mBusType;
      item.NetworkName = mNodeData.mNetworkName;
      return item;
    }
    /// <summary>
    /// Equality and hash rest on the node data alone, so the found database node and the
    /// qualification depth don't affect them.
    /// </summary>
    public override bool Equals(IConfiguredObject other)
    {
      ConfiguredNode node = other as ConfiguredNode;
      if (node == null)
        return false;
      return mNodeData.Equals(node.mNodeData);
    }
    public override int GetHashCode()
    {
      return mNodeData.GetHashCode();
    }
    public override string GetPersistentString()
    {
      // Order matters: FillDataFromPersistentString reads the header, then the node data, then the
      // depth, in exactly this sequence.
      PersistentDataWrite write = new PersistentDataWrite();
      write.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
      mNodeData.AddToPersistentString(write);
      write.AddPersValue((int)mQualificationDepth); // PERSISTENCY_VERSION 1:
      write.EndObject();
      return write.GetPersistentString();
    }
    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get { return ObjectTypeForNameDisplay.DBNode; }
    }
    protected override string DoGetFirstTooltipLine()
    {
      // With the qualifier placed before, the line is network, default qualifier, node; otherwise
      // it is node, right-side qualifier, network. An empty network name leaves just the node
      // name.
      string first = mNodeData.NetworkNameForDisplay;
      if (NameDisplaySettings.Instance.QualificationPosition[NameDisplayObjectType] == NameQualificationPosition.Before)
      {
        if (first.Length > 0)
          first += DEFAULT_QUAL;
        first += mNodeData.mNodeName;
      }
      else
      {
        if (first.Length > 0)
          first = BEFORE_RIGHT_QUAL + first;
        first = mNodeData.mNodeName + first;
      }
      return first;
    }
    /// <summary>
    /// retrieves the name of the configured object type / kind
    /// </summary>
    public override string GetItemTypeName()
    {
      // Joins the interface name derived from bus and protocol type with the localized node type
      // word, separated by a space.
      return Vector.CANalyzer.ConfiguredObjects.NameDisplay.InterfaceName(mNodeData.mBusType, mProtocolType) + " " + Vector.CANalyzer.ConfiguredObjects.Resources.NodeType;
    }
    protected override string DoGetSecondTooltipLine()
    {
      string second = GetItemTypeName();
      // The database name is appended in parentheses only when it is known.
      if (!string.IsNullOrEmpty(mNodeData.mDBName))
        second += " (" + mNodeData.mDBName + ")";
      return second;
    }

    protected override string DoGetNameForDisplay(NameDisplayType displayType,
   NameQualificationPosition qualificationPos, QualifiersForNameDisplay qualifiers)
    {
      // Custom and MoreObjectInfo build the prefix from the caller's qualifier flags, and Auto
      // derives it from the stored depth below. Any other display type gets no prefix.
      string networkName = mNodeData.NetworkNameForDisplay;
      string qualification = string.Empty;
      switch (displayType)
      {
        case NameDisplayType.Custom:
        case NameDisplayType.MoreObjectInfo:
          {
            if (qualifiers.HasFlag(QualifiersForNameDisplay.Network))
              qualification = networkName;
            if (qualifiers.HasFlag(QualifiersForNameDisplay.Database))
            {
              // FlexRay and MOST nodes never get a database name in the prefix.
              switch (mNodeData.mBusType)
              {
                case BusType.FlexRay:
                case BusType.MOST:
                  break;
                default:
                  if (!string.IsNullOrEmpty(mNodeData.mDBName))
                  {
                    if (qualification.Length > 0)
                      qualification += DEFAULT_QUAL;
                    qualification += mNodeData.mDBName;
                  }
                  break;
              }
            }
          }
          break;
      }
      
      string nodeName = string.Empty;
      if (displayType == NameDisplayType.Auto)
      {
        bool needNetworkQual = false;
        bool needDBQual = false;
        // A depth that already needs network name or channel number forces a network prefix.
        if ((mQualificationDepth & (ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0)
          needNetworkQual = true;
        else if ((mQualificationDepth & ObjectQualifiers.BusType) != 0 && (mQualificationDepth & ObjectQualifiers.DBName) == 0)
        {
          // find unique node
          ObjectQualifiers lessQualifiers = mQualificationDepth & ~ObjectQualifiers.DBName;
          // Checks whether the name stays unique without the database name. Without a database
          // manager the count defaults to 1, so no network prefix is added.
          INode foundNode = null;
          int nrFoundNodes = (DatabaseHelpers.DBLibManager(Context) != null) ?
            DBLibObjectHelpers.FindUniqueObjectInDBs<INode>(
            lessQualifiers, DatabaseHelpers.DBLibManager(Context).Networks, out foundNode,
            FindUniqueNode) : 1;
          if (nrFoundNodes != 1)
            needNetworkQual = true;
        }
        // For FlexRay and MOST any qualifying need becomes a network prefix, and for other buses
        // it becomes a database prefix. For other buses an earlier network need is kept, so both
        // can appear, joined by the default qualifier.
        if ((mQualificationDepth & (ObjectQualifiers.DBName | ObjectQualifiers.NetworkName | ObjectQualifiers.ChannelNumber)) != 0 || needNetworkQual)
        {
          switch (mNodeData.mBusType)
          {
            case BusType.FlexRay:
            case BusType.MOST:
              {
                needNetworkQual = true;
                break;
              }
            default:
              needDBQual = true;
              break;
          }
        }

        if (needNetworkQual)
          qualification += networkName;
        if (needDBQual)
        {
          if (qualification.Length > 0)
            qualification += DEFAULT_QUAL;
          qualification += mNodeData.mDBName;
        }

        // A position other than Before or After leaves the returned name empty.
        switch (qualificationPos)
        {
          case NameQualificationPosition.Before:
            {
              nodeName = qualification;
              if (nodeName.Length > 0)
                nodeName += DEFAULT_QUAL;
              nodeName += mNodeData.mNodeName;
              break;
            }
          case NameQualificationPosition.After:
            {
              nodeName = mNodeData.mNodeName;
              if (qualification.Length > 0)
              {
                nodeName += BEFORE_RIGHT_QUAL;
                nodeName += qualification;
              }
              break;
            }
        }

      }
      else
      {
        // Same placement as the Auto branch, but using the prefix built from the caller's
        // qualifier flags.
        switch (qualificationPos)
        {
          case NameQualificationPosition.Before:
            {
              nodeName = qualification;
              if (nodeName.Length > 0)
                nodeName += DEFAULT_QUAL;
              nodeName += GetObjectName();
              break;
            }
          case NameQualificationPosition.After:
            {
              nodeName = GetObjectName();
              if (qualification.Length > 0)
              {
                nodeName += BEFORE_RIGHT_QUAL;
                nodeName += qualification;
              }
              break;
            }
        }
      }
      return nodeName;
    }
    public override string GetObjectName()
    {
      return mNodeData.mNodeName;
    }
    public override void SetObjectName(string name)
    {
      // Renaming clears the depth so that IdentifyNode searches afresh under the new name.
      // Listeners get Changed when the node is found, otherwise the current state, such as
      // NotFound.
      if (mNodeData.mNodeName != name)
      {
        mNodeData.mNodeName = name;
        mQualificationDepth = ObjectQualifiers.None;
        IdentifyNode();
        DBChangeResult change = (CurrentState == DBChangeResult.NoChange) ? DBChangeResult.Changed : CurrentState;
        FireConfiguredObjectChange(change);
      }
    }
    #endregion
    // Private methods
    #region private methods
    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead read = new PersistentDataRead(persistentString);
      int version;
      read.BeginObject(PERSISTENCY_TAG, out version);
      mNodeData = new NodeData(read);
      read.GetFlagsEnumPersValue(out mQualificationDepth); // PERSISTENCY_VERSION 1:
      // The protocol type is not persisted, so it stays Invalid until identification sets it.
      mProtocolType = ProtocolType.Invalid;
      read.EndObject();
    }

    public void OnDeserialization(object sender)
    {
      // Runs after the deserialization constructor, which leaves the node unlocated.
      IdentifyNode();
    }
    #endregion

    #region properties
    /// <summary>
    /// Null while the node is not found or is ambiguous.
    /// </summary>
    public INode GetNode() { return mDBNode; }

    public string NodeName { get { return mNodeData.mNodeName; } }
    public string DBName { get { return mNodeData.mDBName; } }
    public string NetworkName { get { return mNodeData.mNetworkName; } }
    public ProtocolType ProtocolType { get { return mProtocolType; } }
    public BusType BusType { get { return mNodeData.mBusType; } }
    #endregion

    #region IConfiguredObject Implementation

    protected override void OnContextChanging()
    {
      // Unregisters from the old context's notifier before the context is replaced;
      // OnContextChanged registers with the new one.
      Context.DBPriorChange.RemoveClient(this);
    }

    protected override void OnContextChanged(bool init)
    {
      // On the initial set the constructors or OnDeserialization handle identification; later
      // context changes re-locate the node in the new databases.
      if (!init)
        IdentifyNode();

      Context.DBPriorChange.AddClient(this);
    }

    #endregion IConfiguredObject Implementation

    #region IDBPriorChangeClient Implementation

    public void DatabaseChangedPrior()
    {
      // Snapshots the state and a clone of the node data so the outcome of re-identification can
      // be compared.
      DBChangeResult previousState = CurrentState;
      NodeData previousNodeData = mNodeData.Clone();
      IdentifyNode();
      bool objectChanged = false;
      // When the node is found, Changed is reported if its data or the state differs from before,
      // else NoChange. When it is not found, that state is reported as is.
      if (CurrentState == DBChangeResult.NoChange)
      {
        objectChanged = objectChanged || !previousNodeData.Equals(mNodeData);
        objectChanged = objectChanged || !(previousState == CurrentState);
      }
      DBChangeResult change = objectChanged ? DBChangeResult.Changed : CurrentState;
      FireConfiguredObjectChange(change);
    }

    #endregion IDBPriorChangeClient Implementation

    #region Identification

    private void IdentifyNode()
    {
      // None means no usable stored depth, so start over; otherwise try the stored depth first.
      if (mQualificationDepth == ObjectQualifiers.None)
        InitIdentification();
      else
        ReidentifyNode(false);
    }
    private void InitIdentification()
    {
      // The initial search uses bus type, node name and network, plus the database name when one
      // is known.
      mQualificationDepth = ObjectQualifiers.BusType | ObjectQualifiers.NodeName | ObjectQualifiers.NetworkName;
      if (!string.IsNullOrEmpty(mNodeData.mDBName))
        mQualificationDepth |= ObjectQualifiers.DBName;
      ReidentifyNode(true);
      // Clearing the depth on failure makes the next IdentifyNode retry this initial search.
      if (CurrentState == DBChangeResult.NotFound)
        mQualificationDepth = ObjectQualifiers.None;
    }

    private void ReidentifyNode(bool firstIdentification)
    {
      // Without a database manager nothing can be found, so NotFound is reported at once.
      if (DatabaseHelpers.DBLibManager(Context) == null)
      {
        CurrentState = DBChangeResult.NotFound;
        FireConfiguredObjectChange(DBChangeResult.NotFound);
        return;
      }

      INode foundObject = null;
      ObjectQualifiers foundQDepth = mQualificationDepth;
      // Counts the matches for the node data under the current depth through FindUniqueNode and
      // returns the depth that matched.
      int nrFound = DBLibObjectHelpers.ReidentifyObject<INode>(mNodeData, mQualificationDepth,
        true, out foundObject, out foundQDepth,
        FindUniqueNode, Context);

      if (nrFound == 0)
      {
        CurrentState = DBChangeResult.NotFound;
        mDBNode = null;
        FireConfiguredObjectChange(DBChangeResult.NotFound);
      }
      else if (nrFound == 1)
      {
        mDBNode = foundObject;
        // One match: adopt it, copy channel or network settings and node parameters, derive the
        // protocol type, then compute a new depth from scratch.
        GetChannelOrNetworkSettings(foundQDepth);
        mNodeData.SetNodeParameters(mDBNode, Context);
        mProtocolType = DBLibObjectHelpers.GetProtocolType(mNodeData.mBusType, mDBNode.DBNetwork, null);
        DetermineQualificationDepth(ObjectQualifiers.None);
        CurrentState = DBChangeResult.NoChange;
      }
      else
      {
        // Several matches: the node stays NotFound unless DetermineQualificationDepth, given the
        // old depth as its minimum, finds one candidate, sets mDBNode and switches the state to
        // NoChange.
        CurrentState = DBChangeResult.NotFound;
        mDBNode = null;
        DetermineQualificationDepth(mQualificationDepth);
        if(mDBNode != null)
          mNodeData.SetNodeParameters(mDBNode, Context);
      }
    }
    private void GetChannelOrNetworkSettings(ObjectQualifiers qualificationDepth)
    {
      mNodeData.GetChannelOrNetworkSettings(qualificationDepth, mDBNode, Context);
    }
    private void DetermineQualificationDepth(ObjectQualifiers lessRequiredQualificationDepth)
    {
      mQualificationDepth = ObjectQualifiers.None;
      // Candidate flag combinations handed to the helper in this order.
      int[] qualificationDepths = { 16, 18, 50, 82, 114, 146, 178 };

      INode foundObject;
      int foundQualifiers = DBLibObjectHelpers.DetermineQualificationDepth<INode>((int)lessRequiredQualificationDepth,
        qualificationDepths, mNodeData, out foundObject,
        FindUniqueNode, Context);
      // A result of -1 means no candidate identified the node, and the depth stays None. A
      // non-None minimum marks the ambiguous case from ReidentifyNode, where the node found here
      // is adopted.
      if (foundQualifiers != -1)
      {
        mQualificationDepth = (ObjectQualifiers)foundQualifiers;
        if (lessRequiredQualificationDepth != ObjectQualifiers.None)
        {
          CurrentState = DBChangeResult.NoChange;
          mDBNode = foundObject;
          mNodeData.GetChannelOrNetworkSettings(mQualificationDepth, mDBNode, Context);
        }
      }
    }

    private int FindUniqueNode(ObjectQualifiers qualDepth, IDBNetwork dbNetwork, out INode foundNode)
    {
      foundNode = null;
      int count = 0;
      INode firstNode = null;
      AppChannelMapping mapping = DatabaseHelpers.DBLibManager(Context).GetAppChannelMapping(dbNetwork);
      // Channels run from 1 to MAX_CHANNEL_NR - 1. Each matching channel counts every node with
      // the same name, so a node seen on two channels counts 2 and is treated as not unique.
      for (ushort channel = 1; channel < DBLibObjectHelpers.MAX_CHANNEL_NR; channel++)
      {
        if (DBLibObjectHelpers.MatchesChannel(mapping, channel, mNodeData, qualDepth, Context))
        {
          foreach (INode node in dbNetwork.Nodes)
          {
            if (node.Name == mNodeData.mNodeName)
            {
              if (++count == 1)
                firstNode = node;
            }
          }
        }
      }
      // foundNode is set only for a single match; the count is returned either way.
      if (count == 1)
        foundNode = firstNode;
      return count;
    }
    #endregion
    // Private fields
    #region private fields
    private NodeData mNodeData;
    /// <summary>
    /// Qualifier flags needed to identify the node; None means it has not been identified and must
    /// be searched from scratch.
    /// </summary>
    private ObjectQualifiers mQualificationDepth;
    private ProtocolType mProtocolType;
    private INode mDBNode;
    #endregion
  }
}
