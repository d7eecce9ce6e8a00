using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;
using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
	/// <summary>
	/// ConfiguredSysVar is the public class in this file. It defines the execution time representative of a SysVar element.
	/// </summary>
	[Serializable]
	[Versionable(1, 0, 1)]
	internal class ConfiguredSysVar : ConfiguredSysVarBase, IConfiguredSysVar
	{
		public static readonly string PERSISTENCY_TAG = "SysVar";
		private const int PERSISTENCY_VERSION = 1;

		public override string Path
		{
			get
			{
				// A plain variable's path is namespace and name, with no member part.
				return SysVarPath;
			}
		}
		protected override IElement SVElement
		{
			get
			{
				return SysVar;
			}
		}

		protected override bool IsValueSequence(IElement svElement)
		{
			// Assumes the element is always a system variable, which holds because SVElement
			// returns SysVar.
			return ((ISystemVariable)svElement).IsValueSequence;
		}
		public override string GetItemTypeName()
		{
			switch( NameDisplayObjectType )
			{
				case ObjectTypeForNameDisplay.VTSVar:
					return Resources.VTSVarType;
				case ObjectTypeForNameDisplay.XCPVar:
					return Resources.XCPVarType;
				case ObjectTypeForNameDisplay.StatisticsVar:
					return Resources.StatVarType;
				default:
					return Resources.SysVarType;
			}
		}

		protected override string DoGetSecondTooltipLine()
		{
			return GetItemTypeName();
		}

		public override void SetObjectName( string name )
		{
			if( GetObjectName() == name )
			{
				return;
			}
			if( ( NameDisplayObjectType == ObjectTypeForNameDisplay.VTSVar ) || ( NameDisplayObjectType == ObjectTypeForNameDisplay.StatisticsVar ) )
			{
				// For VTS and statistics variables the new name must be "Object::Var": its first
				// part replaces the last namespace component. "A::Old" with "New::x" becomes
				// namespace "A::New" and name "x".
				int		sep = Namespace.LastIndexOf( "::" );
				int		newSep = name.LastIndexOf( "::" );
				if( newSep == -1 )
				{
					return;	// VTS- or Statistics Vars need a namespace with the VTSVar name which they do not have in the case of a VTSVar
				}
				if( name.IndexOf( "::" ) != newSep )
				{
					// we do not allow setting more than two path components in this way
					return;
				}
				Namespace = ( ( sep == -1 ) ? Namespace : Namespace.Substring( 0, sep ) ) + "::" + name.Substring( 0, newSep );
				SysVarName = name.Substring( newSep + 2 );
			}
			else
			{
				SysVarName	= name;
			}
			CurrentState	= DoCheckDBConnection();
			// A change that still resolves is reported as Changed; otherwise the failing state is
			// passed on.
			var		changeResult = ( CurrentState == DBChangeResult.NoChange ) ? DBChangeResult.Changed : CurrentState;
			FireValueObjectChange( changeResult );
		}

		/// <summary>
		/// Returns a new ValueObject
		/// </summary>
		/// <returns>the value object <code>null</code> if resolving fails</returns>
		public override IValueObject CreateValueObject()
		{
			var sysVar = SysVar;
			if (null == sysVar)
			{
				return null;
			}

			return new SysVarValueObject(this);
		}

		#region Constructor

		public ConfiguredSysVar( string nameSpace, string name, int arrayIndex, SysVarHandling arrayHandling )
			: base( nameSpace, name, arrayIndex, arrayHandling )
		{
			CurrentState = DoCheckDBConnection();
		}

		public ConfiguredSysVar( string persistentString )
		{
			FillDataFromPersistentString( persistentString );
			CurrentState = DoCheckDBConnection();
		}

		private ConfiguredSysVar( SerializationInfo info, StreamingContext context )
			: base( info, context )

		{
			FillDataFromPersistentString( info.GetString( PERSISTENCY_KEY ) );
			CurrentState = DoCheckDBConnection();
		}

		#endregion

		#region Persistent data

		public override string GetPersistentString()
		{
			PersistentDataWrite		data = new PersistentDataWrite();
			data.BeginObject( PERSISTENCY_TAG, PERSISTENCY_VERSION );
			WriteBaseData( data );
			data.EndObject();

			return data.GetPersistentString();
		}

		private void	FillDataFromPersistentString( string persistentString )
		{
			// common base class does everything
			PersistentDataRead		data = new PersistentDataRead( persistentString );
			// The stored version is read but ignored, so every stored version is parsed with the
			// same layout.
			int		diskVersion	= 0;	// not used
			data.BeginObject( PERSISTENCY_TAG, out diskVersion );
			ReadBaseData( data );
			data.EndObject();
		}

		#endregion
	}
}
