// Stand-in for the USB LED panel and its HID handle (a device, not rebuilt). It emulates one panel
// per process, shared by every HIDDevice opened with the panel's ids, keeps the panel's state and
// answers the reports that PanelDevice sends. Replies and status reports are delivered at once,
// on the thread that wrote.
using System;
using System.Collections.Generic;

namespace GLOW2
{
    class HIDDevice
    {
        public const ushort PanelVid = 0xFF00;
        public const ushort PanelPid = 524;

        public struct ProductInfo
        {
            public int versionNumber;
        }

        public delegate void dataReceivedEvent(byte[] message);
        public event dataReceivedEvent dataReceived;
        public ProductInfo productInfo;

        private static readonly List<HIDDevice> openHandles = new List<HIDDevice>();
        private static readonly EmulatedPanel panel = new EmulatedPanel();
        private static bool plugged = true;
        // Counts the times the panel was plugged in; a handle works only while the panel stays
        // plugged in since it was opened.
        private static int plugCount;
        private readonly int openedAt = -1;
        private bool closed;

        public HIDDevice(ushort vid, ushort pid, bool useAsyncReads)
        {
            if (vid == PanelVid && pid == PanelPid && plugged)
            {
                openedAt = plugCount;
                productInfo.versionNumber = EmulatedPanel.Version;
                lock (openHandles)
                    openHandles.Add(this);
            }
        }

        public bool deviceConnected
        {
            get { return openedAt == plugCount && plugged && !closed; }
        }

        /// <summary>
        /// Plugs the emulated panel in or out. Unplugging loses the pictures that were written but
        /// not saved, as a power cut does.
        /// </summary>
        public static bool Plugged
        {
            get { return plugged; }
            set
            {
                if (plugged && !value)
                    panel.PowerOff();
                if (!plugged && value)
                    plugCount++;
                plugged = value;
            }
        }

        /// <summary>
        /// The panel's state, for reading what the program sent to it.
        /// </summary>
        public static EmulatedPanel Panel
        {
            get { return panel; }
        }

        /// <summary>
        /// Presses the panel's mouse-mode button: the mode toggles and every handle is told.
        /// </summary>
        public static void PressMouseButton()
        {
            byte[] status;
            lock (panel)
            {
                panel.MouseMode ^= 1;
                status = panel.StatusReport();
            }
            Broadcast(status);
        }

        public void write(byte[] data)
        {
            if (!deviceConnected)
                return;
            byte[] reply, status = null;
            bool changed;
            lock (panel)
            {
                reply = panel.Handle(data, out changed);
                if (changed)
                    status = panel.StatusReport();
            }
            if (reply != null)
                Receive(reply);
            if (status != null)
                Broadcast(status);
        }

        public void close()
        {
            closed = true;
            lock (openHandles)
                openHandles.Remove(this);
        }

        private void Receive(byte[] report)
        {
            dataReceivedEvent handler = dataReceived;
            if (handler != null)
                handler((byte[])report.Clone());
        }

        private static void Broadcast(byte[] report)
        {
            HIDDevice[] handles;
            lock (openHandles)
            {
                openHandles.RemoveAll(handle => !handle.deviceConnected);
                handles = openHandles.ToArray();
            }
            foreach (HIDDevice handle in handles)
                handle.Receive(report);
        }
    }

    /// <summary>
    /// The emulated panel: status, colour per mode, hourglass, microphone thresholds, four
    /// pictures, clock and last spectrum, in the report layout of PanelDevice.
    /// </summary>
    class EmulatedPanel
    {
        public const int Version = 0x2105;

        public int Mode, Speed, Light, LightOff, PwmLevel, PwmIn = 1, MotherboardIn = 1, DataSource, PwmBypass, MouseMode;
        public int[] ModeColorId = new int[12];
        public byte HourglassTimeout, HourglassInterval, HourglassBitmap;
        public ushort[] MicThreshold = new ushort[4];
        public byte[][] Frames = new byte[4][];
        public byte[][] SavedFrames = new byte[4][];
        public DateTime Clock;
        public byte[] Spectrum = new byte[8];

        public EmulatedPanel()
        {
            for (int frame = 0; frame < 4; frame++)
            {
                Frames[frame] = new byte[PanelDevice.FrameBytes];
                SavedFrames[frame] = new byte[PanelDevice.FrameBytes];
            }
            FactoryDefaults();
        }

        public void FactoryDefaults()
        {
            Mode = 0;
            Speed = 3;
            Light = 6;
            LightOff = 0;
            PwmLevel = 7;
            DataSource = 0;
            PwmBypass = 0;
            for (int i = 0; i < ModeColorId.Length; i++)
                ModeColorId[i] = 0;
            HourglassTimeout = 1;
            HourglassInterval = 5;
            HourglassBitmap = 1;
            MicThreshold = new ushort[] { 400, 700, 1000, 2000 };
        }

        public void PowerOff()
        {
            for (int frame = 0; frame < 4; frame++)
                SavedFrames[frame].CopyTo(Frames[frame], 0);
        }

        public byte[] StatusReport()
        {
            byte[] report = NewReport(PanelDevice.CmdStatus);
            report[2] = (byte)Mode;
            report[3] = (byte)Speed;
            report[4] = (byte)Light;
            report[5] = (byte)LightOff;
            report[6] = (byte)PwmLevel;
            report[7] = (byte)PwmIn;
            report[8] = (byte)MotherboardIn;
            report[9] = (byte)DataSource;
            report[10] = (byte)PwmBypass;
            report[11] = (byte)MouseMode;
            for (int i = 0; i < ModeColorId.Length; i++)
                report[12 + i] = (byte)ModeColorId[i];
            return report;
        }

        /// <summary>
        /// Carries out one report. Returns the reply to the handle that wrote, if any; changed
        /// tells that the status changed, so every handle is sent a status report.
        /// </summary>
        public byte[] Handle(byte[] data, out bool changed)
        {
            changed = true;
            byte[] reply;
            switch (data[1])
            {
                case PanelDevice.CmdStatus:
                    changed = false;
                    return StatusReport();
                case PanelDevice.CmdSetMode:
                    Mode = Math.Min((int)data[2], 11);
                    // Mode 1 and the custom mode have a single colour.
                    ModeColorId[Mode] = Mode == 1 || Mode == 11 ? 0 : Math.Min((int)data[3], 2);
                    break;
                case PanelDevice.CmdSetLight:
                    Light = Clamp(data[2], 0, 6);
                    break;
                case PanelDevice.CmdLightUpDown:
                    Light = Clamp(Light + (sbyte)data[2], 0, 6);
                    break;
                case PanelDevice.CmdSetSpeed:
                    Speed = Clamp(data[2], 0, 6);
                    break;
                case PanelDevice.CmdSpeedUpDown:
                    Speed = Clamp(Speed + (sbyte)data[2], 0, 6);
                    break;
                case PanelDevice.CmdFanUpDown:
                    PwmLevel = Clamp(PwmLevel + (sbyte)data[2], 3, 12);
                    break;
                case PanelDevice.CmdLightOff:
                    LightOff = data[2] != 0 ? 1 : 0;
                    break;
                case PanelDevice.CmdDataSource:
                    DataSource = data[2] != 0 ? 1 : 0;
                    break;
                case PanelDevice.CmdPwmBypass:
                    PwmBypass = data[2] != 0 ? 1 : 0;
                    break;
                case PanelDevice.CmdDefault:
                    FactoryDefaults();
                    break;
                case PanelDevice.CmdRtc:
                    changed = false;
                    Clock = new DateTime(2000 + data[2], data[3], data[4], data[5], data[6], data[7]);
                    break;
                case PanelDevice.CmdSpectrum:
                    changed = false;
                    Array.Copy(data, 2, Spectrum, 0, 8);
                    break;
                case PanelDevice.CmdGetHourglass:
                    changed = false;
                    reply = NewReport(data[1]);
                    reply[2] = HourglassTimeout;
                    reply[3] = HourglassInterval;
                    reply[4] = HourglassBitmap;
                    return reply;
                case PanelDevice.CmdSetHourglass:
                    changed = false;
                    HourglassTimeout = data[2];
                    HourglassInterval = data[3];
                    HourglassBitmap = data[4];
                    break;
                case PanelDevice.CmdGetMic:
                    changed = false;
                    reply = NewReport(data[1]);
                    for (int i = 0; i < 4; i++)
                        BitConverter.GetBytes(MicThreshold[i]).CopyTo(reply, 2 + i * 2);
                    return reply;
                case PanelDevice.CmdSetMic:
                    changed = false;
                    for (int i = 0; i < 4; i++)
                        MicThreshold[i] = BitConverter.ToUInt16(data, 2 + i * 2);
                    break;
                case PanelDevice.CmdReadPicture:
                    changed = false;
                    reply = NewReport(data[1]);
                    reply[2] = data[2];
                    reply[3] = data[3];
                    Array.Copy(Frames[data[2] & 3], data[3] * PanelDevice.ChunkBytes, reply, 4, PanelDevice.ChunkBytes);
                    return reply;
                case PanelDevice.CmdWritePicture:
                    changed = false;
                    Array.Copy(data, 4, Frames[data[2] & 3], data[3] * PanelDevice.ChunkBytes, PanelDevice.ChunkBytes);
                    break;
                case PanelDevice.CmdSavePictures:
                    changed = false;
                    for (int frame = 0; frame < 4; frame++)
                        Frames[frame].CopyTo(SavedFrames[frame], 0);
                    break;
                default:
                    changed = false;
                    break;
            }
            return null;
        }

        private static byte[] NewReport(byte command)
        {
            byte[] report = new byte[PanelDevice.ReportLength];
            report[1] = command;
            return report;
        }

        private static int Clamp(int value, int min, int max)
        {
            return Math.Max(min, Math.Min(max, value));
        }
    }
}
