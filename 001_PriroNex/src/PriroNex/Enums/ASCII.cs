namespace PriroNex
{
    /// <summary>Control characters of the data grids.</summary>
    public enum ASCII
    {
        NUL = 0,
        HT = 9,
        LF = 10,
        CR = 13
    }
}
