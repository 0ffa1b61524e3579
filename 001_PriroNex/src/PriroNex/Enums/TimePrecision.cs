namespace PriroNex
{
    /// <summary>
    /// Digits shown after the seconds, in the order of the Configuration combo ("0", "0.0", "0.00", "0.000").
    /// </summary>
    public enum TimePrecision
    {
        Seconds,
        Decimals,
        Cents,
        Millliseconds,
        Hour = Seconds
    }

    public enum TimeMode
    {
        hh_mm_ss,
        Seconds
    }

    public enum RunningTimePrecision
    {
        Decimals,
        Cents,
        Thousandths
    }

    public enum PointPrecision
    {
        Decimals,
        Cents,
        Thousandths
    }
}
