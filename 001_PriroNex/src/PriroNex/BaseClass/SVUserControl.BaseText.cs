namespace PriroNex.BaseClass
{
    public abstract partial class SVUserControl
    {
        /// <summary>
        /// Text baseline of an element that shows text, as the (negative) ascent measured from the baseline up to the element's top,
        /// so the baseline lies at -BaseText from the top (the guide line SizeAdorner draws). Null when the element shows no text.
        /// </summary>
        public double? BaseText
        {
            get
            {
                if (string.IsNullOrEmpty(DataText))
                    return null;
                return -(Padding.Top + BorderThickness.Top + FontFamily.Baseline * FontSize);
            }
        }
    }
}
