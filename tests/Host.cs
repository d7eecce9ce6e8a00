using System;
using System.Collections.Generic;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;
using Vector.ParameterServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ConfiguredObjects.Tests
{
    /// <summary>
    /// Plays the host's part for each test: the default context starts empty, and the test adds
    /// databases, network names, definitions and scopes the way the host would.
    /// </summary>
    public abstract class Host : IDisposable
    {
        protected readonly StandaloneConfiguredValueObjectFactory Factory = new StandaloneConfiguredValueObjectFactory();
        protected readonly DBLibManager Manager = new DBLibManager();
        protected readonly SimSetupNetworkNames NetworkNames = new SimSetupNetworkNames();
        private readonly List<string> mFiles = new List<string>();

        protected Host()
        {
            Databases context = Databases.DefaultContext;
            context.DBLibAccess = new DBLibAccess(Manager);
            context.SimSetupNetworkNames = NetworkNames;
            context.SVManager.RemoveAllSVDefinitionFiles();
            context.SVManager.TestSystemVariableNamespace = null;
            context.ParameterManager.FireParameterScopeChanged(null);
            context.DiagnosticManager.CloseDatabases();
            context.TraceItemsManager = null;
            NameDisplaySettings.Instance.ResetToDefaults();
            NameDisplaySettings.Instance.SetSVNamespacesNotShownInCustomSetting(new string[0]);
        }

        protected static Databases Context => Databases.DefaultContext;

        /// <summary>Adds a network as a loaded database on an application channel with a network name.</summary>
        protected T AddNetwork<T>(T network, string dbName, BusType busType, uint channel, string networkName) where T : IDBNetwork
        {
            Manager.AddNetwork(dbName, network, new AppChannelMapping(busType, channel));
            NetworkNames.Add(networkName, new ApplicationChannel(channel, busType));
            return network;
        }

        /// <summary>The CAN database most tests use: node Engine sends EngineData (0x100) with EngineSpeed.</summary>
        protected CANBus AddPowertrain(string dbName = "Powertrain", uint channel = 1, string networkName = "CAN1")
        {
            var bus = AddNetwork(new CANBus(dbName), dbName, BusType.CAN, channel, networkName);
            var engine = bus.AddNode(new CANNode("Engine"));
            var frame = bus.AddFrame(new CANFrame("EngineData", 0x100));
            frame.AddTxNode(engine);
            var speed = frame.AddSignal(new Signal("EngineSpeed", RuntimeValueType.INT, 16));
            speed.Encodings.AddLinear(0.25, 0, "rpm").AddText(0xFFFF, 0xFFFF, "Invalid");
            return bus;
        }

        protected string WriteFile(string content, string extension = ".xml")
        {
            string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid() + extension);
            System.IO.File.WriteAllText(file, content);
            mFiles.Add(file);
            return file;
        }

        protected T Create<T>(SymbolSelectionItem item) where T : class
        {
            return Factory.CreateConfiguredObject(item) as T;
        }

        /// <summary>The object that the factory makes from the persistent string of another.</summary>
        protected IConfiguredObject Restore(IConfiguredObject configured)
        {
            return (IConfiguredObject)Factory.CreateObjectFromPersistentString(configured.GetPersistentString());
        }

        public void Dispose()
        {
            foreach (string file in mFiles)
            {
                System.IO.File.Delete(file);
            }
        }
    }
}
