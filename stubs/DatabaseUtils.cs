// Stand-in for the host's database access layer (DatabaseUtils): which databases are loaded, on
// which application channels their networks run, and helpers for J1939 identifiers. A caller fills
// it in code, the way the host does after loading its database files.
using System;
using System.Collections.Generic;
using System.Linq;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.COMdbLib;

namespace Vector.CANalyzer.Database
{
    public delegate void DatabaseChangedEventHandler();
}

namespace Vector.CANalyzer.DatabaseUtils
{
    /// <summary>The host's access to its databases; raises DatabaseChangedPrior when they change.</summary>
    public class DBLibAccess
    {
        public DBLibAccess(DBLibManager manager)
        {
            DBLibManager = manager;
        }

        public DBLibManager DBLibManager { get; private set; }

        public event Vector.CANalyzer.Database.DatabaseChangedEventHandler DatabaseChangedPrior;

        /// <summary>Called by the host after it changed the loaded databases.</summary>
        public void FireDatabaseChangedPrior()
        {
            var handler = DatabaseChangedPrior;
            if (handler != null)
            {
                handler();
            }
        }
    }

    /// <summary>Ties a database network to a bus type and application channel.</summary>
    public class AppChannelMapping
    {
        public AppChannelMapping(BusType busType, uint channelNumber)
        {
            BusType = busType;
            ChannelNumber = channelNumber;
        }

        public BusType BusType { get; private set; }

        public uint ChannelNumber { get; private set; }

        public ApplicationChannel ConvertToAppChannel()
        {
            return new ApplicationChannel(ChannelNumber, BusType);
        }

        public bool MatchesChannelNumber(ushort channel)
        {
            return ChannelNumber == channel || ChannelNumber == ApplicationChannel.CHANNEL_WILDCARD;
        }
    }

    /// <summary>The loaded databases, each a network under its database name.</summary>
    public class DBLibManager
    {
        private readonly List<KeyValuePair<string, IDBNetwork>> mNetworks = new List<KeyValuePair<string, IDBNetwork>>();
        private readonly Dictionary<IDBNetwork, AppChannelMapping> mMappings = new Dictionary<IDBNetwork, AppChannelMapping>();

        public void AddNetwork(string databaseName, IDBNetwork network, AppChannelMapping mapping)
        {
            mNetworks.Add(new KeyValuePair<string, IDBNetwork>(databaseName, network));
            mMappings[network] = mapping;
        }

        public void RemoveNetwork(string databaseName)
        {
            IDBNetwork network = GetNetwork(databaseName);
            mNetworks.RemoveAll(entry => entry.Key == databaseName);
            if (network != null)
            {
                mMappings.Remove(network);
            }
        }

        public IEnumerable<IDBNetwork> Networks
        {
            get { return mNetworks.Select(entry => entry.Value).ToList(); }
        }

        public IDBNetwork GetNetwork(string databaseName)
        {
            return mNetworks.Where(entry => entry.Key == databaseName).Select(entry => entry.Value).FirstOrDefault();
        }

        public string GetNetworkName(IDBNetwork network)
        {
            return mNetworks.Where(entry => entry.Value == network).Select(entry => entry.Key).FirstOrDefault();
        }

        public AppChannelMapping GetAppChannelMapping(IDBNetwork network)
        {
            AppChannelMapping mapping;
            return (network != null && mMappings.TryGetValue(network, out mapping)) ? mapping : new AppChannelMapping(BusType.None, 0);
        }

        public IEnumerable<IDBNetwork> GetAllNetworksForAppChannel(ApplicationChannel channel)
        {
            return Networks.Where(network =>
            {
                AppChannelMapping mapping = GetAppChannelMapping(network);
                return mapping.BusType == channel.BusType
                    && (channel.ChannelNumber == ApplicationChannel.CHANNEL_WILDCARD || mapping.MatchesChannelNumber((ushort)channel.ChannelNumber));
            }).ToList();
        }

        /// <summary>The environment variables of all loaded databases.</summary>
        public EnvVarSet EnvVars
        {
            get
            {
                var result = new EnvVarSet();
                foreach (DBNetwork network in Networks.OfType<DBNetwork>())
                {
                    foreach (IEnvVar envVar in network.EnvVars)
                    {
                        result.Add(envVar);
                    }
                }
                return result;
            }
        }
    }

    /// <summary>The network names of the simulation setup and the application channels they stand for.</summary>
    public class SimSetupNetworkNames
    {
        private readonly Dictionary<string, ApplicationChannel> mChannels = new Dictionary<string, ApplicationChannel>();

        public void Add(string networkName, ApplicationChannel channel)
        {
            mChannels[networkName] = channel;
        }

        /// <summary>The channel of a network name; an unknown name gives the default channel.</summary>
        public ApplicationChannel GetApplicationChannel(string networkName)
        {
            ApplicationChannel channel;
            return (networkName != null && mChannels.TryGetValue(networkName, out channel)) ? channel : default(ApplicationChannel);
        }

        /// <summary>The network name of a channel; an unknown channel gives an empty name.</summary>
        public string GetSimSetupNetworkName(ApplicationChannel channel)
        {
            return mChannels.Where(entry => entry.Value.BusType == channel.BusType && entry.Value.ChannelNumber == channel.ChannelNumber)
                            .Select(entry => entry.Key).FirstOrDefault() ?? string.Empty;
        }
    }

    /// <summary>J1939: a 29-bit identifier holds priority (bits 26-28), data page (24-25), PDU format
    /// (16-23), PDU specific (8-15, the destination when the format is below 240) and source (0-7).</summary>
    public static class DBLibUtilsJ1939
    {
        public enum J1939Formats
        {
            J1939Format_None,
            J1939Format_New,
        }

        private const uint GLOBAL_ADDRESS = 0xFF;

        /// <summary>A network is J1939 when its ProtocolType attribute says so.</summary>
        public static J1939Formats GetJ1939Format(IDBNetwork network)
        {
            string protocol = network != null ? network.Attributes.GetStringValue("ProtocolType") : null;
            return protocol == "J1939" ? J1939Formats.J1939Format_New : J1939Formats.J1939Format_None;
        }

        private static bool IsPDU1(uint id)
        {
            return ((id >> 16) & 0xFF) < 240;
        }

        public static byte GetSourceFromId(uint id)
        {
            return (byte)(id & 0xFF);
        }

        public static byte GetDestinationFromId(uint id)
        {
            return (byte)(IsPDU1(id) ? (id >> 8) & 0xFF : GLOBAL_ADDRESS);
        }

        public static bool IsIdGlobal(uint id)
        {
            return GetDestinationFromId(id) == GLOBAL_ADDRESS;
        }

        public static uint GetPGNFromId(uint id)
        {
            uint pgn = (id >> 8) & 0x3FFFF;
            return IsPDU1(id) ? pgn & 0x3FF00 : pgn;
        }

        public static uint MakeId(uint pgn, byte source, byte destination, uint priority)
        {
            uint id = ((priority & 0x7) << 26) | ((pgn & 0x3FFFF) << 8) | source;
            return IsPDU1(id) ? (id & ~0xFF00u) | ((uint)destination << 8) : id;
        }
    }

    public static class DBLibUtilsPDUStreaming
    {
        /// <summary>A network streams PDUs when it holds PDUs.</summary>
        public static bool IsPDUNetwork(IDBNetwork network)
        {
            return network != null && network.FrameOrPDUs.Any(frameOrPDU => frameOrPDU is IPDU);
        }
    }
}
