using System;

namespace GLOW2
{
    /// <summary>
    /// The panel's protocol over UsbDevice. Every report is 65 bytes: the report id 0, the command
    /// byte, then its values. Commands go out with Write; a status report that follows a change,
    /// or that the panel sends by itself, arrives through usbEventUpdate and refreshes the cached
    /// status. Loads ask with WriteRead and read the reply from rxData.
    /// </summary>
    class PanelDevice
    {
        public const int ReportLength = 65;
        // A picture is 18 rows × 8 columns of RGB, sent in chunks of two rows.
        public const int FrameBytes = 18 * 8 * 3;
        public const int ChunkBytes = 2 * 8 * 3;

        public const byte CmdStatus = 0x01;
        public const byte CmdSetMode = 0x02;
        public const byte CmdSetLight = 0x03;
        public const byte CmdLightUpDown = 0x04;
        public const byte CmdSpeedUpDown = 0x05;
        public const byte CmdFanUpDown = 0x06;
        public const byte CmdLightOff = 0x07;
        public const byte CmdDataSource = 0x08;
        public const byte CmdPwmBypass = 0x09;
        public const byte CmdDefault = 0x0A;
        public const byte CmdRtc = 0x0B;
        public const byte CmdSpectrum = 0x0C;
        public const byte CmdSetSpeed = 0x0D;
        public const byte CmdGetHourglass = 0x10;
        public const byte CmdSetHourglass = 0x11;
        public const byte CmdGetMic = 0x12;
        public const byte CmdSetMic = 0x13;
        public const byte CmdReadPicture = 0x20;
        public const byte CmdWritePicture = 0x21;
        public const byte CmdSavePictures = 0x22;

        private UsbDevice usb;
        // Status: mode, speed, light, lightOff, pwmLevel, pwmIn, motherboardIn, dataSource,
        // pwmBypass, mouseMode, then the colour id of modes 0 to 11.
        private int[] status = new int[] { 0, 0, 0, 0, 3, 0, 0, 0, 0, 0 };
        private int[] modeColorId = new int[12];
        private int hourglassTimeout = 1;
        private int hourglassInterval = 5;
        private int hourglassBitmap = 1;
        private ushort[] micThreshold = new ushort[] { 400, 700, 1000, 2000 };
        private byte[] picture = new byte[FrameBytes];

        public PanelDevice(ushort vid, ushort pid)
        {
            usb = new UsbDevice(vid, pid);
            usb.usbEventUpdate += new UsbDevice.usbReceiveEvent(ReceivedReport);
            if (IsReady())
            {
                LoadStatus();
                LoadHourglass();
            }
        }

        public bool IsReady()
        {
            return usb.device.deviceConnected;
        }

        public void Close()
        {
            usb.device.close();
        }

        public int GetVer()
        {
            return usb.devicever;
        }

        private void ReceivedReport(byte[] message)
        {
            if (message.Length >= 24 && message[1] == CmdStatus)
            {
                for (int i = 0; i < status.Length; i++)
                    status[i] = message[2 + i];
                for (int i = 0; i < modeColorId.Length; i++)
                    modeColorId[i] = message[12 + i];
            }
        }

        /// <summary>
        /// Sends command and its values. Returns the reply when reply is set and one came back
        /// for that command, else null.
        /// </summary>
        private byte[] Send(byte command, byte[] values, bool reply = false)
        {
            byte[] buf = new byte[ReportLength];
            buf[1] = command;
            if (values != null)
                values.CopyTo(buf, 2);
            if (!reply)
            {
                usb.Write(buf);
                return null;
            }
            if (usb.WriteRead(buf) && usb.rxData[1] == command)
                return usb.rxData;
            return null;
        }

        public void LoadStatus()
        {
            byte[] rx = Send(CmdStatus, null, true);
            if (rx != null)
                ReceivedReport(rx);
        }

        public int GetMode() { return status[0]; }
        public int GetSpeed() { return status[1]; }
        public int GetLight() { return status[2]; }
        public int GetLightOff() { return status[3]; }
        public int GetPwmLevel() { return status[4]; }
        public int GetPwmIn() { return status[5]; }
        public int GetMotherboardIn() { return status[6]; }
        public int GetDataSource() { return status[7]; }
        public int GetPwmBypass() { return status[8]; }
        public int GetMouseMode() { return status[9]; }

        public int GetModeColorId(int mode)
        {
            return modeColorId[mode];
        }

        public void SetMode(int mode, int colorId)
        {
            Send(CmdSetMode, new byte[] { (byte)mode, (byte)colorId });
        }

        public void SetLight(int level)
        {
            Send(CmdSetLight, new byte[] { (byte)level });
        }

        public void SetSpeed(int level)
        {
            Send(CmdSetSpeed, new byte[] { (byte)level });
        }

        public void SetLightUpDown(int step)
        {
            Send(CmdLightUpDown, new byte[] { (byte)(sbyte)step });
        }

        public void SetSpeedUpDown(int step)
        {
            Send(CmdSpeedUpDown, new byte[] { (byte)(sbyte)step });
        }

        public void SetFanPwmUpDown(int step)
        {
            Send(CmdFanUpDown, new byte[] { (byte)(sbyte)step });
        }

        public void SetLightOff(int value)
        {
            Send(CmdLightOff, new byte[] { (byte)value });
        }

        public void SetDataSource(int value)
        {
            Send(CmdDataSource, new byte[] { (byte)value });
        }

        public void SetPwmBypass(int value)
        {
            Send(CmdPwmBypass, new byte[] { (byte)value });
        }

        public void Updatedefault()
        {
            Send(CmdDefault, null);
        }

        /// <summary>
        /// Sets the panel clock to the PC's local date and time.
        /// </summary>
        public void SetRTC()
        {
            DateTime now = DateTime.Now;
            Send(CmdRtc, new byte[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day,
                (byte)now.Hour, (byte)now.Minute, (byte)now.Second, (byte)now.DayOfWeek });
        }

        /// <summary>
        /// Sends the eight band levels of the audio-reactive mode.
        /// </summary>
        public void WriteSpectrum(byte[] data)
        {
            Send(CmdSpectrum, data);
        }

        public void LoadHourglass()
        {
            byte[] rx = Send(CmdGetHourglass, null, true);
            if (rx == null)
                return;
            hourglassTimeout = rx[2];
            hourglassInterval = rx[3];
            hourglassBitmap = rx[4];
        }

        public int GetHourglassTimeout() { return hourglassTimeout; }
        public int GetHourglassInterval() { return hourglassInterval; }
        public int GetHourglassPictureBM() { return hourglassBitmap; }

        /// <summary>
        /// timeout in minutes; bit i of bitmap makes frame i + 1 play.
        /// </summary>
        public void SetHourglass(byte timeout, byte interval, byte bitmap)
        {
            Send(CmdSetHourglass, new byte[] { timeout, interval, bitmap });
            hourglassTimeout = timeout;
            hourglassInterval = interval;
            hourglassBitmap = bitmap;
        }

        public void LoadMicThreshold()
        {
            byte[] rx = Send(CmdGetMic, null, true);
            if (rx == null)
                return;
            for (int i = 0; i < 4; i++)
                micThreshold[i] = BitConverter.ToUInt16(rx, 2 + i * 2);
        }

        public ushort[] GetMicThreshold()
        {
            return (ushort[])micThreshold.Clone();
        }

        public void SetMicThreshold(ushort level1, ushort level2, ushort level3, ushort level4)
        {
            micThreshold = new ushort[] { level1, level2, level3, level4 };
            byte[] values = new byte[8];
            for (int i = 0; i < 4; i++)
                BitConverter.GetBytes(micThreshold[i]).CopyTo(values, i * 2);
            Send(CmdSetMic, values);
        }

        /// <summary>
        /// Loads frame 0..3 from the panel into the picture buffer, chunk by chunk.
        /// </summary>
        public void ReadPicture(int frame)
        {
            for (int chunk = 0; chunk * ChunkBytes < FrameBytes; chunk++)
            {
                byte[] rx = Send(CmdReadPicture, new byte[] { (byte)frame, (byte)chunk }, true);
                if (rx != null && rx[2] == frame && rx[3] == chunk)
                    Array.Copy(rx, 4, picture, chunk * ChunkBytes, ChunkBytes);
            }
        }

        public byte[] GetPixel(int y, int x)
        {
            byte[] color = new byte[3];
            Array.Copy(picture, (y * 8 + x) * 3, color, 0, 3);
            return color;
        }

        public void SetPixel(int y, int x, byte[] color)
        {
            Array.Copy(color, 0, picture, (y * 8 + x) * 3, 3);
        }

        /// <summary>
        /// Sends the picture buffer to frame 0..3. SavePictures makes the panel keep it.
        /// </summary>
        public void WritePicture(int frame)
        {
            for (int chunk = 0; chunk * ChunkBytes < FrameBytes; chunk++)
            {
                byte[] values = new byte[2 + ChunkBytes];
                values[0] = (byte)frame;
                values[1] = (byte)chunk;
                Array.Copy(picture, chunk * ChunkBytes, values, 2, ChunkBytes);
                Send(CmdWritePicture, values);
            }
        }

        public void SavePictures()
        {
            Send(CmdSavePictures, null);
        }
    }
}
