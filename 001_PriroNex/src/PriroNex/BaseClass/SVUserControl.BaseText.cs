using System.Windows;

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
                // as SVBaseControl.DrawText places a single line: centred in the height less the text margins
                SkiaSharp.SKFontMetrics metrics = skFont.Metrics;
                Thickness margin = TextMargin;
                double height = ElementHeight - margin.Top - margin.Bottom;
                return -(margin.Top + (height - (metrics.Descent - metrics.Ascent)) / 2 - metrics.Ascent);
            }
        }
    }
}
