using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
	internal abstract partial class ConfiguredSysVarBase
	{
		private DBFailureReason	mFailureReason;

		public override DBFailureReason DBConnectionFailure
		{
			get
			{
				return ( CurrentState == DBChangeResult.NotFound ) ? mFailureReason : DBFailureReason.None;
			}
		}

		/// <summary>
		/// Resolves the variable or member through the context's SV manager and checks it against
		/// the array handling and the array index.
		/// </summary>
		protected DBChangeResult DoCheckDBConnection()
		{
			mFailureReason = CheckElement();
			return ( mFailureReason == DBFailureReason.None ) ? DBChangeResult.NoChange : DBChangeResult.NotFound;
		}

		private DBFailureReason CheckElement()
		{
			var	element = SVElement;
			if( null == element )
			{
				return DBFailureReason.DoesNotExist;
			}
			string	memberPart = Path.Substring( SysVarPath.Length ).TrimStart( '.' );
			bool	isArray = ( element.DataType == SVDataType.IntegerArray ) || ( element.DataType == SVDataType.DoubleArray ) || ( element.DataType == SVDataType.GenericArray );
			// Forbidden arrays reject the whole array as well as each of its elements.
			if( ( ( mArrayHandling & SysVarHandling.DontAllowArrays ) != 0 ) && ( isArray || memberPart.IndexOf( '[' ) != -1 ) )
			{
				return DBFailureReason.DoesNotExist;
			}
			bool	isValueSequence = IsValueSequence( element );
			if( isValueSequence && ( ( mArrayHandling & SysVarHandling.DontAllowValueSequences ) != 0 ) )
			{
				return DBFailureReason.DoesNotExist;
			}
			// Only a value sequence has a latest element.
			if( mArrayIndex == (int) SysVarIndex.LastSequenceElement )
			{
				return isValueSequence ? DBFailureReason.None : DBFailureReason.DoesNotExist;
			}
			if( isArray && ( mArrayIndex >= 0 ) && ( null == SysVar.FindMember( memberPart + "[" + mArrayIndex + "]", Context.SVManager ) ) )
			{
				return DBFailureReason.IndexOutOfRange;
			}
			return DBFailureReason.None;
		}
	}
}
