/*
 * Declares the P/Invoke entry points of the native LcdComm library and wraps most of them in
 * public methods that serialize calls with one of two static locks. It also adds extension helpers
 * that decode the buffers those calls fill. The video upload calls (SetVideoDownload,
 * SetDisplayVideo, SetVideoOver) share uploadLock, and every other wrapped call shares deviceLock,
 * so an upload in progress blocks only other upload calls. Each lock is taken for one call only,
 * so it never holds a multi-call sequence together. GetScreenPixel and GetFanSpeed read big-endian
 * fields from device and fan buffers, and LcdBytesToBitmap turns a raw 320 by 320 frame into a
 * Bitmap.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DeviceHelp
{
    public static class DllWrapper
    {
        /// <summary>
        /// These three externs are public and call straight into native code with no lock, so this
        /// class gives no serialization for them across threads.
        /// </summary>
        [DllImport("LcdComm.dll")]
        public static extern void SetUsbID(int comVID, int comPID, int boxVID, int boxPID, int JT573);


        [DllImport("LcdComm.dll")]
        public static extern void DeleteAllDevice();

        [DllImport("LcdComm.dll")]
        public static extern uint DirPlayOneFrame(uint index, [MarshalAs(UnmanagedType.LPArray)] byte[] pJpeg, uint size, uint zoom =0x100);


        /// <summary>
        /// The private externs below are reached only through the locked public wrappers further
        /// down, which keep the native entry point names without the underscore.
        /// </summary>
        [DllImport("LcdComm.dll", EntryPoint = "DeviceChange")]
        private static extern void _DeviceChange();
        [DllImport("LcdComm.dll", EntryPoint = "SetVideoDownload")]
        private static extern uint _SetVideoDownload(uint index, uint frameQty, uint fileSize, uint frameRate);
        [DllImport("LcdComm.dll", EntryPoint = "SetDisplayVideo")]
        private static extern uint _SetDisplayVideo(uint index, [MarshalAs(UnmanagedType.LPArray)] byte[] pJpeg, uint byteSize);
        [DllImport("LcdComm.dll", EntryPoint = "SetVideoOver")]
        private static extern uint _SetVideoOver(uint index);
        [DllImport("LcdComm.dll", EntryPoint = "SetDisplayInfo")]
        private static extern uint _SetDisplayInfo(uint index, [MarshalAs(UnmanagedType.LPArray)] byte[] pARGB, uint byteSize, uint xPos, uint yPos);
        [DllImport("LcdComm.dll", EntryPoint = "GetDevices")]
        private static extern void _GetDevices([MarshalAs(UnmanagedType.LPArray)] byte[] pDeviceList);
        [DllImport("LcdComm.dll", EntryPoint = "GetDevicesDegree")]
        private static extern void _GetDevicesDegree([MarshalAs(UnmanagedType.LPArray)] byte[] pDeviceDegree);

        [DllImport("LcdComm.dll", EntryPoint = "SetFanSpeed")]
        private static extern uint _SetFanSpeed([MarshalAs(UnmanagedType.LPArray)] byte[] pSpeedList);
        [DllImport("LcdComm.dll", EntryPoint = "GetFanSpeed")]
        private static extern uint _GetFanSpeed([MarshalAs(UnmanagedType.LPArray)] byte[] pSpeedList);
        [DllImport("LcdComm.dll", EntryPoint = "SetFlowMode")]
        private static extern uint _SetFlowMode(uint mode);
        [DllImport("LcdComm.dll", EntryPoint = "SetLedMode")]
        private static extern uint _SetLedMode(uint channels, [MarshalAs(UnmanagedType.LPArray)] byte[] ledModes);
        [DllImport("LcdComm.dll", EntryPoint = "SetRotate")]
        private static extern uint _SetRotate(uint index, uint rotate, uint brightness);
        [DllImport("LcdComm.dll", EntryPoint = "BreatheSignel")]
        private static extern void _BreatheSignal();
        [DllImport("LcdComm.dll", EntryPoint = "GetVersion")]
        private static extern uint _GetVersion(uint index);

        /// <summary>
        /// Guards every wrapped native call except the video upload trio, so GetDevices, SetRotate,
        /// the fan, LED and flow calls and the rest wait on each other here.
        /// </summary>
        private static object deviceLock = new object();
        /// <summary>
        /// Guards only the video upload calls, so a long upload does not hold up device queries
        /// waiting on deviceLock.
        /// </summary>
        private static object uploadLock = new object();
        public static void DeviceChange()
        {
            lock (deviceLock)
            {
                _DeviceChange();
            }
        }
        public static uint SetVideoDownload(uint index,uint frameQty,uint fileSize,uint frameRate)
        {
            lock (uploadLock)
            {
                return _SetVideoDownload(index, frameQty, fileSize, frameRate);
            }
        }
        public static uint SetDisplayVideo(uint index, [MarshalAs(UnmanagedType.LPArray)] byte[] pJpeg, uint byteSize)
        {
            lock (uploadLock)
            {
                return _SetDisplayVideo(index, pJpeg, byteSize);
            }
        }
        public static uint SetVideoOver(uint index)
        {
            lock (uploadLock)
            {
                return _SetVideoOver(index);
            }
        }
        public static uint SetDisplayInfo(uint index, [MarshalAs(UnmanagedType.LPArray)] byte[] pARGB, uint byteSize, uint xPos, uint yPos)
        {
            lock (deviceLock)
            {
                return _SetDisplayInfo(index, pARGB, byteSize, xPos, yPos);
            }
        }
        public static void GetDevices([MarshalAs(UnmanagedType.LPArray)] byte[] pDeviceList)
        {
            lock (deviceLock)
            {
                _GetDevices(pDeviceList);
            }
        }
        public static void GetDevicesDegree([MarshalAs(UnmanagedType.LPArray)] byte[] pDeviceList)
        {
            lock (deviceLock)
            {
                _GetDevicesDegree(pDeviceList);
            }
        }
        public static uint SetFanSpeed([MarshalAs(UnmanagedType.LPArray)] byte[] pSpeedList)
        {
            lock (deviceLock)
            {
                return _SetFanSpeed(pSpeedList);
            }
        }
        public static uint GetFanSpeed([MarshalAs(UnmanagedType.LPArray)] byte[] pSpeedList)
        {
            lock (deviceLock)
            {
                return _GetFanSpeed(pSpeedList);
            }
        }
        
        public static uint SetFlowMode(uint mode)
        {
            lock (deviceLock)
            {
                return _SetFlowMode(mode);
            }
        }
        public static uint SetLedMode(uint channels, [MarshalAs(UnmanagedType.LPArray)] byte[] ledModes)
        {
            lock (deviceLock)
            {
                return _SetLedMode(channels, ledModes);
            }
        }
        public static uint SetRotate(uint index, uint rotate, uint brightness)
        {
            lock (deviceLock)
            {
                return _SetRotate(index, rotate, brightness);
            }
        }
        public static void BreatheSignal()
        {
            lock (deviceLock)
            {
                _BreatheSignal();
            }
        }
        public static uint GetVersion(uint index)
        {
            lock (deviceLock)
            {
                return _GetVersion(index);
            }
        }
        /// <summary>
        /// Reads one 8-byte screen record. Records start at offset 2: bytes 0-1 are width and bytes
        /// 2-3 are height, both big-endian, then comes a 4-byte id whose first byte's low bit gives
        /// the type. For index 1, i is 10, so the buffer needs at least 18 bytes; width comes from
        /// bytes[10] and bytes[11], and the id from bytes[14] to bytes[17].
        /// </summary>
        public static bool GetScreenPixel(this byte[] bytes, int index,out int type, out int width, out int height, out byte[] uuid)
        {
            int i = index * 8+2;
            // A null or short buffer yields all-zero outputs and false, and uuid is still a fresh
            // 4-byte array, so callers can format it without a null check.
            if (bytes == null || bytes.Length < i + 8)
            {
                width = 0;
                height = 0;
                uuid = new byte[4];
                Array.Clear(uuid, 0,4);
                type = 0;
                return false;
            }
            width = (bytes[i] << 8) | bytes[i + 1];
            height = (bytes[i + 2] << 8) | bytes[i + 3];

            uuid = new byte[4];
            Array.Copy(bytes, i + 4, uuid, 0, 4);
            type = bytes[i + 4] & 0x01;
            // A record with a zero dimension counts as no screen: the outputs stay filled but the
            // result is false.
            if (width == 0 || height == 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Reads the big-endian 16-bit value at slot index, two bytes per slot. Index 3 reads
        /// bytes[6] and bytes[7] and needs at least 8 bytes; a null or short buffer gives 0.
        /// </summary>
        public static int GetFanSpeed(this byte[] bytes, int index)
        {
            if (bytes == null || bytes.Length < index * 2 + 2)
            {
                return 0;
            }
            return (bytes[index*2] << 8 )| bytes[index*2+1];
        }
        /// <summary>
        /// Expects 320*320*4 = 409,600 bytes in row order, with each pixel stored as blue, green,
        /// red, alpha. A null or short buffer throws inside the loop, and the catch disposes the
        /// half-built bitmap and returns null.
        /// </summary>
        public static Bitmap LcdBytesToBitmap(this byte[] bytes)
        {
            Bitmap bmp = null;
            try
            {

                bmp = new Bitmap(320, 320);
                int j = 0;
                Color color;
                for (int y = 0; y < bmp.Height; y++)
                {
                    for (int x = 0; x < bmp.Width; x++)
                    {
                        color = Color.FromArgb(bytes[j + 3], bytes[j + 2], bytes[j + 1], bytes[j]);
                        bmp.SetPixel(x, y, color);
                        j += 4;
                    }
                }
                return bmp;
            }
            catch (Exception)
            {
                bmp?.Dispose();
                return null;
            }
        }
    }
}
