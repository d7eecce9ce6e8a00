/*
 * Checks the behaviour shared by all configured objects rather than any one symbol kind:
 * persistent-string tags and lookup, binary round trips that reconnect to the current context, how
 * NameDisplaySettings shapes display names, tooltips and width-limited names, and which change
 * results objects raise when databases, definitions, parameter scopes or settings change.
 * NameDisplaySettings.Instance is a single shared object, so each test sets the entries it relies
 * on before asserting. The Record helper subscribes to ConfiguredObjectChanged and collects
 * results in arrival order, so the expected strings in those tests list notifications in the order
 * they were raised. Disposed objects are expected to raise nothing.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.CANalyzer.Serialization;
using Vector.COMdbLib;
using Vector.ParameterServer;
using Xunit;

namespace ConfiguredObjects.Tests
{
    /// <summary>Persistence, name display, shortened names and change notifications.</summary>
    public class BehaviourTests : Host
    {
        /// <summary>
        /// CAN signal selection reused by several tests; each test that resolves it calls
        /// AddPowertrain first so the Powertrain database exists.
        /// </summary>
        private static readonly SymbolSelectionItem EngineSpeed = new SymbolSelectionItem
        {
            ItemType = SymbolItemType.Signal, BusType = BusType.CAN, DatabaseName = "Powertrain", MessageName = "EngineData", SignalName = "EngineSpeed",
        };

        /// <summary>
        /// Produces an independent copy by binary-serializing the graph into memory and reading it
        /// back, so the copy goes through the types' own deserialization paths.
        /// </summary>
        private static T RoundTrip<T>(T graph)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, graph);
                // Serialize leaves the stream at its end; without rewinding, Deserialize would
                // find no data to read.
                stream.Position = 0;
                return (T)formatter.Deserialize(stream);
            }
        }

        [Fact]
        public void NoPersistencyTagStartsWithAnother()
        {
            // The tag map is private, so reflection reads the static field; passing null to
            // GetValue works only because the field is static.
            var map = (System.Collections.IDictionary)typeof(StandaloneConfiguredValueObjectFactory)
                .GetField("CreateObjectFromPersistentStringMap", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var tags = new List<string>();
            foreach (string tag in map.Keys)
            {
                tags.Add(tag);
            }

            // Every tag starts with itself, so Assert.Single requires that no other tag is a
            // prefix of it; for example, tags "Sig" and "Signal" together would fail. Matching a
            // persistent string by StartsWith can therefore select at most one tag, and an empty
            // tag would fail because it prefixes all the others.
            Assert.All(tags, tag => Assert.Single(tags, other => tag.StartsWith(other)));
        }

        [Fact]
        public void PersistentStringsNameTheirClassAndUnknownOnesGiveNull()
        {
            AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);

            // The class name is read from the persistent string alone, without creating an object.
            Assert.Equal("DBSignal", Factory.GetObjectNameFromPersistentString(signal.GetPersistentString()));
            // A well-formed string whose tag is not in the map gives null rather than an
            // exception.
            Assert.Null(Factory.CreateObjectFromPersistentString("Gauge_BEGIN_OF_OBJECT|1|Speed|END_OF_OBJECT_Gauge|"));
        }

        [Fact]
        public void SerializedObjectsComeBackEqualAndBoundToTheDefaultContext()
        {
            AddPowertrain();
            var signal = Create<IConfiguredDBSignal>(EngineSpeed);
            var frame = Create<IConfiguredObject>(new SymbolSelectionItem { ItemType = SymbolItemType.Message, BusType = BusType.CAN, DatabaseName = "Powertrain", MessageName = "EngineData" });
            var node = Create<IConfiguredNode>(new SymbolSelectionItem { ItemType = SymbolItemType.Node, BusType = BusType.CAN, DatabaseName = "Powertrain", NodeName = "Engine" });

            var signalCopy = RoundTrip(signal);
            var frameCopy = RoundTrip(frame);
            var nodeCopy = RoundTrip(node);

            // The copies are new instances, so these checks rely on the types' own Equals
            // comparing symbolic data.
            Assert.True(signal.Equals(signalCopy));
            Assert.True(frame.Equals(frameCopy));
            // NoChange on the copy shows that a deserialized object resolves against the database
            // in the default context instead of needing to be reconnected by hand.
            Assert.Equal(DBChangeResult.NoChange, signalCopy.CheckDBConnection());
            Assert.NotNull(signalCopy.DBSignal);
            Assert.True(node.Equals(nodeCopy));
            Assert.NotNull(nodeCopy.GetNode());
        }

        [Fact]
        public void ADiagnosticValueComesBackFromBinarySerialization()
        {
            Context.DiagnosticManager.OpenDatabase("ECU1", WriteFile(ScopeJobTests.Description), "Engine", "", "en");
            // The selection fields are filled exactly as the diagnostic parameter kind expects;
            // their meanings here do not follow the field names used for bus signals.
            var parameter = Create<IConfiguredObject>(new SymbolSelectionItem
            {
                ItemType = SymbolItemType.DiagnosticParameter, DatabaseName = "ECU1", SignalName = "Session_Start", NodeName = "Session",
                MessageName = "Resp=Ok", Name = "Level", ID = (int)SymbolItemPrimitiveType.PositiveResponse,
            });

            var copy = RoundTrip(parameter);
            // The descriptions notification is raised after the copy exists, so the asserts that
            // follow show the copy both equals the original and still resolves once the
            // notification has been handled.
            Context.DiagnosticManager.FireDiagnosticDescriptionsChanged();

            Assert.True(parameter.Equals(copy));
            Assert.Equal(DBChangeResult.NoChange, copy.CheckDBConnection());
        }

        [Fact]
        public void DisplaySettingsChooseTypeQualifiersAndPosition()
        {
            AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);
            var settings = NameDisplaySettings.Instance;
            // Custom display for signals makes the Default request below follow the custom
            // qualifier set rather than a fixed format.
            settings.DisplayType[ObjectTypeForNameDisplay.Signal] = NameDisplayType.Custom;
            settings.QualifiersForCustomDisplay[ObjectTypeForNameDisplay.Signal] = QualifiersForNameDisplay.Network | QualifiersForNameDisplay.Database;

            // With the qualifiers placed before the name by default, the chosen parts come out in
            // the order network, database, name, joined by "::".
            Assert.Equal("CAN1::Powertrain::EngineSpeed", signal.GetNameForDisplay(NameDisplayType.Default));
            // After moves the same qualifiers behind the name, separated by " //".
            settings.QualificationPosition[ObjectTypeForNameDisplay.Signal] = NameQualificationPosition.After;
            Assert.Equal("EngineSpeed //CAN1::Powertrain", signal.GetNameForDisplay(NameDisplayType.Default));
            // The tooltip line uses its own qualifiers (network, node, frame) rather than the
            // custom set, but it still follows the After position just set.
            Assert.Equal("EngineSpeed //CAN1::Engine::EngineData", signal.GetFirstTooltipLine());
            // With no qualifiers chosen, only the bare object name is left, and no " //" separator
            // is added.
            settings.QualifiersForCustomDisplay[ObjectTypeForNameDisplay.Signal] = QualifiersForNameDisplay.None;
            Assert.Equal("EngineSpeed", signal.GetNameForDisplay(NameDisplayType.Default));
        }

        [Fact]
        public void HiddenNamespacesAreLeftOutOfSystemVariableNames()
        {
            // Speed sits two namespaces deep, Vehicle::Sub, so hiding one namespace leaves the
            // other visible.
            Context.SVManager.AddSVDefinitionFile(WriteFile("<systemvariables><namespace name='Vehicle'><namespace name='Sub'><variable name='Speed' type='double'/></namespace></namespace></systemvariables>"));
            var speed = Create<IConfiguredObject>(new SymbolSelectionItem { ItemType = SymbolItemType.SysVar, FullName = "Vehicle::Sub::Speed" });

            Assert.Equal("Vehicle::Sub::Speed", speed.GetNameForDisplay(NameDisplayType.Custom));
            // Only the listed namespace is dropped; Sub stays in the name.
            NameDisplaySettings.Instance.SetSVNamespacesNotShownInCustomSetting(new[] { "Vehicle" });
            Assert.Equal("Sub::Speed", speed.GetNameForDisplay(NameDisplayType.Custom));
            NameDisplaySettings.Instance.QualificationPosition[ObjectTypeForNameDisplay.SysVar] = NameQualificationPosition.After;
            // The remaining namespace moves behind the variable name with the same " //" separator
            // used for bus symbols.
            Assert.Equal("Speed //Sub", speed.GetNameForDisplay(NameDisplayType.Custom));
        }

        [Fact]
        public void StoredSettingsComeBackEqual()
        {
            var settings = NameDisplaySettings.Instance;
            settings.DisplayType[ObjectTypeForNameDisplay.Signal] = NameDisplayType.MoreObjectInfo;
            settings.QualifiersForCustomDisplay[ObjectTypeForNameDisplay.DBNode] = QualifiersForNameDisplay.Network;
            settings.SetSVNamespacesNotShownInCustomSetting(new[] { "Vehicle" });

            // AllSettings is serialized as a whole; resetting and then assigning the copy proves
            // the values come from the copy and not from live state.
            var copy = RoundTrip(settings.AllSettings);
            settings.ResetToDefaults();
            settings.AllSettings = copy;

            Assert.Equal(NameDisplayType.MoreObjectInfo, settings.DisplayType[ObjectTypeForNameDisplay.Signal]);
            Assert.Equal(QualifiersForNameDisplay.Network, settings.QualifiersForCustomDisplay[ObjectTypeForNameDisplay.DBNode]);
            // This entry is never set in this test, so it checks that an untouched value also
            // survives the copy, expected here to be FromLeft.
            Assert.Equal(NameShortenizationRule.FromLeft, settings.QualifiersShortenizationRule[ObjectTypeForNameDisplay.SysVar]);
            Assert.Equal(new[] { "Vehicle" }, settings.GetSVNamespacesNotShownInCustomSetting());
        }

        [Fact]
        public void OlderStoredSettingsAreReadWithDefaultsForWhatTheyLack()
        {
            // Builds the stored form of version 1.0.0 by hand: a count of entries followed by one
            // name per index, with index 1 holding a name that is not a valid value.
            var info = new SerializationInfo(typeof(NameDisplaySettings.SettingsByType<NameDisplayType>), new FormatterConverter());
            info.AddValue("SerializationVersion", new SerializationVersion(1, 0, 0));
            info.AddValue("NrOfTypes", 2);
            info.AddValue("Type0", "Custom");
            info.AddValue("Type1", "NoSuchType");
            // The deserialization constructor is non-public, so reflection finds it by its
            // (SerializationInfo, StreamingContext) signature.
            var constructor = typeof(NameDisplaySettings.SettingsByType<NameDisplayType>).GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);

            var stored = (NameDisplaySettings.SettingsByType<NameDisplayType>)constructor.Invoke(new object[] { info, new StreamingContext() });

            // Index 0 is read back as the Signal entry. The unreadable entry and the types beyond
            // the stored count fall back to defaults, which differ by type, as the next two
            // asserts show.
            Assert.Equal(NameDisplayType.Custom, stored[ObjectTypeForNameDisplay.Signal]);
            Assert.Equal(NameDisplayType.Auto, stored[ObjectTypeForNameDisplay.SysVar]);
            Assert.Equal(NameDisplayType.OnlyObjectName, stored[ObjectTypeForNameDisplay.EnvVar]);
        }

        [Fact]
        public void ShortenedNamesKeepTheObjectName()
        {
            AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);
            // All three qualifiers make the custom name long enough for shortening to have
            // qualifier parts to cut.
            NameDisplaySettings.Instance.QualifiersForCustomDisplay[ObjectTypeForNameDisplay.Signal] = QualifiersForNameDisplay.Network | QualifiersForNameDisplay.Database | QualifiersForNameDisplay.Node;
            string full = signal.GetNameForDisplay(NameDisplayType.Custom);

            using (var bitmap = new Bitmap(1, 1))
            using (var graphics = Graphics.FromImage(bitmap))
            using (var font = new Font(FontFamily.GenericSansSerif, 10))
            {
                // MeasureString returns a float, and rounding up means fullWidth + 1 is surely
                // wide enough for the whole name.
                int fullWidth = (int)Math.Ceiling(graphics.MeasureString(full, font).Width);
                // With room to spare, the name comes back whole: network, database, node and
                // signal.
                string fits = signal.GetShortenedNameForDisplay(NameDisplayType.Custom, graphics, font, fullWidth + 1);
                // Half the width forces shortening. Under the default rule the result keeps its
                // start and the object name and replaces the middle with "...", as the asserts
                // below require.
                string shortened = signal.GetShortenedNameForDisplay(NameDisplayType.Custom, graphics, font, fullWidth / 2);
                // FromLeft cuts the qualifiers from their left end, so the result starts with
                // "..." and keeps the trailing qualifier next to the name.
                NameDisplaySettings.Instance.QualifiersShortenizationRule[ObjectTypeForNameDisplay.Signal] = NameShortenizationRule.FromLeft;
                string shortenedFromLeft = signal.GetShortenedNameForDisplay(NameDisplayType.Custom, graphics, font, fullWidth / 2);
                // With the object-name rule set to None, the name comes back unshortened even
                // though it is too wide.
                NameDisplaySettings.Instance.ObjectNameShortenizationRule[ObjectTypeForNameDisplay.Signal] = NameShortenizationRule.None;
                string unshortened = signal.GetShortenedNameForDisplay(NameDisplayType.Custom, graphics, font, fullWidth / 2);

                Assert.Equal("CAN1::Powertrain::Engine::EngineSpeed", fits);
                Assert.StartsWith("CAN", shortened);
                Assert.EndsWith("...EngineSpeed", shortened);
                // The shortened text must really fit in the width it was given, measured with the
                // same graphics and font.
                Assert.True(graphics.MeasureString(shortened, font).Width <= fullWidth / 2);
                Assert.StartsWith("...", shortenedFromLeft);
                Assert.EndsWith("::EngineSpeed", shortenedFromLeft);
                Assert.Equal(full, unshortened);
            }
        }

        /// <summary>
        /// Returns a list that the ConfiguredObjectChanged handler appends to, so the caller reads
        /// every ChangeResult raised after this call, in order.
        /// </summary>
        private static List<DBChangeResult> Record(IConfiguredObject configured, bool first = true)
        {
            // The first notification has no earlier default name to compare with, so one is made first.
            if (first)
            {
                NameDisplaySettings.Instance.FireSettingsChanged();
            }
            var changes = new List<DBChangeResult>();
            // The handler stays attached for the object's lifetime, and nothing raised before this
            // line is recorded.
            configured.ConfiguredObjectChanged += (sender, args) => changes.Add(args.ChangeResult);
            return changes;
        }

        [Fact]
        public void DatabaseChangesAreReported()
        {
            var bus = AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);
            var changes = Record(signal);

            // Removing the network alone raises nothing; the prior-change notification on the next
            // line makes the object re-check, giving NotFound.
            Manager.RemoveNetwork("Powertrain");
            Context.DBLibAccess.FireDatabaseChangedPrior();
            // Re-adding the same bus on CAN channel 1 and notifying again lets the object resolve
            // again; it reports Changed rather than NoChange because it was previously not found.
            Manager.AddNetwork("Powertrain", bus, new Vector.CANalyzer.DatabaseUtils.AppChannelMapping(BusType.CAN, 1));
            Context.DBLibAccess.FireDatabaseChangedPrior();

            Assert.Equal("NotFound,Changed", string.Join(",", changes));
        }

        [Fact]
        public void DefinitionAndScopeChangesAreReported()
        {
            // Both objects are created before any definitions or scopes exist.
            var speed = Create<IConfiguredObject>(new SymbolSelectionItem { ItemType = SymbolItemType.SysVar, FullName = "Vehicle::Speed" });
            var ramp = Create<IConfiguredObject>(new SymbolSelectionItem { ItemType = SymbolItemType.Waveform, FullName = "Wf::Ramp" });
            var rampChanges = Record(ramp);
            // Passes false because the settings notification from the first Record call already
            // reaches both objects, so it is not raised a second time.
            var speedChanges = Record(speed, false);
            var scope = new ParameterScope();
            scope.Waveforms.Add(new Waveform("Wf::Ramp", WaveformCurveType.Linear));

            // Adding a definition that contains Speed gives NoChange for speed; removing all files
            // afterwards gives NotFound.
            Context.SVManager.AddSVDefinitionFile(WriteFile("<systemvariables><namespace name='Vehicle'><variable name='Speed' type='double'/></namespace></systemvariables>"));
            Context.SVManager.FireSVDefinitionsChanged();
            Context.SVManager.RemoveAllSVDefinitionFiles();
            Context.SVManager.FireSVDefinitionsChanged();
            // The first scope containing Ramp gives Changed, the same scope again gives NoChange,
            // and an empty scope gives NotFound. Speed records two results and ramp three,
            // matching the two definition notifications and the three scope notifications.
            Context.ParameterManager.FireParameterScopeChanged(scope);
            Context.ParameterManager.FireParameterScopeChanged(scope);
            Context.ParameterManager.FireParameterScopeChanged(new ParameterScope());

            Assert.Equal("NoChange,NotFound", string.Join(",", speedChanges));
            Assert.Equal("Changed,NoChange,NotFound", string.Join(",", rampChanges));
        }

        [Fact]
        public void SettingsChangesReportOnlyChangedDefaultNames()
        {
            AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);
            var changes = Record(signal);

            // No setting has changed since Record fired, so the default name is the same and the
            // result is NoChange.
            NameDisplaySettings.Instance.FireSettingsChanged();
            // MoreObjectInfo changes the default signal name, so the next notification reports
            // DefaultDisplayNameChanged.
            NameDisplaySettings.Instance.DisplayType[ObjectTypeForNameDisplay.Signal] = NameDisplayType.MoreObjectInfo;
            NameDisplaySettings.Instance.FireSettingsChanged();

            Assert.Equal("NoChange,DefaultDisplayNameChanged", string.Join(",", changes));
        }

        [Fact]
        public void DisposedObjectsReportNothing()
        {
            var bus = AddPowertrain();
            var signal = Create<IConfiguredObject>(EngineSpeed);
            var changes = Record(signal);

            // After Dispose, neither the database notification nor the settings notification may
            // reach the handler, so the list stays empty.
            signal.Dispose();
            Manager.RemoveNetwork("Powertrain");
            Context.DBLibAccess.FireDatabaseChangedPrior();
            NameDisplaySettings.Instance.FireSettingsChanged();

            Assert.Empty(changes);
        }
    }
}
