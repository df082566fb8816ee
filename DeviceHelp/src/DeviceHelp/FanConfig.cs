/*
 * Keeps one fan's temperature-to-speed curve in section fanN of FanConfig.ini. It turns a
 * temperature into a speed percentage by linear interpolation between the curve's points. The
 * curve string is parsed once when it is set, and GetPercent reads only the parsed, sorted points.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace DeviceHelp
{
    /// <summary>
    /// 风扇配置：温度-转速百分比曲线
    /// </summary>
    public class FanConfig : ConfigObject
    {
        //默认曲线 温度:百分比
        public static readonly string defCurve = "30:30,50:50,70:80,85:100";
        private string curve = defCurve;
        /// <summary>
        /// Starts from the default so that points is never empty; the Curve setter refuses any
        /// value that yields no point, and GetPercent relies on at least one point.
        /// </summary>
        private List<KeyValuePair<float, float>> points = ParseCurve(defCurve);
        /// <summary>
        /// 曲线点，格式 "温度:百分比,温度:百分比"，温度按升序
        /// </summary>
        public string Curve
        {
            get
            {
                return curve;
            }
            set
            {
                if (curve == value)
                {
                    return;
                }
                var list = ParseCurve(value);
                if (list.Count == 0)
                {
                    return;
                }
                curve = value;
                points = list;
                if (IsSave)
                {
                    Write("Curve", value);
                }
            }
        }

        public FanConfig(int index) : base(Path.Combine(defConfigPath, "FanConfig.ini"), "fan" + index)
        {
        }
        //重新读取配置文件
        public void ReadConfig()
        {
            Load();
        }
        //按温度（摄氏度）求转速百分比 0..100
        public int GetPercent(float temperatureCelsius)
        {
            // Reads the field once, so the whole calculation uses one list even if Curve is
            // replaced meanwhile.
            var list = points;
            if (temperatureCelsius <= list[0].Key)
            {
                return (int)list[0].Value;
            }
            for (int i = 1; i < list.Count; i++)
            {
                if (temperatureCelsius <= list[i].Key)
                {
                    // With the default curve, 60 lies between 50:50 and 70:80. The rate is
                    // (60-50)/(70-50) = 0.5, giving 50 + 30 * 0.5 = 65. Below 30 the result is 30,
                    // and above 85 it is 100.
                    float rate = (temperatureCelsius - list[i - 1].Key) / (list[i].Key - list[i - 1].Key);
                    return (int)Math.Round(list[i - 1].Value + (list[i].Value - list[i - 1].Value) * rate);
                }
            }
            return (int)list[list.Count - 1].Value;
        }
        private static List<KeyValuePair<float, float>> ParseCurve(string value)
        {
            var list = new List<KeyValuePair<float, float>>();
            if (string.IsNullOrEmpty(value))
            {
                return list;
            }
            foreach (string point in value.Split(','))
            {
                string[] pair = point.Split(':');
                float temperature, percent;
                if (pair.Length == 2 && float.TryParse(pair[0], NumberStyles.Float, CultureInfo.InvariantCulture, out temperature)
                    && float.TryParse(pair[1], NumberStyles.Float, CultureInfo.InvariantCulture, out percent))
                {
                    // Malformed points are skipped rather than failing the whole string, and
                    // percentages are clamped to 0..100, so "40:120" becomes 40:100.
                    list.Add(new KeyValuePair<float, float>(temperature, Math.Max(0, Math.Min(100, percent))));
                }
            }
            // Sorting lets the string list its points in any order, because GetPercent needs
            // ascending temperatures.
            list.Sort((a, b) => a.Key.CompareTo(b.Key));
            return list;
        }
    }
}
