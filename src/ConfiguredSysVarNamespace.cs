/*
 * Represents a system-variable namespace by its full path string. Existence is checked against
 * Context.SVManager on demand and kept in CurrentState, which is recomputed when the context
 * changes or variable definitions change, through registration with the context's SVPriorChange
 * list. Names come from the last '::' component, display forms mirror those of configured
 * variables, and only the path is persisted under its own tag.
 */
using System;
using System.Drawing.Design;
using System.Runtime.Serialization;
using Vector.CANalyzer.ConfiguredObjects.ValueObjects;
using Vector.CANalyzer.Serialization;
using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
	/// <summary>
	/// ConfiguredSysVarNamespace is the public class in this file. It defines the execution time representative of a SysVar namespace element.
	/// </summary>
	[Serializable]
	internal class ConfiguredSysVarNamespace : ConfiguredObjectBase, IConfiguredSysVarNamespace, ISVDefinitionChangeClient, IEventProxyClient
	{
		public static readonly string PERSISTENCY_TAG = "SVNS";
		private const int PERSISTENCY_VERSION = 1;
		/// <summary>
		/// Full namespace path with '::' between components; the only state, used for equality,
		/// hashing, naming and persistence.
		/// </summary>
		private string			mPath;

		#region Constructor

		/// <summary>
		/// The flag selects whether str is a persistent string to parse or the namespace path
		/// itself.
		/// </summary>
		public ConfiguredSysVarNamespace( string str, bool isPersistentString )
		{
			if( isPersistentString )
			{
				FillDataFromPersistentString( str );
			}
			else
			{
				mPath = str;
			}
			CurrentState = DoCheckDBConnection();
		}

		private void	FillDataFromPersistentString( string persistentString )
		{
			PersistentDataRead		data = new PersistentDataRead( persistentString );
			int		diskVersion	= 0;	// not used
			data.BeginObject( PERSISTENCY_TAG, out diskVersion );
			data.GetPersValue( out mPath );
			data.EndObject();
		}

		/// <summary>
		/// Restores only the path from the stored persistent string; CurrentState is not computed
		/// in this constructor.
		/// </summary>
		private ConfiguredSysVarNamespace( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
			FillDataFromPersistentString( info.GetString( PERSISTENCY_KEY ) );
		}

		#endregion

		protected override void OnContextChanging()
		{
			Context.SVPriorChange.RemoveClient( this );
		}
		protected override void OnContextChanged( bool init )
		{
			Context.SVPriorChange.AddClient( this );
			if( !init )
			{
				CurrentState = DoCheckDBConnection();
			}
		}

		/// <summary>
		/// Fires the raw state, so listeners may receive NoChange; SetObjectName maps NoChange to
		/// Changed instead.
		/// </summary>
		public void SVDefinitionsChanged()
		{
			var newState = DoCheckDBConnection();
			CurrentState = newState;
			FireConfiguredObjectChange( newState );
		}

		private DBChangeResult DoCheckDBConnection()
		{
			// A namespace exists only if the manager can still resolve the path; the result is
			// either NotFound or NoChange.
			return ( Namespace == null ) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
		}

		public string Path
		{
			get
			{
				return mPath;
			}
		}
		/// <summary>
		/// Queried from the manager on every access and never cached; null means the path does not
		/// resolve.
		/// </summary>
		private INamespace Namespace
		{
			get
			{
				return Context.SVManager.GetNamespace(mPath);
			}
		}

		public override bool Equals( IConfiguredObject other )
		{
			ConfiguredSysVarNamespace	svns	= other as ConfiguredSysVarNamespace;

			if( null == svns )
			{
				return false;
			}

			return	svns.Path == Path;
		}

		public override int GetHashCode()
		{
			return	Path.GetHashCode();
		}

		public override string GetObjectName()
		{
			// Example: A::B::C gives C; a path without '::' is returned whole.
			int sep = mPath.LastIndexOf( "::" );
			if( sep != -1 )
			{
				return mPath.Substring( sep + 2 );
			}
			return mPath;
		}

		public override void SetObjectName( string name )
		{
			if( name == GetObjectName() )
			{
				return;
			}
			// Only the last component is replaced: A::B renamed to C becomes A::C, and a
			// single-component path is replaced entirely. The state check below repeats
			// DoCheckDBConnection inline.
			int sep = mPath.LastIndexOf( "::" );
			if( sep == -1 )
			{
				mPath = name;
			}
			else
			{
				mPath = mPath.Substring( 0, sep + 2 ) + name;
			}
			CurrentState		= ( Namespace == null ) ? DBChangeResult.NotFound : DBChangeResult.NoChange;
			var		changeResult	= ( CurrentState == DBChangeResult.NoChange ) ? DBChangeResult.Changed : CurrentState;
			FireConfiguredObjectChange( changeResult );
		}

		public override	ObjectTypeForNameDisplay NameDisplayObjectType
		{
			get
			{
				// Same prefix order as the variable classification, applied to the namespace path
				// itself.
				if( mPath.StartsWith( "VTS" ) )
				{
					return	ObjectTypeForNameDisplay.VTSVar;
				}
				if( mPath.StartsWith( "XCP" ) )
				{
					return	ObjectTypeForNameDisplay.XCPVar;
				}
				if( mPath.StartsWith( "_Statistics" ) )
				{
					return	ObjectTypeForNameDisplay.StatisticsVar;
				}
				return	ObjectTypeForNameDisplay.SysVar;
			}
		}

		public override string GetItemTypeName()
		{
			return Resources.SysVarNamespaceType;
		}

		protected override string DoGetSecondTooltipLine()
		{
			return GetItemTypeName();
		}

		public override string GetPersistentString()
		{
			PersistentDataWrite		data = new PersistentDataWrite();
			data.BeginObject( PERSISTENCY_TAG, PERSISTENCY_VERSION );
			data.AddPersValue( mPath );
			data.EndObject();
			return data.GetPersistentString();
		}

		/// <summary>
		/// Gets the symbolic data.
		/// </summary>
		/// <returns>An instance of the simulation setup type, an instance of the filled SymbolSelectionItem class.</returns>
		public override SymbolSelectionItem GetSymbolicData()
		{
			SymbolSelectionItem symbolItem = new SymbolSelectionItem();
			var objectSysVarPath = Path;
			symbolItem.FullName = objectSysVarPath;
			symbolItem.Name = objectSysVarPath;
			// Namespaces have no bus or array index, so bus type and ID are 0; the item type marks
			// a namespace.
			symbolItem.BusType = BusType.None;
			symbolItem.ID = 0;
			symbolItem.ItemType = SymbolItemType.SysVarNamespace;
			// The path is split into 255-character slices over DatabaseName, NodeName,
			// MessageName, SignalName and NetworkName in that order, and EnvVarName copies the
			// fifth slice.
			symbolItem.DatabaseName = symbolItem.MessageName = symbolItem.NodeName = symbolItem.NetworkName = symbolItem.SignalName = string.Empty;
			symbolItem.DatabaseName = ( objectSysVarPath.Length > 255 ) ? objectSysVarPath.Substring( 0, 255 ) : objectSysVarPath;
			if( objectSysVarPath.Length > 255 ) 
			{
				objectSysVarPath = objectSysVarPath.Substring( 255 );
				symbolItem.NodeName = ( objectSysVarPath.Length > 255 ) ? objectSysVarPath.Substring( 0, 255 ) : objectSysVarPath;
			}
			if( objectSysVarPath.Length > 255 ) 
			{
				objectSysVarPath = objectSysVarPath.Substring( 255 );
				symbolItem.MessageName = ( objectSysVarPath.Length > 255 ) ? objectSysVarPath.Substring( 0, 255 ) : objectSysVarPath;
			}
			if( objectSysVarPath.Length > 255 ) 
			{
				objectSysVarPath = objectSysVarPath.Substring( 255 );
				symbolItem.SignalName = ( objectSysVarPath.Length > 255 ) ? objectSysVarPath.Substring( 0, 255 ) : objectSysVarPath;
			}
			if( objectSysVarPath.Length > 255 ) 
			{
				objectSysVarPath = objectSysVarPath.Substring( 255 );
				symbolItem.NetworkName = ( objectSysVarPath.Length > 255 ) ? objectSysVarPath.Substring( 0, 255 ) : objectSysVarPath;
			}
			symbolItem.EnvVarName = symbolItem.NetworkName;
			return symbolItem;
		}

		protected override string DoGetNameForDisplay( NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers )
		{
			// Unlike the variable version, a Custom request with no qualifiers is not collapsed to
			// the object name here.
			string		displayName = string.Empty;

			switch( displayType )
			{
				case NameDisplayType.OnlyObjectName:
				{
					displayName = GetObjectName();
					break;
				}
				case NameDisplayType.Custom:
				{
					// Only the last component, the namespace's own name, is excluded from the
					// candidates; there is no VTS adjustment.
					var	allNamespaces = mPath.Split( new string[]{ DEFAULT_QUAL }, StringSplitOptions.RemoveEmptyEntries );
					int		nSplits = allNamespaces.Length; 
					if( nSplits > 0 )
					{
						nSplits--;
					}

					string	vnam		= string.Empty;
					string	vnam2show	= string.Empty;
					for( int	ind = 0;
								ind < nSplits;
								ind++ )
					{
						if( !string.IsNullOrEmpty( vnam ) )
						{
							vnam += DEFAULT_QUAL;
						}
						vnam += allNamespaces[ind];
						
						// Each cumulative prefix is shown only if the display settings list it;
						// the last components of shown prefixes are joined into vnam2show.
						if( NameDisplaySettings.Instance.ISVNamespaceShownInCustomSetting( vnam ) )
						{
							if( !string.IsNullOrEmpty( vnam2show ) )
							{
								vnam2show += DEFAULT_QUAL;
							}
							vnam2show += allNamespaces[ind];
						}
					}
					if( qualification == NameQualificationPosition.Before )
					{
						if( !string.IsNullOrEmpty( vnam2show ) )
						{
							displayName += vnam2show;
							displayName += DEFAULT_QUAL;
						}
						displayName += GetObjectName();
					}
					else
					{
						displayName = GetObjectName();
						if( !string.IsNullOrEmpty( vnam2show ) )
						{
							displayName += BEFORE_RIGHT_QUAL;
							displayName += vnam2show;
						}
					}

					break;
				}
				case NameDisplayType.MoreObjectInfo:
				{
					if( qualification == NameQualificationPosition.Before )
					{
						// Before form: qualifier prefix, separator, then the full path, which
						// already ends with the object name.
						displayName = ConfiguredSysVarBase.cQualifierPrefix + DEFAULT_QUAL;
						displayName += mPath;
					}
					else
					{
						var objectName	= GetObjectName();
						displayName		= objectName;
						displayName		+= BEFORE_RIGHT_QUAL;
						displayName		+= ConfiguredSysVarBase.cQualifierPrefix;

						string		objectSysVarPath = Path;
						if( objectSysVarPath != objectName )
						{
							// Removes the object name and two separator characters; for example
							// A::B::C leaves A::B.
							objectSysVarPath = objectSysVarPath.Substring( 0, objectSysVarPath.Length - objectName.Length-2 );
							if( !string.IsNullOrEmpty( objectSysVarPath ) )
							{
								displayName += DEFAULT_QUAL;
								displayName += objectSysVarPath;
							}
						}
					}
					break;
				}
				case NameDisplayType.Auto:
				{
					displayName = GetAutoDisplayName( qualification );
					break;
				}
				default:
				{
					displayName = GetAutoDisplayName( qualification );
					break;
				}
			}

			return displayName;
		}

		private	string GetAutoDisplayName( NameQualificationPosition qualification )
		{
			// An unresolved namespace falls back to its last component; otherwise the manager's
			// unique name is used.
			if( null == Context.SVManager.GetNamespace( mPath ) )
			{
				return GetObjectName();
			}
			string		displayName = Context.SVManager.GetUniqueNSName( mPath );

			if( qualification == NameQualificationPosition.Before )
			{
				return displayName;
			}
			var objectName		= GetObjectName();
			string		rightQual	= objectName;
			if( displayName != objectName )
			{
				rightQual += BEFORE_RIGHT_QUAL;
				// The right form relies on the unique name ending with the object name; the
				// remaining prefix follows BEFORE_RIGHT_QUAL.
				rightQual += displayName.Substring( 0, displayName.Length - objectName.Length-2 );
			}
			return rightQual;
		}

	}
}
