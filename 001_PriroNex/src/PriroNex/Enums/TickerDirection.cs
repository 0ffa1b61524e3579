namespace PriroNex
{
    /// <summary>
    /// Scrolling direction, in the order of the Designer combo "Right|Left".
    /// </summary>
    public enum TickerDirection
    {
        East,
        West
    }
}
