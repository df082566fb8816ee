/*
 * Buffers received bytes and extracts complete V2 frames from them. AddData appends and
 * GetCombinations scans, keeping any trailing partial frame for the next call. lastAddTime holds
 * Environment.TickCount, in milliseconds, from the last add or clear.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;

namespace Ralsario
{
    /// <summary>
    /// 通过此类识别组合
    /// </summary>
    public class RecvDataClass
    {
        private List<byte> list;

        public int lastAddTime
        {
            get
            {
                return _lastAddTime;
            }
        }
        private int _lastAddTime;

        public object mark;

        public RecvDataClass(object mark = null,int defaultSize = 2048)
        {
            this.mark = mark;
            list = new List<byte>();
            list.Capacity = defaultSize;
            _lastAddTime = Environment.TickCount;
        }

        public void AddData(byte[] buffer)
        {
            list.AddRange(buffer);
            _lastAddTime = Environment.TickCount;
        }

        public void ClearData()
        {
            list.Clear();
            _lastAddTime = Environment.TickCount;
        }

        public ICombination[] GetCombinations()
        {
            byte[] bl = list.ToArray();
            ICombination cmb;
            int pos = 0;
            int end = 0;
            int dataLen = 0;
            List<ICombination> cmbList = new List<ICombination>();
            cmb = null;
            // Tries every offset that still has room for a 13-byte frame. At a failed offset it
            // moves on by one byte, which resynchronises after noise or a stray 0xF2.
            while (pos <= (bl.Length - Combination_GarreZa_V2.MinSize))
            {
                cmb = Combination_GarreZa_V2.Create(bl, ref pos, out dataLen);
                if (cmb != null)
                {
                    cmbList.Add(cmb);
                    pos += dataLen;
                    end = pos;
                }
                else
                    pos++;
            }
            // Bytes up to the end of the last parsed frame are dropped, noise included. When
            // nothing parses, null is returned and the buffer is left whole.
            if (cmbList.Count > 0)
            {
                //只移除到最后一个完整命令，其后未收全的命令留待下次
                list.RemoveRange(0, end);
                return cmbList.ToArray();
            }
            return null;
        }
    }
}
