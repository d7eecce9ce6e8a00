namespace Vector.CANalyzer.ConfiguredObjects
{
    /// <summary>
    /// A configured system variable.
    /// </summary>
    public interface IConfiguredSysVar : IConfiguredValueObject, IConfiguredSysVarElement
    {
    }
}
