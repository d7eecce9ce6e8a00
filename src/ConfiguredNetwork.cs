namespace Vector.CANalyzer.ConfiguredObjects
{
  using System;
  using System.Security.Permissions;
  using Vector.CANalyzer.Serialization;
  using Vector.COMdbLib;
  using System.Runtime.Serialization;

  /// <summary>
  /// Configured network object
  /// </summary>
  [Serializable]
  internal class ConfiguredNetwork : ConfiguredObjectBase, IConfiguredNetwork, IDatabaseChangePriorClient
  {
    #region Public members

    /// <summary>
    /// Network channel tag for persistency
    /// </summary>
    public static readonly string PERSISTENCY_TAG = "Network";

    /// <summary>
    /// Current DB persistency version
    /// </summary>
    private const int PERSISTENCY_VERSION = 1;

    #endregion 

    #region Private members

    /// <summary>
    /// Name of the network
    /// </summary>
    private string mNetworkName;
    
    /// <summary>
    /// Application channel for checking database / setup security
    /// </summary>
    private ApplicationChannel mAppChannel;

    /// <summary>
    /// the protocol type.
    /// </summary>
    private ProtocolType mProtocolType;

    /// <summary>
    /// Initializes a new instance of the ConfiguredNetwork class. <para/>
    /// Sets the network connection if possible
    /// </summary>
    /// <param name="str">
    /// Network name, if isPersistentString is FALSE
    /// Persistence string, if isPersistentString is TRUE
    /// </param>
    /// <param name="isPersistentString">
    /// flag, if a persistence string is given
    /// </param>
    public ConfiguredNetwork(string str, bool isPersistentString)
    {
      // The flag decides whether the string is a full record or just a name; a plain name leaves
      // the channel at its default value.
      if (isPersistentString)
      {
        this.FillDataFromPersistentString(str);
      }
      else
      {
        this.mNetworkName = str;
      }

      this.mProtocolType = ProtocolType.Invalid;

      // A network found by channel under another name reports Changed, which at construction is
      // not reported as a change.
      this.CurrentState = this.DoCheckDBConnection(true);

      if (this.CurrentState == DBChangeResult.Changed)
      {
        this.CurrentState = DBChangeResult.NoChange;
      }
    }

    /// <summary>
    /// This method is called when the database settings have changed. <para/>
    /// It is called prior to any GUI call by the Application.
    /// </summary>
    public void DatabaseChangedPrior()
    {
      // Channel search is allowed here so that a renamed network in the setup is taken over by its
      // stored channel.
      this.CurrentState = this.DoCheckDBConnection(true);
      this.FireConfiguredObjectChange(this.CurrentState);
    }

    /// <summary>
    /// Fills the data from a persistent string.
    /// </summary>
    /// <param name="persistentString">The persistent string.</param>
    private void FillDataFromPersistentString(string persistentString)
    {
      PersistentDataRead stringStream = new PersistentDataRead(persistentString);
      int dbVersion;
      stringStream.BeginObject(PERSISTENCY_TAG, out dbVersion);
      // The read order must match GetPersistentString: name, bus type, then channel number.
      stringStream.GetPersValue(out this.mNetworkName);

      BusType busType;
      stringStream.GetPersValue(out busType);
      uint channel;
      stringStream.GetPersValue(out channel);
      this.mAppChannel = new ApplicationChannel(channel, busType);
      stringStream.EndObject();
    }
#endregion

    /// <summary>
    /// Initializes a new instance of the ConfiguredNetwork class, used for serialization.
    /// </summary>
    /// <param name="info">Serialization info with persistent string of the object.</param>
    /// <param name="context">Streaming context.</param>
    [SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
    private ConfiguredNetwork(SerializationInfo info, StreamingContext context)
      : base(info, context)
    {
      // Unlike the frame class, the base constructor is called with the data and the connection is
      // not checked here.
      this.FillDataFromPersistentString(info.GetString(PERSISTENCY_KEY));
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
      if (!init)
      {
        // During initialization the constructor already checked the connection, so it is only
        // rechecked on a real context change.
        this.CurrentState = this.DoCheckDBConnection(true);
      }

      this.Context.DBPriorChange.AddClient(this);
    }

    /// <summary>
    /// Check the current DB settings and update connection if possible
    /// </summary>
    /// <param name="allowChannelCheck">
    /// If set to TRUE, the network is additionally searched by channel number
    /// </param>
    /// <returns>
    /// Type of change
    /// </returns>
    private DBChangeResult DoCheckDBConnection(bool allowChannelCheck)
    {
      ApplicationChannel appChannel = this.Context.SimSetupNetworkNames.GetApplicationChannel(this.mNetworkName);
      DBChangeResult result;

      // A missing name returns an empty channel, with no bus and channel 0.
      if ((appChannel.BusType == BusType.None) && (appChannel.ChannelNumber == 0))
      {
        // didn't find the network
        result = DBChangeResult.NotFound;

        // try another network with the same channel
        if (allowChannelCheck)
        {
          // The stored channel is used to find the new name of a renamed network.
          string newName = this.Context.SimSetupNetworkNames.GetSimSetupNetworkName(this.mAppChannel);

          if (!string.IsNullOrEmpty(newName))
          {
            this.mNetworkName = newName;
            result = DBChangeResult.Changed;
          }
        }
      }
      else
      {
        result = DBChangeResult.NoChange;

        // A changed channel for the same name is reported as Changed, and the new channel is
        // stored.
        if ((this.mAppChannel.BusType != appChannel.BusType) || (this.mAppChannel.ChannelNumber != appChannel.ChannelNumber))
        {
          result = DBChangeResult.Changed;
        }

        this.mAppChannel = appChannel;
      }

      // The protocol is taken from the bus type and the database network of this name, even when
      // the name was not found.
      this.mProtocolType = DBLibObjectHelpers.GetProtocolType(this.mAppChannel.BusType, DatabaseHelpers.DBLibManager(this.Context).GetNetwork(this.mNetworkName), null);

      return result;
    }

    /// <summary>
    /// Gets the ProtocolType of this instance
    /// </summary>
    /// <value>The Protocol Type.</value>
    public ProtocolType ProtocolType
    {
      get { return this.mProtocolType; }
    }

    /// <summary>
    /// Gets the BusType of the network.
    /// </summary>
    /// <value>
    /// The bus type.
    /// </value>
    public BusType BusType
    {
      get { return this.mAppChannel.BusType; }
    }

    /// <summary>
    /// Gets the name of the network.
    /// </summary>
    /// <value>
    /// The name of the network.
    /// </value>
    public string NetworkName
    {
      get { return this.mNetworkName; }
    }

    /// <summary>
    /// Gets the name of the database currently used.
    /// </summary>
    /// <value>
    /// The name of the DB. (Null if object is not loaded from a DB)
    /// </value>
    public string DBName
    {
      // Networks are not taken from a database, so this is always null.
      get { return null; }
    }

    /// <summary>
    /// Gets the global app channel of this instance.
    /// </summary>
    /// <value>
    /// The app channel.
    /// </value>
    public ApplicationChannel AppChannel
    {
      get { return this.mAppChannel; }
    }

    /// <summary>
    /// Generate a string allowing to recreate this object
    /// </summary>
    /// <returns>
    /// A string allowing to recreate this object
    /// </returns>
    public override string GetPersistentString()
    {
      PersistentDataWrite stringStream = new PersistentDataWrite();
      stringStream.BeginObject(PERSISTENCY_TAG, PERSISTENCY_VERSION);
      stringStream.AddPersValue(this.mNetworkName);
      stringStream.AddPersValue((int)this.mAppChannel.BusType);
      stringStream.AddPersValue(this.mAppChannel.ChannelNumber);
      stringStream.EndObject();
      return stringStream.GetPersistentString();
    }

    /// <summary>
    /// Get a object containing the symbol data of this instance
    /// </summary>
    /// <returns>
    /// Object with symbol data of this instance
    /// </returns>
    public override SymbolSelectionItem GetSymbolicData()
    {
      return new SymbolSelectionItem() { NetworkName = this.mNetworkName, Name = this.mNetworkName, FullName = this.mNetworkName, ItemType = SymbolItemType.Network, BusType = this.mAppChannel.BusType, ID = (int)this.mProtocolType};
    }

    /// <summary>
    /// Determines whether the specified <see cref="IConfiguredObject" /> is equal to this instance.
    /// </summary>
    /// <param name="other">The <see cref="IConfiguredObject" /> to compare with this instance.</param>
    /// <returns>
    ///   <c>true</c> if the specified <see cref="IConfiguredObject" /> is equal to this instance; otherwise, FALSE.
    /// </returns>
    public override bool Equals(IConfiguredObject other)
    {
      ConfiguredNetwork otherNetwork = other as ConfiguredNetwork;
      // Only the name is compared, so the same name on another channel counts as equal.
      return (otherNetwork != null && this.NetworkName == otherNetwork.NetworkName);
    }

    /// <summary>
    /// Serves as a hash function for this type.
    /// </summary>
    /// <returns>
    /// A hash code for this instance that is suitable for use in hashing algorithms and data structures like a hash table.
    /// </returns>
    public override int GetHashCode()
    {
      // Consistent with Equals, which compares only the name; a null name would throw here.
      return this.NetworkName.GetHashCode();
    }

    /// <summary>
    /// Returns a descriptive name of the tooltip or translations of it for the concrete instance.
    /// </summary>
    /// <returns>
    /// Type of this instance as readable string
    /// </returns>
    public override string GetItemTypeName()
    {
      return this.mAppChannel.BusType.ToString() + " " + Resources.NetworkType;   
    }

    /// <summary>
    /// Overload from the template function of <see cref="M:Vector.CANalyzer.ConfiguredObjects.ConfiguredObjectBase.GetSecondTooltipLine"/>
    /// </summary>
    /// <returns>
    /// The second line of the tool tip for this instance.
    /// </returns>
    protected override string DoGetSecondTooltipLine()
    {
      return this.GetItemTypeName();
    }

    /// <summary>
    /// Gets the Object Type For Name Display of Networks
    /// </summary>
    /// <value>
    /// The Object Type For Name Display
    /// </value>
    public override ObjectTypeForNameDisplay NameDisplayObjectType
    {
      get
      {
        return ObjectTypeForNameDisplay.Network;
      }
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
    /// <param name="qualification">
    /// Position of the qualification.
    /// </param>
    /// <param name="qualifiers">
    /// Which qualifiers should be used.
    /// </param>
    /// <returns>
    /// The string, that is used by the environment to display this object
    /// </returns>
    protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers)
    {
      // Display settings and qualifiers are ignored; networks are always shown by their plain
      // name.
      return this.mNetworkName;
    }

    /// <summary>
    /// Get the network name
    /// </summary>
    /// <returns>
    /// The name of the Network
    /// </returns>
    public override string GetObjectName()
    {
      return this.mNetworkName;
    }

    /// <summary>
    /// Set the name of this instance
    /// </summary>
    /// <param name="name">
    /// New name of this instance
    /// </param>
    public override void SetObjectName(string name)
    {
      if (this.mNetworkName != name)
      {
        this.mNetworkName = name;

        // update information
        this.CurrentState = this.DoCheckDBConnection(false);
        // A successful rename is reported as Changed; NotFound is reported as it is.
        DBChangeResult change = (this.CurrentState == DBChangeResult.NoChange) ? DBChangeResult.Changed : this.CurrentState;

        this.FireConfiguredObjectChange(change);
      }
    }
  }
}
