namespace PriroNex
{
    /// <summary>
    /// A font of the font folder: its file (FontUri, what the elements store) and the name the Designer shows.
    /// </summary>
    public class FontData
    {
        public string FontUri { get; set; }

        public string FontName { get; set; }

        public override string ToString()
        {
            return FontName;
        }
    }
}
