using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
	internal abstract partial class ConfiguredSysVarBase
	{
		/// <summary>
		/// Resolves the variable or member through the context's SV manager and checks it against
		/// the array handling and the array index.
		/// </summary>
		protected DBChangeResult DoCheckDBConnection()
		{
			var	element = SVElement;
			if( null == element )
			{
				return DBChangeResult.NotFound;
			}
			string	memberPart = Path.Substring( SysVarPath.Length ).TrimStart( '.' );
			bool	isArray = ( element.DataType == SVDataType.IntegerArray ) || ( element.DataType == SVDataType.DoubleArray ) || ( element.DataType == SVDataType.GenericArray );
			// Forbidden arrays reject the whole array as well as each of its elements.
			if( ( ( mArrayHandling & SysVarHandling.DontAllowArrays ) != 0 ) && ( isArray || memberPart.IndexOf( '[' ) != -1 ) )
			{
				return DBChangeResult.NotFound;
			}
			bool	isValueSequence = IsValueSequence( element );
			if( isValueSequence && ( ( mArrayHandling & SysVarHandling.DontAllowValueSequences ) != 0 ) )
			{
				return DBChangeResult.NotFound;
			}
			// Only a value sequence has a latest element.
			if( mArrayIndex == (int) SysVarIndex.LastSequenceElement )
			{
				return isValueSequence ? DBChangeResult.NoChange : DBChangeResult.NotFound;
			}
			if( isArray && ( mArrayIndex >= 0 ) && ( null == SysVar.FindMember( memberPart + "[" + mArrayIndex + "]", Context.SVManager ) ) )
			{
				return DBChangeResult.NotFound;
			}
			return DBChangeResult.NoChange;
		}
	}
}
