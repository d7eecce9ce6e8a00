using Vector.CANoe.SystemVariables;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Base interface for System Variables and System Variable Members.
    /// </summary>
    public interface IConfiguredSysVarElement
    {
        /// <summary>
        /// Name of the System Variable, as it is defined in the System Variable configuration file.
        /// </summary>
        string SysVarName
        {
            get;
        }

        /// <summary>
        /// The Namespace the System Variable is contained in.
        /// </summary>
        string Namespace
        {
            get;
        }

        /// <summary>
        /// Array-Index for accessing multi-dimensional array elements of a System Variable
        /// </summary>
        int ArrayIndex
        {
            get;
        }

        /// <summary>
        /// The reference to the System Variable Object
        /// </summary>
        ISystemVariable SysVar
        {
            get;
        }

        /// <summary>
        /// The full qualified path of the System Variable
        /// </summary>
        string Path
        {
            get;
        }

        /// <summary>
        /// Retrieves whether the System Variable is a test system variable
        /// </summary>
        /// <value><b>true</b> if it's a test system variable; <b>false</b> if it's a normal system variable.</value>
        bool TestsystemVariable
        {
            get;
        }
    }
}
