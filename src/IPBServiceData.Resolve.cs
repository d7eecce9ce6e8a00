using System.Collections.Generic;
using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    internal static partial class IPBServiceData
    {
        /// <summary>
        /// A type definition is a data type that declares another one; the chain is followed to the
        /// data type it stands for. A chain that comes back to itself ends where it repeats.
        /// </summary>
        public static IDataType ResolveDataTypeDef(IDataType dataType)
        {
            HashSet<IDataType> visited = new HashSet<IDataType>();
            IDataTypeDeclaration typeDef;
            while ((typeDef = dataType as IDataTypeDeclaration) != null && visited.Add(dataType))
            {
                dataType = typeDef.DataType;
            }
            return dataType;
        }
    }
}
