using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for instances of System Variable members, e.g., elements of a System Variable structure or a single element of multi-dimensional array-type system variables.
    /// </summary>
    public interface IConfiguredSysVarMember : IConfiguredValueObject, IConfiguredSysVarElement
    {
        /// <summary>
        /// The name of the structure element (or the array index) of a System Variable
        /// </summary>
        string MemberName
        {
            get;
        }

        /// <summary>
        /// the reference to the corresponding System Variable Member
        /// </summary>
        IMember SysVarMember
        {
            get;
        }
    }
}
