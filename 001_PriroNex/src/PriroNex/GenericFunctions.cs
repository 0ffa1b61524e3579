namespace PriroNex
{
    /// <summary>
    /// Helpers shared by the elements, the windows and the pages.
    /// </summary>
    public static partial class GenericFunctions
    {
    }
}
