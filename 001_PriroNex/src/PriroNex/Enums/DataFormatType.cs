/*
 * Lists value display formats; None, at zero, is the default.
 */
namespace PriroNex
{
    public enum DataFormatType
    {
        None,
        Time,
        String,
        Number,
        Decimal
    }
}
