// Stand-in for the ColourSliderLibrary control library (not served by NuGet here): the ColourSlider
// that GLOW2's Colorpalette places in its XAML.
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace ColourSliderLibrary
{
    /// <summary>
    /// A Slider whose SelectedColour is the colour of its Background gradient at its current value.
    /// </summary>
    public class ColourSlider : Slider
    {
        public Color SelectedColour
        {
            get
            {
                LinearGradientBrush brush = Background as LinearGradientBrush;
                if (brush == null || brush.GradientStops.Count == 0)
                    return Colors.Black;
                double offset = Maximum > Minimum ? (Value - Minimum) / (Maximum - Minimum) : 0;
                GradientStop[] stops = brush.GradientStops.OrderBy(s => s.Offset).ToArray();
                if (offset <= stops[0].Offset)
                    return stops[0].Color;
                for (int i = 1; i < stops.Length; i++)
                {
                    if (offset <= stops[i].Offset)
                    {
                        GradientStop low = stops[i - 1];
                        GradientStop high = stops[i];
                        double t = (offset - low.Offset) / (high.Offset - low.Offset);
                        return Color.FromArgb(Mix(low.Color.A, high.Color.A, t), Mix(low.Color.R, high.Color.R, t),
                            Mix(low.Color.G, high.Color.G, t), Mix(low.Color.B, high.Color.B, t));
                    }
                }
                return stops[stops.Length - 1].Color;
            }
        }

        private static byte Mix(byte from, byte to, double t)
        {
            return (byte)(from + (to - from) * t + 0.5);
        }
    }
}
