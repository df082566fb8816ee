/*
 * Holds static and running hardware readings as lists of DataItem, one DataItem per kind of
 * hardware, each with one dictionary of named values per device. DataItem converts to and from a
 * JSON object with a DataType name and an Items array, and Parse turns an array of those back into
 * a list, so readings can travel as JSON. Lookups by type return the first matching item, or null.
 */
using Newtonsoft.Json.Linq;
using System.Collections;
using System.Collections.Generic;

namespace HardwareHelp
{
    /// <summary>
    /// 硬件数据：静态数据（名称、容量）和运行数据（温度、频率、负载）
    /// </summary>
    public class HardwareDataInfo
    {
        /// <summary>
        /// ToJson writes these member names and FromJson parses them back by name, so renaming a
        /// member breaks reading JSON written with the old name; reordering members does not.
        /// </summary>
        public enum DataType
        {
            CPU,
            GPU,
            RAM,
            fan,
            network,
            DISKS,
        }

        /// <summary>
        /// 同一类型的一组设备，每个设备一个字典
        /// </summary>
        public class DataItem : IEnumerable<Dictionary<string, object>>
        {
            /// <summary>
            /// The dictionaries are handed out by reference through the indexer and the enumerator,
            /// so a caller can change them in place.
            /// </summary>
            private readonly List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            public DataType DataType { get; }
            public int Size
            {
                get
                {
                    return list.Count;
                }
            }
            public Dictionary<string, object> this[int index]
            {
                get
                {
                    // Throws ArgumentOutOfRangeException outside 0..Size-1.
                    return list[index];
                }
            }
            public DataItem(DataType dataType)
            {
                DataType = dataType;
            }
            public void Add(Dictionary<string, object> item)
            {
                list.Add(item);
            }
            public JObject ToJson()
            {
                JArray items = new JArray();
                foreach (var item in list)
                {
                    items.Add(JObject.FromObject(item));
                }
                return new JObject { { "DataType", DataType.ToString() }, { "Items", items } };
            }
            public static DataItem FromJson(JObject json)
            {
                // An unknown DataType name makes Enum.Parse throw, and a missing DataType or Items
                // key also makes this method throw.
                DataItem item = new DataItem((DataType)System.Enum.Parse(typeof(DataType), json["DataType"].ToString()));
                // Each element of Items must be a JSON object, or the cast throws.
                foreach (JObject obj in json["Items"])
                {
                    var dict = new Dictionary<string, object>();
                    foreach (var pair in obj)
                    {
                        dict[pair.Key] = pair.Value.ToObject<object>();
                    }
                    item.Add(dict);
                }
                return item;
            }
            //解析 GetSystemData/GetSystemRunData 的JSON数组
            public static List<DataItem> Parse(JArray array)
            {
                var items = new List<DataItem>();
                foreach (JObject json in array)
                {
                    items.Add(FromJson(json));
                }
                return items;
            }
            public IEnumerator<Dictionary<string, object>> GetEnumerator()
            {
                return list.GetEnumerator();
            }
            IEnumerator IEnumerable.GetEnumerator()
            {
                return list.GetEnumerator();
            }
        }

        private List<DataItem> systemData = new List<DataItem>();
        private List<DataItem> systemRunData = new List<DataItem>();

        //设置新的数据（整体替换，已取得的列表不变）
        public void SetSystemData(List<DataItem> items)
        {
            // Only the reference is swapped, so a writer such as Hardware can build a complete new
            // list and publish it under its lock in one step.
            systemData = items;
        }
        public void SetSystemRunData(List<DataItem> items)
        {
            systemRunData = items;
        }
        public List<DataItem> GetSystemData()
        {
            return systemData;
        }
        public List<DataItem> GetSystemRunData()
        {
            return systemRunData;
        }
        public DataItem GetSystemData(DataType dataType)
        {
            return Find(systemData, dataType);
        }
        public DataItem GetSystemRunData(DataType dataType)
        {
            return Find(systemRunData, dataType);
        }
        /// <summary>
        /// Linear search: when several items share a type, only the first one is found.
        /// </summary>
        private static DataItem Find(List<DataItem> items, DataType dataType)
        {
            foreach (var item in items)
            {
                if (item.DataType == dataType)
                {
                    return item;
                }
            }
            return null;
        }
    }
}
