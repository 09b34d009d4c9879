/*
 * Runs a settings window that reads the hourglass timeout and four microphone thresholds from a
 * PanelDevice and writes edits back to it. It also lists audio output devices, ties a checkbox to
 * a per-user Windows startup entry, and switches UI culture. Each device action creates a fresh
 * PanelDevice first. If that device is not ready, the action closes the window through
 * SetClose_Click, which also saves the chosen language. The language code therefore persists only
 * when the window closes that way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Globalization;
using Microsoft.Win32;
using NAudio.CoreAudioApi;
using System.Collections.ObjectModel;

namespace GLOW2
{
    /// <summary>
    /// Setting.xaml 的互動邏輯
    /// </summary>
    public partial class Setting : Window
    {
        private PanelDevice device;
        private LangageFile langagefile;
        /// <summary>
        /// These four threshold TextBoxes are kept in order, so index i lines up with element i of
        /// the device's threshold array when loading and saving.
        /// </summary>
        private object[] level_text;
        private int selectIndex;
        /// <summary>
        /// This is the language code written by Setlang on close. Language_SelectionChanged sets
        /// it, and 0 stands for English.
        /// </summary>
        public int lang= 0; 

        public Setting(Collection<MMDevice> devices, int selectIndex)
        {
            InitializeComponent();
            this.selectIndex = selectIndex;
            langagefile = new LangageFile();
            Language.SelectedIndex = langagefile.Getlang();
            device = new PanelDevice(65280, 524);
            // Both Load calls run before the Get calls below, which fill the timeout and threshold
            // boxes.
            device.LoadHourglass();
            device.LoadMicThreshold();
            CounterText.Text = device.GetHourglassTimeout().ToString();
            level_text = new object[] { Threshold1, Threshold2, Threshold3, Threshold4 };
            ushort[] microphone = device.GetMicThreshold();
            for (int index = 0; index < 4; index++)
                ((TextBox)level_text[index]).Text = microphone[index].ToString();
            speakerComboBox.ItemsSource = devices;
            speakerComboBox.DisplayMemberPath = "DeviceFriendlyName";
            speakerComboBox.SelectedIndex = selectIndex;
            Language.SelectedIndex = langagefile.Getlang();
            // The per-user Run key is opened writable. The checkbox shows whether a "GLOW2" value
            // exists there.
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (rk.GetValue("GLOW2") != null)
            {
                StartupCheck.IsChecked = true;
            }
            else
            {
                StartupCheck.IsChecked = false;
            }
            rk.Close();
        }

        private void SetClose_Click(object sender, RoutedEventArgs e)
        {
           langagefile.Setlang(lang);
           Close();
        }

        private void SetRestoredefault(object sender, RoutedEventArgs e)
        {
            device = new PanelDevice(65280, 524);
            if (device.IsReady() == false)
            {
                SetClose_Click(sender, e);
                return;
            }
            // These are the default thresholds with a timeout of 1. Interval and picture are read
            // back from the device, so only the timeout changes.
            device.SetMicThreshold(400, 700, 1000, 2000);
            device.SetHourglass(1, (byte)device.GetHourglassInterval(),
                           (byte)device.GetHourglassPictureBM());
            CounterText.Text = "1";
            Threshold1.Text = "400";
            Threshold2.Text = "700";
            Threshold3.Text = "1000";
            Threshold4.Text = "2000";
        }

        private void MicLevelSave_Click(object sender, RoutedEventArgs e)
        {
            device = new PanelDevice(65280, 524);
            if (device.IsReady() == false)
            {
                SetClose_Click(sender, e);
                return;
            }
            this.Cursor = System.Windows.Input.Cursors.AppStarting;
            int check;
            ushort[] microphone = new ushort[4];
            int convertcount = 0;
            // Parsed values are counted, and the thresholds are sent only if all four parse. One
            // non-numeric box, such as "abc", leaves the device thresholds unchanged.
            for (int index = 0; index < 4; index++)
                if (int.TryParse(((TextBox)level_text[index]).Text, out check))
                {
                    microphone[index] = (ushort)check;
                    convertcount++;
                }
            if (convertcount == 4)
            {
                device.SetMicThreshold(microphone[0], microphone[1], microphone[2],
                    microphone[3]);
            }
            int timeout;
            // The timeout is handled separately from the thresholds, so thresholds may already be
            // saved when this check fails. For example, 0 or 61 shows the range message and
            // nothing is written.
            if (int.TryParse(CounterText.Text, out timeout))
            {
                if (timeout < 1 || timeout > 60)
                    MessageBox.Show("Number Must be during 1 to 60 !!");
                else
                {
                    device.SetHourglass((byte)timeout, (byte)device.GetHourglassInterval(),
                      (byte)device.GetHourglassPictureBM());
                }
            }
            else
                MessageBox.Show("Number Incorrect!!");
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            device = new PanelDevice(65280, 524);
            if (device.IsReady() == false)
            {
                SetClose_Click(sender, e);
                return;
            }
            // The choice is only stored here. The caller reads it through GetSpeakerIndex.
            selectIndex = speakerComboBox.SelectedIndex;
        }
        private void StartupCheck_Click(object sender, RoutedEventArgs e)
        {
            RegistryKey rk = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run", true);
            if (StartupCheck.IsChecked == true)
            {

                // The startup command is the executable in the application base directory,
                // followed by the "/1" argument.
                rk.SetValue("GLOW2", AppDomain.CurrentDomain.BaseDirectory + "GLOW2.exe /1");
                rk.Close();
            }
            else
            {
                // Passing false means no exception is thrown when the value is already absent.
                rk.DeleteValue("GLOW2", false);
                rk.Close();
            }
        }
        public int GetSpeakerIndex()
        {
            return this.selectIndex;
        }

        private void timeDisplay_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // This lets the user drag the window by this element.
            if (e.LeftButton == MouseButtonState.Pressed)
                this.DragMove();
        }
         private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            System.Windows.Controls.ComboBoxItem typeItem = Language.SelectedItem as System.Windows.Controls.ComboBoxItem;
            string value = typeItem.Content.ToString();
            // The selected item's culture name maps to a language code, and any name not listed
            // falls back to 0. The same name then builds the CultureInfo applied through
            // CulturesHelper.
            switch (value)
            {        
                 case "zh-TW": //繁體中文
                     lang = 1;
                     break;
                 case "zh-CN": //簡體中文
                     lang = 2;
                     break;
                 case "ja-JP":
                     lang = 3;
                     break;
                 case "es-ES":
                     lang = 4;
                     break;
                 case "fr-FR":
                     lang = 5;
                     break;
                 case "de-DE":
                     lang = 6;
                     break;
                 default: //英文
                    lang = 0;
                    break;                 
            }      
            CultureInfo ci = CultureInfo.CreateSpecificCulture(value);  
            CulturesHelper.ChangeCulture(ci); 
        }        
    }
   
}
