namespace Balancity
{
    /// <summary>
    /// How DynamicText writes a value: Default uses the value's own ToString, CommaSeparated groups
    /// thousands with commas.
    /// </summary>
    public enum DynamicTextFormat
    {
        Default,
        CommaSeparated
    }
}
