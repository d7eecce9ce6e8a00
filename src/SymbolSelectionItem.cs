namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// The symbol a user picked, as the host's symbol selection hands it over: the input of the
    /// factory and what every configured object gives back from GetSymbolicData.
    /// </summary>
    public class SymbolSelectionItem
    {
        public SymbolItemType ItemType { get; set; }

        public BusType BusType { get; set; }

        public string DatabaseName { get; set; }

        public string NetworkName { get; set; }

        public string NodeName { get; set; }

        public string MessageName { get; set; }

        public string SignalName { get; set; }

        public string EnvVarName { get; set; }

        public string Name { get; set; }

        public string FullName { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Numeric data that depends on the item type, e.g. a protocol, a data type code or a
        /// value table entry packed as code | (value &lt;&lt; 16).
        /// </summary>
        public int ID { get; set; }

        public SymbolVariableType VariableType { get; set; }

        public ParamType ParamType { get; set; }

        public SymbolVariableItemType ParamSymbolType { get; set; }

        public bool NeedsNessage { get; set; }

        public string[] Signals { get; set; }
    }
}
