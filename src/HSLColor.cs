/*
 * Converts colours between 8-bit RGB and HSL, with every HSL component held as a 0-to-1 fraction.
 * FromRGB builds an HSLColor from three bytes, and ToRGB turns one back into a WPF Color through
 * HueToChannel and ToByte.
 */
using System;
using System.Windows.Media;

namespace GLOW2
{
    /// <summary>
    /// A colour as hue, saturation and luminosity, each a fraction from 0 to 1.
    /// </summary>
    public class HSLColor
    {
        public float Hue;
        public float Saturation;
        public float Luminosity;

        public static HSLColor FromRGB(byte r, byte g, byte b)
        {
            float red = r / 255f, green = g / 255f, blue = b / 255f;
            float max = Math.Max(red, Math.Max(green, blue));
            float min = Math.Min(red, Math.Min(green, blue));
            float delta = max - min;
            HSLColor hsl = new HSLColor { Luminosity = (max + min) / 2 };
            // All three channels are equal, so the colour is a grey and hue and saturation stay 0.
            if (delta == 0)
                return hsl;
            // Pure red (255, 0, 0) gives max 1, min 0 and L 0.5, so S is 1 / (1 + 0) = 1.
            hsl.Saturation = hsl.Luminosity <= 0.5f ? delta / (max + min) : delta / (2 - max - min);
            float hue;
            // Hue is worked out in sixths of a turn. Adding 6 when green < blue keeps the red
            // region from going negative, and the division by 6 below maps it into 0..1.
            if (max == red)
                hue = (green - blue) / delta + (green < blue ? 6 : 0);
            else if (max == green)
                hue = (blue - red) / delta + 2;
            else
                hue = (red - green) / delta + 4;
            hsl.Hue = hue / 6;
            return hsl;
        }

        public Color ToRGB()
        {
            if (Saturation == 0)
            {
                byte grey = ToByte(Luminosity);
                return Color.FromRgb(grey, grey, grey);
            }
            // Hue 0, S 1 and L 0.5 give q 1 and p 0. Red uses t 1/3, so it gets q; blue uses t
            // −1/3, which wraps to 2/3, so it gets p. The result is (255, 0, 0).
            float q = Luminosity < 0.5f ? Luminosity * (1 + Saturation) : Luminosity + Saturation - Luminosity * Saturation;
            float p = 2 * Luminosity - q;
            return Color.FromRgb(ToByte(HueToChannel(p, q, Hue + 1f / 3)), ToByte(HueToChannel(p, q, Hue)),
                ToByte(HueToChannel(p, q, Hue - 1f / 3)));
        }

        private static float HueToChannel(float p, float q, float t)
        {
            // One wrap suffices because Hue in 0..1 is only ever shifted by a third.
            if (t < 0) t += 1;
            if (t > 1) t -= 1;
            if (t < 1f / 6) return p + (q - p) * 6 * t;
            if (t < 1f / 2) return q;
            if (t < 2f / 3) return p + (q - p) * (2f / 3 - t) * 6;
            return p;
        }

        private static byte ToByte(float value)
        {
            // The value is clamped before scaling, so values outside 0..1 saturate instead of
            // overflowing the byte cast.
            return (byte)Math.Round(Math.Max(0, Math.Min(1, value)) * 255);
        }
    }
}
