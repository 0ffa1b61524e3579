namespace PriroNex
{
    public static partial class GenericFunctions
    {
        /// <summary>Reloads App.FontList (and the typeface caches) from the font folder just chosen on the Configuration page.</summary>
        public static void GetFonts()
        {
            App.LoadFontList();
        }
    }
}
