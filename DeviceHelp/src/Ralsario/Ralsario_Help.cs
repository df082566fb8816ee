/*
 * Encodes and decodes two binary frame layouts built on the shared command fields, and adds small
 * helpers for endpoint keys, directory creation and temperature conversion. Each frame starts with
 * 0xF2, carries direction, machine number, command and a big-endian payload length, and ends with
 * a 16-bit big-endian sum of every byte before it. GetBytes writes a frame from the object's
 * fields. The static Create checks the buffer at pos for a complete frame with a matching sum. It
 * returns a new object and the frame's total length, or null, and leaves pos unchanged either way.
 */
using System;
using System.Net;
using System.Text;
using System.IO;
namespace Ralsario
{
    public static class CombinationHelp
    {
        public static string ToMark(this IPEndPoint endPoint)
        {
            if (endPoint == null)
                return null;
            byte[] ips = endPoint.Address.GetAddressBytes();
            byte[] pts = BitConverter.GetBytes(endPoint.Port);
            string mark = "";
            foreach(byte bt in ips)
            {
                mark += string.Format("{0:X2}",bt);
            }
            foreach (byte bt in pts)
            {
                mark += string.Format("{0:X2}", bt);
            }
            return mark;
        }
    }
    /// <summary>
    /// 组合格式 V1
    /// </summary>
    public class Combination_GarreZa_V1 : CombinationData
    {
        static byte _head = 0xF2;

        /// <summary>
        /// A 9-byte header (head, type, 4-byte machine number, command, 2-byte length) plus the
        /// 2-byte sum, so a frame with no payload is exactly 11 bytes.
        /// </summary>
        public static int MinSize
        {
            get
            {
                return 11;
            }
        }

        public override byte[] GetBytes()
        {
            int len;
            if (_data != null)
                len = _data.Length;
            else
                len = 0;
            // A null payload is written as length 0, so the frame is just the 11 fixed bytes.
            byte[] bl = new byte[len + MinSize];
            int pos = 0;

            bl[pos++] = _head;
            bl[pos++] = (byte)_cmdType;

            bl[pos++] = (byte)(_macNo >> 24);
            bl[pos++] = (byte)((_macNo >> 16) & 0xFF);
            bl[pos++] = (byte)((_macNo >> 8) & 0xFF);
            bl[pos++] = (byte)(_macNo & 0xFF);

            bl[pos++] = (byte)_cmd;
            // The length field is two bytes, so only the low 16 bits of the payload length are
            // written.
            bl[pos++] = (byte)((len >> 8) & 0xFF);
            bl[pos++] = (byte)(len & 0xFF);
            if (_data != null)
            {
                Array.Copy(_data, 0, bl, pos, len);
                pos += len;
            }
            #region 计算和校验
            // The sum wraps modulo 65536 because it is a ushort; e.g. a byte total of 70000 is
            // stored as 4464, written as 0x11 0x70.
            ushort sum = 0;
            for (int i = 0; i < pos; i++)
            {
                sum += bl[i];
            }
            bl[pos++] = (byte)((sum >> 8) & 0xFF);
            bl[pos++] = (byte)(sum & 0xFF);
            #endregion
            return bl;
        }

        public static CombinationData Create(byte[] buffer, ref int pos, out int datalen)
        {
            //V1: 头1 类型1 机号4 命令1 长度2 数据 校验2
            datalen = 0;
            if (pos + MinSize > buffer.Length || buffer[pos] != _head)
                return null;
            // The length sits at offsets 7 and 8, and the frame is rejected until the buffer holds
            // all 11 + len bytes.
            int len = buffer[pos + 7] << 8 | buffer[pos + 8];
            if (pos + MinSize + len > buffer.Length)
                return null;
            ushort sum = 0;
            for (int i = pos; i < pos + 9 + len; i++)
            {
                sum += buffer[i];
            }
            // The sum covers the 9 header bytes and the payload. A mismatch yields null, which
            // lets a scanner try the next offset.
            if (sum != (buffer[pos + 9 + len] << 8 | buffer[pos + 10 + len]))
                return null;
            // Total bytes used, so the caller can advance pos; Data stays null when the payload is
            // empty.
            datalen = MinSize + len;

            Combination_GarreZa_V1 rv = new Combination_GarreZa_V1();
            rv.cmdType = (CommandDirection)buffer[pos + 1];
            rv.MacNo = (UInt32)(buffer[pos + 2] << 24 | buffer[pos + 3] << 16 | buffer[pos + 4] << 8 | buffer[pos + 5]);
            rv.Cmd = (CommandNo)buffer[pos + 6];
            if (len > 0)
            {
                rv.Data = new byte[len];
                Array.Copy(buffer, pos + 9, rv.Data, 0, len);
            }
            return rv;
        }
    }

    /// <summary>
    /// 组合格式 V2
    /// </summary>
    public class Combination_GarreZa_V2 : CombinationData
    {
        static byte _head = 0xF2;

        /// <summary>
        /// An 11-byte header (head, type, 2-byte command number, 2-byte machine number, command,
        /// 4-byte length) plus the 2-byte sum, 13 bytes in all.
        /// </summary>
        public static int MinSize
        {
            get
            {
                return 1+1+2+2+1+4+2;
            }
        }

        public override byte[] GetBytes()
        {
            int len;
            if (_data != null)
                len = _data.Length;
            else
                len = 0;
            byte[] bl = new byte[len + MinSize];
            int pos = 0;
            
            bl[pos++] = _head;//1
            bl[pos++] = (byte)_cmdType;//2

            bl[pos++] = (byte)((_cmdNumber>>8) & 0xFF);//3
            bl[pos++] = (byte)(_cmdNumber & 0xFF);//4

            // Only the low 16 bits of the machine number fit in this layout.
            bl[pos++] = (byte)((_macNo >> 8) & 0xFF);//5
            bl[pos++] = (byte)(_macNo & 0xFF);//6

            bl[pos++] = (byte)_cmd;//7

            // The length is written big-endian in four bytes; e.g. 300 becomes 00 00 01 2C.
            bl[pos++] = (byte)((len >> 24) & 0xFF);//8
            bl[pos++] = (byte)((len >> 16) & 0xFF);//9
            bl[pos++] = (byte)((len >> 8) & 0xFF);//10
            bl[pos++] = (byte)(len & 0xFF);//11

            if (_data != null)//数据12
            {
                Array.Copy(_data, 0, bl, pos, len);
                pos += len;
            }
           
            #region 计算和校验
            ushort sum = 0;
            for (int i = 0; i < pos; i++)
            {
                sum += bl[i];
            }
            bl[pos++] = (byte)((sum >> 8) & 0xFF);//数据以后
            bl[pos++] = (byte)(sum & 0xFF);//数据以后
            #endregion
            return bl;
        }

        public static CombinationData Create(byte[] buffer, ref int pos, out int datalen)
        {
            datalen = 0;
            int nextPos = pos;
            byte cmdType=0;
            UInt16 cmdNumber=0;
            UInt32 macNo=0;
            byte cmd;
            UInt32 len=0;
            UInt16 rcksum = 0;

            // Checks that the 13 fixed bytes are present before any header field is read.
            if (pos + Combination_GarreZa_V2.MinSize > buffer.Length)
                return null;

            //判断头是否正确
            if (buffer[nextPos++] != _head)
                return null;

            cmdType = buffer[nextPos++];

            cmdNumber = (UInt16)((buffer[nextPos] << 8)|buffer[nextPos+1]);
            nextPos += 2;

            macNo = ((UInt32)buffer[nextPos] << 8) |
                    (UInt32)buffer[nextPos+1];
            nextPos += 2;
            
            cmd = buffer[nextPos++];

            // The length is read before it is known whether the payload has arrived. The size
            // check that follows returns null, so a partial frame can be retried once more data
            // comes in.
            len = ((UInt32)buffer[nextPos] << 24) | 
                    ((UInt32)buffer[nextPos+1] << 16) | 
                    ((UInt32)buffer[nextPos+2] << 8) | 
                    (UInt32)buffer[nextPos+3];
            nextPos+=4;
            
            //判断是否已经有足够的字节
            if (pos +Combination_GarreZa_V2.MinSize + len > buffer.Length)
                return null;
            // nextPos now points at the two checksum bytes just after the payload.
            nextPos+=(int)len;
            //验证校验和
            #region 计算和校验
            ushort sum = 0;
            for (int i = pos; i < nextPos; i++)
            {
                sum += buffer[i];
            }
            rcksum =(UInt16)( buffer[nextPos] << 8 | buffer[nextPos+1]);
            nextPos += 2;
            #endregion

            if (sum != rcksum)
                return null;

            // This equals 13 + len, the whole frame including the checksum.
            datalen = nextPos-pos;

            Combination_GarreZa_V2 rv = new Combination_GarreZa_V2();
            rv.cmdType = (CommandDirection)cmdType;
            rv.CmdNumber = cmdNumber;
            rv.Cmd = (CommandNo)cmd;
            rv.MacNo = macNo;
            if (len > 0)
            {
                rv.Data = new byte[len];
                // The payload starts 11 bytes after the head byte.
                Array.Copy(buffer, pos + 11, rv.Data, 0, len);
            }
            else
                rv.Data = null;

            return rv;
        }
    }

    public static class RalsarioHelp
    {
        //创建目录                           //true 成功  flase 失败
        public static bool CreateDirectory(string path)
        {
            // Creates missing parents first by recursion, then the directory itself. Returns true
            // if the directory already exists and false on any exception.
            try
            {

                if (Directory.Exists(path))
                {
                    return true;
                }
                else
                {
                    string path2 = Path.GetDirectoryName(path);
                    if (!string.IsNullOrEmpty(path2) && !Directory.Exists(path2))
                    {
                        CreateDirectory(path2);
                    }
                    Directory.CreateDirectory(path);
                    return true;
                }
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        public static bool CreateDirectory(string[] paths)
        {
            try
            {
                // Stops at the first path that fails, so later paths are not attempted.
                foreach (string path in paths)
                {
                    if (!CreateDirectory(path))
                        return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        //摄氏度转华氏度

        public static float CelsiusToFahrenheit(float celsius)
        {

            // E.g. 100 gives 100*9/5 + 32 = 212.
            return celsius * 9 / 5 + 32;

        }

        //华氏度转摄氏度

        public static float FahrenheitToCelsius(float fahrenheit)
        {

            // E.g. 212 gives (212-32)*5/9 = 100.
            return (fahrenheit - 32) * 5 / 9;

        }
    }
}
