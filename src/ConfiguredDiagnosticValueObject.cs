/*
 * A diagnostics item used as a value source. It reuses the base class's fields, database check and
 * persistent layout under its own tag, and adds value-object equality and a factory for
 * DiagnosticValueObject.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;

namespace Vector.CANalyzer.ConfiguredObjects
{
	[Serializable]
	[Versionable(1U, 0U, 0U)]
	internal class ConfiguredDiagnosticValueObject : ConfiguredDiagObject, IConfiguredValueObject
	{
		/// <summary>
		/// Separates value items from plain diagnostic items in persisted strings.
		/// </summary>
		public static readonly string PERSISTENCY_TAG = "DiaVal";

		public ConfiguredDiagnosticValueObject(SymbolSelectionItem symbolData)
			: base(symbolData)
		{
		}

		protected ConfiguredDiagnosticValueObject(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
		}

		public override string GetPersistentString()
		{
			return this.GetPersistentStringInternal(ConfiguredDiagnosticValueObject.PERSISTENCY_TAG);
		}

		/// <summary>
		/// Reads with this class's tag, matching what GetPersistentString writes.
		/// </summary>
		public ConfiguredDiagnosticValueObject(string persistentString)
		{
			this.FillDataFromPersistentString(persistentString, ConfiguredDiagnosticValueObject.PERSISTENCY_TAG);
			this.CurrentState = this.DoCheckDBConnection();
		}

		/// <summary>
		/// Items of every type compare equal when type, parameter, primitive, service and ECU agree;
		/// Parameter items must also agree in their primitive type.
		/// </summary>
		public bool Equals(IConfiguredValueObject other)
		{
			ConfiguredDiagnosticValueObject configuredDiagnosticValueObject = other as ConfiguredDiagnosticValueObject;
			if (configuredDiagnosticValueObject == null)
			{
				return false;
			}
			if (base.Type != configuredDiagnosticValueObject.Type)
			{
				return false;
			}
			if (base.Parameter != configuredDiagnosticValueObject.Parameter || base.ComputePrimitiveInfo() != configuredDiagnosticValueObject.ComputePrimitiveInfo() || base.Service != configuredDiagnosticValueObject.Service)
			{
				return false;
			}
			if (base.Type != DiagnosticObjectType.Parameter || base.PrimitiveType == configuredDiagnosticValueObject.PrimitiveType)
			{
				return base.Ecu == configuredDiagnosticValueObject.Ecu;
			}
			return false;
		}

		/// <summary>
		/// Hashes the kind together with parameter, service, ECU and primitive type joined by
		/// commas, for example "Speed,ReadData,Engine,Request".
		/// </summary>
		public override int GetHashCode()
		{
			return base.Type.GetHashCode() ^ string.Join(",", base.Parameter, base.Service, base.Ecu, base.PrimitiveType).GetHashCode();
		}

		/// <summary>
		/// Each call creates a new value object bound to this item.
		/// </summary>
		public IValueObject CreateValueObject()
		{
			return new DiagnosticValueObject(this);
		}

		public event EventHandler<ValueObjectChangedEventArgs> ValueObjectChanged;

		public object GetPanelSymbolConfigurationObject()
		{
			return null;
		}
	}
}
