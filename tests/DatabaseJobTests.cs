/*
 * Resolves each kind of configured object (environment variables, signals, frames and PDUs, nodes,
 * networks, SOME/IP service parameters and value table entries) against networks built in memory
 * through the Host helpers. Most tests create the object from a SymbolSelectionItem, then check
 * CheckDBConnection, display and tooltip names, item type names and value objects, and confirm
 * that a restored or rebuilt copy compares equal. Other tests replace a network through Manager,
 * raise the prior-change notification or restore from a persistent string, then check which frame,
 * name or channel the object settles on, or that it becomes NotFound. Protocol-specific cases
 * cover J1939 source and destination addresses, GMLAN source IDs, FlexRay slot data and SOME/IP
 * member paths.
 */
using System.Linq;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.COMdbLib;
using Xunit;

namespace ConfiguredObjects.Tests
{
    public class DatabaseJobTests : Host
    {
        /// <summary>
        /// Defaults select EngineSpeed in frame EngineData of the Powertrain database on CAN; tests
        /// override single parts to point at other symbols.
        /// </summary>
        private static SymbolSelectionItem SignalItem(string signal = "EngineSpeed", string frame = "EngineData", string db = "Powertrain")
        {
            return new SymbolSelectionItem { ItemType = SymbolItemType.Signal, BusType = BusType.CAN, DatabaseName = db, MessageName = frame, SignalName = signal };
        }

        /// <summary>
        /// Frame selection; callers switch ItemType to PDU afterwards when they need a PDU.
        /// </summary>
        private static SymbolSelectionItem FrameItem(string frame, string db, BusType busType = BusType.CAN)
        {
            return new SymbolSelectionItem { ItemType = SymbolItemType.Message, BusType = busType, DatabaseName = db, MessageName = frame };
        }

        [Fact]
        public void EnvVarJob()
        {
            var bus = AddPowertrain();
            // Integer environment variable with range 0 to 1 and a unit; the value object below is
            // expected to take over all three.
            var envVar = bus.AddEnvVar(new EnvVar("evIgnition", EnvVarDataType.eENVVAR_TYPE_INT, 0, 1) { Unit = "on/off" });
            // Text encoding for raw value 1, read back through the value object's value table.
            envVar.Encodings.AddText(1, 1, "On");

            var configured = Create<IConfiguredEnvVar>(new SymbolSelectionItem { ItemType = SymbolItemType.EnvVar, DatabaseName = "Powertrain", EnvVarName = "evIgnition" });

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal("evIgnition", configured.GetNameForDisplay(NameDisplayType.Default));
            // Custom display adds the database as a qualifier; environment variables are not shown
            // with a network here.
            Assert.Equal("Powertrain::evIgnition", configured.GetNameForDisplay(NameDisplayType.Custom));
            Assert.Equal("Environment Variable", configured.GetItemTypeName());
            IValueObject value = configured.CreateValueObject();
            Assert.Equal(typeof(int), value.ValueType);
            Assert.Equal("on/off", value.Unit);
            Assert.Equal(new[] { 0.0, 1.0 }, new[] { value.RangeMin, value.RangeMax });
            Assert.Equal("On", value.ValueTable.GetDescription(1));
            // The restored copy is a separate object, so equality here compares symbolic data, not
            // identity.
            Assert.True(configured.Equals(Restore(configured)));
        }

        [Fact]
        public void SignalJob()
        {
            AddPowertrain();

            var configured = Create<IConfiguredDBSignal>(SignalItem());

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal("EngineSpeed", configured.GetNameForDisplay(NameDisplayType.Default));
            // The tooltip places the sending node between network and frame, unlike the
            // database-qualified custom names.
            Assert.Equal("CAN1::Engine::EngineData::EngineSpeed", configured.GetFirstTooltipLine());
            Assert.Equal("CAN Signal", configured.GetItemTypeName());
            Assert.Equal("Engine", configured.NodeName);
            IValueObject value = configured.CreateValueObject();
            Assert.Equal(typeof(double), value.ValueType);
            Assert.Equal("rpm", value.Unit);
            // The range is computed from the signal's definition, which is why RangeMaxType is
            // Calculated rather than read from a stored limit.
            Assert.Equal(new[] { 0.0, 16383.75 }, new[] { value.RangeMin, value.RangeMax });
            Assert.Equal(MinMaxType.Calculated, value.RangeMaxType);
            Assert.Equal("Invalid", value.ValueTable.GetDescription(0xFFFF));
            Assert.True(configured.Equals(Restore(configured)));
            // Rebuilding from GetSymbolicData must give an equal object, so the symbolic data
            // carries everything needed to identify the signal.
            Assert.True(configured.Equals(Create<IConfiguredObject>(configured.GetSymbolicData())));
        }

        [Fact]
        public void FrameJob()
        {
            var bus = AddPowertrain();
            // The frame ID is expected back unchanged from GetFrameOrPDU().ID.
            bus.AddFrame(new CANFrame("Diagnostics", 0x80000123u));
            // A second network on CAN channel 2 holds a PDU, so frame and PDU lookups run against
            // different databases.
            AddNetwork(new CANBus("Streams"), "Streams", BusType.CAN, 2, "CAN2").AddFrame(new PDU("Status"));
            var pduItem = FrameItem("Status", "Streams");
            pduItem.ItemType = SymbolItemType.PDU;

            var configured = Create<IConfiguredFrameOrPDU>(FrameItem("Diagnostics", "Powertrain"));
            var pdu = Create<IConfiguredFrameOrPDU>(pduItem);

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal(0x80000123u, configured.GetFrameOrPDU().ID);
            Assert.Equal("Diagnostics", configured.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("CAN1::Powertrain::Diagnostics", configured.GetNameForDisplay(NameDisplayType.Custom));
            Assert.Equal("CAN Frame", configured.GetItemTypeName());
            Assert.True(configured.Equals(Restore(configured)));
            Assert.Equal(DBChangeResult.NoChange, pdu.CheckDBConnection());
            // PDUs get a compound type name joining the bus and the PDU kind.
            Assert.Equal("CAN/PDUStreaming PDU", pdu.GetItemTypeName());
            Assert.True(pdu.Equals(Restore(pdu)));
        }

        [Fact]
        public void AFrameOrPDUPickedByAMissingNameIsNotFound()
        {
            var bus = AddPowertrain();
            bus.AddFrame(new CANFrame("Wipers", 0));
            bus.AddFrame(new PDU("Status"));
            // Mirror and Sunroof do not exist, while Wipers and Status do, so NotFound cannot come
            // from an empty database.
            var pduItem = FrameItem("Mirror", "Powertrain");
            pduItem.ItemType = SymbolItemType.PDU;

            Assert.Equal(DBChangeResult.NotFound, Create<IConfiguredObject>(FrameItem("Sunroof", "Powertrain")).CheckDBConnection());
            Assert.Equal(DBChangeResult.NotFound, Create<IConfiguredObject>(pduItem).CheckDBConnection());
        }

        [Fact]
        public void ASignalPickedInAMissingFrameIsNotFoundWhileARenamedFrameIsFollowedById()
        {
            var bus = AddPowertrain();
            bus.AddFrame(new CANFrame("Wakeup", 0)).AddSignal(new Signal("WakeReason", RuntimeValueType.INT, 8));
            var signal = Create<IConfiguredDBSignal>(SignalItem());
            var renamed = new CANBus("Powertrain");
            renamed.AddFrame(new CANFrame("EngineData2", 0x100)).AddSignal(new Signal("EngineSpeed", RuntimeValueType.INT, 16));

            // WakeReason exists, but only in frame Wakeup; selecting it inside a missing frame
            // must not fall back to the signal found elsewhere.
            Assert.Equal(DBChangeResult.NotFound, Create<IConfiguredObject>(SignalItem("WakeReason", "Sunroof")).CheckDBConnection());
            Manager.RemoveNetwork("Powertrain");
            // The replacement frame has a new name but still carries EngineSpeed; after the
            // notification the signal resolves with NoChange and takes over the new frame name.
            Manager.AddNetwork("Powertrain", renamed, new Vector.CANalyzer.DatabaseUtils.AppChannelMapping(BusType.CAN, 1));
            Context.DBLibAccess.FireDatabaseChangedPrior();
            Assert.Equal(DBChangeResult.NoChange, signal.CheckDBConnection());
            Assert.Equal("EngineData2", signal.MessageName);
        }

        [Fact]
        public void NodeJob()
        {
            AddPowertrain();

            var configured = Create<IConfiguredNode>(new SymbolSelectionItem { ItemType = SymbolItemType.Node, BusType = BusType.CAN, DatabaseName = "Powertrain", NodeName = "Engine" });

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal("Engine", configured.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("CAN1::Engine", configured.GetFirstTooltipLine());
            Assert.Equal("CAN Node", configured.GetItemTypeName());
            Assert.True(configured.Equals(Restore(configured)));
        }

        [Fact]
        public void NetworkJob()
        {
            AddPowertrain();

            var configured = Create<IConfiguredNetwork>(new SymbolSelectionItem { ItemType = SymbolItemType.Network, NetworkName = "CAN1" });

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            // The network is identified by application channel 1 on CAN, the channel its name CAN1
            // is mapped to.
            Assert.Equal(new ApplicationChannel(1, BusType.CAN), configured.AppChannel);
            Assert.Equal("CAN1", configured.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("CAN Network", configured.GetItemTypeName());
            Assert.True(configured.Equals(Restore(configured)));
        }

        private static SymbolSelectionItem ServiceParameterItem(VServiceMethodType methodType, string member, string parameter)
        {
            // Instance 5, major version 1, the method type in bits 25-26, SOME/IP technology in bits 29-31.
            int id = 5 | (1 << 16) | ((int)methodType << 25) | (1 << 29);
            // Worked example before the method type bits: 5 + 65536 + 536870912 = 536936453. The
            // method type is then ORed into bits 25 to 26. MessageName carries package and
            // service, SignalName the event or field, and NodeName the parameter path within it.
            return new SymbolSelectionItem
            {
                ItemType = SymbolItemType.SomeIPServiceParameter, ID = id, DatabaseName = "Body", NetworkName = "Eth1::0",
                MessageName = "vehicle::Climate", SignalName = member, NodeName = parameter,
            };
        }

        private void AddClimateService()
        {
            // Builds a Body Ethernet cluster on Eth1 whose ClimateControl node provides instance 5
            // of the Climate service in package vehicle, matching the values packed by
            // ServiceParameterItem.
            var byteType = new CommonDataType("uint8", CommonBaseDataType.UnsignedChar);
            var inner = new ComplexDataType("Zone");
            // The trailing 4 gives b a bound that the last test probes: b[2] resolves, while b[4]
            // fails with IndexOutOfRange.
            inner.Members.Add(new DataTypeDeclaration("b", byteType, 4));
            var outer = new ComplexDataType("State");
            outer.Members.Add(new DataTypeDeclaration("a", inner));
            var service = new ServiceInterface("Climate", new EthernetPackage("vehicle"), 1);
            // The parameter type is a typedef over uint8, so resolving it has to see through
            // Celsius to the base type.
            service.Events.Add(new ServiceEvent("TemperatureChanged", new DataTypeDeclaration("temperature", new TypedefDataType("Celsius", byteType))));
            var humidity = new DataTypeDeclaration("humidity", byteType);
            // Linear scale 0.5 with offset 0 and unit "%", plus a text entry "Invalid" for raw
            // value 255.
            humidity.Encodings.AddLinear(0.5, 0, "%").AddText(255, 255, "Invalid");
            service.Events.Add(new ServiceEvent("HumidityChanged", humidity));
            // A field whose type nests Zone inside State, so member paths such as a.b[2] pass
            // through two complex types.
            service.Fields.Add(new DataTypeDeclaration("State", outer));
            var network = AddNetwork(new EthernetCluster("Body"), "Body", BusType.Eth, 1, "Eth1");
            network.AddNode(new EthernetNode("ClimateControl", new ApplicationEndPoint(new ProvidedServiceInstance(5, service))));
        }

        [Fact]
        public void SomeIPServiceParameterJob()
        {
            AddClimateService();

            var configured = Create<IConfiguredSomeIPServiceParameter>(ServiceParameterItem(VServiceMethodType.kMethodTypeEvent, "TemperatureChanged", "temperature"));

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal("temperature", configured.GetObjectName());
            Assert.Equal("Eth/SomeIP Service Parameter", configured.GetItemTypeName());
            // The tooltip lists network, cluster, package, service, instance, major version,
            // member and parameter.
            Assert.Equal("Eth1::Body::vehicle::Climate::5::1::TemperatureChanged::temperature", configured.GetFirstTooltipLine());
            IValueObject value = configured.CreateValueObject();
            Assert.Equal(typeof(int), value.ValueType);
            // The typedef resolves to uint8, giving an integer value from 0 to 255.
            Assert.Equal(new[] { 0.0, 255.0 }, new[] { value.RangeMin, value.RangeMax });
            Assert.True(configured.Equals(Restore(configured)));
        }

        [Fact]
        public void ALinearEncodedSomeIPParameterHasAScaledRange()
        {
            AddClimateService();

            IValueObject value = Create<IConfiguredValueObject>(ServiceParameterItem(VServiceMethodType.kMethodTypeEvent, "HumidityChanged", "humidity")).CreateValueObject();

            Assert.Equal(typeof(double), value.ValueType);
            // Scaling turns the value type into double, and the range becomes 0 to 255 × 0.5 =
            // 127.5.
            Assert.Equal(new[] { 0.0, 127.5 }, new[] { value.RangeMin, value.RangeMax });
        }

        [Fact]
        public void AValueTableEntryOfASomeIPParameterIsMadeFromASelection()
        {
            AddClimateService();
            var item = Create<IConfiguredObject>(ServiceParameterItem(VServiceMethodType.kMethodTypeEvent, "HumidityChanged", "humidity")).GetSymbolicData();
            // Value table entries keep the parent's item type in the upper 16 bits of BusType and
            // the bus type in the lower 16 bits.
            item.BusType = (BusType)(((int)item.ItemType << 16) | (int)item.BusType);
            item.ItemType = SymbolItemType.ValueTableValue;
            // The entry's text is prefixed with a dot onto both the full name and the database
            // name of the parent selection.
            item.FullName = "Invalid." + item.FullName;
            item.DatabaseName = "Invalid." + item.DatabaseName;

            var configured = Create<IConfiguredValueTableEntry>(item);

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            // MinValue is the raw value 255, not the scaled 127.5.
            Assert.Equal(255, configured.ValueTableEntry.MinValue);
            Assert.True(configured.Equals(Create<IConfiguredObject>(configured.GetSymbolicData())));
        }

        [Fact]
        public void ValueTableEntryJob()
        {
            AddPowertrain();
            var item = SignalItem();
            item.ItemType = SymbolItemType.ValueTableValue;
            // The same packing as for SOME/IP: Signal in the upper 16 bits, CAN in the lower.
            item.BusType = (BusType)(((int)SymbolItemType.Signal << 16) | (int)BusType.CAN);
            // "Invalid." names the entry, and the rest is the parent signal's path through
            // database, node, frame and signal.
            item.FullName = "Invalid.Powertrain::Engine::EngineData::EngineSpeed";

            var configured = Create<IConfiguredValueTableEntry>(item);

            Assert.Equal(DBChangeResult.NoChange, configured.CheckDBConnection());
            Assert.Equal("Invalid", configured.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal(0xFFFF, configured.ValueTableEntry.MinValue);
            Assert.Equal("Value Table Entry", configured.GetItemTypeName());
            Assert.True(configured.Equals(Restore(configured)));
        }

        [Fact]
        public void SymbolsMissingFromTheDatabaseAreNotFound()
        {
            AddPowertrain();
            // One missing symbol per kind; CAN9 has no network behind it.
            var missing = new[]
            {
                SignalItem("NoSuchSignal"),
                FrameItem("NoSuchFrame", "Powertrain"),
                new SymbolSelectionItem { ItemType = SymbolItemType.EnvVar, DatabaseName = "Powertrain", EnvVarName = "evNone" },
                new SymbolSelectionItem { ItemType = SymbolItemType.Node, BusType = BusType.CAN, DatabaseName = "Powertrain", NodeName = "Gearbox" },
                new SymbolSelectionItem { ItemType = SymbolItemType.Network, NetworkName = "CAN9" },
            };

            foreach (var item in missing)
            {
                var configured = Create<IConfiguredObject>(item);
                Assert.Equal(DBChangeResult.NotFound, configured.CheckDBConnection());
                // Unresolved objects replace their tooltip with a fixed text instead of a path.
                Assert.Equal("Symbol not found", configured.GetFirstTooltipLine());
            }
        }

        [Fact]
        public void J1939ParameterGroupsTakeSourceAndDestinationFromTheId()
        {
            var bus = AddNetwork(new CANBus("Truck"), "Truck", BusType.CAN, 2, "CAN2");
            // The protocol attribute turns the frames into J1939 parameter groups, which changes
            // both the item type name and the MoreObjectInfo display.
            bus.Attributes.Set("ProtocolType", "J1939");
            // PDU1 format 0xEA: destination 0x22, source 0x33; PDU2 format 0xFE is global.
            var request = bus.AddFrame(new CANFrame("Request", 0x98EA2233u));
            var engineTemp = bus.AddFrame(new CANFrame("EngineTemp", 0x98FEEE00u));
            request.Attributes.Set("VFrameFormat", 3);
            engineTemp.Attributes.Set("VFrameFormat", 3);

            var pg = Create<IConfiguredFrameOrPDU>(FrameItem("Request", "Truck"));
            var global = Create<IConfiguredFrameOrPDU>(FrameItem("EngineTemp", "Truck"));

            Assert.Equal(ProtocolType.J1939, pg.ProtocolType);
            Assert.Equal("CAN/J1939 Parameter Group", pg.GetItemTypeName());
            // SA and DA are printed in decimal: source 0x33 is 51 and destination 0x22 is 34.
            Assert.Equal("CAN2::Truck::Request SA=51 DA=34", pg.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            // A global group has no destination, so only SA appears, taken from the ID's last
            // byte, 0x00.
            Assert.Equal("CAN2::Truck::EngineTemp SA=0", global.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
        }

        [Fact]
        public void AJ1939FrameNowSentFromAnotherSourceAddressIsNotFound()
        {
            foreach (var name in new[] { "Truck", "Trailer" })
            {
                // Truck goes on channel 2 and Trailer on channel 3, each with an identical
                // EngineTemp sent by Engine.
                var bus = AddNetwork(new CANBus(name), name, BusType.CAN, name == "Truck" ? 2u : 3u, name);
                bus.Attributes.Set("ProtocolType", "J1939");
                var frame = bus.AddFrame(new CANFrame("EngineTemp", 0x98FEEE00u));
                frame.Attributes.Set("VFrameFormat", 3);
                frame.AddTxNode(bus.AddNode(new CANNode("Engine")));
            }
            string stored = Create<IConfiguredObject>(FrameItem("EngineTemp", "Truck")).GetPersistentString();
            var changed = new CANBus("Truck");
            changed.Attributes.Set("ProtocolType", "J1939");
            // The replacement differs only in the ID's last byte, the source address in the layout
            // noted above, and in the sending node.
            var fromBrake = changed.AddFrame(new CANFrame("EngineTemp", 0x98FEEE0Bu));
            fromBrake.Attributes.Set("VFrameFormat", 3);
            fromBrake.AddTxNode(changed.AddNode(new CANNode("Brake")));
            Manager.RemoveNetwork("Truck");
            Manager.AddNetwork("Truck", changed, new Vector.CANalyzer.DatabaseUtils.AppChannelMapping(BusType.CAN, 2));

            // The identical frame still in Trailer does not rescue the restored object; it stays
            // NotFound instead of moving to another database.
            Assert.Equal(DBChangeResult.NotFound, ((IConfiguredObject)Factory.CreateObjectFromPersistentString(stored)).CheckDBConnection());
        }

        [Fact]
        public void GMLanFramesShowTheSourceIdOfTheirSender()
        {
            var bus = AddNetwork(new CANBus("Chassis"), "Chassis", BusType.CAN, 3, "CAN3");
            // GM parameter IDs make frames show the SourceId of their sender in MoreObjectInfo
            // names.
            bus.Attributes.Set("UseGMParameterIDs", 1);
            var brake = bus.AddNode(new CANNode("Brake"));
            brake.Attributes.Set("SourceId", 0x2A);
            bus.AddFrame(new CANFrame("Wheels", 0x90040000u)).AddTxNode(brake);

            var item = FrameItem("Wheels", "Chassis");
            var anySender = Create<IConfiguredFrameOrPDU>(item);
            // The item is changed after the first Create, yet anySender still shows "*", so the
            // earlier object does not follow later changes to the item.
            item.NodeName = "Brake";
            var fromBrake = Create<IConfiguredFrameOrPDU>(item);

            Assert.Equal(DBChangeResult.NoChange, fromBrake.CheckDBConnection());
            Assert.EndsWith("Wheels SourceID:*", anySender.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            // The source ID is printed in lower-case hex, 0x2A becoming 0x2a.
            Assert.EndsWith("Wheels SourceID:0x2a", fromBrake.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
        }

        [Fact]
        public void LinAndFlexRayFramesResolveOnTheirNetworks()
        {
            var lin = AddNetwork(new LINBus("Comfort"), "Comfort", BusType.LIN, 1, "LIN1");
            lin.AddFrame(new LINFrame("Seat", 0x21));
            var flexRay = AddNetwork(new FlexRayCluster("Backbone"), "Backbone", BusType.FlexRay, 1, "FR1");
            flexRay.AddFrame(new FlexRayFrame("Steering", 12, 1, 4, 3));

            var seat = Create<IConfiguredFrameOrPDU>(FrameItem("Seat", "Comfort", BusType.LIN));
            var steering = Create<IConfiguredFrameOrPDU>(FrameItem("Steering", "Backbone", BusType.FlexRay));

            Assert.Equal(DBChangeResult.NoChange, seat.CheckDBConnection());
            Assert.Equal("LIN Frame", seat.GetItemTypeName());
            Assert.Equal("FlexRay Frame", steering.GetItemTypeName());
            // This FlexRay tooltip has no node between network and frame, since the frame has no
            // sender.
            Assert.Equal("FR1::Steering", steering.GetFirstTooltipLine());
        }

        [Fact]
        public void ARenamedFlexRayFrameIsFoundAgainBySlotCycleAndChannel()
        {
            var cluster = AddNetwork(new FlexRayCluster("Backbone"), "Backbone", BusType.FlexRay, 1, "FR1");
            cluster.AddFrame(new FlexRayFrame("Steering", 12, 1, 4, 3));
            var frame = Create<IConfiguredFrameOrPDU>(FrameItem("Steering", "Backbone", BusType.FlexRay));
            var renamed = new FlexRayCluster("Backbone");
            // SteeringWheel differs from the original in the second number only, while
            // SteeringAngle matches all four, so only SteeringAngle can be the renamed frame.
            renamed.AddFrame(new FlexRayFrame("SteeringWheel", 12, 2, 4, 3));
            renamed.AddFrame(new FlexRayFrame("SteeringAngle", 12, 1, 4, 3));

            Manager.RemoveNetwork("Backbone");
            Manager.AddNetwork("Backbone", renamed, new Vector.CANalyzer.DatabaseUtils.AppChannelMapping(BusType.FlexRay, 1));
            Context.DBLibAccess.FireDatabaseChangedPrior();

            Assert.Equal(DBChangeResult.NoChange, frame.CheckDBConnection());
            Assert.Equal("SteeringAngle", frame.GetObjectName());
        }

        [Fact]
        public void AFrameInTwoNetworksIsQualifiedByItsDatabase()
        {
            AddPowertrain();
            // A second copy of the same database on CAN2 makes frame and signal names ambiguous
            // across networks.
            AddPowertrain("Powertrain2", 2, "CAN2");

            var frame = Create<IConfiguredFrameOrPDU>(FrameItem("EngineData", "Powertrain2"));
            var signal = Create<IConfiguredDBSignal>(SignalItem(db: "Powertrain2"));

            // The default name is qualified by database and node as soon as the plain name is
            // ambiguous.
            Assert.Equal("Powertrain2::Engine::EngineData", frame.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("Powertrain2::Engine::EngineData::EngineSpeed", signal.GetNameForDisplay(NameDisplayType.Default));
            // The signal resolves inside the selected network's own instance, not in the first
            // network carrying the same names.
            Assert.Same(Manager.GetNetwork("Powertrain2"), signal.DBSignal.FrameOrPDU.DBNetwork);
        }

        [Fact]
        public void ANetworkIsFoundAgainByItsApplicationChannel()
        {
            AddPowertrain();
            var configured = Create<IConfiguredNetwork>(new SymbolSelectionItem { ItemType = SymbolItemType.Network, NetworkName = "CAN1" });
            string stored = configured.GetPersistentString();
            Context.SimSetupNetworkNames = new Vector.CANalyzer.DatabaseUtils.SimSetupNetworkNames();
            // The simulation setup now names channel 1 on CAN "Drive", so the stored CAN1 is found
            // again by its channel.
            Context.SimSetupNetworkNames.Add("Drive", new ApplicationChannel(1, BusType.CAN));

            var restored = (IConfiguredNetwork)Factory.CreateObjectFromPersistentString(stored);

            Assert.Equal(DBChangeResult.NoChange, restored.CheckDBConnection());
            Assert.Equal("Drive", restored.NetworkName);
            Assert.Equal(ProtocolType.NoVariant, restored.ProtocolType);
        }

        [Fact]
        public void ASignalInARenamedFrameFoundByIdInItsNetworkTakesTheNetworksNewChannel()
        {
            AddPowertrain();
            var signal = Create<IConfiguredDBSignal>(SignalItem());
            // The stored string names Torque, which exists only in the replacement network built
            // below.
            signal.SetObjectName("Torque");
            string stored = signal.GetPersistentString();
            var renamed = new CANBus("Powertrain");
            var frame = renamed.AddFrame(new CANFrame("EngineData2", 0x100));
            frame.AddTxNode(renamed.AddNode(new CANNode("Engine")));
            frame.AddSignal(new Signal("Torque", RuntimeValueType.INT, 16));
            Manager.RemoveNetwork("Powertrain");
            // The replacement is mapped to channel 2, and the simulation setup below calls channel
            // 2 CAN1, so the restored signal takes the name CAN1 from the mapping.
            Manager.AddNetwork("Powertrain", renamed, new Vector.CANalyzer.DatabaseUtils.AppChannelMapping(BusType.CAN, 2));
            Context.SimSetupNetworkNames = new Vector.CANalyzer.DatabaseUtils.SimSetupNetworkNames();
            Context.SimSetupNetworkNames.Add("CAN1", new ApplicationChannel(2, BusType.CAN));

            var restored = (IConfiguredDBSignal)Factory.CreateObjectFromPersistentString(stored);

            Assert.Equal(DBChangeResult.NoChange, restored.CheckDBConnection());
            // The frame is found under its new name EngineData2 through its network, and the
            // signal adopts that name.
            Assert.Equal("EngineData2", restored.MessageName);
            Assert.Equal("CAN1", restored.NetworkName);
        }

        [Fact]
        public void FieldMembersAreAddressedByQualifierAndIndexesChecked()
        {
            AddClimateService();

            // Parameter paths use dots for members and brackets for indexes.
            var member = Create<IConfiguredSomeIPServiceParameter>(ServiceParameterItem(VServiceMethodType.kMethodTypeField, "State", "a.b[2]"));
            var outOfRange = Create<IConfiguredSomeIPServiceParameter>(ServiceParameterItem(VServiceMethodType.kMethodTypeField, "State", "a.b[4]"));
            var unknown = Create<IConfiguredSomeIPServiceParameter>(ServiceParameterItem(VServiceMethodType.kMethodTypeField, "State", "a.c"));

            Assert.Equal(DBChangeResult.NoChange, member.CheckDBConnection());
            // A resolved member path gives the member declaration itself, here b inside Zone.
            Assert.Equal("b", ((IComplexDataTypeMember)member.ParameterTypeDeclaration).Name);
            Assert.Equal(DBFailureReason.IndexOutOfRange, outOfRange.DBConnectionFailure);
            Assert.Equal(DBFailureReason.DoesNotExist, unknown.DBConnectionFailure);
        }
    }
}
