/*
 * Edits one color in a dialog, keeping it as an HSL value built from the RGB passed in. Hue,
 * saturation and lightness sliders run from 0 to 100 and map to 0–1 on hsl, and each slider change
 * refreshes the RGB and HSL text boxes and the preview. Pressing Enter in a text box validates the
 * number, updates hsl and re-syncs everything through LightnessSlider_Loaded. The caller reads hsl
 * and isApply after the window closes.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;

namespace GLOW2
{
    /// <summary>
    /// Interaction logic for Colorpalette.xaml
    /// </summary>
    public partial class Colorpalette : Window
    {
        /// <summary>
        /// Guards the ValueChanged handlers so that slider changes made before the first
        /// LightnessSlider_Loaded do not overwrite hsl.
        /// </summary>
        private bool isLoaded = false;
        public HSLColor hsl;
        /// <summary>
        /// Becomes true only through the Apply button, so closing by any other route leaves it
        /// false.
        /// </summary>
        public bool isApply = false;

        public Colorpalette(byte r, byte g, byte b)
        {
            hsl = HSLColor.FromRGB(r, g, b);

            InitializeComponent();

            // Setup rgb hsl colors
            ColorRGB.Background = new SolidColorBrush(Color.FromRgb(r, g, b));
            // The stops are placed every sixth of the track, matching hue 0–1 scaled onto the
            // 0–100 slider.
            HueSlider.Background = new LinearGradientBrush(new GradientStopCollection {
                new GradientStop(Colors.Red, 0),
                new GradientStop(Colors.Yellow, 0.166666667),
                new GradientStop(Colors.Green,  0.333333333),
                new GradientStop(Colors.Cyan, 0.5),
                new GradientStop(Colors.Blue, 0.666666667),
                new GradientStop(Colors.Magenta, 0.833333333),
                new GradientStop(Colors.Red, 1.0)
            });

            // The right end takes the hue slider's current color and is rebuilt in
            // HueSlider_ValueChanged whenever the hue moves.
            SaturationSlider.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Colors.Black, 0),
                new GradientStop(HueSlider.SelectedColour, 1)
            });

            LightnessSlider.Background = new LinearGradientBrush(new GradientStopCollection
            {
                new GradientStop(Colors.Black, 0),
                new GradientStop(Colors.White, 1)
            });
        }

        /// <summary>
        /// Derives every displayed value from hsl: RGB through ToRGB and HSL from the slider
        /// positions truncated to integers.
        /// </summary>
        private void updateColorUI()
        {
            // Update RGB Colors
            Color col = hsl.ToRGB();
            R_TextBox.Text = col.R.ToString();
            G_TextBox.Text = col.G.ToString();
            B_TextBox.Text = col.B.ToString();

            // Update HSL Colors
            H_TextBox.Text = ((int)HueSlider.Value).ToString();
            S_TextBox.Text = ((int)SaturationSlider.Value).ToString();
            L_TextBox.Text = ((int)LightnessSlider.Value).ToString();

            // Set border color
            ColorRGB.Background = new SolidColorBrush(col);

            HueSlider.IsMoveToPointEnabled = true;
            SaturationSlider.IsMoveToPointEnabled = true;
            LightnessSlider.IsMoveToPointEnabled = true;
        }

        private void HSL_TextBox_KeyEnter(object sender, KeyEventArgs e)
        {
            // Only the Enter key commits a typed value.
            if (e.Key.ToString().Equals("Return") == false)
                return;

            TextBox sourceTextBox = (TextBox)sender;

            string hslName = sourceTextBox.Name;
            
            if (int.TryParse(sourceTextBox.Text, out int value) == false)
                return;

            // An out-of-range entry is not applied. The re-sync rewrites the box with the current
            // value, discarding the typed text.
            if (value < 0 || value > 100)
            {
                LightnessSlider_Loaded(sender, e);
                return;
            }

            // The first letter of the box name picks the component, and any name that does not
            // start with H or S sets luminosity. For example, typing 50 in S sets Saturation to
            // 0.5.
            switch (hslName[0])
            {
                case 'H': hsl.Hue = value / 100f; break;
                case 'S': hsl.Saturation = value / 100f; break;
                default: hsl.Luminosity = value / 100f; break;
            }

            LightnessSlider_Loaded(sender, e);
        }

        private void RGB_TextBox_KeyEnter(object sender, KeyEventArgs e)
        {
            if (e.Key.ToString().Equals("Return") == false)
                return;

            TextBox sourceTextBox = (TextBox)sender;

            string rgbName = sourceTextBox.Name;

            if (int.TryParse(sourceTextBox.Text, out int value) == false)
                return;

            if (value < 0 || value > 255)
            {
                LightnessSlider_Loaded(sender, e);
                return;
            }

            // The current HSL is converted to RGB, one channel is replaced and the result is
            // converted back, so the other two channels keep their current values.
            Color col = hsl.ToRGB();

            switch (rgbName[0])
            {
                case 'R': col.R = (byte)value; break;
                case 'G': col.G = (byte)value; break;
                default:  col.B = (byte)value; break;
            }

            hsl = HSLColor.FromRGB(col.R, col.G, col.B);
            LightnessSlider_Loaded(sender, e);
        }

        private void Lightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isLoaded)
            {
                hsl.Luminosity = (float)LightnessSlider.Value / 100;
                updateColorUI();
            }
        }

        // Default slider area
        private void LightnessSlider_Loaded(object sender, RoutedEventArgs e)
        {
            // Pushes hsl onto the sliders and refreshes the UI, serving both for the initial load
            // and for the text-box re-sync. Once isLoaded is true, these assignments also trigger
            // the ValueChanged handlers, which write back the same values.
            HueSlider.Value = hsl.Hue * 100;
            SaturationSlider.Value = hsl.Saturation * 100;
            LightnessSlider.Value = hsl.Luminosity * 100;
            updateColorUI();

            isLoaded = true;
        }

        private void Saturation_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (isLoaded)
            {
                hsl.Saturation = (float)SaturationSlider.Value / 100;
                updateColorUI();
            }
        }

        private void HueSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The saturation gradient follows the hue even before loading, while hsl is updated
            // only afterwards.
            SaturationSlider.Background = new LinearGradientBrush(new GradientStopCollection
                        {
                            new GradientStop(Colors.Black, 0),
                            new GradientStop(HueSlider.SelectedColour, 1)
                        });
            
            if (isLoaded)
            {
                hsl.Hue = (float)HueSlider.Value / 100;
                updateColorUI();
            }
        }

        // Colorpalette Borders
        private void ColorClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ColorApply_Click(object sender, RoutedEventArgs e)
        {
            isApply = true;
            Close();
        }

        private void timeDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by the pressed element.
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}
