/*
 * Represents one configured diagnostics item (ECU, class, service, primitive, parameter, DTC or
 * DTC data) chosen from a diagnostic description and keeps it linked to that description. An item
 * is built from a symbol selection, from explicit primitive arguments, from a persistent string or
 * from serialization data, and each of these constructors ends by checking the item against the
 * description and storing the result in CurrentState. GetSymbolicData maps the fields back onto a
 * selection item, and equality, hashing and display names all go through DoGetNameForDisplay. The
 * object registers for description-change notifications whenever its context changes and rechecks
 * its state on each notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Vector.CANalyzer.BasicTypes;
using Vector.CANalyzer.Serialization;
using Vector.Diagnostics;

namespace Vector.CANalyzer.ConfiguredObjects
{
	[Serializable]
	[Versionable(1U, 0U, 0U)]
	internal class ConfiguredDiagObject : ConfiguredObjectBase, IConfiguredDiagnosticObject, IDiagDescriptionsChangeClient, IDeserializationCallback
	{
		/// <summary>
		/// Tag written at the head of every persistent string of this class; the derived value
		/// class writes the same field layout under its own tag.
		/// </summary>
		public static readonly string PERSISTENCY_TAG = "DiaObj";

		/// <summary>
		/// Prefix placed in display names only when the caller's qualifiers include DiagPrefix.
		/// </summary>
		protected static readonly string DiagPrefix = "Diag";

		/// <summary>
		/// Written into each persistent string. The reader takes the primitive selector only from
		/// version 2 and the variant only from version 3, so raising this needs a matching read
		/// branch.
		/// </summary>
		private const int PERSISTENCY_VERSION = 3;

		/// <summary>
		/// Joins primitive and selector in the stored form "primitive=selector";
		/// ExtractPrimitiveInfo splits at the first occurrence.
		/// </summary>
		private const char csPrimitiveInfoSeparator = '=';

		/// <summary>
		/// The reverse table below is built from this one with ToDictionary, so every value here
		/// must be unique or type initialization throws.
		/// </summary>
		private static readonly Dictionary<SymbolItemType, DiagnosticObjectType> sSymbolToDiagType = new Dictionary<SymbolItemType, DiagnosticObjectType>
		{
			{
				SymbolItemType.DiagnosticEcu,
				DiagnosticObjectType.Ecu
			},
			{
				SymbolItemType.DiagnosticClass,
				DiagnosticObjectType.Class
			},
			{
				SymbolItemType.DiagnosticService,
				DiagnosticObjectType.Service
			},
			{
				SymbolItemType.DiagnosticPrimitive,
				DiagnosticObjectType.Primitive
			},
			{
				SymbolItemType.DiagnosticParameter,
				DiagnosticObjectType.Parameter
			},
			{
				SymbolItemType.DiagnosticTroubleCode,
				DiagnosticObjectType.DTC
			},
			{
				SymbolItemType.DiagnosticTroubleCodeParameter,
				DiagnosticObjectType.DTCData
			}
		};

		private static readonly Dictionary<DiagnosticObjectType, SymbolItemType> sDiagToSymbolType = sSymbolToDiagType.ToDictionary(x => x.Value, x => x.Key);

		private DiagnosticObjectType mType;

		private string mEcu;

		private string mVariant;

		private string mClass;

		private string mService;

		private string mPrimitive;

		private string mPrimitiveSelector;

		private int mPrimitiveType;

		private string mParameter;

		private string mDtcCode;

		private int mDtc;

		private string mDtcText;

		private string mExtDataRecordNumber;

		/// <summary>
		/// Compares a field with the new name and assigns it if it differs; returns true when
		/// nothing changed so SetObjectName can return without raising an event.
		/// </summary>
		private delegate bool TCheckAndSet(ref string member);

		/// <summary>
		/// DTC and DTC data items use the DTC fields and persist the numeric DTC where other kinds
		/// persist the primitive type.
		/// </summary>
		internal bool IsDtcOrData
		{
			get
			{
				return this.mType == DiagnosticObjectType.DTC || this.mType == DiagnosticObjectType.DTCData;
			}
		}

		/// <summary>
		/// Kinds missing from the table fall back to DiagnosticEcu instead of throwing.
		/// </summary>
		private static SymbolItemType Convert(DiagnosticObjectType ot)
		{
			if (sDiagToSymbolType.ContainsKey(ot))
			{
				return sDiagToSymbolType[ot];
			}
			return SymbolItemType.DiagnosticEcu;
		}

		/// <summary>
		/// Selection kinds missing from the table fall back to Ecu instead of throwing.
		/// </summary>
		private static DiagnosticObjectType Convert(SymbolItemType st)
		{
			if (sSymbolToDiagType.ContainsKey(st))
			{
				return sSymbolToDiagType[st];
			}
			return DiagnosticObjectType.Ecu;
		}

		public DiagnosticObjectType Type
		{
			get
			{
				return this.mType;
			}
		}

		public string Ecu
		{
			get
			{
				return this.mEcu;
			}
		}

		public string Variant
		{
			get
			{
				return this.mVariant;
			}
		}

		public string Class
		{
			get
			{
				return this.mClass;
			}
		}

		public string Service
		{
			get
			{
				return this.mService;
			}
		}

		public string Primitive
		{
			get
			{
				return this.mPrimitive;
			}
		}

		public string PrimitiveSelector
		{
			get
			{
				return this.mPrimitiveSelector;
			}
		}

		/// <summary>
		/// Held as an int so it can be copied straight into SymbolSelectionItem.ID and the
		/// persistent string; cast back to the enum here.
		/// </summary>
		public SymbolItemPrimitiveType PrimitiveType
		{
			get
			{
				return (SymbolItemPrimitiveType)this.mPrimitiveType;
			}
		}

		public string Parameter
		{
			get
			{
				return this.mParameter;
			}
		}

		public int Dtc
		{
			get
			{
				return this.mDtc;
			}
		}

		public string DtcCode
		{
			get
			{
				return this.mDtcCode;
			}
		}

		public string DtcText
		{
			get
			{
				return this.mDtcText;
			}
		}

		/// <summary>
		/// These checks read only the primitive type; the constructors never set it for DTC items,
		/// where it stays 0.
		/// </summary>
		public virtual bool IsRequest
		{
			get
			{
				return this.PrimitiveType == SymbolItemPrimitiveType.Request;
			}
		}

		public virtual bool IsPositiveResponse
		{
			get
			{
				return this.PrimitiveType == SymbolItemPrimitiveType.PositiveResponse;
			}
		}

		public virtual bool IsNegativeResponse
		{
			get
			{
				return this.PrimitiveType == SymbolItemPrimitiveType.NegativeResponse;
			}
		}

		/// <summary>
		/// Uses the same field mapping as the SymbolSelectionItem constructor, so the selection
		/// fields carry different data depending on the kind.
		/// </summary>
		public override SymbolSelectionItem GetSymbolicData()
		{
			SymbolSelectionItem symbolSelectionItem = new SymbolSelectionItem();
			symbolSelectionItem.ItemType = Convert(this.Type);
			symbolSelectionItem.DatabaseName = this.Ecu;
			symbolSelectionItem.BusType = BusType.BUS_DIAG;
			symbolSelectionItem.NetworkName = this.Variant;
			symbolSelectionItem.EnvVarName = string.Empty;
			// DTC items put the code in NodeName; DTC data puts it in MessageName and the extended
			// data record number in NodeName; other kinds use SignalName for the service, NodeName
			// for the class and ID for the primitive type.
			switch (this.mType)
			{
			case DiagnosticObjectType.DTC:
				symbolSelectionItem.SignalName = this.mDtcText;
				symbolSelectionItem.NodeName = this.mDtcCode;
				symbolSelectionItem.ID = this.mDtc;
				break;
			case DiagnosticObjectType.DTCData:
				symbolSelectionItem.SignalName = this.mDtcText;
				symbolSelectionItem.MessageName = this.mDtcCode;
				symbolSelectionItem.Name = this.mParameter;
				symbolSelectionItem.NodeName = this.mExtDataRecordNumber;
				symbolSelectionItem.ID = this.mDtc;
				break;
			default:
				symbolSelectionItem.SignalName = this.mService;
				symbolSelectionItem.NodeName = this.mClass;
				symbolSelectionItem.Name = this.mParameter;
				symbolSelectionItem.ID = this.mPrimitiveType;
				// Carries the stored "primitive=selector" form, which the constructor splits
				// again.
				symbolSelectionItem.MessageName = this.ComputePrimitiveInfo();
				break;
			}
			// FullName joins the ECU and the item path with DEFAULT_QUAL; for example a parameter
			// gives Ecu, Service, "Read<Sel>" and Parameter joined by the qualifier, using the
			// angle-bracket form, while ECU items keep only the ECU name.
			symbolSelectionItem.FullName = this.Ecu;
			if (this.Type != DiagnosticObjectType.Ecu)
			{
				symbolSelectionItem.FullName += ConfiguredObjectBase.DEFAULT_QUAL;
				switch (this.Type)
				{
				case DiagnosticObjectType.Class:
					symbolSelectionItem.FullName += this.Class;
					break;
				case DiagnosticObjectType.Service:
					symbolSelectionItem.FullName += this.Service;
					break;
				case DiagnosticObjectType.Primitive:
					symbolSelectionItem.FullName = symbolSelectionItem.FullName + this.Service + ConfiguredObjectBase.DEFAULT_QUAL + this.DisplayPrimitive();
					break;
				case DiagnosticObjectType.Parameter:
					symbolSelectionItem.FullName = symbolSelectionItem.FullName + this.Service + ConfiguredObjectBase.DEFAULT_QUAL + this.DisplayPrimitive() + ConfiguredObjectBase.DEFAULT_QUAL + this.Parameter;
					break;
				case DiagnosticObjectType.DTC:
					symbolSelectionItem.FullName += this.DtcCode;
					break;
				case DiagnosticObjectType.DTCData:
					symbolSelectionItem.FullName = symbolSelectionItem.FullName + this.DtcCode + ConfiguredObjectBase.DEFAULT_QUAL + this.Parameter;
					break;
				}
			}
			return symbolSelectionItem;
		}

		/// <summary>
		/// Two items are equal when kind, ECU and the fully qualified display name agree;
		/// MoreObjectInfo falls into the qualifier branch of DoGetNameForDisplay, so variant and
		/// parent names take part in the comparison.
		/// </summary>
		public override bool Equals(IConfiguredObject other)
		{
			ConfiguredDiagObject configuredDiagObject = other as ConfiguredDiagObject;
			if (configuredDiagObject == null)
			{
				return false;
			}
			if (configuredDiagObject.Type != this.Type || configuredDiagObject.mEcu != this.mEcu)
			{
				return false;
			}
			string nameForDisplay = this.DoGetNameForDisplay(NameDisplayType.MoreObjectInfo, NameQualificationPosition.Before, QualifiersForNameDisplay.None);
			return nameForDisplay == configuredDiagObject.DoGetNameForDisplay(NameDisplayType.MoreObjectInfo, NameQualificationPosition.Before, QualifiersForNameDisplay.None);
		}

		/// <summary>
		/// Hashes the same three parts that Equals compares, so equal items hash alike; a null mEcu
		/// makes this throw.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Type.GetHashCode() ^ this.mEcu.GetHashCode() ^ this.DoGetNameForDisplay(NameDisplayType.MoreObjectInfo, NameQualificationPosition.Before, QualifiersForNameDisplay.None).GetHashCode();
		}

		public override string GetItemTypeName()
		{
			switch (this.Type)
			{
			case DiagnosticObjectType.Ecu:
				return "ECU";
			case DiagnosticObjectType.Class:
				return "Diagnostics Class";
			case DiagnosticObjectType.Service:
				return "Diagnostics Service";
			case DiagnosticObjectType.Primitive:
				return "Diagnostics Primitive";
			case DiagnosticObjectType.Parameter:
				return "Diagnostics Parameter";
			case DiagnosticObjectType.DTC:
				return "Diagnostics Trouble Code";
			case DiagnosticObjectType.DTCData:
				return "DTC Data";
			default:
				return "<unknown diagnostic type>";
			}
		}

		protected override string DoGetSecondTooltipLine()
		{
			return this.GetItemTypeName();
		}

		/// <summary>
		/// Services and primitives both display as messages.
		/// </summary>
		public override ObjectTypeForNameDisplay NameDisplayObjectType
		{
			get
			{
				switch (this.Type)
				{
				case DiagnosticObjectType.Ecu:
					return ObjectTypeForNameDisplay.DiagEcu;
				case DiagnosticObjectType.Class:
					return ObjectTypeForNameDisplay.DiagClass;
				case DiagnosticObjectType.Service:
					return ObjectTypeForNameDisplay.DiagMessage;
				case DiagnosticObjectType.Primitive:
					return ObjectTypeForNameDisplay.DiagMessage;
				case DiagnosticObjectType.Parameter:
					return ObjectTypeForNameDisplay.DiagMessageParameter;
				case DiagnosticObjectType.DTC:
					return ObjectTypeForNameDisplay.DiagDtc;
				case DiagnosticObjectType.DTCData:
					return ObjectTypeForNameDisplay.DiagDtcParameter;
				default:
					return ObjectTypeForNameDisplay.DiagEcu;
				}
			}
		}

		/// <summary>
		/// Appends qualifiers in a fixed order (prefix, ECU, variant, class, service, primitive,
		/// DTC code, parameter) and then the object name. Custom uses the caller's qualifiers and
		/// omits the object name; OnlyObjectName and Auto use no qualifiers; any other display type
		/// derives the qualifiers from the kind.
		/// </summary>
		protected override string DoGetNameForDisplay(NameDisplayType displayType, NameQualificationPosition qualificationPos, QualifiersForNameDisplay qualifiers)
		{
			string displayName = "";
			QualifiersForNameDisplay qualifiersForNameDisplay = QualifiersForNameDisplay.None;
			switch (displayType)
			{
			case NameDisplayType.Custom:
				qualifiersForNameDisplay = qualifiers;
				break;
			case NameDisplayType.OnlyObjectName:
				break;
			case NameDisplayType.Auto:
				break;
			default:
				// The variant is set for every kind and then cleared for ECU items; for example a
				// Parameter item is qualified by variant, service and primitive before its own
				// name.
				qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagVariant;
				switch (this.Type)
				{
				case DiagnosticObjectType.Ecu:
					qualifiersForNameDisplay &= ~QualifiersForNameDisplay.DiagVariant;
					break;
				case DiagnosticObjectType.Class:
				case DiagnosticObjectType.Primitive:
					qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagService;
					break;
				case DiagnosticObjectType.Service:
					qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagEcu;
					break;
				case DiagnosticObjectType.Parameter:
					qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagService;
					qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagPrimitive;
					break;
				case DiagnosticObjectType.DTC:
				case DiagnosticObjectType.DTCData:
					qualifiersForNameDisplay |= QualifiersForNameDisplay.DiagDtc;
					break;
				}
				break;
			}
			ConfiguredObjectBase.AddQualifier(ref displayName, ConfiguredDiagObject.DiagPrefix, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagPrefix);
			ConfiguredObjectBase.AddQualifier(ref displayName, this.Ecu, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagEcu);
			ConfiguredObjectBase.AddQualifier(ref displayName, this.Variant, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagVariant);
			// Class and service are skipped for DTC kinds and the DTC code is added only for them,
			// so one qualifier mask serves both families.
			if (!this.IsDtcOrData)
			{
				ConfiguredObjectBase.AddQualifier(ref displayName, this.Class, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagClass);
				ConfiguredObjectBase.AddQualifier(ref displayName, this.Service, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagService);
			}
			ConfiguredObjectBase.AddQualifier(ref displayName, this.DisplayPrimitive(), qualifiersForNameDisplay & QualifiersForNameDisplay.DiagPrimitive);
			if (this.IsDtcOrData)
			{
				ConfiguredObjectBase.AddQualifier(ref displayName, this.DtcCode, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagDtc);
			}
			ConfiguredObjectBase.AddQualifier(ref displayName, this.Parameter, qualifiersForNameDisplay & QualifiersForNameDisplay.DiagParameter);
			// For Custom the requested qualifiers alone form the result.
			if (displayType != NameDisplayType.Custom)
			{
				base.AddObjectName(qualificationPos, ref displayName, this.GetObjectName());
			}
			return displayName;
		}

		/// <summary>
		/// Splits at the first '=': "Read=Sel" gives "Read" and "Sel", "A=B=C" gives "A" and "B=C",
		/// "Read" gives "Read" and an empty selector. Null input is treated as empty, so both
		/// fields end up non-null.
		/// </summary>
		protected void ExtractPrimitiveInfo(string primitiveStringWithInfo)
		{
			if (primitiveStringWithInfo == null)
			{
				primitiveStringWithInfo = string.Empty;
			}
			int separatorIndex = primitiveStringWithInfo.IndexOf(csPrimitiveInfoSeparator);
			if (separatorIndex < 0)
			{
				this.mPrimitive = primitiveStringWithInfo;
				this.mPrimitiveSelector = "";
			}
			else
			{
				this.mPrimitive = primitiveStringWithInfo.Substring(0, separatorIndex);
				this.mPrimitiveSelector = primitiveStringWithInfo.Substring(separatorIndex + 1);
			}
		}

		/// <summary>
		/// Reverses ExtractPrimitiveInfo: the '=' is added only for a non-empty selector, so "Read"
		/// with an empty selector stays "Read". Used as the object name and as the lookup key when
		/// checking against the description.
		/// </summary>
		public string ComputePrimitiveInfo()
		{
			if (string.IsNullOrEmpty(this.mPrimitiveSelector))
			{
				return this.mPrimitive;
			}
			return this.mPrimitive + csPrimitiveInfoSeparator + this.mPrimitiveSelector;
		}

		/// <summary>
		/// Display form used in names and FullName: "Read" with selector "Sel" gives
		/// "Read&lt;Sel&gt;".
		/// </summary>
		protected string DisplayPrimitive()
		{
			if (string.IsNullOrEmpty(this.mPrimitiveSelector))
			{
				return this.mPrimitive;
			}
			return this.mPrimitive + '<' + this.mPrimitiveSelector + '>';
		}

		public override string GetObjectName()
		{
			switch (this.Type)
			{
			case DiagnosticObjectType.Ecu:
				return this.Ecu;
			case DiagnosticObjectType.Class:
				return this.Class;
			case DiagnosticObjectType.Service:
				return this.Service;
			case DiagnosticObjectType.Primitive:
				return this.ComputePrimitiveInfo();
			case DiagnosticObjectType.Parameter:
				// Parameters built from a selection with a description are stored as
				// "description/name", so only the text after the last '/' is shown; "Group/Speed"
				// gives "Speed".
				return this.Parameter.Split('/').Last();
			case DiagnosticObjectType.DTC:
				return this.DtcCode;
			case DiagnosticObjectType.DTCData:
				return this.Parameter;
			default:
				return this.Ecu;
			}
		}

		/// <summary>
		/// Writes the name into the field that GetObjectName reads for the kind and stops if it is
		/// already equal. Otherwise it recomputes the DTC number for DTC kinds, rechecks the item
		/// against the description and raises a change event. For parameters the whole stored path
		/// is replaced, although GetObjectName shows only its last segment.
		/// </summary>
		public override void SetObjectName(string name)
		{
			TCheckAndSet checkAndSet = delegate(ref string member)
			{
				if (member == name)
				{
					return true;
				}
				member = name;
				return false;
			};
			switch (this.Type)
			{
			case DiagnosticObjectType.Ecu:
				if (checkAndSet(ref this.mEcu))
				{
					return;
				}
				break;
			case DiagnosticObjectType.Class:
				if (checkAndSet(ref this.mClass))
				{
					return;
				}
				break;
			case DiagnosticObjectType.Service:
				if (checkAndSet(ref this.mService))
				{
					return;
				}
				break;
			// Compared and stored in the combined "primitive=selector" form, so a name that
			// contains '=' also sets the selector.
			case DiagnosticObjectType.Primitive:
				if (this.ComputePrimitiveInfo() == name)
				{
					return;
				}
				this.ExtractPrimitiveInfo(name);
				break;
			case DiagnosticObjectType.Parameter:
				if (checkAndSet(ref this.mParameter))
				{
					return;
				}
				break;
			case DiagnosticObjectType.DTC:
				if (checkAndSet(ref this.mDtcCode))
				{
					return;
				}
				break;
			case DiagnosticObjectType.DTCData:
				if (checkAndSet(ref this.mParameter))
				{
					return;
				}
				break;
			default:
				throw new NotImplementedException();
			}
			if (this.IsDtcOrData)
			{
				int dtc = SymbolAccess.GetDTCCode(this.DtcCode);
				// A result of zero or less from GetDTCCode is stored as 0.
				this.mDtc = ((dtc > 0) ? dtc : 0);
			}
			this.DiagnosticsDescriptionsChanged();
			// A renamed item that is still found is reported as Changed because its name did
			// change; NotFound and other states are passed on unchanged.
			DBChangeResult changeResult = (this.CurrentState == DBChangeResult.NoChange) ? DBChangeResult.Changed : this.CurrentState;
			base.FireConfiguredObjectChange(changeResult);
		}

		public ConfiguredDiagObject()
		{
		}

		/// <summary>
		/// Reads the selection fields through the same mapping that GetSymbolicData writes.
		/// </summary>
		public ConfiguredDiagObject(SymbolSelectionItem symbolData)
		{
			this.mType = Convert(symbolData.ItemType);
			this.mEcu = symbolData.DatabaseName;
			this.mVariant = symbolData.NetworkName;
			switch (this.mType)
			{
			case DiagnosticObjectType.DTC:
				this.mDtcText = symbolData.SignalName;
				this.mDtcCode = symbolData.NodeName;
				break;
			case DiagnosticObjectType.DTCData:
				this.mDtcText = symbolData.SignalName;
				this.mDtcCode = symbolData.MessageName;
				this.mParameter = symbolData.Name;
				this.mExtDataRecordNumber = symbolData.NodeName;
				break;
			default:
				this.mService = symbolData.SignalName;
				this.mClass = symbolData.NodeName;
				this.ExtractPrimitiveInfo(symbolData.MessageName);
				if (!string.IsNullOrEmpty(symbolData.Description))
				{
					// A non-empty description is stored in front of the name, giving
					// "description/name".
					this.mParameter = symbolData.Description + "/";
				}
				// If no description was given, mParameter is still null here; concatenation treats
				// null as empty, so the result is just Name, or "" when Name is also null.
				this.mParameter += symbolData.Name;
				this.mPrimitiveType = symbolData.ID;
				break;
			}
			// The selection's ID is the fallback DTC number; a positive number parsed from the DTC
			// code string replaces it.
			if (this.IsDtcOrData)
			{
				this.mDtc = symbolData.ID;
				int dtc = SymbolAccess.GetDTCCode(this.mDtcCode);
				if (dtc > 0)
				{
					this.mDtc = dtc;
				}
			}
			// A parameter selected without a primitive takes the first primitive that the
			// description lists for its service, primitive type and parameter. If there is no
			// description or no match, the primitive stays empty.
			if (this.mType == DiagnosticObjectType.Parameter && string.IsNullOrEmpty(this.mPrimitive))
			{
				Vector.Diagnostics.SymbolAccess symbolAccess = this.GetSymbolAccess();
				if (symbolAccess != null)
				{
					string[] primitivesForParameter = symbolAccess.GetPrimitivesForParameter(this.mService, this.mPrimitiveType, this.mParameter);
					if (primitivesForParameter != null && primitivesForParameter.Length != 0)
					{
						this.ExtractPrimitiveInfo(primitivesForParameter[0]);
					}
				}
			}
			// Must run last because the check reads the fields set above and may replace the ECU
			// name.
			this.CurrentState = this.DoCheckDBConnection();
		}

		/// <summary>
		/// Creates a primitive item directly; the selector is stored as given, including null, and
		/// no parameter is set.
		/// </summary>
		public ConfiguredDiagObject(string ecu, string diagClass, string service, string primitive, string primitiveSelector, int primitiveType, string diagVariant)
		{
			this.mType = DiagnosticObjectType.Primitive;
			this.mPrimitiveType = primitiveType;
			this.mEcu = ecu;
			this.mVariant = diagVariant;
			this.mClass = diagClass;
			this.mService = service;
			this.mPrimitive = primitive;
			this.mPrimitiveSelector = primitiveSelector;
			this.CurrentState = this.DoCheckDBConnection();
		}

		public override string GetPersistentString()
		{
			return this.GetPersistentStringInternal(ConfiguredDiagObject.PERSISTENCY_TAG);
		}

		/// <summary>
		/// Writes type and ECU, then three kind-dependent fields, then parameter, one number (the
		/// DTC for DTC kinds, the primitive type otherwise), the selector and, for every kind
		/// except ECU, the variant. The reader depends on this exact order.
		/// </summary>
		protected string GetPersistentStringInternal(string tag)
		{
			PersistentDataWrite persistentDataWrite = new PersistentDataWrite();
			persistentDataWrite.BeginObject(tag, PERSISTENCY_VERSION);
			persistentDataWrite.AddPersValue((int)this.mType);
			persistentDataWrite.AddPersValue(this.mEcu);
			switch (this.mType)
			{
			case DiagnosticObjectType.DTC:
				persistentDataWrite.AddPersValue(this.mDtcCode);
				persistentDataWrite.AddPersValue(this.mDtcText);
				persistentDataWrite.AddPersValue(this.mPrimitive);
				break;
			case DiagnosticObjectType.DTCData:
				persistentDataWrite.AddPersValue(this.mExtDataRecordNumber);
				persistentDataWrite.AddPersValue(this.mDtcText);
				persistentDataWrite.AddPersValue(this.mDtcCode);
				break;
			default:
				persistentDataWrite.AddPersValue(this.mClass);
				persistentDataWrite.AddPersValue(this.mService);
				persistentDataWrite.AddPersValue(this.mPrimitive);
				break;
			}
			persistentDataWrite.AddPersValue(this.mParameter);
			persistentDataWrite.AddPersValue(this.IsDtcOrData ? this.mDtc : this.mPrimitiveType);
			persistentDataWrite.AddPersValue(this.mPrimitiveSelector);
			if (this.mType != DiagnosticObjectType.Ecu)
			{
				persistentDataWrite.AddPersValue(this.mVariant);
			}
			persistentDataWrite.EndObject();
			return persistentDataWrite.GetPersistentString();
		}

		public ConfiguredDiagObject(string persistentString)
		{
			this.FillDataFromPersistentString(persistentString, ConfiguredDiagObject.PERSISTENCY_TAG);
			this.CurrentState = this.DoCheckDBConnection();
		}

		/// <summary>
		/// Reads the fields in the order the writer uses. Strings older than version 2 have no
		/// selector and those older than 3 have no variant, so those fields stay unset.
		/// </summary>
		protected void FillDataFromPersistentString(string persistentString, string tag)
		{
			PersistentDataRead persistentDataRead = new PersistentDataRead(persistentString);
			int version;
			persistentDataRead.BeginObject(tag, out version);
			persistentDataRead.GetPersValue<DiagnosticObjectType>(out this.mType);
			persistentDataRead.GetPersValue(out this.mEcu);
			switch (this.mType)
			{
			case DiagnosticObjectType.DTC:
				persistentDataRead.GetPersValue(out this.mDtcCode);
				persistentDataRead.GetPersValue(out this.mDtcText);
				persistentDataRead.GetPersValue(out this.mPrimitive);
				break;
			case DiagnosticObjectType.DTCData:
				persistentDataRead.GetPersValue(out this.mExtDataRecordNumber);
				persistentDataRead.GetPersValue(out this.mDtcText);
				persistentDataRead.GetPersValue(out this.mDtcCode);
				break;
			default:
				persistentDataRead.GetPersValue(out this.mClass);
				persistentDataRead.GetPersValue(out this.mService);
				persistentDataRead.GetPersValue(out this.mPrimitive);
				break;
			}
			persistentDataRead.GetPersValue(out this.mParameter);
			if (this.IsDtcOrData)
			{
				persistentDataRead.GetPersValue(out this.mDtc);
				// A stored DTC number of 0 alongside a non-empty code is recomputed from the code.
				if (this.mDtc == 0 && !string.IsNullOrEmpty(this.mDtcCode))
				{
					this.mDtc = SymbolAccess.GetDTCCode(this.mDtcCode);
				}
			}
			else
			{
				persistentDataRead.GetPersValue(out this.mPrimitiveType);
			}
			if (version >= 2)
			{
				persistentDataRead.GetPersValue(out this.mPrimitiveSelector);
			}
			if (version >= 3 && this.mType != DiagnosticObjectType.Ecu)
			{
				persistentDataRead.GetPersValue(out this.mVariant);
			}
			persistentDataRead.EndObject();
		}

		/// <summary>
		/// Binary serialization carries only the persistent string. The tag passed on is taken from
		/// that string, so base and derived objects share this path.
		/// </summary>
		protected ConfiguredDiagObject(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			string persistentString = info.GetString(ConfiguredObjectBase.PERSISTENCY_KEY);
			this.FillDataFromPersistentString(persistentString, PersistentDataRead.ExtractClassnameOnly(persistentString));
			this.CurrentState = this.DoCheckDBConnection();
		}

		public void OnDeserialization(object sender)
		{
		}

		/// <summary>
		/// Paired with OnContextChanged: the client is removed from the description-change list of
		/// the current context and added to the new one, so notifications come only from the active
		/// context.
		/// </summary>
		protected override void OnContextChanging()
		{
			base.Context.DiagnosticsDescriptionChange.RemoveClient(this);
		}

		protected override void OnContextChanged(bool init)
		{
			base.Context.DiagnosticsDescriptionChange.AddClient(this);
		}

		/// <summary>
		/// Returns the ECU's description, narrowed to the variant when one is set. Returns null
		/// when the context has no DiagnosticDescriptionManager or the ECU is unknown.
		/// </summary>
		public Vector.Diagnostics.SymbolAccess GetSymbolAccess()
		{
			DiagnosticDescriptionManager diagnosticDescriptionManager = base.Context.DiagnosticManager as DiagnosticDescriptionManager;
			if (diagnosticDescriptionManager == null)
			{
				return null;
			}
			Vector.Diagnostics.SymbolAccess ecu = diagnosticDescriptionManager.GetEcu(this.mEcu);
			if (ecu == null)
			{
				return null;
			}
			if (string.IsNullOrEmpty(this.Variant))
			{
				return ecu;
			}
			return ecu.GetForVariant(this.Variant);
		}

		public void DiagnosticsDescriptionsChanged()
		{
			this.CurrentState = this.DoCheckDBConnection();
		}

		/// <summary>
		/// Returns NoChange when the item exists in the description and NotFound otherwise. While
		/// the manager has a NewQualifier, the lookup is skipped: an item whose ECU is not found
		/// takes that qualifier as its ECU name and is still reported as NoChange.
		/// </summary>
		protected DBChangeResult DoCheckDBConnection()
		{
			DiagnosticDescriptionManager diagnosticDescriptionManager = base.Context.DiagnosticManager as DiagnosticDescriptionManager;
			Vector.Diagnostics.SymbolAccess symbolAccess = this.GetSymbolAccess();
			if (diagnosticDescriptionManager != null && diagnosticDescriptionManager.NewQualifier != null)
			{
				if (symbolAccess != null)
				{
					return DBChangeResult.NoChange;
				}
				this.mEcu = diagnosticDescriptionManager.NewQualifier;
				return DBChangeResult.NoChange;
			}
			if (symbolAccess == null || diagnosticDescriptionManager == null)
			{
				return DBChangeResult.NotFound;
			}
			switch (this.mType)
			{
			case DiagnosticObjectType.Primitive:
				// -1 means the description has no such primitive; a primitive whose type differs
				// from the stored one also counts as missing.
				int primitiveType = symbolAccess.GetPrimitiveType(this.Service, this.ComputePrimitiveInfo());
				if (primitiveType == -1 || primitiveType != this.mPrimitiveType)
				{
					return DBChangeResult.NotFound;
				}
				break;
			case DiagnosticObjectType.Class:
				if (symbolAccess.GetClassName(this.Class) == null)
				{
					return DBChangeResult.NotFound;
				}
				break;
			case DiagnosticObjectType.Service:
				if (symbolAccess.GetServiceName(this.Service) == null)
				{
					return DBChangeResult.NotFound;
				}
				break;
			case DiagnosticObjectType.Parameter:
				if (symbolAccess.GetParameterName(this.Service, this.ComputePrimitiveInfo(), this.Parameter) == null)
				{
					// A parameter that is missing from a positive response is still accepted if
					// any negative response primitive of the service lists it.
					if (!this.IsPositiveResponse)
					{
						return DBChangeResult.NotFound;
					}
					string[] primitivesForParameter = symbolAccess.GetPrimitivesForParameter(this.Service, (int)SymbolItemPrimitiveType.NegativeResponse, this.Parameter);
					if (primitivesForParameter == null || primitivesForParameter.Length == 0)
					{
						return DBChangeResult.NotFound;
					}
				}
				break;
			case DiagnosticObjectType.DTC:
				// IsDTCDefined returns an int, and only 1 counts as defined.
				if (1 != symbolAccess.IsDTCDefined(this.Dtc))
				{
					return DBChangeResult.NotFound;
				}
				break;
			case DiagnosticObjectType.DTCData:
				// DTC data without a code is accepted without a lookup.
				if (!string.IsNullOrEmpty(this.DtcCode) && 1 != symbolAccess.IsDTCDefined(this.Dtc))
				{
					return DBChangeResult.NotFound;
				}
				break;
			}
			return DBChangeResult.NoChange;
		}
	}
}
