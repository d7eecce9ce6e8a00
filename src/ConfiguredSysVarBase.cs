/*
 * Holds the shared state of configured system variables and their members: namespace, variable
 * name, array index and array handling. It resolves the live variable through Context.SVManager
 * and builds display names, symbol data and persisted data from that state. Subclasses supply
 * Path, SVElement and IsValueSequence, and the name-building code reads Path, GetObjectName and
 * IsArraySV, so the shape of a subclass's Path changes every display form. Resolution is not
 * cached: SysVar, SVElement and IsArraySV query the manager on each access. Instances register
 * with the context's SVPriorChange list when a context is set and recompute CurrentState when
 * definitions change.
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
	/// ConfiguredSysVarBase is a common Base Class for ConfiguredSysVar and ConfiguredSysVarMember.
	/// Conains functionality used by both.
	/// </summary>
	internal abstract partial class ConfiguredSysVarBase : ConfiguredValueObjectBase, IConfiguredSysVarElement, ISVDefinitionChangeClient, IEventProxyClient
	{
		/// <summary>
		/// Leading qualifier of the MoreObjectInfo display form; the namespace class reuses it, so
		/// changing it changes both classes' output.
		/// </summary>
		public const string cQualifierPrefix = "Sysvar";

		private string			mNamespace;
		private string			mSysVarName;
		/// <summary>
		/// -1 means no element is selected, and IsArraySV is then false;
		/// SysVarIndex.LastSequenceElement selects the latest value instead of a fixed element.
		/// </summary>
		private int				mArrayIndex;
		private SysVarHandling	mArrayHandling;
		
		/// <summary>
		/// Gets the full path of the syvar
		/// </summary>
		public abstract string	Path { get;}
		
		/// <summary>
		/// The resolved element, variable or member, whose DataType drives the symbol type and
		/// array detection; null when it cannot be resolved.
		/// </summary>
		protected abstract IElement		SVElement { get; }
		protected abstract bool			IsValueSequence( IElement	svElement );

		/// <summary>
		/// The SysVar Name for this configured SysVar.
		/// </summary>
		public string SysVarName
		{
			get
			{
				return mSysVarName;
			}
			protected set
			{
				mSysVarName = value;
			}
		}

		/// <summary>
		/// The NameSpace for this configured SysVar.
		/// </summary>
		public string Namespace
		{
			get
			{
				return mNamespace;
			}
			protected set
			{
				mNamespace = value;
			}
		}

		/// <summary>
		/// An array index if the SysVar is a array, zero otherwise
		/// </summary>
		public int ArrayIndex
		{
			get
			{
				return mArrayIndex;
			}
		}

		/// <summary>
		/// The abstracted execution time SysVar with this name
		/// </summary>
		/// <remarks>
		/// May be null if the SysVar does not exist.
		/// </remarks>
		public ISystemVariable SysVar
		{
			get
			{
				bool isTestsystemVariable = false;
				// Each read queries the manager and, as a side effect, refreshes
				// TestsystemVariable, so that flag reflects the last lookup made here or in
				// GetAutoDisplayName.
				var	sv = Context.SVManager.GetSystemVariable( mNamespace, mSysVarName, out isTestsystemVariable );
				TestsystemVariable = isTestsystemVariable;
				return sv;
			}
		}

		public bool TestsystemVariable { get; private set; }

		/// <summary>
		/// The SysVar path including the SysVar name, just the SysVar name if no namespace
		/// </summary>
		protected string	SysVarPath
		{
			get
			{
				// Example: namespace NS and name Var give NS, the separator, then Var; an empty or
				// null namespace gives just Var.
				string path = mNamespace;
				if( !string.IsNullOrEmpty( path ) )
				{
					path += DEFAULT_QUAL;
				}
				path += SysVarName;
				return path;
			}
		}

		/// <summary>
		/// Equality covers name, namespace and array index only; array handling is ignored and any
		/// ConfiguredSysVarBase subtype passes the type test, so members add their own member-path
		/// check on top.
		/// </summary>
		public override bool Equals( IConfiguredValueObject other )
		{
			ConfiguredSysVarBase		svBase = other as ConfiguredSysVarBase;

			if( null == svBase )
			{
				return false;
			}
			return	svBase.SysVarName == SysVarName &&
					svBase.Namespace == Namespace &&
					svBase.ArrayIndex == ArrayIndex;
		}

		public override int GetHashCode()
		{
			// XOR of the same three fields Equals compares, so equal objects hash equal.
			return	SysVarName.GetHashCode() ^
					Namespace.GetHashCode() ^
					ArrayIndex;
		}

		public override ObjectTypeForNameDisplay NameDisplayObjectType
		{
			get
			{
				return GetSVObjectTypeFromNamespace();
			}
		}

		/// <summary>
		/// Gets the symbolic data.
		/// </summary>
		/// <returns>An instance of the simulation setup type, an instance of the filled SymbolSelectionItem class.</returns>
		public override SymbolSelectionItem GetSymbolicData()
		{
			SymbolSelectionItem symbolItem = new SymbolSelectionItem();
			var objectSysVarPath = Path;
			symbolItem.BusType = (BusType)ArrayIndex;

			var	sv = SVElement;
			// An unresolved element maps to e_UNKNOWN; the default branch sets only ID and leaves
			// VariableType at its initial value.
			var type = null != sv ? sv.DataType : SVDataType.Undefined;
			switch( type )
			{
				case SVDataType.Undefined:	symbolItem.ID = (int) SymbolVariableType.e_UNKNOWN; symbolItem.VariableType = SymbolVariableType.e_UNKNOWN;	break;
				case SVDataType.Double:		symbolItem.ID = (int) SymbolVariableType.e_REAL; symbolItem.VariableType = SymbolVariableType.e_REAL;	break;
				case SVDataType.Int64:		symbolItem.ID = (int) SymbolVariableType.e_INTEGER; symbolItem.VariableType = SymbolVariableType.e_INTEGER; break;
				case SVDataType.String:		symbolItem.ID = (int) SymbolVariableType.e_STRING; symbolItem.VariableType = SymbolVariableType.e_STRING; break;
				case SVDataType.DoubleArray: symbolItem.ID = (int) SymbolVariableType.e_REAL_ARR; symbolItem.VariableType = SymbolVariableType.e_REAL_ARR;break;
				case SVDataType.IntegerArray: symbolItem.ID = (int) SymbolVariableType.e_INTEGER_ARR; symbolItem.VariableType = SymbolVariableType.e_INTEGER_ARR; break;
				case SVDataType.DataBuffer:	symbolItem.ID = (int) SymbolVariableType.e_DATA; symbolItem.VariableType = SymbolVariableType.e_DATA; break;
				case SVDataType.Binary:		symbolItem.ID = (int) SymbolVariableType.e_ANYTYPE; symbolItem.VariableType = SymbolVariableType.e_ANYTYPE; break;
				case SVDataType.Struct:	symbolItem.ID = (int) SymbolVariableType.e_STRUCT; symbolItem.VariableType = SymbolVariableType.e_STRUCT; break;
				case SVDataType.GenericArray:	symbolItem.ID = (int) SymbolVariableType.e_GENERIC_ARR; symbolItem.VariableType = SymbolVariableType.e_GENERIC_ARR; break;
				default:					symbolItem.ID = (int) SymbolVariableType.e_UNKNOWN; break;
			}
			// The item type marks the entry as a system variable symbol; the namespace class uses
			// SysVarNamespace for namespaces.
			symbolItem.ItemType = SymbolItemType.SysVar; // new  interface SYMBOLICNAME_SYSVAR;
			// The path is cut into 255-character slices over DatabaseName, NodeName, MessageName,
			// SignalName and NetworkName in that order. Example: a 600-character path fills
			// DatabaseName with characters 0 to 254, NodeName with 255 to 509 and MessageName with
			// the last 90; characters past 1275 land in none of these fields.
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
			// EnvVarName copies the fifth slice, so it stays empty for paths of up to 1020
			// characters.
			symbolItem.EnvVarName = symbolItem.NetworkName;
			// FullName and Name hold the whole path, whatever its length.
			symbolItem.FullName = Path;
			symbolItem.Name = Path;
			return symbolItem;
		}

		/// <summary>
		/// Prefixes are checked in the order VTS, XCP, _Statistics; anything else is a plain system
		/// variable. GetItemTypeName, GetObjectName, SetObjectName and the display code all branch
		/// on this result.
		/// </summary>
		internal	ObjectTypeForNameDisplay	GetSVObjectTypeFromNamespace()
		{
			if( Namespace.StartsWith( "VTS" ) )
			{
				return ObjectTypeForNameDisplay.VTSVar;
			}
			if( Namespace.StartsWith( "XCP" ) )
			{
				return	ObjectTypeForNameDisplay.XCPVar;
			}
			if( Namespace.StartsWith( "_Statistics" ) )
			{
				return	ObjectTypeForNameDisplay.StatisticsVar;
			}
			return ObjectTypeForNameDisplay.SysVar;
		}
		
		protected override string DoGetNameForDisplay( NameDisplayType displayType, NameQualificationPosition qualification, QualifiersForNameDisplay qualifiers )
		{
			// A Custom request with no qualifiers selected collapses to the bare object name.
			if( ( displayType == NameDisplayType.Custom ) && ( qualifiers == QualifiersForNameDisplay.None ) )
			{
				displayType = NameDisplayType.OnlyObjectName;
			}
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
					// Empty parts are dropped; the last part is the variable itself, so for a path
					// of parts A, B and X only A and B are namespace candidates.
					var	allNamespaces = Path.Split( new string[]{ DEFAULT_QUAL }, StringSplitOptions.RemoveEmptyEntries );
					int		nSplits = allNamespaces.Length; 
					if( nSplits > 0 )
					{
						nSplits--;
					}
					// VTSVars in the Namespace part means the name of the VTSVar object which we don't want to show as a Namespace component:
					if( ( NameDisplayObjectType == ObjectTypeForNameDisplay.VTSVar ) && ( nSplits > 0 ) )
					{
						nSplits--;
					}

					string	vnam		= string.Empty;
					string	vnam2show	= string.Empty;
					// Builds cumulative prefixes, first A and then A, separator, B, and asks the
					// display settings whether each is shown; only the last component of a shown
					// prefix is added to vnam2show. Example: if only the prefix A, separator, B is
					// shown, vnam2show is B.
					for( int	ind = 0;
								ind < nSplits;
								ind++ )
					{
						if( !string.IsNullOrEmpty( vnam ) )
						{
							vnam += DEFAULT_QUAL;
						}
						vnam += allNamespaces[ind];
						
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
						// On the right-qualified form the array index, which GetObjectName
						// appends, follows the object name before the qualifiers.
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
						displayName	= cQualifierPrefix + DEFAULT_QUAL;
						if( !string.IsNullOrEmpty( Namespace ) )
						{
							displayName += Namespace;
							displayName += DEFAULT_QUAL;
						}
						displayName += GetObjectName();
					}
					else
					{
						var objectName	= GetObjectName();
						displayName		= objectName;
						displayName		+= BEFORE_RIGHT_QUAL;
						displayName		+= cQualifierPrefix;
						string		objectSysVarPath = Path;
						// The array suffix is added so this path ends with the same text as
						// objectName before it is trimmed below.
						if( IsArraySV )
						{
							objectSysVarPath += GetArrayIndexString();
						}
						if( objectSysVarPath != objectName )
						{
							// Removes the object name plus two separator characters to leave the
							// qualifying part. Example: path NS, separator, Var with index 3
							// becomes NS, separator, Var [3]; objectName is Var [3], so the
							// trailing 9 characters go and NS remains.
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

		public override string GetObjectName()
		{
			// VTS and statistics variables include their last namespace component in the object
			// name.
			if( ( NameDisplayObjectType == ObjectTypeForNameDisplay.VTSVar ) || ( NameDisplayObjectType == ObjectTypeForNameDisplay.StatisticsVar ) )
			{
				return GetNameAndLastNamespace();
			}

			var objectName = string.Empty;
			string	objectSysVarPath = Path;
			// Without '[' or '.' in Path the variable name is used directly; otherwise the text
			// after the last separator, which for a member path ending in Var.Field is Var.Field.
			if( -1 == objectSysVarPath.IndexOfAny( new char[]{'[', '.'} ) )
			{
				objectName = SysVarName;
			}
			else
			{
				int		sep = objectSysVarPath.LastIndexOf( DEFAULT_QUAL );
				if( sep != -1 )
				{
					objectName = objectSysVarPath.Substring( sep + 2 );
				}
				else
				{
					objectName = objectSysVarPath;
				}
			}
			if( IsArraySV )
			{
				objectName += GetArrayIndexString();
			}

			return objectName;
		}

		private	string GetAutoDisplayName( NameQualificationPosition qualification )
		{
			bool		isTestsystemVariable = false;
			// If the variable no longer resolves, no unique name can be asked for, so the plain
			// object name is returned.
			if( null == Context.SVManager.GetSystemVariable( Namespace, SysVarName, out isTestsystemVariable ) )
			{
				return GetObjectName();
			}
			TestsystemVariable = isTestsystemVariable;
			// The manager's unique name is extended with the member part of Path, from its first
			// '[' or '.', and then the array suffix.
			string		displayName = Context.SVManager.GetUniqueName( Namespace, SysVarName );
			string		objectSysVarPath = Path;

			int sep = objectSysVarPath.IndexOfAny( new char[]{'[', '.'} );
			if( sep != -1 )
			{
				displayName += objectSysVarPath.Substring( sep );
			}
			if( IsArraySV )
			{
				displayName += GetArrayIndexString();
			}
			if( ( NameDisplayObjectType == ObjectTypeForNameDisplay.VTSVar ) && ( displayName.IndexOf( DEFAULT_QUAL ) == -1 ) )
			{
				// a default named VTSVar should only show its name as the unique name does not properly work for VTSVars otherwise
				displayName = GetObjectName();
			}

			if( qualification == NameQualificationPosition.Before )
			{
				return displayName;
			}
			// Right form: object name, then BEFORE_RIGHT_QUAL and the unique-name prefix found by
			// removing objectName and two separator characters from the end; this relies on
			// displayName ending with objectName.
			var objectName		= GetObjectName();
			string		rightQual	= objectName;
			if( displayName != objectName )
			{
				rightQual += BEFORE_RIGHT_QUAL;
				rightQual += displayName.Substring( 0, displayName.Length - objectName.Length-2 );
			}
			return rightQual;
		}

		private	string GetNameAndLastNamespace()
		{
			// Example: a namespace whose components are VTS and Obj with variable Sig gives Obj,
			// separator, Sig; an empty namespace gives just the name.
			int	sep = Namespace.LastIndexOf( DEFAULT_QUAL );
			string	resultName = ( sep == -1 ) ? Namespace : Namespace.Substring( sep + 2 );
			if( !string.IsNullOrEmpty( resultName ) )
			{
				resultName += DEFAULT_QUAL;
			}
			resultName += SysVarName;
			if( IsArraySV )
			{
				resultName += GetArrayIndexString();
			}
			return resultName;
		}

		private bool IsArraySV
		{
			get
			{
				var	svm = SVElement;
				if( null != svm )
				{
					if( ( svm.DataType == SVDataType.IntegerArray ) || ( svm.DataType == SVDataType.DoubleArray ) )
					{
						// True only for a resolved integer or double array with an index other
						// than -1; other types and unresolved elements never get an index suffix.
						return mArrayIndex != -1;
					}
				}
				return false;
			}
		}

		private string GetArrayIndexString()
		{
			// The last sequence element selects the latest value instead of a fixed element.
			if( mArrayIndex == (int) SysVarIndex.LastSequenceElement )
			{
				return ".Latest";
			}
			else
			{
				return	" [" + ArrayIndex + "]";
			}
		}

		#region Constructor

		/// <summary>
		/// Deserialization path: fields stay empty here and the subclass fills them from its
		/// persistent string.
		/// </summary>
		protected ConfiguredSysVarBase( SerializationInfo info, StreamingContext context )
			: base( info, context )
		{
		}

		protected ConfiguredSysVarBase()
		{
		}

		protected ConfiguredSysVarBase( string nameSpace, string name, int arrayIndex, SysVarHandling arrayHandling )
		{
			mSysVarName	= name;
			mNamespace	= nameSpace;	// string.Empty if no namespace needed
			mArrayIndex	= arrayIndex;
			mArrayHandling	= arrayHandling;
		}

		#endregion

		#region Persistent data

		/// <summary>
		/// This field order is the persisted format and must match ReadBaseData exactly; subclasses
		/// append their own values after it.
		/// </summary>
		protected void	WriteBaseData( PersistentDataWrite	data )
		{
			data.AddPersValue( mSysVarName );
			data.AddPersValue( mNamespace );
			data.AddPersValue( mArrayIndex );
			data.AddPersValue( (int) mArrayHandling );
		}

		protected void	ReadBaseData( PersistentDataRead	data )
		{
			data.GetPersValue( out mSysVarName );
			data.GetPersValue( out mNamespace );
			data.GetPersValue( out mArrayIndex );
			// Array handling was written as an int and is read back as a flags enum.
			data.GetFlagsEnumPersValue( out mArrayHandling );
		}

		#endregion

		/// <summary>
		/// Recomputes the connection state and forwards it as is, so listeners can receive
		/// NoChange, unlike SetObjectName which reports NoChange as Changed.
		/// </summary>
		public void SVDefinitionsChanged()
		{
			var newState = DoCheckDBConnection();
			CurrentState = newState;
			FireValueObjectChange( newState );
		}
		/// <summary>
		/// Unregisters from the current context's definition-change list; OnContextChanged
		/// registers with the new context, so the two must stay paired.
		/// </summary>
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
	}
}
