/*
 * Tests how configured objects for system variables, parameters, variant properties, waveforms,
 * diagnostics and trace items resolve against the default context. Each test first fills the
 * context the way a host would: AddDefinitions registers the SVDefinitions XML, FillScope
 * publishes a ParameterScope, the diagnostics tests open the Description XML, and TraceItemJob
 * installs a small trace item manager. It then builds objects through the factory and checks
 * CheckDBConnection, display names, item type names, the value object and the persistent-string
 * round trip. Several tests then change the context, fire the matching changed event and check
 * that the existing objects follow. The Host constructor clears this state before each test, and
 * test parallelization is turned off because all tests share Databases.DefaultContext.
 */
using System;
using System.Linq;
using Vector.CANalyzer.ConfiguredObjects;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.ParameterServer;
using Xunit;

namespace ConfiguredObjects.Tests
{
    /// <summary>System variables, parameters, variant properties, waveforms, diagnostics and trace items.</summary>
    public class ScopeJobTests : Host
    {
        /// <summary>
        /// Each entry serves a test: Speed has a unit and a range, Gear is read-only with a value
        /// table, Pos uses the Point struct, Samples is a four-element array, History is a value
        /// sequence, and Sub::Speed repeats a name so the Auto display must keep a qualifier.
        /// </summary>
        private const string SVDefinitions = @"<systemvariables>
  <namespace name='Vehicle'>
    <struct name='Point'>
      <member name='x' type='double' unit='m' min='-5' max='5'/>
      <member name='y' type='int'/>
    </struct>
    <variable name='Speed' type='double' unit='km/h' min='0' max='250'/>
    <variable name='Gear' type='int' readonly='true'><entry value='0' text='Neutral'/><entry value='1' text='First'/></variable>
    <variable name='Pos' type='struct' struct='Vehicle::Point'/>
    <variable name='Samples' type='intarray' length='4'/>
    <variable name='History' type='doublearray' length='8' valuesequence='true'/>
    <namespace name='Sub'><variable name='Speed' type='double'/></namespace>
  </namespace>
  <namespace name='Test'><variable name='Mode' type='int'/></namespace>
</systemvariables>";

        /// <summary>
        /// Returns the temp file path so a test can remove the definitions again. The file itself
        /// is deleted in Dispose.
        /// </summary>
        private string AddDefinitions()
        {
            string file = WriteFile(SVDefinitions);
            Context.SVManager.AddSVDefinitionFile(file);
            return file;
        }

        /// <summary>
        /// The array index is put into the item's BusType field by casting the int. With the
        /// default of 0, only the full name and the handling shape the item.
        /// </summary>
        private IConfiguredValueObject SysVar(string fullName, SysVarHandling handling = SysVarHandling.Default, int arrayIndex = 0)
        {
            var item = new SymbolSelectionItem { ItemType = SymbolItemType.SysVar, FullName = fullName, BusType = (BusType)arrayIndex };
            // This factory overload also takes the SysVarHandling, which the array and sequence
            // tests use to make an otherwise valid variable not found.
            return (IConfiguredValueObject)Factory.CreateConfiguredObject(item, handling);
        }

        /// <summary>
        /// Checks the whole job for one variable: resolving, naming, a value object from the
        /// definition, and equality after a persistent-string round trip and after rebuilding from
        /// its symbolic data.
        /// </summary>
        [Fact]
        public void SystemVariableJob()
        {
            AddDefinitions();

            var gear = SysVar("Vehicle::Gear");

            Assert.Equal(DBChangeResult.NoChange, gear.CheckDBConnection());
            Assert.Equal("Gear", gear.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("Sysvar::Vehicle::Gear", gear.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            Assert.Equal("System Variable", gear.GetItemTypeName());
            IValueObject value = gear.CreateValueObject();
            Assert.Equal(typeof(int), value.ValueType);
            Assert.True(value.ReadOnly);
            Assert.Equal("First", value.ValueTable.GetDescription(1));
            Assert.True(gear.Equals(Restore(gear)));
            Assert.True(gear.Equals(Create<IConfiguredObject>(gear.GetSymbolicData())));
        }

        [Fact]
        public void StructMemberJob()
        {
            AddDefinitions();

            var member = (IConfiguredSysVarMember)SysVar("Vehicle::Pos.x");

            Assert.Equal(DBChangeResult.NoChange, member.CheckDBConnection());
            Assert.Equal("Pos.x", member.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("System Variable Member", member.GetItemTypeName());
            IValueObject value = member.CreateValueObject();
            Assert.Equal(typeof(double), value.ValueType);
            Assert.Equal("m", value.Unit);
            // The -5 and 5 come from the min and max of member x in the Point struct, not from the
            // variable Pos.
            Assert.Equal(new[] { -5.0, 5.0 }, new[] { value.RangeMin, value.RangeMax });
            Assert.Equal(MinMaxType.Defined, value.RangeMinType);
            Assert.True(member.Equals(Restore(member)));
        }

        [Fact]
        public void ArrayElementsResolveInsideTheirBounds()
        {
            AddDefinitions();

            var element = SysVar("Vehicle::Samples[2]");
            // Samples has length 4, so valid indices run from 0 to 3, and [4] is one past the end.
            var pastTheEnd = SysVar("Vehicle::Samples[4]");
            // Index 7 passed through the item field rather than in brackets is also expected to be
            // out of range.
            var indexedVariable = SysVar("Vehicle::Samples", arrayIndex: 7);

            Assert.Equal(DBChangeResult.NoChange, element.CheckDBConnection());
            Assert.Equal(typeof(int), element.CreateValueObject().ValueType);
            Assert.Equal(DBChangeResult.NotFound, pastTheEnd.CheckDBConnection());
            Assert.Equal(DBChangeResult.NotFound, indexedVariable.CheckDBConnection());
        }

        [Fact]
        public void HandlingThatForbidsArraysOrSequencesRejectsThem()
        {
            AddDefinitions();

            Assert.Equal(DBChangeResult.NotFound, SysVar("Vehicle::Samples[2]", SysVarHandling.DontAllowArrays).CheckDBConnection());
            Assert.Equal(DBChangeResult.NotFound, SysVar("Vehicle::History", SysVarHandling.DontAllowValueSequences).CheckDBConnection());
            // LastSequenceElement is accepted on History because it has valuesequence='true'.
            // Samples has no such flag, so the same index is rejected on the next line.
            Assert.Equal(DBChangeResult.NoChange, SysVar("Vehicle::History", arrayIndex: (int)SysVarIndex.LastSequenceElement).CheckDBConnection());
            Assert.Equal(DBChangeResult.NotFound, SysVar("Vehicle::Samples", arrayIndex: (int)SysVarIndex.LastSequenceElement).CheckDBConnection());
        }

        [Fact]
        public void ACombinedArrayHandlingComesBackFromThePersistentString()
        {
            AddDefinitions();

            // Either flag alone can reject History. Restoring must keep the combined handling so
            // that the restored object still reports NotFound.
            var history = SysVar("Vehicle::History", SysVarHandling.DontAllowArrays | SysVarHandling.DontAllowValueSequences);

            Assert.Equal(DBChangeResult.NotFound, Restore(history).CheckDBConnection());
        }

        [Fact]
        public void AMemberShowsVariableAndMemberBeforeTheQualifiersAfterIt()
        {
            AddDefinitions();
            // Moves the qualifiers after the name. The Host constructor resets this setting for
            // the next test.
            NameDisplaySettings.Instance.QualificationPosition[ObjectTypeForNameDisplay.SysVar] = NameQualificationPosition.After;

            Assert.Equal("Pos.x //Sysvar::Vehicle", SysVar("Vehicle::Pos.x").GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            Assert.Equal("Speed //Sysvar::Vehicle", SysVar("Vehicle::Speed").GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            // The Custom display of the last sequence element appends ".Latest" and shows the
            // namespace without the Sysvar prefix.
            Assert.Equal("History.Latest //Vehicle", SysVar("Vehicle::History", arrayIndex: (int)SysVarIndex.LastSequenceElement).GetNameForDisplay(NameDisplayType.Custom));
        }

        [Fact]
        public void AMemberValueObjectFollowsItsElementAfterADefinitionsChange()
        {
            AddDefinitions();
            // The value object is created before the definitions change so the test can check that
            // it keeps describing Pos.x afterwards.
            IValueObject value = SysVar("Vehicle::Pos.x").CreateValueObject();

            // Adds a second file that leaves Vehicle in place. The event fired next makes existing
            // objects re-resolve.
            Context.SVManager.AddSVDefinitionFile(WriteFile("<systemvariables><namespace name='Other'/></systemvariables>"));
            Context.SVManager.FireSVDefinitionsChanged();

            Assert.Equal(typeof(double), value.ValueType);
            Assert.Equal("m", value.Unit);
            Assert.Equal(5.0, value.RangeMax);
        }

        [Fact]
        public void UniqueNamesAreShortenedOnlyWhileTheyStayUnique()
        {
            AddDefinitions();

            // Speed exists both in Vehicle and in Vehicle::Sub, so Auto keeps one namespace level
            // for each to tell them apart. Gear is unique, so GetUniqueName shortens it to the
            // bare name.
            Assert.Equal("Vehicle::Speed", SysVar("Vehicle::Speed").GetNameForDisplay(NameDisplayType.Auto));
            Assert.Equal("Sub::Speed", SysVar("Vehicle::Sub::Speed").GetNameForDisplay(NameDisplayType.Auto));
            Assert.Equal("Gear", Context.SVManager.GetUniqueName("Vehicle", "Gear"));
        }

        [Fact]
        public void TheTestNamespaceFindsVariablesByTheirShortPath()
        {
            AddDefinitions();
            // With the test namespace set, a bare name such as "Mode" resolves to Test::Mode. The
            // Host constructor sets it back to null.
            Context.SVManager.TestSystemVariableNamespace = "Test";

            var mode = (IConfiguredSysVarElement)SysVar("Mode");

            Assert.Equal(DBChangeResult.NoChange, ((IConfiguredObject)mode).CheckDBConnection());
            Assert.True(mode.TestsystemVariable);
        }

        [Fact]
        public void RemovedDefinitionsAreNotFound()
        {
            string file = AddDefinitions();
            var speed = SysVar("Vehicle::Speed");

            // Removing the file alone is not what the test relies on: the change event fired next
            // is what makes the existing object check again and report NotFound.
            Context.SVManager.RemoveSVDefinitionFile(file);
            Context.SVManager.FireSVDefinitionsChanged();

            Assert.Equal(DBChangeResult.NotFound, speed.CheckDBConnection());
            Assert.Null(Context.SVManager.GetNamespace("Vehicle"));
        }

        [Fact]
        public void NamespacesResolveAndHideBySettings()
        {
            AddDefinitions();
            // The same item is reused with a changed FullName after the first object has been
            // created from it.
            var item = new SymbolSelectionItem { ItemType = SymbolItemType.SysVarNamespace, FullName = "Vehicle::Sub" };

            var ns = Create<IConfiguredSysVarNamespace>(item);
            item.FullName = "Vehicle::None";
            var missing = Create<IConfiguredSysVarNamespace>(item);

            Assert.Equal(DBChangeResult.NoChange, ns.CheckDBConnection());
            Assert.Equal("System Variable Namespace", ns.GetItemTypeName());
            Assert.Equal(DBChangeResult.NotFound, missing.CheckDBConnection());
            Assert.True(ns.Equals(Restore(ns)));
            Assert.Equal("Vehicle::Sub", ns.GetNameForDisplay(NameDisplayType.Custom));
            // The hidden namespace is given with a leading "::". Once it is hidden, the Custom
            // display of Vehicle::Sub drops to "Sub".
            NameDisplaySettings.Instance.SetSVNamespacesNotShownInCustomSetting(new[] { "::Vehicle" });
            Assert.Equal("Sub", ns.GetNameForDisplay(NameDisplayType.Custom));
        }

        /// <summary>
        /// Restoring must check the namespace again rather than assume it exists: the missing one
        /// stays NotFound after the round trip.
        /// </summary>
        [Fact]
        public void ANamespaceFromAPersistentStringIsChecked()
        {
            AddDefinitions();
            var item = new SymbolSelectionItem { ItemType = SymbolItemType.SysVarNamespace, FullName = "Vehicle::None" };
            var missing = Create<IConfiguredObject>(item);
            item.FullName = "Vehicle::Sub";
            var ns = Create<IConfiguredObject>(item);

            Assert.Equal(DBChangeResult.NotFound, Restore(missing).CheckDBConnection());
            Assert.Equal(DBChangeResult.NoChange, Restore(ns).CheckDBConnection());
        }

        /// <summary>
        /// Builds one scope holding every kind of entry the parameter tests look up, then publishes
        /// it through FireParameterScopeChanged. The Host constructor publishes null to clear it.
        /// </summary>
        private ParameterScope FillScope()
        {
            var scope = new ParameterScope();
            // The InfoString turns up as the value object's Unit. A second MaxRpm under Gearbox
            // makes the Default display keep "Engine::".
            var maxRpm = new Parameter("Cal::Engine::MaxRpm", ParameterValueType.pvtFloat) { InfoString = "rpm" };
            maxRpm.AddValueTableEntry(9000, "Redline");
            scope.Parameters.Add(maxRpm);
            scope.Parameters.Add(new Parameter("Cal::Gearbox::MaxRpm", ParameterValueType.pvtInteger));
            scope.ParameterLists.Add(new Parameter("Cal::Curve", ParameterValueType.pvtIntegerList));
            // The member is added to ParametersInStructs and also handed to its ParameterStruct,
            // so both the struct and "Cal::Limits.Max" can be resolved.
            var limit = new Parameter("Cal::Limits.Max", ParameterValueType.pvtDouble);
            scope.ParametersInStructs.Add(limit);
            scope.ParameterStructs.Add(new ParameterStruct("Cal::Limits", limit));
            scope.ParameterStructLists.Add(new ParameterStructList("Cal::Points"));
            // This InfoString is expected back as the value object's Comment, not as its unit.
            scope.Waveforms.Add(new Waveform("Wf::Ramp", WaveformCurveType.Linear) { InfoString = "ramp up" });
            scope.ControlVariables.Add(new ControlVariable("Var::Market", CtrlVarValueType.String));
            // The last two arguments are expected as RangeMin 0 and RangeMax 10 of the value
            // object.
            scope.ControlVariables.Add(new ControlVariable("Var::Level", CtrlVarValueType.DecimalFloatingPoint, 0, 10));
            Context.ParameterManager.FireParameterScopeChanged(scope);
            return scope;
        }

        /// <summary>
        /// The ParamType in the item has to fit the kind of entry in the scope, for example
        /// StatusScalarList for the integer list Curve.
        /// </summary>
        private static SymbolSelectionItem ParameterItem(string fullName, ParamType type)
        {
            return new SymbolSelectionItem { ItemType = SymbolItemType.Parameter, ParamType = type, FullName = fullName };
        }

        [Fact]
        public void ParameterJob()
        {
            FillScope();

            // The item's ParamType is Application, while the parameter itself is pvtFloat. The
            // test expects a double value type and SymDWord as the symbolic variable type.
            var maxRpm = Create<IConfiguredParameter>(ParameterItem("Cal::Engine::MaxRpm", ParamType.Application));

            Assert.Equal(DBChangeResult.NoChange, maxRpm.CheckDBConnection());
            Assert.Equal("Engine::MaxRpm", maxRpm.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("Parameter", maxRpm.GetItemTypeName());
            IValueObject value = ((IConfiguredValueObject)maxRpm).CreateValueObject();
            Assert.Equal(typeof(double), value.ValueType);
            Assert.Equal("rpm", value.Unit);
            Assert.Equal("Redline", value.ValueTable.GetDescription(9000));
            Assert.True(maxRpm.Equals(Restore(maxRpm)));
            Assert.True(maxRpm.Equals(Create<IConfiguredObject>(maxRpm.GetSymbolicData())));
            Assert.Equal(SymbolVariableType.SymDWord, maxRpm.GetSymbolicData().VariableType);
        }

        [Fact]
        public void ParameterListJob()
        {
            FillScope();

            var curve = Create<IConfiguredParameterList>(ParameterItem("Cal::Curve", ParamType.StatusScalarList));

            Assert.Equal(DBChangeResult.NoChange, curve.CheckDBConnection());
            Assert.Equal("Curve", curve.GetNameForDisplay(NameDisplayType.Default));
            // The pvtIntegerList entry is expected to give an int[] value type.
            Assert.Equal(typeof(int[]), ((IConfiguredValueObject)curve).CreateValueObject().ValueType);
            Assert.True(curve.Equals(Restore(curve)));
        }

        [Fact]
        public void ParameterStructJob()
        {
            FillScope();

            var limits = Create<IConfiguredParameterStruct>(ParameterItem("Cal::Limits", ParamType.StatusStruct));
            var member = Create<IConfiguredParameter>(ParameterItem("Cal::Limits.Max", ParamType.Application));

            Assert.Equal(DBChangeResult.NoChange, limits.CheckDBConnection());
            Assert.Equal("Limits", limits.GetNameForDisplay(NameDisplayType.Default));
            Assert.Equal("Limits.Max", member.GetObjectName());
            Assert.True(limits.Equals(Restore(limits)));
        }

        [Fact]
        public void ParameterStructListJob()
        {
            FillScope();

            var points = Create<IConfiguredParameterStructList>(ParameterItem("Cal::Points", ParamType.ControlStructList));

            Assert.Equal(DBChangeResult.NoChange, points.CheckDBConnection());
            Assert.Equal("Points", points.GetNameForDisplay(NameDisplayType.Default));
            // The MoreObjectInfo display of parameters uses a lowercase "syspar::" prefix, unlike
            // "Sysvar::" for system variables.
            Assert.Equal("syspar::Cal::Points", points.GetNameForDisplay(NameDisplayType.MoreObjectInfo));
            Assert.True(points.Equals(Restore(points)));
            Assert.True(points.Equals(Create<IConfiguredObject>(points.GetSymbolicData())));
        }

        [Fact]
        public void ParametersTheScopeLacksAreNotFound()
        {
            FillScope();

            // MinRpm and Lines are absent from the scope, so both are expected as NotFound
            // whatever their ParamType.
            Assert.Equal(DBChangeResult.NotFound, Create<IConfiguredObject>(ParameterItem("Cal::Engine::MinRpm", ParamType.Application)).CheckDBConnection());
            Assert.Equal(DBChangeResult.NotFound, Create<IConfiguredObject>(ParameterItem("Cal::Lines", ParamType.StatusStructList)).CheckDBConnection());
        }

        [Fact]
        public void VariantPropertyJob()
        {
            FillScope();
            // One item is reused for both properties, and only FullName is changed between the two
            // Create calls.
            var item = new SymbolSelectionItem { ItemType = SymbolItemType.VariantProperty };

            item.FullName = "Var::Market";
            var market = Create<IConfiguredVariantProperty>(item);
            item.FullName = "Var::Level";
            IValueObject level = Create<IConfiguredValueObject>(item).CreateValueObject();

            Assert.Equal(DBChangeResult.NoChange, market.CheckDBConnection());
            Assert.Equal("Variant Property", market.GetItemTypeName());
            Assert.Equal(typeof(string), ((IConfiguredValueObject)market).CreateValueObject().ValueType);
            Assert.Equal(new[] { 0.0, 10.0 }, new[] { level.RangeMin, level.RangeMax });
            Assert.True(market.Equals(Restore(market)));
        }

        [Fact]
        public void WaveformJob()
        {
            FillScope();
            var item = new SymbolSelectionItem { ItemType = SymbolItemType.Waveform, FullName = "Wf::Ramp" };

            var ramp = Create<IConfiguredWaveform>(item);

            Assert.Equal(DBChangeResult.NoChange, ramp.CheckDBConnection());
            IValueObject value = ((IConfiguredValueObject)ramp).CreateValueObject();
            Assert.Equal(typeof(int), value.ValueType);
            Assert.Equal("ramp up", value.Comment);
            Assert.True(ramp.Equals(Restore(ramp)));
        }

        /// <summary>
        /// Service Session_Start has a request, a positive response Resp with selector Ok, and a
        /// second positive response Resp2 that alone holds Extra. It also has a DTC P0100 with one
        /// data parameter.
        /// </summary>
        internal const string Description = @"<diagnostics>
  <ecu name='Engine'>
    <variant name='Common'/>
    <class name='Session'>
      <service name='Session_Start'>
        <primitive name='Req' type='request'><parameter name='Mode' type='STRING'/></primitive>
        <primitive name='Resp' selector='Ok' type='positive'>
          <parameter name='Level' type='REAL' unit='V' value='12'><enum value='1' text='Low'/></parameter>
        </primitive>
        <primitive name='Resp2' type='positive'><parameter name='Extra' type='REAL'/></primitive>
      </service>
    </class>
    <dtc code='P0100' text='Mass air flow'><parameter name='Temperature' type='INTEGER' unit='degC'/></dtc>
  </ecu>
</diagnostics>";

        /// <summary>
        /// The database qualifier goes in DatabaseName, the service in SignalName and the class in
        /// NodeName. Tests overwrite NodeName or MessageName where the DTC code has to go.
        /// </summary>
        private static SymbolSelectionItem DiagItem(SymbolItemType type)
        {
            return new SymbolSelectionItem { ItemType = type, DatabaseName = "ECU1", SignalName = "Session_Start", NodeName = "Session" };
        }

        [Fact]
        public void DiagnosticsJob()
        {
            // OpenDatabase is expected to return 1 here, and 0 for the missing file at the end of
            // DiagnosticObjectsFollowTheirDescription.
            Assert.Equal(1, Context.DiagnosticManager.OpenDatabase("ECU1", WriteFile(Description), "Engine", "", "en"));
            var parameterItem = DiagItem(SymbolItemType.DiagnosticParameter);
            // The primitive is named together with its selector, in the form "Resp=Ok".
            parameterItem.MessageName = "Resp=Ok";
            parameterItem.Name = "Level";
            // The primitive kind travels in the ID field as a cast SymbolItemPrimitiveType.
            parameterItem.ID = (int)SymbolItemPrimitiveType.PositiveResponse;
            var dtcItem = DiagItem(SymbolItemType.DiagnosticTroubleCode);
            // For a DTC the code goes in NodeName, while for a DTC parameter it goes in
            // MessageName.
            dtcItem.NodeName = "P0100";
            var dtcDataItem = DiagItem(SymbolItemType.DiagnosticTroubleCodeParameter);
            dtcDataItem.MessageName = "P0100";
            dtcDataItem.Name = "Temperature";

            var ecu = Create<IConfiguredObject>(DiagItem(SymbolItemType.DiagnosticEcu));
            var service = Create<IConfiguredObject>(DiagItem(SymbolItemType.DiagnosticService));
            var parameter = Create<IConfiguredValueObject>(parameterItem);
            var dtc = Create<IConfiguredObject>(dtcItem);

            Assert.All(new[] { ecu, service, parameter, dtc }, o => Assert.Equal(DBChangeResult.NoChange, o.CheckDBConnection()));
            Assert.Equal("Diagnostics Parameter", parameter.GetItemTypeName());
            IValueObject value = parameter.CreateValueObject();
            // Level is declared as REAL, yet the test expects a long value type along with the
            // unit and the enum text.
            Assert.Equal(typeof(long), value.ValueType);
            Assert.Equal("V", value.Unit);
            Assert.Equal("Low", value.ValueTable.GetDescription(1));
            Assert.True(parameter.Equals(Restore(parameter)));
            Assert.True(dtc.Equals(Restore(dtc)));
            var dtcData = Create<IConfiguredValueObject>(dtcDataItem);
            Assert.True(dtcData.Equals((IConfiguredValueObject)Restore(dtcData)));
        }

        /// <summary>
        /// Extra exists only in Resp2, but the item names Resp=Ok. The type must still be found
        /// through the other positive response.
        /// </summary>
        [Fact]
        public void APositiveResponseParameterMissingInItsPrimitiveTakesTheTypeFromAnotherPositiveResponse()
        {
            Context.DiagnosticManager.OpenDatabase("ECU1", WriteFile(Description), "Engine", "", "en");
            var item = DiagItem(SymbolItemType.DiagnosticParameter);
            item.MessageName = "Resp=Ok";
            item.Name = "Extra";
            item.ID = (int)SymbolItemPrimitiveType.PositiveResponse;

            Assert.Equal(typeof(long), Create<IConfiguredValueObject>(item).CreateValueObject().ValueType);
        }

        [Fact]
        public void DiagnosticObjectsFollowTheirDescription()
        {
            Context.DiagnosticManager.OpenDatabase("ECU1", WriteFile(Description), "Engine", "", "en");
            var primitiveItem = DiagItem(SymbolItemType.DiagnosticPrimitive);
            primitiveItem.MessageName = "Req";
            var primitive = (IConfiguredDiagnosticObject)Create<IConfiguredObject>(primitiveItem);
            // The same item now names the request primitive Req with a positive-response kind, and
            // that combination must not resolve.
            primitiveItem.ID = (int)SymbolItemPrimitiveType.PositiveResponse;
            var wrongType = Create<IConfiguredObject>(primitiveItem);
            Assert.Equal(DBChangeResult.NotFound, wrongType.CheckDBConnection());

            // After renaming the qualifier, the earlier primitive reports the new ECU name and
            // still resolves, without being recreated.
            Context.DiagnosticManager.ChangeQualifier("ECU1", "ECU2");

            Assert.Equal("ECU2", primitive.Ecu);
            Assert.Equal(DBChangeResult.NoChange, primitive.CheckDBConnection());
            // Closing is followed by the change event, and only then does the primitive report
            // NotFound.
            Context.DiagnosticManager.CloseDatabase("ECU2");
            Context.DiagnosticManager.FireDiagnosticDescriptionsChanged();
            Assert.Equal(DBChangeResult.NotFound, primitive.CheckDBConnection());
            Assert.Equal(0, Context.DiagnosticManager.OpenDatabase("ECU3", "/no/such/description.xml", "Engine", "", "en"));
        }

        /// <summary>
        /// Equality looks only at UniqueID and DisplayName, so ReadableID and FullQualifiedName
        /// play no part in it.
        /// </summary>
        private class TraceItem : ITraceItem
        {
            public string UniqueID { get; set; }
            public string DisplayName { get; set; }
            public string ReadableID { get; set; }
            public string FullQualifiedName { get; set; }
            public bool Equals(ITraceItem traceItem) => traceItem != null && traceItem.UniqueID == UniqueID && traceItem.DisplayName == DisplayName;
        }

        /// <summary>
        /// Minimal manager for the test: lookup is a linear search by UniqueID, and
        /// FireTraceItemsChanged raises the event that makes configured trace items check again.
        /// </summary>
        private class TraceItems : IStandaloneTraceItemsManager
        {
            public readonly System.Collections.Generic.List<ITraceItem> Items = new System.Collections.Generic.List<ITraceItem>();
            public ITraceItem FindTraceItemByUniqueID(string uniqueID) => Items.FirstOrDefault(i => i.UniqueID == uniqueID);
            public event EventHandler TraceItemsChanged;
            public void FireTraceItemsChanged() => TraceItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        [Fact]
        public void TraceItemJob()
        {
            var items = new TraceItems();
            items.Items.Add(new TraceItem { UniqueID = "T-17", DisplayName = "Brake pressure", ReadableID = "17", FullQualifiedName = "Chassis.BrakePressure" });
            Context.TraceItemsManager = items;

            // A trace item is addressed by its UniqueID, which travels in the item's DatabaseName
            // field.
            var traceItem = Create<IConfiguredTraceItemObject>(new SymbolSelectionItem { ItemType = SymbolItemType.TraceItem, DatabaseName = "T-17" });
            var missing = Create<IConfiguredObject>(new SymbolSelectionItem { ItemType = SymbolItemType.TraceItem, DatabaseName = "T-18" });

            Assert.Equal(DBChangeResult.NoChange, traceItem.CheckDBConnection());
            Assert.Equal("Brake pressure", traceItem.GetNameForDisplay(NameDisplayType.OnlyObjectName));
            // The first tooltip line is expected as the FullQualifiedName followed by the
            // ReadableID in parentheses.
            Assert.Equal("Chassis.BrakePressure (17)", traceItem.GetFirstTooltipLine());
            Assert.Equal("Trace Item", traceItem.GetItemTypeName());
            Assert.True(traceItem.Equals(Restore(traceItem)));
            Assert.Equal(DBChangeResult.NotFound, missing.CheckDBConnection());
            // Clearing the list alone is not enough for the assertion; firing the event afterwards
            // is what makes the existing object report NotFound.
            items.Items.Clear();
            items.FireTraceItemsChanged();
            Assert.Equal(DBChangeResult.NotFound, traceItem.CheckDBConnection());
        }
    }
}
