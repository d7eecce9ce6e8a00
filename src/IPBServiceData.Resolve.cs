using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    internal static partial class IPBServiceData
    {
        /// <summary>
        /// A type definition is a data type that declares another one; the chain is followed to the
        /// data type it stands for.
        /// </summary>
        public static IDataType ResolveDataTypeDef(IDataType dataType)
        {
            IDataTypeDeclaration typeDef;
            while ((typeDef = dataType as IDataTypeDeclaration) != null)
            {
                dataType = typeDef.DataType;
            }
            return dataType;
        }
    }
}
