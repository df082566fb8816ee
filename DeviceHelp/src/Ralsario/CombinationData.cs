/*
 * Holds the header fields shared by the frame types: direction, command, sequence number, machine
 * number, payload and peer endpoint. It also hands out sequence numbers from a process-wide
 * counter. Subclasses fill the same fields when parsing and override GetBytes to serialise them,
 * while this base version returns null.
 */
using System;
using System.Net;

namespace Ralsario
{
    /// <summary>
    /// 命令组合基类
    /// </summary>
    public class CombinationData : ICombination
    {
        public static readonly uint DEFINE_MACNO = 0xffffffff;
        protected CommandDirection _cmdType;
        protected byte[] _data;
        protected CommandNo _cmd;
        protected UInt16 _cmdNumber;
        protected UInt32 _macNo;
        protected IPEndPoint _remoteEP;

        #region 静态方法和属性
        static private object _lockObj = new object();
        /// <summary>
        /// Seeded from the clock, so the first number is a random value from 0 to 65534 rather than
        /// the same value on every start.
        /// </summary>
        static private UInt32 _nextNumber = (UInt32)new Random((int)DateTime.Now.Ticks).Next(0, 65535);
        /// <summary>
        /// Returns the current value, then advances it under the lock, so two concurrent calls
        /// cannot read the same value before it moves on. After 65535 it wraps: 65535 is returned
        /// and the next call returns 0.
        /// </summary>
        public static UInt16 GetNextNumber()
        {
            UInt16 num;
            lock (_lockObj)
            {
                num = (UInt16)_nextNumber;
                _nextNumber++;
                if (_nextNumber > UInt16.MaxValue)
                    _nextNumber = 0;
            }
            return num;
        }
        #endregion

        #region ICombination成员
        public CommandDirection cmdType
        {
            get { return _cmdType; }
            set { _cmdType = value; }
        }

        public byte[] Data
        {
            get { return _data; }
            set { _data = value; }
        }

        public CommandNo Cmd
        {
            get
            {
                return _cmd;
            }
            set
            {
                _cmd = value;
            }
        }

        public UInt16 CmdNumber
        {
            get
            {
                return _cmdNumber;
            }
            set
            {
                _cmdNumber = value;
            }
        }

        public UInt32 MacNo
        {
            get
            {
                return _macNo;
            }
            set
            {
                _macNo = value;
            }
        }

        public IPEndPoint remoteEP
        {
            get
            {
                return _remoteEP;
            }
            set
            {
                _remoteEP = value;
            }
        }
        #endregion


        public virtual byte[] GetBytes()
        {
            return null;
        }

    }
}
