/*
 * Keeps the last 60 samples of one metric in a fixed ring buffer. Add writes each new sample over
 * the oldest slot, GetValue returns the newest sample, and GetValues walks backwards from the
 * newest sample, wrapping from slot 0 round to slot 59.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.AccessControl;

namespace StackedGraphics
{
    public class DataRecord
    {
        /// <summary>
        /// Ring capacity. The data array is sized from it, and every index wraps modulo it.
        /// </summary>
        static readonly int dataCount = 60;

        /// <summary>
        /// 数据类型
        /// </summary>
        public DataRecordType dataType { get; set; }
        /// <summary>
        /// 数据
        /// </summary>
        private float[] datas = Enumerable.Repeat(0f, dataCount).ToArray();

        /// <summary>
        /// 当前的数据下标
        /// </summary>
        int nowDataIndex = -1;

        public DataRecord(DataRecordType dataType)
        {
            this.dataType = dataType;
        }

        /// <summary>
        /// 添加数据
        /// </summary>
        public void Add(float val)
        {
            // The index starts at -1, so the first sample lands in slot 0. The 61st sample wraps
            // back to slot 0 and overwrites the oldest one.
            nowDataIndex = (nowDataIndex + 1) % dataCount;
            datas[nowDataIndex] = val;
        }

        /// <summary>
        /// 获取最后一个值
        /// </summary>
        public float GetValue(int index)
        {
            // -1 means nothing has been added yet, so an empty record reads as 0 rather than
            // indexing slot -1.
            if (nowDataIndex == -1)
            {
                return 0;
            }
            return datas[nowDataIndex];
        }

        /// <summary>
        /// 获取数据 从后往前读 如 5 4 3 2 1 0 -1 -2 -3 -4 ->5 4 3 2 1 0 59 58 57 56 55
        /// </summary>
        public float[] GetValues(int count, int order = 0)
        {
            List<float> rs = new List<float>();

            int ci;
            if (nowDataIndex == -1)
            {
                // An empty record starts at slot 0, so it returns the zeros the buffer was filled
                // with.
                ci = 0;
            }
            else
            {
                ci = nowDataIndex;
            }

            // A count above 60 wraps round and repeats samples, and a count of 0 gives an empty
            // array. Example: newest at slot 1 with count 4 reads slots 1, 0, 59, 58.
            for (int i = 0; i < count; i++)
            {
                rs.Add(datas[ci]);
                ci--;

                if (ci < 0)
                {
                    ci = dataCount - 1;
                }
            }

            // Any non-zero order flips the result to oldest-first.
            if (order != 0)
            {
                rs.Reverse();
            }

            return rs.ToArray();
        }


    }
}
