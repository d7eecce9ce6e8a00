// Plays the host's part: fills the stand-ins with a small CAN database, the simulation setup's
// network names and one system-variable definition file, then creates configured objects through
// the factory and prints what they show a user.
using System;
using System.IO;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.CANalyzer.DatabaseUtils;
using Vector.COMdbLib;

static class Program
{
    /// <summary>
    /// The database, network names and system-variable file go into Databases.DefaultContext before
    /// the factory runs, because ConfiguredSignal already searches its context's databases in its
    /// constructor.
    /// </summary>
    static void Main()
    {
        var bus = new CANBus("Powertrain");
        var engine = bus.AddNode(new CANNode("Engine"));
        var frame = bus.AddFrame(new CANFrame("EngineData", 0x100));
        frame.AddTxNode(engine);
        var rpm = frame.AddSignal(new Signal("EngineSpeed", RuntimeValueType.INT, 16));
        // AddLinear returns the same Encodings, so AddText chains onto it. The value table covers
        // only the raw value 0xFFFF, since its lower and upper bound are equal.
        rpm.Encodings.AddLinear(0.25, 0, "rpm").AddText(0xFFFF, 0xFFFF, "Invalid");
        bus.AddEnvVar(new EnvVar("evIgnition", EnvVarDataType.eENVVAR_TYPE_INT, 0, 1) { Unit = "on/off" });

        var manager = new DBLibManager();
        // The signal and environment-variable picks below give "Powertrain" as DatabaseName. The
        // mapping places this network on CAN channel 1, the channel that the name CAN1 stands for.
        manager.AddNetwork("Powertrain", bus, new AppChannelMapping(BusType.CAN, 1));
        var networkNames = new SimSetupNetworkNames();
        networkNames.Add("CAN1", new ApplicationChannel(1, BusType.CAN));
        Databases.DefaultContext.DBLibAccess = new DBLibAccess(manager);
        Databases.DefaultContext.SimSetupNetworkNames = networkNames;
        Databases.DefaultContext.SVManager.AddSVDefinitionFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Vehicle.svdef.xml"));

        var factory = new StandaloneConfiguredValueObjectFactory();
        var picks = new[]
        {
            new SymbolSelectionItem { ItemType = SymbolItemType.Signal, BusType = BusType.CAN, DatabaseName = "Powertrain", MessageName = "EngineData", SignalName = "EngineSpeed" },
            new SymbolSelectionItem { ItemType = SymbolItemType.EnvVar, DatabaseName = "Powertrain", EnvVarName = "evIgnition" },
            new SymbolSelectionItem { ItemType = SymbolItemType.SysVar, FullName = "Vehicle::Speed" },
            new SymbolSelectionItem { ItemType = SymbolItemType.SysVar, FullName = "Vehicle::Position.Latitude" },
        };

        IConfiguredValueObject first = null;
        foreach (var pick in picks)
        {
            var configured = (IConfiguredValueObject)factory.CreateConfiguredObject(pick);
            // Keeps the first object, the signal, for the round trip at the end.
            first = first ?? configured;
            // Every pick must resolve here: ConfiguredSignal gives null when its signal is not
            // found, and the lines below read the value object.
            var value = configured.CreateValueObject();
            Console.WriteLine(configured.GetNameForDisplay(NameDisplayType.Default));
            Console.WriteLine("  tooltip:    " + configured.GetFirstTooltipLine());
            Console.WriteLine("  type:       " + configured.GetItemTypeName());
            Console.WriteLine("  value type: " + value.ValueType.Name + ", unit: " + value.Unit + ", range: " + value.DisplayedMin + " .. " + value.DisplayedMax);
            Console.WriteLine("  persistent: " + configured.GetPersistentString());
        }

        // The signal's persistent string carries its name, frame data and qualification depth.
        var restored = factory.CreateObjectFromPersistentString(first.GetPersistentString());
        Console.WriteLine("Recreated from its persistent string, equal to the first: " + first.Equals(restored));
    }
}
