/*
 * A WPF window for editing four 8-by-18 pixel pictures and the hourglass settings held by a
 * PanelDevice. The constructor loads frame 0 and the hourglass settings from the device. ShowUI
 * paints the pixel buttons from the device's pixel buffer and builds a de-duplicated palette of up
 * to 32 colors. Edits only change button backgrounds. Switching frames caches the grid in
 * savePictureData and reloads the grid from that cache or from the device. The update bitmask
 * marks pending work: bits 0–3 mark edited frames and bit 4 marks hourglass changes.
 * SavetoRom_Check pushes the flagged frames back through SetPixel/WritePicture/SavePictures, and
 * EditClose_Click asks before closing while anything is pending.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Win32;
using System.IO;


namespace GLOW2
{
    /// <summary>
    /// Editpic.xaml 的互動邏輯
    /// </summary>
    public partial class Editpic : Window
    {
        public Editpic()
        {
            InitializeComponent();
            // A checked SavetoRom is the "nothing pending" state; every edit handler below
            // unchecks it.
            SavetoRom.IsChecked = true;
            // Bitmask of unsaved work: bit i (values 1, 2, 4, 8) means frame i was edited, and 16
            // means the hourglass frame set or interval changed.
            update = 0;
            device = new PanelDevice(0xFF00, 524);
            // Fills the device's pixel buffer with frame 0; ShowUI later reads that buffer through
            // GetPixel.
            device.ReadPicture(0);

            // Must run before GetHourglassPictureBM and GetHourglassInterval are read at the end
            // of the constructor.
            device.LoadHourglass();
            
            fCheckBox = new object[] { CheckBoxframe1, CheckBoxframe2, CheckBoxframe3, CheckBoxframe4 };
            // Indexed [row, column]. Letters A–R are rows y 0–17 and digits 0–7 are columns x 0–7.
            // PixelButton_Click relies on this naming to find a clicked button's position.
            pixels = new object[,] 
            {
                {PixelA0, PixelA1, PixelA2, PixelA3, PixelA4, PixelA5, PixelA6, PixelA7},
                {PixelB0, PixelB1, PixelB2, PixelB3, PixelB4, PixelB5, PixelB6, PixelB7},
                {PixelC0, PixelC1, PixelC2, PixelC3, PixelC4, PixelC5, PixelC6, PixelC7},
                {PixelD0, PixelD1, PixelD2, PixelD3, PixelD4, PixelD5, PixelD6, PixelD7},
                {PixelE0, PixelE1, PixelE2, PixelE3, PixelE4, PixelE5, PixelE6, PixelE7},
                {PixelF0, PixelF1, PixelF2, PixelF3, PixelF4, PixelF5, PixelF6, PixelF7},
                {PixelG0, PixelG1, PixelG2, PixelG3, PixelG4, PixelG5, PixelG6, PixelG7},
                {PixelH0, PixelH1, PixelH2, PixelH3, PixelH4, PixelH5, PixelH6, PixelH7},
                {PixelI0, PixelI1, PixelI2, PixelI3, PixelI4, PixelI5, PixelI6, PixelI7},
                {PixelJ0, PixelJ1, PixelJ2, PixelJ3, PixelJ4, PixelJ5, PixelJ6, PixelJ7},
                {PixelK0, PixelK1, PixelK2, PixelK3, PixelK4, PixelK5, PixelK6, PixelK7},
                {PixelL0, PixelL1, PixelL2, PixelL3, PixelL4, PixelL5, PixelL6, PixelL7},
                {PixelM0, PixelM1, PixelM2, PixelM3, PixelM4, PixelM5, PixelM6, PixelM7},
                {PixelN0, PixelN1, PixelN2, PixelN3, PixelN4, PixelN5, PixelN6, PixelN7},
                {PixelO0, PixelO1, PixelO2, PixelO3, PixelO4, PixelO5, PixelO6, PixelO7},
                {PixelP0, PixelP1, PixelP2, PixelP3, PixelP4, PixelP5, PixelP6, PixelP7},
                {PixelQ0, PixelQ1, PixelQ2, PixelQ3, PixelQ4, PixelQ5, PixelQ6, PixelQ7},
                {PixelR0, PixelR1, PixelR2, PixelR3, PixelR4, PixelR5, PixelR6, PixelR7}
            };
            // The slots are filled in order, and palette_last counts how many are in use; only
            // slots below palette_last hold real palette colors.
            palette_color = new object[]
            {
                PaletteColorButton00, PaletteColorButton01, PaletteColorButton02, 
                PaletteColorButton03, PaletteColorButton04, PaletteColorButton05, 
                PaletteColorButton06, PaletteColorButton07, PaletteColorButton08,
                PaletteColorButton09, PaletteColorButton10, PaletteColorButton11,
                PaletteColorButton12, PaletteColorButton13, PaletteColorButton14,
                PaletteColorButton15, PaletteColorButton16, PaletteColorButton17,
                PaletteColorButton18, PaletteColorButton19, PaletteColorButton20,
                PaletteColorButton21, PaletteColorButton22, PaletteColorButton23,
                PaletteColorButton24, PaletteColorButton25, PaletteColorButton26,
                PaletteColorButton27, PaletteColorButton28, PaletteColorButton29,
                PaletteColorButton30, PaletteColorButton31    
            };
            palette_border_color = new object[]
            {
                PaletteColorBorder00, PaletteColorBorder01, PaletteColorBorder02,
                PaletteColorBorder03, PaletteColorBorder04, PaletteColorBorder05,
                PaletteColorBorder06, PaletteColorBorder07, PaletteColorBorder08,
                PaletteColorBorder09, PaletteColorBorder10, PaletteColorBorder11,
                PaletteColorBorder12, PaletteColorBorder13, PaletteColorBorder14,
                PaletteColorBorder15, PaletteColorBorder16, PaletteColorBorder17,
                PaletteColorBorder18, PaletteColorBorder19, PaletteColorBorder20,
                PaletteColorBorder21, PaletteColorBorder22, PaletteColorBorder23,
                PaletteColorBorder24, PaletteColorBorder25, PaletteColorBorder26,
                PaletteColorBorder27, PaletteColorBorder28, PaletteColorBorder29,
                PaletteColorBorder30, PaletteColorBorder31      
            };
            frame_button = new object[] {Frame0, Frame1, Frame2, Frame3};
            // Slot 0 is null so that tool ids 1–3, parsed from the button names, index directly;
            // tool 0 means "no tool" and is never used as an index.
            tool_button = new object[] { null, Tool1, Tool2, Tool3 };
            // 4 frames × 144 pixels, each entry a 3-byte RGB array at frame*144 + y*8 + x. A null
            // at frame*144 means that frame has not been cached yet.
            savePictureData = new byte[4 * 18 * 8][];
            currentFrameId = 0;
            palette_last = 0;
            current_palette = 0;
            // Needs the control arrays, currentFrameId and the palette counters set above, so it
            // has to come after them.
            ShowUI();
            // Bit i selects frame i for the hourglass loop; for example, a value of 5 checks the
            // first and third frame check boxes.
            int hourglass_bitmap = device.GetHourglassPictureBM();
            for(int i=0;i<4;i++)
            {
                if((hourglass_bitmap & (1 << i))!=0)
                    ((CheckBox)fCheckBox[i]).IsChecked = true;
                else
                    ((CheckBox)fCheckBox[i]).IsChecked = false;
            }
            // Shows the interval as stored on the device; IntervalTextBox_PreviewKeyUp compares
            // against this value to detect edits.
            IntervalTextBox.Text = device.GetHourglassInterval().ToString();
        }


        //load pixel color into each pixel button. Builds palette.
        void ShowUI()
        {
            // Walks all 144 cells row by row and copies each device pixel onto its button.
            for (int y = 0; y < 18; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    // Returns R, G, B bytes in that order, as the FromRgb call below uses them.
                    byte[] color = device.GetPixel(y, x);
                    ((ToggleButton)pixels[y,x]).Background = new SolidColorBrush(Color.FromRgb(color[0], color[1], color[2]));
                    //add to palette, if color is new to the palette
                    if (!FindPalette(color) && palette_last < 32)
                    {
                        ((ToggleButton)palette_color[palette_last]).Background = new SolidColorBrush(Color.FromRgb(color[0], color[1], color[2]));

                        palette_last++;
                    }


                }
            }

            //adjust displays
            //initialize
            ((ToggleButton)frame_button[currentFrameId]).IsChecked = true;
            // Leaves exactly one frame button checked, undoing the toggle a click gave to any
            // other.
            for (int i = 0; i < 4; i++)
                if (!(i == currentFrameId))
                    ((ToggleButton)frame_button[i]).IsChecked = false;
            ((ToggleButton)palette_color[current_palette]).IsChecked = true;
            ((Border)palette_border_color[current_palette]).Visibility = Visibility.Visible;

            //load tools
            if (current_tool > 0)
                ((ToggleButton)tool_button[current_tool]).IsChecked = true;
           
        }

        /// <summary>
        /// Applies the active tool to the clicked pixel button; the click is ignored when no tool
        /// is selected.
        /// </summary>
        private void PixelButton_Click(object sender, RoutedEventArgs e)
        {
            if (current_tool == 0)
                return;
            SavetoRom.IsChecked = false;
            // Marks only the frame being edited; on frame 2 this sets the bit with value 4.
            update |= (1 << currentFrameId);
            string ButtonString = ((ToggleButton)sender).Name;
            byte[] PixelButton = System.Text.Encoding.UTF8.GetBytes(ButtonString);
            // The name ends in a row letter, then a column digit: "PixelC5" gives row 2, column 5.
            char column = (char)(PixelButton[ButtonString.Length - 1] - '0');
            // The name must end in exactly one letter and one digit; these values are then used
            // directly as array indexes.
            char row = (char)(PixelButton[ButtonString.Length - 2] - 'A');
            if (current_tool == 3) //using paint bucket to fill color
            {
                // Colors are compared by the brush's string form, so two distinct brush objects
                // with the same color count as equal.
                original_color = ((ToggleButton)pixels[row, column]).Background.ToString();
                fill_color = ((ToggleButton)palette_color[current_palette]).Background;
                // Skips the fill when the colors match. Otherwise filled cells would still match
                // original_color and FloodingColor would recurse without end.
                if (fill_color.ToString() != original_color)
                    FloodingColor(column, row);
            }
            else if (current_tool == 2) //using pen and eraser to change color
            {
                ((ToggleButton)sender).Background = new SolidColorBrush(Color.FromRgb(0, 0, 0));
            }
            else
            {
                ((ToggleButton)sender).Background = ((ToggleButton)palette_color[current_palette]).Background;
            }
        }


        /// <summary>
        /// Opens the color editor seeded with this palette button's color. On apply it assigns a
        /// new brush instead of changing the old one, so pixels already painted with the old brush
        /// keep their color.
        /// </summary>
        private void Color_Click(object sender, MouseButtonEventArgs e)
        {
            ToggleButton button = (ToggleButton)sender;
            // Assumes the background is a SolidColorBrush, which every brush assigned in this
            // class is.
            Color c = ((SolidColorBrush)button.Background).Color;

            Colorpalette colorpalette = new Colorpalette(c.R, c.G, c.B);
            colorpalette.ShowDialog();
            if (colorpalette.isApply)
            {
                button.Background = new SolidColorBrush(colorpalette.hsl.ToRGB());
            }
        }

        /// <summary>
        /// Makes the clicked palette button the current color and moves the highlight border to it.
        /// </summary>
        private void ChooseColor_Click(object sender, RoutedEventArgs e)
        {
            string ButtonString = ((ToggleButton)sender).Name;
            byte[] PaletteButton = System.Text.Encoding.UTF8.GetBytes(ButtonString);
            // Reads the two trailing digits; "PaletteColorButton07" gives 0*10 + 7 = 7.
            int PaletteIndex = (PaletteButton[ButtonString.Length - 2] - '0') * 10 + (PaletteButton[ButtonString.Length - 1] - '0');
            current_palette = PaletteIndex;
            //clean previous choice
            for (int i = 0; i < palette_color.Length; i++)
            {
                ((ToggleButton)palette_color[i]).IsChecked = false;
                ((Border)palette_border_color[i]).Visibility = Visibility.Hidden;
            }

            //display choice
            ((ToggleButton)sender).IsChecked = true;
            ((Border)palette_border_color[PaletteIndex]).Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Switches the grid to another frame, caching the outgoing frame's pixels first so no
        /// edits are lost.
        /// </summary>
        private void ChangeFrame_Click(object sender, RoutedEventArgs e)
        {
            string ButtonString = ((ToggleButton)sender).Name;
            byte[] FrameButton = System.Text.Encoding.UTF8.GetBytes(ButtonString);
            // "Frame2" gives frame 2; this relies on a single trailing digit.
            char nextFrameId = (char)(FrameButton[ButtonString.Length - 1] - '0');

            //display choice
            ((ToggleButton)frame_button[currentFrameId]).IsChecked = true;
            // Runs before the frame changes, so it re-checks the current frame. Clicking the
            // current frame therefore leaves it selected and returns; a real switch is re-marked
            // later by ShowUI.
            for (int i = 0; i < 4; i++)
                if (!(i == currentFrameId))
                    ((ToggleButton)frame_button[i]).IsChecked = false;            

            if (nextFrameId == currentFrameId)
                return;
            // Copies the visible grid into the cache for the outgoing frame, whether or not that
            // frame was edited.
            for (int y = 0; y < 18; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    Color c = ((SolidColorBrush)((ToggleButton)pixels[y, x]).Background).Color;
                    savePictureData[currentFrameId * 144 + y * 8 + x] = new byte[] { c.R, c.G, c.B };
                }
            }
            currentFrameId = nextFrameId;
            // A frame that was never cached is read from the device; a cached frame is pushed into
            // the device buffer so ShowUI reads the edited pixels.
            if (savePictureData[currentFrameId * 144] == null)
                device.ReadPicture(nextFrameId);
            else
            {
                for (int y = 0; y < 18; y++)
                {
                    for (int x = 0; x < 8; x++)
                        device.SetPixel(y, x, savePictureData[currentFrameId * 144 + y * 8 + x]);
                }
            }
            // The palette is rebuilt from the new frame's colors. Old slot backgrounds beyond the
            // new count remain, but FindPalette ignores them.
            palette_last = 0;
            ShowUI();

            // Clears the tool so the first click on the new frame does not paint.
            current_tool = 0;
            Tool1.IsChecked = false;
            Tool2.IsChecked = false;
            Tool3.IsChecked = false;
            this.Cursor = Cursors.Arrow;          
        }


        /// <summary>
        /// Closes at once when nothing is pending; otherwise the window closes only if the
        /// SaveYesNo dialog reports true.
        /// </summary>
        private void EditClose_Click(object sender, RoutedEventArgs e)
        {
            if (update > 0)
            {
                SaveYesNo saveYesNo = new SaveYesNo();
                saveYesNo.ShowDialog();
                if (saveYesNo.GetReturnRom())
                {
                    saveYesNo.Close();
                    Close();
                }
            }
            else
                Close();
           
        }

        /// <summary>
        /// Resets all four frames from 01.bmp–04.bmp beside the executable, mapped in order to
        /// frames 0–3, after a confirmation.
        /// </summary>
        private void Restoredefault_Click(object sender, RoutedEventArgs e)
        {       
            string baseDir = AppDomain.CurrentDomain.BaseDirectory;
            string[] defaultPictures = new string[]{  
                baseDir + "01.bmp", 
                baseDir + "02.bmp", 
                baseDir + "03.bmp", 
                baseDir + "04.bmp"
            };
            YesorNo rdyesorno = new YesorNo();
            rdyesorno.ShowDialog();
            if (rdyesorno.GetResult())
            {
                for (int i = 0; i < 4; i++)
                {
                    // Only the top-left 8×18 pixels are read, so each file must be at least that
                    // size.
                    System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(defaultPictures[i]);

                    for (int y = 0; y < 18; y++)
                    {
                        for (int x = 0; x < 8; x++)
                        {
                            // System.Drawing's GetPixel takes the column first, the reverse of the
                            // pixels array's [y, x].
                            System.Drawing.Color color = bitmap.GetPixel(x, y);
                            byte[] colorbyte = new byte[] { color.R, color.G, color.B };
                            savePictureData[i * 144 + y * 8 + x] = colorbyte;
                            // Every frame goes into the cache, but only the frame on screen is
                            // repainted; the others appear when switched to.
                            if (i == currentFrameId)
                                ((ToggleButton)pixels[y, x]).Background = new SolidColorBrush(System.Windows.Media.Color.FromRgb(color.R, color.G, color.B));
                            // The palette is appended to without a reset, so colors from all four
                            // images accumulate up to the 32-slot limit.
                            if (!FindPalette(colorbyte) && palette_last < 32)
                            {
                                ((ToggleButton)palette_color[palette_last]).Background = new SolidColorBrush(Color.FromRgb(colorbyte[0], colorbyte[1], colorbyte[2]));
                                palette_last++;
                            }
                        }
                    }
                    // After the loop all four frame bits are set, so update is at least 15.
                    update |= (1 << i);
                    bitmap.Dispose();
                }
                // Setting IsChecked here raises no Click, so bit 16 is not set. SavetoRom_Check
                // still writes the hourglass settings because update is already non-zero.
                CheckBoxframe1.IsChecked = CheckBoxframe2.IsChecked = CheckBoxframe3.IsChecked = CheckBoxframe4.IsChecked = true;
                SavetoRom.IsChecked = false;
            }
        }

        /// <summary>
        /// Selects tool 1, 2 or 3 from the button name's trailing digit, unchecks the previous tool
        /// and sets the matching cursor.
        /// </summary>
        private void ChooseTool_Click(object sender, RoutedEventArgs e)
        {
            string ButtonString = ((ToggleButton)sender).Name;
            byte[] ToolButton = System.Text.Encoding.UTF8.GetBytes(ButtonString);
            char next_tool = (char)( ToolButton[ButtonString.Length - 1] - '0');
            if (current_tool > 0)
                ((ToggleButton)tool_button[current_tool]).IsChecked = false;

            current_tool = next_tool;         
            ((ToggleButton)tool_button[current_tool]).IsChecked = true;
            
            // Pen uses the system pen cursor, while the eraser and bucket cursors come from
            // resource bytes.
            if (current_tool == 1)
                this.Cursor = Cursors.Pen;
            else if (current_tool == 2)
            {
                this.Cursor = Eraser;
            }
            else if (current_tool == 3)
            {
                this.Cursor = Paint;
            }
            else
                this.Cursor = Cursors.Arrow;
        }

        /// <summary>
        /// Imports an image into the current frame only, reading its top-left 8×18 pixels; smaller
        /// images cannot supply every pixel.
        /// </summary>
        private void Openfile_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openfileDialog = new OpenFileDialog()
            {
                Title = "Open Image",
                Filter = "BMP Files (*.bmp)|*.bmp; *.gif; *.jpg; *.jpeg; *.png; "
            };
            // ShowDialog returns a nullable bool, which is cast here; cancel returns without any
            // change.
            if ((bool)openfileDialog.ShowDialog() == false)
            {
                return;
            }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(openfileDialog.FileName);
            // Resets the palette count, the tool and the palette index, so the palette is rebuilt
            // only from the imported image's colors.
            palette_last = 0;
            current_tool = 0;
            current_palette = 0;
            for (int y = 0; y < 18; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    System.Drawing.Color color = bitmap.GetPixel(x, y);
                    byte[] colorbyte = new byte[] { color.R, color.G, color.B };
                    ((ToggleButton)pixels[y, x]).Background = new SolidColorBrush(Color.FromRgb(colorbyte[0], colorbyte[1], colorbyte[2]));
                    if (!FindPalette(colorbyte) && palette_last < 32)
                    {
                        ((ToggleButton)palette_color[palette_last]).Background = new SolidColorBrush(Color.FromRgb(colorbyte[0], colorbyte[1], colorbyte[2]));
                        palette_last++;
                    }
                }
            }
            bitmap.Dispose();
            SavetoRom.IsChecked = false;
            // Only the current frame is marked; the cache is updated when the frame changes or is
            // saved.
            update |= (1 << currentFrameId);
        }

        /// <summary>
        /// After confirmation, blacks out the current frame by writing to the device buffer and
        /// then repainting from it through ShowUI.
        /// </summary>
        private void Delect_Click(object sender, RoutedEventArgs e)
        {
            YesorNo yesorno = new YesorNo();
            yesorno.ShowDialog();
            if (yesorno.GetResult())
            {
                byte[] color = new byte[] { 0, 0, 0 };
                for (int y = 0; y < 18; y++)
                {
                    for (int x = 0; x < 8; x++)
                        device.SetPixel(y, x, color);
                }
                // palette_last is not reset here, so black is appended only if it is not already
                // in the palette.
                ShowUI();
                update |= (1 << currentFrameId);
            }
            // Clears the delete button's toggle whether or not the user confirmed.
            deletTool.IsChecked = false;
            SavetoRom.IsChecked = false;           
        }

        /// <summary>
        /// Exports the visible grid as an 8×18 BMP. Pending flags and the device are untouched.
        /// </summary>
        private void Savefile_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog savefileDialog = new SaveFileDialog()
            {
                Title = "Save Image",
                Filter = "BMP Files (*.bmp)|*.bmp;"
            };
            if ((bool)savefileDialog.ShowDialog() == false)
            {
                return;
            }
            System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(8, 18);

            for (int y = 0; y < 18; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    Color color = ((SolidColorBrush)((ToggleButton)pixels[y, x]).Background).Color;
                    // FromArgb with three arguments gives a fully opaque color.
                    bitmap.SetPixel(x, y, System.Drawing.Color.FromArgb(color.R, color.G, color.B));
                }
            }
            bitmap.Save(savefileDialog.FileName, System.Drawing.Imaging.ImageFormat.Bmp);
            bitmap.Dispose();
        }

        /// <summary>
        /// Writes pending hourglass settings and edited frames to the device, then resets tools and
        /// flags.
        /// </summary>
        private void SavetoRom_Check(object sender, RoutedEventArgs e)
        {
            this.Cursor = Cursors.AppStarting;
            if (update > 0)
            {
                int HourglassBitmap = 0;
                int HourglassInterval;
                // On a parse failure it returns before anything is written, so the pending flags
                // stay set.
                if (!int.TryParse(IntervalTextBox.Text, out HourglassInterval))
                {
                    MessageBox.Show("Can not parse interval value!");
                    return;
                }
                for (int i = 0; i < 4; i++)
                    if ((bool)((CheckBox)fCheckBox[i]).IsChecked)
                        HourglassBitmap |= (1 << i);
                // The byte casts keep only the low 8 bits; an interval of 300 is sent as 44. The
                // timeout is read back and re-sent unchanged.
                device.SetHourglass((byte)device.GetHourglassTimeout(), (byte)HourglassInterval, (byte)HourglassBitmap);             
               
                // Caches the visible frame first, since it may never have been cached if no frame
                // switch happened.
                for (int y = 0; y < 18; y++)
                {
                    for (int x = 0; x < 8; x++)
                    {
                        Color c = ((SolidColorBrush)((ToggleButton)pixels[y, x]).Background).Color;
                        savePictureData[currentFrameId * 144 + y * 8 + x] = new byte[] { c.R, c.G, c.B };
                    }
                }
                for (int frame = 0; frame < 4; frame++)
                {
                    // A frame is written only if it is both cached and flagged. The device buffer
                    // is reused as staging, loaded with each frame's pixels before its
                    // WritePicture.
                    if (savePictureData[frame * 144] != null && (update & (1 << frame)) != 0)
                    {
                        for (int y = 0; y < 18; y++)
                        {
                            for (int x = 0; x < 8; x++)
                                device.SetPixel(y, x, savePictureData[frame * 144 + y * 8 + x]);
                        }
                        device.WritePicture(frame);
                    }
                }
                // Only the frame bits (mask 15) trigger SavePictures; a hourglass-only change (16)
                // skips it.
                if ((update & 15) != 0)
                    device.SavePictures();
                update = 0;                   
            }   
            
            current_tool = 0;
            SavetoRom.IsChecked = true;
            Tool1.IsChecked = false;
            Tool2.IsChecked = false;
            Tool3.IsChecked = false;
            this.Cursor = Cursors.Arrow;
        }


        /// <summary>
        /// Linear search over the filled slots only; returns true when a slot's RGB matches the
        /// first three bytes of color.
        /// </summary>
        private bool FindPalette(byte[] color)
        {
            for (int i = 0; i < palette_last; i++)
            {
                Color colortemp = ((SolidColorBrush)((ToggleButton)palette_color[i]).Background).Color;
                if (colortemp.R == color[0] && colortemp.G == color[1] && colortemp.B == color[2])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Recursive four-neighbour fill. Each call recolors its cell before recursing, so a cell
        /// is entered at most once while fill_color differs from original_color, and the depth is
        /// bounded by 144 cells.
        /// </summary>
        private void FloodingColor(int x, int y)
        {
            if (x >= 0 && x < 8 && y >= 0 && y < 18)
                if (((ToggleButton)pixels[y, x]).Background.ToString() == original_color)
                {
                    ((ToggleButton)pixels[y, x]).Background = fill_color;
                    FloodingColor(x + 1, y);
                    FloodingColor(x - 1, y);
                    FloodingColor(x, y + 1);
                    FloodingColor(x, y - 1);
                }
        }
        /// <summary>
        /// Paints the clicked control with the current palette brush, only with the pen tool. It
        /// does not set an update bit.
        /// </summary>
        private void FanColor_Click(object sender, RoutedEventArgs e)
        {
            if (current_tool == 1)
            {
                ((ToggleButton)sender).Background = ((ToggleButton)palette_color[current_palette]).Background;
            }
        }

        /// <summary>
        /// Lets the window be dragged by this element while the left button is held.
        /// </summary>
        private void timeDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }


        /// <summary>
        /// Keeps at least one frame in the hourglass loop. If this click left all four unchecked,
        /// the clicked box is re-checked and the ChooseOne hint is shown. Either way, bit 16 is
        /// flagged.
        /// </summary>
        private void CheckBoxframe_Click(object sender, RoutedEventArgs e)
        {
            int nCheck = 0;
            for (int i = 0; i < 4; i++)
            {
                if ((bool)((CheckBox)fCheckBox[i]).IsChecked == false)
                {
                    nCheck++;
                }
            }
            if (nCheck == 4)
            {
                ((CheckBox)sender).IsChecked = true; // loop: at least one time frame
                ChooseOne.Visibility = Visibility.Visible;
            }
            else
            {
                ChooseOne.Visibility = Visibility.Hidden;
            }
            SavetoRom.IsChecked = false;
            update |= 16;
        }

        /// <summary>
        /// Flags bit 16 only when the text parses to a number that differs from the device
        /// interval; "05" against 5 differs as text but not as a number, so nothing is flagged.
        /// </summary>
        private void IntervalTextBox_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (device.GetHourglassInterval().ToString() != IntervalTextBox.Text)
            {
                int temp;
                if (int.TryParse(IntervalTextBox.Text, out temp))
                {
                    if (temp != device.GetHourglassInterval())
                    {
                        SavetoRom.IsChecked = false;
                        update |= 16;
                    }
                }
            }
        }

        private PanelDevice device;	//面板裝置控制物件
        private int currentFrameId;  //目前在修改哪個圖框(0~3)
        private object[] palette_color; //32個調色盤按鈕
        private object[] palette_border_color; //32個調色盤顏色框
        private object[] fCheckBox; //時間軸CheckBoxing
        private object[,] pixels;//144個像素按鈕
        private object[] frame_button;//4個圖框按鈕
        private object[] tool_button;//3個工具按鈕
        private int palette_last; //已使用之顏色數量
        private int current_palette; //目前使用調色盤之索引
        private int current_tool;//目前工具為何
        private Brush fill_color; //油漆桶的顏色
        /// <summary>
        /// Built once per window from embedded resource bytes and assigned as the window cursor in
        /// ChooseTool_Click.
        /// </summary>
        private Cursor Eraser = CursorHelper.FromByteArray(GLOW2.Properties.Resources.eraser);
        private Cursor Paint = CursorHelper.FromByteArray(GLOW2.Properties.Resources.paint);
        private string original_color;
        /// <summary>
        /// Per-frame RGB cache, laid out as described at its allocation in the constructor.
        /// </summary>
        private byte[][] savePictureData;
        private int update;

        public sealed class CursorHelper
        {
            private CursorHelper() { }

            /// <summary>
            /// Wraps the resource bytes in a MemoryStream and builds a WPF Cursor from it.
            /// </summary>
            public static Cursor FromByteArray(byte[] array)
            {
                using (var ms = new MemoryStream(array))
                {
                    return new Cursor(ms);
                }
            }
        }
    }
}
