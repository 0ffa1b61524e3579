using System.Windows.Media;

namespace PriroNex
{
    /// <summary>Packs a colour as 0xAARRGGBB (how the .btn files store button colours) and back.</summary>
    public static class ColorExtensions
    {
        public static uint ColorToUInt(this Color color) => (uint)(color.A << 24 | color.R << 16 | color.G << 8 | color.B);

        public static Color UIntToColor(this uint value) => Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
