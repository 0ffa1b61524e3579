namespace PriroNex
{
    /// <summary>
    /// How a text that does not fit its element is fitted: smaller font, horizontal stretch, or wrapped on more lines.
    /// </summary>
    public enum ResizeFontOnStringModeEnum
    {
        ChangeFont,
        Stretch,
        Wrap
    }
}
