/*
 * Drives a USB lighting panel through PanelDevice. It opens the device, mirrors its mode, colour,
 * brightness, speed, fan and motherboard-input state in toggle buttons and overlays, and writes
 * user choices back. Control runs through three WinForms timers: open_timer retries the connection
 * every 500 ms, and once the device answers, open_Tick loads status, starts refresh_timer polling
 * every 1500 ms and prepares a one-shot editor_timer. Refresh_Tick compares fresh reads against
 * the last_* cache fields and calls update() only on a difference; update() itself reads several
 * cached fields, so they must be stored first. Handlers parse indices from the last letter or
 * digit of the clicked button's name.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace GLOW2
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Current panel handle, replaced by a new PanelDevice on every open_Tick attempt; handlers
        /// that call it assume open_Tick has already run at least once.
        /// </summary>
        private PanelDevice device;
        /// <summary>
        /// Polls the device every 1500 ms. It is created in open_Tick, so it stays null until the
        /// first successful open, which is why OnPowerChange checks it.
        /// </summary>
        private System.Windows.Forms.Timer refresh_timer;
        /// <summary>
        /// Retries opening the device every 500 ms until IsReady; it is restarted whenever the
        /// device is lost or the system resumes.
        /// </summary>
        private System.Windows.Forms.Timer open_timer;
        /// <summary>
        /// One-shot 100 ms delay that opens the picture editor after Edit_Click; its tick stops the
        /// timer before showing the dialog.
        /// </summary>
        private System.Windows.Forms.Timer editor_timer;
        /// <summary>
        /// Parallel to mask: both hold 11 entries indexed by mode 0..10 (letters A..K), and
        /// update() walks both with mode_button.Length.
        /// </summary>
        private object[] mode_button;
        /// <summary>
        /// Three slots per mode at index mode*3 + colour id, aligned slot for slot with
        /// border_button; mode B fills its three slots with the same B0 control.
        /// </summary>
        private object[] mode_choose_button;
        /// <summary>
        /// Highlight borders matching mode_choose_button by index; SetMode_Click shows border i
        /// whenever choose button i is checked.
        /// </summary>
        private object[] border_button;
        /// <summary>
        /// Overlay grids, one per mode; only the grid of the selected mode is made visible.
        /// </summary>
        private object[] mask;
        /// <summary>
        /// Seven brightness buttons. Buttons 0..level are checked, so device level 2 checks the
        /// first three.
        /// </summary>
        private object[] light_button;
        private object[] speed_button;
        /// <summary>
        /// Ten buttons for PWM levels 3..12, at index level minus 3.
        /// </summary>
        private object[] fan_button;
        /// <summary>
        /// Audio capture used by mode 3, started only while that mode is active; a DeviceCount() of
        /// zero swaps ModeD for ModenoD.
        /// </summary>
        private AudioSpectrum wave;
        /// <summary>
        /// Speaker chosen for loopback capture; passed to the Setting dialog and read back from it.
        /// </summary>
        private int speaker_index;
        /// <summary>
        /// The last_* fields and colormode hold values last seen on the device; Refresh_Tick
        /// compares them with fresh reads to decide whether to redraw.
        /// </summary>
        private int last_mode;
        private int last_speed;
        private int last_light;
        /// <summary>
        /// Motherboard-input flag. update() reads it to choose between the MB0, MB1 and MB3
        /// overlays.
        /// </summary>
        private int last_MB;
        /// <summary>
        /// PWM-input flag. update() enables FanControl_button only when it is non-zero.
        /// </summary>
        private int last_MBPWM;
        /// <summary>
        /// Colour id of last_mode, compared as part of change detection.
        /// </summary>
        private int colormode;
        private int last_lightoff;
        /// <summary>
        /// Fan PWM level, compared only for versions above 8192.
        /// </summary>
        private int last_PWM;
        /// <summary>
        /// Mouse mode for which a popup was last shown. It starts at 0, so a first read of 0 shows
        /// nothing.
        /// </summary>
        private int oldmouse;
        /// <summary>
        /// Data source: non-zero makes update() show the motherboard-control panel.
        /// </summary>
        private int last_mblight;
        /// <summary>
        /// PWM bypass: non-zero makes update() check FanControl_button.
        /// </summary>
        private int last_mbpwm;

        /// <summary>
        /// The tray icon is visible from construction, so the single-instance notice can use it.
        /// </summary>
        private System.Windows.Forms.NotifyIcon nIcon = new System.Windows.Forms.NotifyIcon() { Icon = Properties.Resources.GLOWicon, Visible = true };
        /// <summary>
        /// Tray menu with a single Exit item, attached by SetupTrayMenu.
        /// </summary>
        private System.Windows.Forms.ContextMenu nIconMenu = new System.Windows.Forms.ContextMenu();
        private System.Windows.Forms.MenuItem nIconMenuItem1 = new System.Windows.Forms.MenuItem();

        public MainWindow()
        {
            // The control arrays below are built before any timer exists, since update() and every
            // handler index them.
            InitializeComponent();
            // Shows the assembly version in the versionnum label.
            versionnum.Content = Assembly.GetExecutingAssembly().GetName().Version;
            // SystemEvents raises power changes process-wide; this routes suspend and resume to
            // OnPowerChange.
            SystemEvents.PowerModeChanged += new PowerModeChangedEventHandler(OnPowerChange);
            mode_button = new object[] { ModeA, ModeB, ModeC, ModeD, ModeE, ModeF, ModeG, ModeH, ModeI, ModeJ, ModeK };
            light_button = new object[] { LightLV1, LightLV2, LightLV3, LightLV4, LightLV5, LightLV6, LightLV7 };
            speed_button = new object[] { SpeedLV1, SpeedLV2, SpeedLV3, SpeedLV4, SpeedLV5, SpeedLV6, SpeedLV7 };
            fan_button = new object[] { FanLV0, FanLV1, FanLV2, FanLV3, FanLV4, FanLV5, FanLV6, FanLV7, FanLV8, FanLV9 };
            mode_choose_button = new object[]
            {
                ModeButtonA0, ModeButtonA1, ModeButtonA2,
                ModeButtonB0, ModeButtonB0, ModeButtonB0,
                ModeButtonC0, ModeButtonC1, ModeButtonC2,
                ModeButtonD0, ModeButtonD1, ModeButtonD2,
                ModeButtonE0, ModeButtonE1, ModeButtonE2,
                ModeButtonF0, ModeButtonF1, ModeButtonF2,
                ModeButtonG0, ModeButtonG1, ModeButtonG2,
                ModeButtonH0, ModeButtonH1, ModeButtonH2,
                ModeButtonI0, ModeButtonI1, ModeButtonI2,
                ModeButtonJ0, ModeButtonJ1, ModeButtonJ2,
                ModeButtonK0, ModeButtonK1, ModeButtonK2
            };
            border_button = new object[]
            {
                ModeBorderA0, ModeBorderA1, ModeBorderA2,
                ModeBorderB0, ModeBorderB0, ModeBorderB0,
                ModeBorderC0, ModeBorderC1, ModeBorderC2,
                ModeBorderD0, ModeBorderD1, ModeBorderD2,
                ModeBorderE0, ModeBorderE1, ModeBorderE2,
                ModeBorderF0, ModeBorderF1, ModeBorderF2,
                ModeBorderG0, ModeBorderG1, ModeBorderG2,
                ModeBorderH0, ModeBorderH1, ModeBorderH2,
                ModeBorderI0, ModeBorderI1, ModeBorderI2,
                ModeBorderJ0, ModeBorderJ1, ModeBorderJ2,
                ModeBorderK0, ModeBorderK1, ModeBorderK2
            };
            mask = new object[] { A, B, C, D, E, F, G, H, I, J, K };

            // Single-instance guard by process name. A second copy shows a tray balloon for 3 s,
            // removes its icon and exits with code 1.
            string processName = Process.GetCurrentProcess().ProcessName;
            // GetProcessesByName includes this process, so a length above 1 means another process
            // with the same name is running.
            Process[] processes = Process.GetProcessesByName(processName);
            if (processes.Length > 1)
            {
                nIcon.ShowBalloonTip(3000, Properties.Resources.jump, Properties.Resources.notice, System.Windows.Forms.ToolTipIcon.None);
                // Blocks the constructor while the balloon is showing, before the icon is removed
                // and the process exits.
                System.Threading.Thread.Sleep(3000);
                nIcon.Visible = false;
                nIcon.Dispose();
                WindowState = WindowState.Normal;
                Environment.Exit(1);
            }

            // The open loop starts at once; the first attempt comes with the first tick after 500
            // ms.
            open_timer = new System.Windows.Forms.Timer();
            open_timer.Interval = 500;
            open_timer.Tick += new EventHandler(open_Tick);
            open_timer.Enabled = true;
            open_timer.Start();

            // GetCommandLineArgs puts the program path first, so a length of 2 means exactly one
            // argument of any value, which starts the window hidden in the tray.
            string[] args = Environment.GetCommandLineArgs();
            if (args.Length == 2)
            {
                WindowState = WindowState.Minimized;
                SetupTrayMenu();
                Hide();
            }
        }

        /// <summary>
        /// Handlers are attached once: later calls from Close_button find nIconMenu already
        /// attached and return, so the double-click and Exit handlers are not added twice.
        /// </summary>
        private void SetupTrayMenu()
        {
            if (nIcon.ContextMenu == nIconMenu)
                return;
            nIcon.DoubleClick += new EventHandler(NotifyIcon1_Click);
            nIconMenuItem1.Index = 0;
            nIconMenuItem1.Text = Properties.Resources.Exit;
            nIconMenu.MenuItems.Add(nIconMenuItem1);
            nIconMenuItem1.Click += new EventHandler(nIconMenuItem1_Click);
            nIcon.ContextMenu = nIconMenu;
        }

        /// <summary>
        /// Restores the hidden window from the tray and brings it to the front.
        /// </summary>
        private void NotifyIcon1_Click(object sender, EventArgs e)
        {
            Show();
            WindowState = WindowState.Normal;
            Activate();
        }

        /// <summary>
        /// Hides and disposes the tray icon before ending the process with code 0, so no stale icon
        /// remains.
        /// </summary>
        private void nIconMenuItem1_Click(object sender, EventArgs e)
        {
            nIcon.Visible = false;
            nIcon.Dispose();
            Environment.Exit(0);
        }

        /// <summary>
        /// Redraws panel state: labels, level buttons, fan controls (only for versions above 8192),
        /// mode selection and motherboard overlays. Light, speed, mode and fan level come from
        /// device getters; the motherboard and bypass parts come from the last_* cache, so they are
        /// only as current as the last store.
        /// </summary>
        private void update()
        {
            int index;
            // Labels for PWM levels 3..12 at index level minus 3: level 5 gives "46%", level 12
            // gives "Turbo".
            string[] fanText = new string[] { "28%", "37%", "46%", "55%", "64%", "73%", "82%", "91%", "100%", "Turbo" };

            Label lightLabel = (Label)MainWindow1.FindName("lightvalue");
            // Device light counts from 0, so light 2 shows "LV3"; values -1 and -2 are shown as
            // LV0 instead.
            lightLabel.Content = "LV" + (device.GetLight() + 1).ToString();
            if (device.GetLight() == -2 || device.GetLight() == -1)
            {
                lightLabel.Content = "LV0";
            }
            Label speedLabel = (Label)MainWindow1.FindName("speedvalue");
            speedLabel.Content = "LV" + (device.GetSpeed() + 1).ToString();

            // Fan controls are handled only for versions above 8192.
            if (device.GetVer() > 8192)
            {
                // With bypass set, the fan level label is replaced by the motherboard fan
                // indicators.
                if (device.GetPwmBypass() != 1)
                {
                    Fanvalue.Visibility = Visibility.Visible;
                    FanMB.Visibility = Visibility.Hidden;
                    MBButton.Visibility = Visibility.Hidden;
                    Label fanLabel = (Label)MainWindow1.FindName("Fanvalue");
                    // Level 12 (Turbo) draws the label orange; other levels are blue-grey.
                    if (device.GetPwmLevel() != 12)
                        Fanvalue.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF8299A6"));
                    else
                        Fanvalue.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFF48B2C"));
                    fanLabel.Content = fanText[device.GetPwmLevel() - 3];
                }
                else
                {
                    Fanvalue.Visibility = Visibility.Hidden;
                    FanMB.Visibility = Visibility.Visible;
                    MBButton.Visibility = Visibility.Visible;
                    FanControl_button.IsChecked = true;
                }
                // Checks fan buttons 0..level-3 and clears the rest: level 3 checks only FanLV0,
                // level 12 checks all ten.
                for (index = 0; index <= device.GetPwmLevel() - 3; index++)
                    ((ToggleButton)fan_button[index]).IsChecked = true;
                for (; index < fan_button.Length; index++)
                    ((ToggleButton)fan_button[index]).IsChecked = false;
                // Both states come from cached fields: enabled when a PWM input was seen, checked
                // while bypass is on.
                FanControl_button.IsEnabled = last_MBPWM != 0;
                FanControl_button.IsChecked = last_mbpwm != 0;
            }

            // A light of -1 leaves this loop without checking anything, so all seven buttons are
            // then cleared.
            for (index = 0; index <= device.GetLight(); index++)
                ((ToggleButton)light_button[index]).IsChecked = true;
            for (; index < light_button.Length; index++)
                ((ToggleButton)light_button[index]).IsChecked = false;

            for (index = 0; index <= device.GetSpeed(); index++)
                ((ToggleButton)speed_button[index]).IsChecked = true;
            // Clears up to 7, the fixed number of speed buttons.
            for (; index < 7; index++)
                ((ToggleButton)speed_button[index]).IsChecked = false;

            // Hides every border first so that only the border of the current mode is shown below.
            for (int i = 0; i < border_button.Length; i++)
                ((Border)border_button[i]).Visibility = Visibility.Hidden;

            int mode = device.GetMode();
            int colorId = device.GetModeColorId(mode);
            // Mode 0 maps to 'A' (65), mode 3 to 'D'; the letter plus the colour id names the
            // border, so mode 3 with colour 1 gives "ModeBorderD1".
            char modeLetter = Convert.ToChar(mode + 65);
            ModeEdit.IsChecked = false;
            for (int i = 0; i < mode_button.Length; i++)
            {
                ((ToggleButton)mode_button[i]).IsChecked = false;
                ((Grid)mask[i]).Visibility = Visibility.Hidden;
            }
            // Mode 11 is the creation mode set by Creation_Click. It has no mode button, mask or
            // border, so only ModeEdit is checked.
            if (mode == 11)
            {
                ModeEdit.IsChecked = true;
                updateMask();
            }
            else
            {
                // Any other mode is used directly as an index into mode_button and mask, which
                // expects 0..10.
                Edit.Visibility = Visibility.Hidden;
                ((ToggleButton)mode_button[mode]).IsChecked = true;
                ((Grid)mask[mode]).Visibility = Visibility.Visible;
                Border modeBorder = (Border)MainWindow1.FindName("ModeBorder" + modeLetter.ToString() + colorId.ToString());
                modeBorder.Visibility = Visibility.Visible;
            }

            // With no motherboard input MB0 is shown; with input and data source set, MB3, the
            // motherboard-control panel and USBNonePanel are shown; with input and source 0, MB1
            // is shown.
            if (last_MB == 0)
            {
                MB0.Visibility = Visibility.Visible;
                Data2.Visibility = Visibility.Visible;
                MB3.Visibility = Visibility.Hidden;
                MB1.Visibility = Visibility.Hidden;
                Data1.Visibility = Visibility.Hidden;
                MBControll.Visibility = Visibility.Hidden;
                USBNonePanel.Visibility = Visibility.Hidden;
            }
            else if (last_mblight != 0)
            {
                MBControll.Visibility = Visibility.Visible;
                USBNonePanel.Visibility = Visibility.Visible;
                MB3.Visibility = Visibility.Visible;
                Data1.Visibility = Visibility.Visible;
                MB1.Visibility = Visibility.Hidden;
                MB0.Visibility = Visibility.Hidden;
                Data2.Visibility = Visibility.Hidden;
            }
            else
            {
                MB1.Visibility = Visibility.Visible;
                Data2.Visibility = Visibility.Visible;
                MB3.Visibility = Visibility.Hidden;
                MB0.Visibility = Visibility.Hidden;
                Data1.Visibility = Visibility.Hidden;
                MBControll.Visibility = Visibility.Hidden;
                USBNonePanel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Hides every mode mask and the Edit button; the signature matches a timer Tick handler.
        /// </summary>
        private void Hidden_Tick(object sender, EventArgs e)
        {
            for (int i = 0; i < mask.Length; i++)
                ((Grid)mask[i]).Visibility = Visibility.Hidden;
            Edit.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Polling step. A lost device is closed and handed back to open_timer. Otherwise,
        /// depending on version, it compares the cache with fresh reads and on any difference
        /// redraws and starts or stops audio capture. Versions 256 to 8191 compare fewer fields and
        /// show the fanunable overlay; the mouse popup is checked only above 8192.
        /// </summary>
        private void Refresh_Tick(object sender, EventArgs e)
        {
            if (!device.IsReady())
            {
                // Polling stops before the reopen loop takes over, so only open_timer works on the
                // device until it is ready again.
                device.Close();
                refresh_timer.Stop();
                USBNonePanel.Visibility = Visibility.Visible;
                open_timer.Start();
                Set_button.IsEnabled = false;
            }
            else if (device.GetVer() > 8192)
            {
                fanunable.Visibility = Visibility.Hidden;
                // Any single difference triggers a redraw. colormode is compared with the colour
                // id of the cached mode, not the current one; a mode change is caught through
                // last_mode.
                if (last_mode != device.GetMode() || last_speed != device.GetSpeed() || last_light != device.GetLight()
                    || last_MBPWM != device.GetPwmIn() || last_MB != device.GetMotherboardIn()
                    || colormode != device.GetModeColorId(last_mode) || last_PWM != device.GetPwmLevel()
                    || last_lightoff != device.GetLightOff() || last_mblight != device.GetDataSource()
                    || last_mbpwm != device.GetPwmBypass())
                {
                    // last_lightoff is stored in both branches, but the other fields only while
                    // lights are on. If the flag is 1, the overlay shows and update() is skipped.
                    // A differing field then keeps this test true on later ticks. Once the flag
                    // returns to 0, the next tick stores everything and redraws.
                    last_lightoff = device.GetLightOff();
                    if (last_lightoff == 1)
                    {
                        LightClose.Visibility = Visibility.Visible;
                        USBNonelight.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LightClose.Visibility = Visibility.Hidden;
                        USBNonelight.Visibility = Visibility.Hidden;
                        // The cache is stored before update(), which reads last_MB, last_MBPWM,
                        // last_mbpwm and last_mblight.
                        last_mode = device.GetMode();
                        last_speed = device.GetSpeed();
                        last_light = device.GetLight();
                        last_MBPWM = device.GetPwmIn();
                        last_MB = device.GetMotherboardIn();
                        colormode = device.GetModeColorId(last_mode);
                        last_PWM = device.GetPwmLevel();
                        last_mbpwm = device.GetPwmBypass();
                        last_mblight = device.GetDataSource();
                        update();
                        // Mode 3 is the mode that runs audio capture. With no capture device,
                        // ModenoD stands in for ModeD and is checked and disabled.
                        if (device.GetMode() == 3)
                        {
                            wave.Start();
                            if (wave.DeviceCount() == 0)
                            {
                                ModenoD.IsChecked = true;
                                ModenoD.IsEnabled = false;
                                ModenoD.Visibility = Visibility.Visible;
                                ModeD.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            // Outside mode 3, ModenoD stays enabled and unchecked when no capture
                            // device exists, and capture is stopped.
                            if (wave.DeviceCount() == 0)
                            {
                                ModenoD.IsChecked = false;
                                ModenoD.IsEnabled = true;
                                ModenoD.Visibility = Visibility.Visible;
                                ModeD.Visibility = Visibility.Hidden;
                            }
                            wave.Stop();
                        }
                        Set_button.IsEnabled = true;
                    }
                }
                // Runs on every tick of this branch, changed or not; ShowMouseStatus returns early
                // when the mode is unchanged.
                ShowMouseStatus();
            }
            else if (device.GetVer() < 8192 && device.GetVer() > 255)
            {
                // These versions have no fan support, so PWM level, PWM input and bypass are
                // neither compared nor cached.
                fanunable.Visibility = Visibility.Visible;
                if (last_mode != device.GetMode() || last_speed != device.GetSpeed() || last_light != device.GetLight()
                    || last_MB != device.GetMotherboardIn() || colormode != device.GetModeColorId(last_mode)
                    || last_lightoff != device.GetLightOff() || last_mblight != device.GetDataSource())
                {
                    // Same light-off handling as the branch above: the other fields are stored and
                    // redrawn only while the flag is 0.
                    last_lightoff = device.GetLightOff();
                    if (last_lightoff == 1)
                    {
                        LightClose.Visibility = Visibility.Visible;
                        USBNonelight.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        LightClose.Visibility = Visibility.Hidden;
                        USBNonelight.Visibility = Visibility.Hidden;
                        last_mode = device.GetMode();
                        last_speed = device.GetSpeed();
                        last_light = device.GetLight();
                        last_MB = device.GetMotherboardIn();
                        colormode = device.GetModeColorId(last_mode);
                        last_mblight = device.GetDataSource();
                        update();
                        if (device.GetMode() == 3)
                        {
                            wave.Start();
                            if (wave.DeviceCount() == 0)
                            {
                                ModenoD.IsChecked = true;
                                ModenoD.IsEnabled = false;
                                ModenoD.Visibility = Visibility.Visible;
                                ModeD.Visibility = Visibility.Hidden;
                            }
                        }
                        else
                        {
                            if (wave.DeviceCount() == 0)
                            {
                                ModenoD.IsChecked = false;
                                ModenoD.IsEnabled = true;
                                ModenoD.Visibility = Visibility.Visible;
                                ModeD.Visibility = Visibility.Hidden;
                            }
                            wave.Stop();
                        }
                        Set_button.IsEnabled = true;
                    }
                }
            }
        }

        /// <summary>
        /// Stops itself first so the 100 ms tick fires only once, then opens Editpic modally.
        /// refresh_timer stays stopped until the dialog closes.
        /// </summary>
        private void editor_Start_Tick(object sender, EventArgs e)
        {
            editor_timer.Stop();
            Editpic editWindow = new Editpic();
            editWindow.ShowDialog();
            Edit.IsChecked = false;
            refresh_timer.Start();
            // Clears the transferring text set in Edit_Click and shows Data_UsbNo again.
            Data.Content = "";
            Data_UsbNo.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Builds a fresh PanelDevice on each tick and checks IsReady. On success it stops
        /// retrying, loads status, seeds part of the cache, sets the device clock and redraws. It
        /// then builds a new AudioSpectrum, refresh_timer and editor_timer, replacing any left from
        /// an earlier connection. On failure it shows the disconnected overlays and keeps retrying.
        /// </summary>
        private void open_Tick(object sender, EventArgs e)
        {
            device = new PanelDevice(65280, 524);
            if (device.IsReady())
            {
                USBNonePanel.Visibility = Visibility.Hidden;
                USBNOright.Visibility = Visibility.Hidden;
                open_timer.Stop();
                device.LoadStatus();
                // Only mode, speed, light and motherboard input are cached here; the other last_*
                // fields keep earlier values, so the first Refresh_Tick may find a difference and
                // redraw again.
                last_mode = device.GetMode();
                last_speed = device.GetSpeed();
                last_light = device.GetLight();
                last_MB = device.GetMotherboardIn();
                device.SetRTC();
                update();
                wave = new AudioSpectrum();
                // The speaker index is read from the new capture object, so after each reconnect
                // it follows AudioSpectrum's choice.
                speaker_index = wave.GetSpeakerIndex();

                refresh_timer = new System.Windows.Forms.Timer();
                refresh_timer.Interval = 1500;
                refresh_timer.Tick += new EventHandler(Refresh_Tick);
                refresh_timer.Enabled = true;
                refresh_timer.Start();

                editor_timer = new System.Windows.Forms.Timer();
                // Created stopped; only Edit_Click starts it.
                editor_timer.Interval = 100;
                editor_timer.Tick += new EventHandler(editor_Start_Tick);
                editor_timer.Enabled = false;
                editor_timer.Stop();

                // Same mode 3 audio handling as in Refresh_Tick, applied at connect time.
                if (device.GetMode() == 3)
                {
                    wave.Start();
                    if (wave.DeviceCount() == 0)
                    {
                        ModenoD.IsChecked = true;
                        ModenoD.IsEnabled = false;
                        ModenoD.Visibility = Visibility.Visible;
                        ModeD.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    if (wave.DeviceCount() == 0)
                    {
                        ModenoD.IsChecked = false;
                        ModenoD.IsEnabled = true;
                        ModenoD.Visibility = Visibility.Visible;
                        ModeD.Visibility = Visibility.Hidden;
                    }
                    wave.Stop();
                }
                Set_button.IsEnabled = true;
                // Clears the disconnected message shown by the failure branch.
                Data_UsbNo.Content = " ";
            }
            else
            {
                Set_button.IsEnabled = false;
                USBNonePanel.Visibility = Visibility.Visible;
                USBNOright.Visibility = Visibility.Visible;
                Data_UsbNo.Content = Properties.Resources.Devicedisconnected;
            }
        }

        /// <summary>
        /// Hides every mode mask; used for creation mode 11, which has no mask of its own.
        /// </summary>
        private void updateMask()
        {
            for (int i = 0; i < mask.Length; i++)
                ((Grid)mask[i]).Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// The close button minimises to the tray and hides the window; the process keeps running
        /// with the tray icon shown.
        /// </summary>
        private void Close_button(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
            SetupTrayMenu();
            Hide();
            nIcon.Visible = true;
        }

        private void Minimi_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        /// <summary>
        /// Selects a mode from the last letter of the sender's name and keeps that mode's stored
        /// colour. "ModeD" gives 68 - 65 = 3, and with colour id 1 it checks ModeButtonD1, shows
        /// ModeBorderD1 and mask 3, then sends SetMode(3, 1).
        /// </summary>
        private void Mode_Click(object sender, RoutedEventArgs e)
        {
            // Capture stops here; Refresh_Tick starts it again when it next records a change while
            // mode 3 is set.
            wave.Stop();
            Edit.IsChecked = false;
            Edit.Visibility = Visibility.Hidden;
            ModeEdit.IsChecked = false;
            // ModeD or ModenoD is shown depending on whether any capture device exists.
            if (wave.DeviceCount() == 0)
            {
                ModeD.Visibility = Visibility.Hidden;
                ModenoD.Visibility = Visibility.Visible;
            }
            else
            {
                ModeD.Visibility = Visibility.Visible;
                ModenoD.Visibility = Visibility.Hidden;
            }

            for (int i = 0; i < mode_button.Length; i++)
                ((ToggleButton)mode_button[i]).IsChecked = false;
            ((ToggleButton)sender).IsChecked = true;

            string name = ((ToggleButton)sender).Name;
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            // UTF-8 bytes are indexed by character count, which lines up because the button names
            // are single-byte ASCII.
            int modeIndex = nameBytes[name.Length - 1] - 65;
            int colorId = device.GetModeColorId(modeIndex);

            for (int i = 0; i < mode_choose_button.Length; i++)
                ((ToggleButton)mode_choose_button[i]).IsChecked = false;
            for (int i = 0; i < border_button.Length; i++)
                ((Border)border_button[i]).Visibility = Visibility.Hidden;

            ToggleButton chooseButton = (ToggleButton)MainWindow1.FindName("ModeButton" + name[name.Length - 1].ToString() + colorId.ToString());
            chooseButton.IsChecked = true;
            Border chooseBorder = (Border)MainWindow1.FindName("ModeBorder" + name[name.Length - 1].ToString() + colorId.ToString());
            chooseBorder.Visibility = Visibility.Visible;

            for (int i = 0; i < mask.Length; i++)
                ((Grid)mask[i]).Visibility = Visibility.Hidden;
            ((Grid)mask[modeIndex]).Visibility = Visibility.Visible;
            device.SetMode(modeIndex, colorId);
        }

        /// <summary>
        /// Switches to creation mode 11 with colour 0, shows the Edit button and clears every mode
        /// button and mask.
        /// </summary>
        private void Creation_Click(object sender, RoutedEventArgs e)
        {
            Edit.Visibility = Visibility.Visible;
            wave.Stop();
            for (int i = 0; i < mode_button.Length; i++)
                ((ToggleButton)mode_button[i]).IsChecked = false;
            for (int i = 0; i < mask.Length; i++)
                ((Grid)mask[i]).Visibility = Visibility.Hidden;
            ((ToggleButton)sender).IsChecked = true;
            device.SetMode(11, 0);
        }

        /// <summary>
        /// Opens Setting modally with the capture device list and current speaker. After it closes,
        /// a different index moves loopback capture to that speaker.
        /// </summary>
        private void Set_Click(object sender, RoutedEventArgs e)
        {
            Setting settingWindow = new Setting(wave.devices, speaker_index);
            settingWindow.ShowDialog();
            if (settingWindow.GetSpeakerIndex() != speaker_index)
            {
                speaker_index = settingWindow.GetSpeakerIndex();
                wave.ChangeSpeakerLoopback(speaker_index);
            }
        }

        /// <summary>
        /// The name gives mode and colour: in "ModeButtonC2", 'C' second to last gives 67 - 65 = 2
        /// and the final '2' gives 50 - 48 = 2, so SetMode(2, 2) is sent.
        /// </summary>
        private void SetMode_Click(object sender, RoutedEventArgs e)
        {
            string name = ((ToggleButton)sender).Name;
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            int modeIndex = nameBytes[name.Length - 2] - 65;
            int colorId = nameBytes[name.Length - 1] - 48;
            if (wave.DeviceCount() == 0)
            {
                ModeD.Visibility = Visibility.Hidden;
                ModenoD.Visibility = Visibility.Visible;
            }
            for (int i = 0; i < mode_choose_button.Length; i++)
            {
                ((ToggleButton)mode_choose_button[i]).IsChecked = false;
                ((Border)border_button[i]).Visibility = Visibility.Hidden;
            }
            ((ToggleButton)sender).IsChecked = true;
            // After everything is cleared, this shows the border of each checked slot, which is
            // the sender's; for mode B the shared B0 control sits in all three slots.
            for (int i = 0; i < mode_choose_button.Length; i++)
            {
                if (((ToggleButton)mode_choose_button[i]).IsChecked == true)
                {
                    ((Border)border_button[i]).Visibility = Visibility.Visible;
                }
            }
            device.SetMode(modeIndex, colorId);
        }

        /// <summary>
        /// Button names end in the 1-based level: "LightLV4" gives 52 - 48 = 4, checks buttons
        /// 0..3, clears the rest and sends SetLight(3), since the device counts from 0. update()
        /// then redraws from the device value.
        /// </summary>
        private void LightLV_Checked(object sender, RoutedEventArgs e)
        {
            int index;
            string name = ((ToggleButton)sender).Name;
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            int level = nameBytes[name.Length - 1] - 48;
            for (index = 0; index < level; index++)
                ((ToggleButton)light_button[index]).IsChecked = true;
            for (; index < light_button.Length; index++)
                ((ToggleButton)light_button[index]).IsChecked = false;
            device.SetLight(level - 1);
            update();
        }

        private void SpeedLV_Click(object sender, RoutedEventArgs e)
        {
            int index;
            string name = ((ToggleButton)sender).Name;
            byte[] nameBytes = Encoding.UTF8.GetBytes(name);
            // Same name parsing as LightLV_Checked: "SpeedLV3" gives 3, device level 2.
            int level = nameBytes[name.Length - 1] - 48;
            for (index = 0; index < level; index++)
                ((ToggleButton)speed_button[index]).IsChecked = true;
            for (; index < speed_button.Length; index++)
                ((ToggleButton)speed_button[index]).IsChecked = false;
            device.SetSpeed(level - 1);
            update();
        }

        /// <summary>
        /// Steps brightness up by one; update() then reads the resulting level back from the
        /// device.
        /// </summary>
        private void Lightup_Click(object sender, RoutedEventArgs e)
        {
            device.SetLightUpDown(1);
            update();
        }

        private void Lightdown_Click(object sender, RoutedEventArgs e)
        {
            device.SetLightUpDown(-1);
            update();
        }

        /// <summary>
        /// Steps speed up by one and redraws from the value the device reports.
        /// </summary>
        private void Speedup_Click(object sender, RoutedEventArgs e)
        {
            device.SetSpeedUpDown(1);
            update();
        }

        private void Speeddown_Click(object sender, RoutedEventArgs e)
        {
            device.SetSpeedUpDown(-1);
            update();
        }

        /// <summary>
        /// Stops polling and shows the transferring text, then leaves opening the editor to
        /// editor_timer so this click handler returns first.
        /// </summary>
        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            refresh_timer.Stop();
            Data_UsbNo.Visibility = Visibility.Hidden;
            Data.Content = Properties.Resources.Datatransferring;
            editor_timer.Start();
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
        /// On suspend, the panel handle is closed and audio capture and polling stop. The null
        /// checks cover a suspend before the panel was ever opened. On resume the device is
        /// treated as disconnected and reopened through open_timer.
        /// </summary>
        private void OnPowerChange(object s, PowerModeChangedEventArgs e)
        {
            switch (e.Mode)
            {
                case PowerModes.Resume:
                    USBNonePanel.Visibility = Visibility.Visible;
                    open_timer.Start();
                    break;
                case PowerModes.Suspend:
                    if (device != null)
                        device.Close();
                    if (wave != null)
                        wave.Stop();
                    if (refresh_timer != null)
                        refresh_timer.Stop();
                    break;
            }
        }

        /// <summary>
        /// Shows a topmost MouseON or MouseOFF popup owned by this window, only when the mouse mode
        /// differs from oldmouse. Mode 1 counts as on and any other value as off. oldmouse is
        /// updated afterwards, so each change produces one popup.
        /// </summary>
        private void ShowMouseStatus()
        {
            int mouseMode = device.GetMouseMode();
            if (oldmouse == mouseMode)
                return;
            if (mouseMode == 1)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MouseON mouseOn = new MouseON();
                    mouseOn.Topmost = true;
                    mouseOn.Owner = this;
                    mouseOn.Show();
                }));
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    MouseOFF mouseOff = new MouseOFF();
                    mouseOff.Topmost = true;
                    mouseOff.Owner = this;
                    mouseOff.Show();
                }));
            }
            oldmouse = mouseMode;
        }

        /// <summary>
        /// Clears the device light-off flag and hides the overlays at once; the next Refresh_Tick
        /// sees the flag change and redraws.
        /// </summary>
        private void BrightOFF_Cliclk(object sender, RoutedEventArgs e)
        {
            device.SetLightOff(0);
            LightClose.Visibility = Visibility.Hidden;
            USBNonelight.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Steps fan PWM down by one; update() redraws the label and buttons from the new level.
        /// </summary>
        private void Fandown_Click(object sender, RoutedEventArgs e)
        {
            device.SetFanPwmUpDown(-1);
            update();
        }

        private void Fanup_Click(object sender, RoutedEventArgs e)
        {
            device.SetFanPwmUpDown(1);
            update();
        }

        /// <summary>
        /// Toggles the data source between 0 and 1. Switching to 1 needs source 0 and motherboard
        /// input exactly 1; any other non-zero input resets to 0. With no input, the MB0 indicators
        /// are shown and nothing is sent. changeMB_Button is unchecked on every path, so it acts as
        /// a push button.
        /// </summary>
        private void Change_Click(object sender, RoutedEventArgs e)
        {
            int dataSource = device.GetDataSource();
            int motherboardIn = device.GetMotherboardIn();
            if (motherboardIn != 0)
            {
                if (dataSource == 0 && motherboardIn == 1)
                {
                    device.SetDataSource(1);
                    MB3.Visibility = Visibility.Visible;
                    Data1.Visibility = Visibility.Visible;
                    Data2.Visibility = Visibility.Hidden;
                    MB1.Visibility = Visibility.Hidden;
                    MB0.Visibility = Visibility.Hidden;
                    MBControll.Visibility = Visibility.Visible;
                    USBNonePanel.Visibility = Visibility.Visible;
                    changeMB_Button.IsChecked = false;
                }
                else
                {
                    device.SetDataSource(0);
                    Data2.Visibility = Visibility.Visible;
                    Data1.Visibility = Visibility.Hidden;
                    // The input is read again after the write to choose between MB1 and MB0.
                    if (device.GetMotherboardIn() == 1)
                    {
                        MB1.Visibility = Visibility.Visible;
                        MB0.Visibility = Visibility.Hidden;
                    }
                    else
                    {
                        MB0.Visibility = Visibility.Visible;
                        MB1.Visibility = Visibility.Hidden;
                    }
                    MB3.Visibility = Visibility.Hidden;
                    MBControll.Visibility = Visibility.Hidden;
                    USBNonePanel.Visibility = Visibility.Hidden;
                    changeMB_Button.IsChecked = false;
                }
            }
            else
            {
                MB0.Visibility = Visibility.Visible;
                Data2.Visibility = Visibility.Visible;
                Data1.Visibility = Visibility.Hidden;
                MB3.Visibility = Visibility.Hidden;
                MB1.Visibility = Visibility.Hidden;
                changeMB_Button.IsChecked = false;
            }
        }

        /// <summary>
        /// Toggles PWM bypass when a PWM input is present. Bypass 1 shows the motherboard fan
        /// indicators in place of the level label; bypass 0 restores the label and redraws. Without
        /// an input the button is just unchecked and nothing is sent.
        /// </summary>
        private void FanControl_Click(object sender, RoutedEventArgs e)
        {
            int pwmIn = device.GetPwmIn();
            int pwmBypass = device.GetPwmBypass();
            if (pwmIn != 0)
            {
                FanControl_button.IsEnabled = true;
                if (pwmBypass == 0)
                {
                    device.SetPwmBypass(1);
                    FanControl_button.IsChecked = true;
                    FanMB.Visibility = Visibility.Visible;
                    MBButton.Visibility = Visibility.Visible;
                    Fanvalue.Visibility = Visibility.Hidden;
                }
                else
                {
                    device.SetPwmBypass(0);
                    FanControl_button.IsChecked = false;
                    FanMB.Visibility = Visibility.Hidden;
                    MBButton.Visibility = Visibility.Hidden;
                    Fanvalue.Visibility = Visibility.Visible;
                    update();
                }
            }
            else
            {
                FanControl_button.IsChecked = false;
            }
        }

        /// <summary>
        /// Restores device defaults, reloads status and redraws. The last_* cache is untouched, so
        /// the next Refresh_Tick also redraws if the defaults changed any compared value.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            device.Updatedefault();
            device.LoadStatus();
            update();
        }
    }
}
