/*
 * Keeps process-wide byte buffers for device discovery, temperature and fan speed data, refreshes
 * them through DllWrapper and decodes them. GetDeviceInfo fills pDeviceInfo and pDeviceDegree, at
 * most once per second unless forced, and GetFanData refills _fanSpeedState. GetConnState,
 * GetScreenPixel and GetFanSpeed read whatever those buffers last held, so current values need a
 * refresh first. ToUUIDString formats the 4-byte ids as hex text.
 */
using HardwareHelp;
using Newtonsoft.Json.Linq;
using System;

namespace DeviceHelp
{
    public static class DLLWrapperHelp
    {
        public static byte[] pDeviceInfo = new byte[100];
        private static byte[] _fanSpeedState=new byte[12];
        public static byte[] pDeviceDegree = new byte[100];
        /// <summary>
        /// Starts two seconds in the past, so the first unforced GetDeviceInfo call is already
        /// outside the 1000 ms window and refreshes at once.
        /// </summary>
        private static int lastGetDeviceInfo = Environment.TickCount-2000;
        /// <summary>
        /// Indexes 0 through 8 return the first byte of a 4-byte slot in the device buffer. Indexes
        /// 9 through 11 return 1 when the fan slot with the same index shows a nonzero speed. Any
        /// index outside 0 to 11 gives 0.
        /// </summary>
        public static int GetConnState(this byte[] pDeviceInfo, int index)
        {
            if (index < 0 || index >= 12)
            {
                return 0;
            }
            if (index < 9)
            {
                return pDeviceInfo[index * 4];
            }
            else
            {
                if (DLLWrapperHelp.GetFanSpeed(index) != 0)
                {
                    return 1;
                }
                return 0;
            }
        }
        public static int GetConnState(int index)
        {
            if (pDeviceInfo == null)
            {
                return 0;
            }
            return pDeviceInfo.GetConnState(index);
        }

        /// <summary>
        /// Passing true refreshes both buffers unconditionally. Otherwise a refresh happens only
        /// after at least 1000 ms of TickCount since the last one, and the int subtraction stays
        /// correct across TickCount wraparound in unchecked arithmetic.
        /// </summary>
        public static void GetDeviceInfo(bool flag=false)
        {
            if (flag)
            {
                DllWrapper.GetDevices(DLLWrapperHelp.pDeviceInfo);
                DllWrapper.GetDevicesDegree(DLLWrapperHelp.pDeviceDegree);
                lastGetDeviceInfo = Environment.TickCount;
                return;
            }
            if (Environment.TickCount - lastGetDeviceInfo >= 1000) {
                DllWrapper.GetDevices(DLLWrapperHelp.pDeviceInfo);
                DllWrapper.GetDevicesDegree(DLLWrapperHelp.pDeviceDegree);
                lastGetDeviceInfo = Environment.TickCount;
            }
        }

        public static bool GetScreenPixel(int index, out int type, out int width, out int height, out byte[] uuid)
        {
            return pDeviceInfo.GetScreenPixel(index, out type, out width, out height, out uuid);
        }
        public static int GetFanSpeed(int index)
        {
            if (_fanSpeedState == null)
            {
                return 0;
            }
            return _fanSpeedState.GetFanSpeed(index);
        }

        /// <summary>
        /// Writes the first four bytes as two uppercase hex digits each, so {0x0A,0xFF,0x00,0x12}
        /// gives "0AFF0012"; fewer than four bytes gives an empty string.
        /// </summary>
        public static string ToUUIDString(this byte[] uuid)
        {
            if (uuid.Length < 4)
            {
                return "";
            }
            string data = "";

            for (int i = 0; i < 4; i++)
            {
                data += uuid[i].ToString("X2");
            }
            return data;
        }
        /// <summary>
        /// Works like the overload above but starts at index, so the array must hold index+4 bytes
        /// or the result is empty.
        /// </summary>
        public static string ToUUIDString(this byte[] uuid,int index)
        {
            if (uuid.Length < index+4)
            {
                return "";
            }
            string data = "";

            for (int i = 0; i < 4; i++)
            {
                data += uuid[i+ index].ToString("X2");
            }
            return data;
        }

        /// <summary>
        /// Any native result other than 1 zeroes the buffer, so readers see speed 0 rather than
        /// stale values. The shared array itself is returned, not a copy, and the next call
        /// rewrites it.
        /// </summary>
        public static byte[] GetFanData()
        {
            if (_fanSpeedState == null)
            {
                _fanSpeedState = new byte[12];
            }
            if (DllWrapper.GetFanSpeed(_fanSpeedState) != 1)
            {
                Array.Clear(_fanSpeedState, 0, _fanSpeedState.Length);
            }
            return _fanSpeedState;
        }
        private static void CreateTestData()
        {
            for (int i = 0; i < DeviceService.defLcdCount; i++)
            {
                if (pDeviceInfo.GetConnState(i) != 0)
                {
                    return;
                }
            }
            pDeviceInfo[0] = 0;
            pDeviceInfo[1] = 1;
            for (int i = 0; i < 3; i++)
            {
                if (i == 0)
                {
                    pDeviceInfo[i * 8 + 2] = 0x01;
                    pDeviceInfo[i * 8 + 3] = 0xe0;
                    pDeviceInfo[i * 8 + 4] = 0x01;
                    pDeviceInfo[i * 8 + 5] = 0xe0;
                }
                else
                {
                    pDeviceInfo[i * 8 + 2] = 0x01;
                    pDeviceInfo[i * 8 + 3] = 0xe0;
                    pDeviceInfo[i * 8 + 4] = 0x03;
                    pDeviceInfo[i * 8 + 5] = 0xc0;
                }
                pDeviceInfo[i * 8 + 6] = 0x01;
                pDeviceInfo[i * 8 + 7] = 0xff;
                pDeviceInfo[i * 8 + 8] = 0xff;
                pDeviceInfo[i * 8 + 9] = (byte)i;
            }
            pDeviceDegree[2] = 0x01;
        }
    }
}
