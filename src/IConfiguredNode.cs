using System.Linq;

using Vector.COMdbLib;

namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// Interface for Nodes within Simulation Setups.
    /// </summary>
    public interface IConfiguredNode : IConfiguredComDBObject
    {
        /// <summary>
        /// Retrieves the Node as a COM object from the CaeDB library.
        /// </summary>
        /// <returns></returns>
        INode GetNode();

        /// <summary>
        /// The Name of the Node (this is often but not necessarily the same as the NodeName given within ConfiguredElement.NetworkName)
        /// </summary>
        string NodeName
        {
            get;
        }
    }
}
