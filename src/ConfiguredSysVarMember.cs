/*
 * Represents one member of a system variable, addressed by a member path appended to the base
 * variable's path. It resolves the member through the variable's FindMember and extends equality,
 * hashing and persistence with the member path. Renaming replaces the whole member path, and the
 * base class builds every display name from the Path defined here.
 */
using System;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;
using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
	/// <summary>
	/// ConfiguredSysVarMember is the public class in this file. It defines the execution time representative of a SysVarMember element.
	/// </summary>
	[Serializable]
	[Versionable( 1, 0, 0 )]
	internal class ConfiguredSysVarMember : ConfiguredSysVarBase, IConfiguredSysVarMember
	{
		public static readonly string PERSISTENCY_TAG = "SVMember";
		private const int PERSISTENCY_VERSION = 1;
		/// <summary>
		/// Member path following the variable, either a plain name such as Field or a form starting
		/// with '['; MemberName returns it unchanged.
		/// </summary>
		private string mMemberPath;

		public string MemberName
		{
			get
			{
				return mMemberPath;
			}
		}

		public IMember SysVarMember
		{
			get
			{
				var	sv = SysVar;
				if( null == sv )
				{
					return null;
				}
				// Null when either the variable or the member inside it does not resolve;
				// CreateValueObject then returns null.
				return sv.FindMember( MemberName, Context.SVManager );
			}
		}

		public override string Path
		{
			get
			{
				// memberName is inside [] on RTOS for some reason
				string		path = SysVarPath;
				// Example: variable path NS, separator, Var with member Field gives that path plus
				// .Field; a member [2] is appended directly without a dot.
				if( !mMemberPath.StartsWith( "[" ) )
				{
					path += '.';
				}
				path += mMemberPath;
				return path;
			}
		}

		protected override IElement SVElement
		{
			get
			{
				return SysVarMember;
			}
		}

		protected override bool IsValueSequence( IElement svElement )
		{
			// Members never report a value sequence.
			return false;
		}

		public override bool Equals( IConfiguredValueObject other )
		{
			ConfiguredSysVarMember	member	= other as ConfiguredSysVarMember;

			// Requires a member on both sides and base equality before comparing member paths.
			if( ( null == member ) || ( !base.Equals( member ) ) )
			{
				return false;
			}
			return	member.MemberName == MemberName;
		}

		public override int GetHashCode()
		{
			return	base.GetHashCode() ^ MemberName.GetHashCode();
		}

		public override string GetItemTypeName()
		{
			return Resources.SysVarMemberType;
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
			// The new name replaces the entire member path, not only its last component; NoChange
			// is reported as Changed so listeners update.
			mMemberPath = name;
			CurrentState = DoCheckDBConnection();
			var		changeResult = ( CurrentState == DBChangeResult.NoChange ) ? DBChangeResult.Changed : CurrentState;
			FireValueObjectChange( changeResult );
		}

		/// <summary>
		/// Returns a new ValueObject
		/// </summary>
		/// <returns>the value object <code>null</code> if resolving fails</returns>
		public override IValueObject CreateValueObject()
		{
			var sysVarMember = SysVarMember;
			if (null == sysVarMember)
			{
				return null;
			}

			return new SysVarMemberValueObject(this);
		}

		#region Constructor

		public ConfiguredSysVarMember( string nameSpace, string name, string memberPath, int arrayIndex, SysVarHandling arrayHandling )
			: base( nameSpace, name, arrayIndex, arrayHandling )
		{
			mMemberPath	= memberPath;
			CurrentState = DoCheckDBConnection();
		}

		public ConfiguredSysVarMember( string persistentString )
		{
			FillDataFromPersistentString( persistentString );
			CurrentState = DoCheckDBConnection();
		}

		private ConfiguredSysVarMember( SerializationInfo info, StreamingContext context )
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
			// The member path follows the base data; FillDataFromPersistentString must read values
			// in this same order.
			data.AddPersValue( mMemberPath );
			data.EndObject();

			return data.GetPersistentString();
		}

		private void	FillDataFromPersistentString( string persistentString )
		{
			PersistentDataRead		data = new PersistentDataRead( persistentString );
			int		diskVersion	= 0;	// not used
			data.BeginObject( PERSISTENCY_TAG, out diskVersion );
			ReadBaseData( data );
			data.GetPersValue( out mMemberPath ) ;
			data.EndObject();
		}

		#endregion

	}
}
