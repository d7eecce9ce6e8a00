/*
 * Extension helpers over DBLibManager: one lazily yields the networks whose application channel
 * mapping has a given bus type, and the other looks a network up by name and returns its mapping,
 * or null when no network has that name.
 */
using System.Collections.Generic;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    static class DBLibHelpers
    {
        public static IEnumerable<IDBNetwork> GetAllNetworksForBusType(this DBLibManager dbLibManager, BusType busType)
        {
            foreach(IDBNetwork dbNetwork in dbLibManager.Networks)
            {
                if (dbLibManager.GetAppChannelMapping(dbNetwork).BusType == busType)
                {
                    yield return dbNetwork;
                }
            }
        }
        public static AppChannelMapping GetAppChannelMappingSafe(this DBLibManager dbLibManager, string networkName)
        {
            IDBNetwork network = dbLibManager.GetNetwork(networkName);
            return (network != null) ? dbLibManager.GetAppChannelMapping(network) : null;
        }
    }
}
