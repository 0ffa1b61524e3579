namespace PriroNex
{
    /// <summary>
    /// Timer display format, in the order of the Designer combo ("hh:mm:ss", "HH:MM:SS", "MM:SS", "M:SS").
    /// </summary>
    public enum TimeFormat
    {
        Clock,
        HH_MM_SS,
        MM_SS,
        M_SS
    }
}
