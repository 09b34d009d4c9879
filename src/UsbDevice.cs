/*
 * Wraps a HID device opened by vendor and product ID. Writes go through a named mutex so that
 * callers sharing the same ID pair take turns on the device. Incoming reports arrive in
 * ReceivedHidData. The start_read flag decides where they go: outside a WriteRead they are passed
 * to usbEventUpdate, and during one they are copied into rxData. WriteRead sets that flag, sends,
 * and then polls the received flag until a reply arrives or the wait runs out.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace GLOW2
{
    class UsbDevice
    {
        public const int usbDelay = 100;
        public const int usbReadDelay = 50;
        /// <summary>
        /// WriteRead polls up to this many times, sleeping usbReadDelay each time, so the reply
        /// wait is at most 10 × 50 = 500 ms.
        /// </summary>
        public const int usbReadTimeout = 10;

        public HIDDevice device;
        public byte[] rxData;
        public bool received;
        private Mutex m;
        // true: read enable(、true:讀取致能
        private bool start_read;
        // Used to eliminate incorrect return values ((消除錯誤返回值
        private int receiveErrorCount;
        // 韌體版本
        public int devicever=0;

        // 處理 USB 事件，更新狀態畫面
        public event usbReceiveEvent usbEventUpdate;
        public delegate void usbReceiveEvent(byte[] message);

        public UsbDevice(ushort usbVid, ushort usbPid)
        {
            device = new HIDDevice(usbVid, usbPid, true);

            if (device.deviceConnected)
            {
                devicever= device.productInfo.versionNumber;
                
                bool result;
                // The mutex is named from the decimal IDs, for example "usb" + "1" + "2" gives
                // "usb12", so every instance with the same IDs shares it.
                m = new Mutex(false, "usb" + usbVid.ToString() + usbPid.ToString(), out result);
                device.dataReceived += new HIDDevice.dataReceivedEvent(ReceivedHidData);

                // This is a fixed 65-byte buffer; each reply is copied in at offset 0.
                rxData = new byte[65];
                received = false;
            }

            start_read = false;
        }

        //-----(讀取資料取得韌體資料
        public void ReceivedHidData(byte[] message)
        {
            if (!start_read)
            {
                usbEventUpdate(message);
                return;
            }
            // Reaching this line means a WriteRead is waiting; setting received ends its polling
            // loop early.
            message.CopyTo(rxData, 0);
            received = true;
            receiveErrorCount = 0;
        }
        
        //-----(將該USB記憶體Lock 避免其他執行緒使用USB造成衝突
        public void Write(byte[] buf, int delay = usbDelay)
        {
            if (device == null) return;
            if (!device.deviceConnected) return;

            m.WaitOne();
            device.write(buf);
            Thread.Sleep(delay);
            m.ReleaseMutex();
        }

       //-----(傳送及等待回傳資料。
        public bool WriteRead(byte[] buf, int delay = usbReadDelay)
        {
            if (device == null) return false;
            if (!device.deviceConnected) return false;

            m.WaitOne();
            // The flags are reset under the mutex before sending, so a reply is routed into rxData
            // and not to the event.
            received = false;
            start_read = true;
            device.write(buf);

            for (int count=0; count< usbReadTimeout && !received; count++)
                Thread.Sleep(usbReadDelay);
            start_read = false;
            m.ReleaseMutex();

            if (received == true) return true;

            // On timeout, rxData is zeroed so callers don't read a stale reply.
            for (int i = 0; i < rxData.Length; i++)
                rxData[i] = 0;
            receiveErrorCount++;
            return false;
        }

    }
}
