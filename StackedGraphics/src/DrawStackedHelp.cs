/*
 * Shared helpers for the stacked renderers. They hold display names and unit labels for metric
 * types, find a record by type, and normalise samples to 0–1 ratios for ring and gauge drawing.
 * Several scale maxima are public static fields that FormatRate raises when a sample exceeds them.
 * Every renderer and every instance therefore shares one scale per metric, and it never drops
 * back.
 */
using Newtonsoft.Json;

namespace StackedGraphics
{
    public static class DrawStackedHelp
    {

        /// <summary>
        /// Indexed by the int value of DataRecordType, so the name at position i is shown for enum
        /// value i.
        /// </summary>
        public static string[] DataRecordTypeNames { get; set; } =
        [
            "空",
            "CPU温度",
            "GPU温度",
            "CPU用量",
            "GPU用量",
            "CPU功耗",
            "风扇转速",
            "CPU频率",
            "GPU频率",
            "内存使用",
            "网络上传",
            "网络下载",
            "时钟"
        ];

        /// <summary>
        /// Starting full-scale value. FormatRate raises it to any larger fan reading and never
        /// lowers it.
        /// </summary>
        public static float FanMaxSpeed = 2000;

        /// <summary>
        /// Starting CPU power scale, raised by FormatRate when a larger reading arrives.
        /// </summary>
        public static float CPUMaxWatt = 200;

        /// <summary>
        /// Starting clock scales, raised by FormatRate when a larger reading arrives.
        /// </summary>
        public static float CPUMaxClock = 5000;
        public static float GPUMaxClock = 2000;

        /// <summary>
        /// 100 m
        /// </summary>
        public static float NetworkMax = 104857600;


        /// <summary>
        /// -1=自动
        /// </summary>
        public static float RamMaxSize = -1;

        /// <summary>
        /// The automatic RAM scale: the largest reading so far, at least 1. Like the maxima above,
        /// it only grows.
        /// </summary>
        static float ramAutoMax = 1;


        /// <summary>
        /// Each unit step is a division by 1024.
        /// </summary>
        static readonly string[] bytesName =
        [
            "bps", "Kbps", "Mbps", "Gbps"
        ];

        /// <summary>
        /// 计算网络速度的显示内容
        /// </summary>
        public static void ToNetworkBytesName(float speed, out float v, out string unit)
        {
            // Example: 3,000,000 becomes 2929.7 at i=0 and 2.861 at i=1. At i=2 it no longer
            // exceeds 1024, so the result is 2.861 with unit "Mbps". Exactly 1024 stays in the
            // current unit because the test is strict.
            for (int i = 0; i < bytesName.Length; i++)
            {
                if (speed > 1024)
                {
                    speed /= 1024;
                }
                else
                {
                    v = speed;
                    unit = bytesName[i];
                    return;
                }
            }
            v = speed;
            unit = bytesName[bytesName.Length - 1];
        }


        /// <summary>
        /// 图形按钮的背景设置
        /// </summary>
        public static readonly System.Drawing.Color progressTrackColor = System.Drawing.Color.FromArgb(17, 40, 61);


        /// <summary>
        /// Casts the enum to an index. Values outside the names array give an empty string.
        /// </summary>
        public static string DataRecordTypeToString(this DataRecordType type)
        {
            int index = (int)type;
            if (index >= 0 && index < DataRecordTypeNames.Length)
            {
                return DataRecordTypeNames[index];
            }
            return "";
        }

        /// <summary>
        /// Lets callers pass a slot's int mode directly.
        /// </summary>
        public static DataRecord? DrawStackedItemSearch(this DataRecord[] datas, int dataType)
        {
            return DrawStackedItemSearch(datas, (DataRecordType)dataType);
        }

        /// <summary>
        /// Returns the first record with that type. It returns null when none matches or the array
        /// is empty.
        /// </summary>
        public static DataRecord? DrawStackedItemSearch(this DataRecord[] datas, DataRecordType dataType)
        {
            foreach (var item in datas)
            {
                if (item.dataType == dataType)
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// 格式化比例
        /// </summary>
        public static float[] FormatRate(this float[] values, DataRecordType dataType)
        {
            // Writes ratios into a new array, but some branches also clamp entries of the passed
            // array itself.
            var res = new float[values.Length];

            // The maximum is raised before dividing, so the largest value in the batch maps to
            // 1.0. Example: 2500 lifts FanMaxSpeed to 2500 and gives 1.0, and a later 1250 gives
            // 0.5.
            if (dataType == DataRecordType.FanSpeed)
            {

                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > FanMaxSpeed)
                    {
                        FanMaxSpeed = values[i];
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    res[i] = values[i] / FanMaxSpeed;
                }
            }
            else if (dataType == DataRecordType.PowerCPU)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > CPUMaxWatt)
                    {
                        CPUMaxWatt = values[i];
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    res[i] = values[i] / CPUMaxWatt;
                }
            }
            else if (dataType == DataRecordType.TemperatureCPU||dataType==DataRecordType.TemperatureGPU)
            {
                // Temperatures are clamped to 100 in place, then divided by 100, so 65 gives 0.65.
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > 100)
                    {
                        values[i] = 100;
                    }
                    res[i] = values[i] / 100;
                }
            }
            else if (dataType == DataRecordType.UsageRateCPU || dataType == DataRecordType.UsageRateGPU)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > 100)
                    {
                        values[i] = 100;
                    }
                    res[i] = values[i] / 100;
                }
            }
            else if (dataType == DataRecordType.ColockCPU)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > CPUMaxClock)
                    {
                        CPUMaxClock = values[i];
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    res[i] = values[i] / CPUMaxClock;
                }
            }
            else if (dataType == DataRecordType.ColockGPU)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > GPUMaxClock)
                    {
                        GPUMaxClock = values[i];
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    res[i] = values[i] / GPUMaxClock;
                }
            }
            else if (dataType == DataRecordType.NetworkUp|| dataType==DataRecordType.NetworkDown)
            {
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > NetworkMax)
                    {
                        NetworkMax = values[i];
                    }
                }
                for (int i = 0; i < values.Length; i++)
                {
                    res[i] = values[i] / NetworkMax;
                }
            }
            else if (dataType == DataRecordType.UsageRateRAM)
            {
                // While RamMaxSize is -1 (automatic, or 0 when no total is known), readings are
                // scaled by ramAutoMax instead.
                for (int i = 0; i < values.Length; i++)
                {
                    if (RamMaxSize <= 0 && values[i] > ramAutoMax)
                    {
                        ramAutoMax = values[i];
                    }
                }
                // A positive RamMaxSize is a fixed scale. Otherwise the automatic maximum is used.
                float ramMax = RamMaxSize > 0 ? RamMaxSize : ramAutoMax;
                for (int i = 0; i < values.Length; i++)
                {
                    // With a fixed scale of 16, a reading of 20 is clamped to 16 and gives 1.0.
                    if (values[i] > ramMax)
                    {
                        values[i] = ramMax;
                    }
                    res[i] = values[i] / ramMax;
                }
            }
            else
            {
                // Unlisted types are treated as percentages, clamped at 100.
                for (int i = 0; i < values.Length; i++)
                {
                    if (values[i] > 100)
                    {
                        values[i] = 100;
                    }
                    res[i] = values[i] / 100;
                }
            }
            return res;
        }

        /// <summary>
        /// 格式化比例
        /// </summary>
        public static float FormatRate(this float value, DataRecordType dataType)
        {
            // The value is wrapped in a temporary array, so in-place clamping cannot touch the
            // caller's data.
            return new float[1] { value }.FormatRate(dataType)[0];
        }
    }
}
