/*
 * Tests the sensor data model. A list of DataItem must survive a round trip through JSON text with
 * its types, sizes, keys and values intact. DeviceService.UpdateDrawRecordData must turn one such
 * list into one reading per record type in a DrawStacked history. Sample builds the shared input:
 * two CPU entries, one GPU, one RAM entry, two fans and two network adapters.
 */
using System.Collections.Generic;
using global::DeviceHelp;
using HardwareHelp;
using Newtonsoft.Json.Linq;
using StackedGraphics;
using Xunit;
using static HardwareHelp.HardwareDataInfo;

namespace ValvoLio.Tests.DeviceHelp
{
    public class SensorModelTests
    {
        static List<DataItem> Sample()
        {
            var cpu = new DataItem(HardwareDataInfo.DataType.CPU);
            cpu.Add(new Dictionary<string, object> { { "name", "core0" }, { "temperature", 40f }, { "clock", 1000f }, { "load", 5f } });
            // The history test expects this "packge" entry's values (55.5, 3600, 25, 35) for the
            // CPU records, not core0's 40, 1000 and 5.
            cpu.Add(new Dictionary<string, object> { { "name", "packge" }, { "temperature", 55.5f }, { "clock", 3600f }, { "load", 25f }, { "powers", 35f } });
            var gpu = new DataItem(HardwareDataInfo.DataType.GPU);
            gpu.Add(new Dictionary<string, object> { { "name", "GPU" }, { "clock", 1500f }, { "temperature", 48f }, { "load", 20f } });
            var ram = new DataItem(HardwareDataInfo.DataType.RAM);
            // The RAM entry has no "name" key. Its "Used Memory" value of 6.5 is expected as
            // UsageRateRAM.
            ram.Add(new Dictionary<string, object> { { "Used Memory", 6.5f } });
            var fan = new DataItem(HardwareDataInfo.DataType.fan);
            // Fan speeds are ints while the other readings are floats. The expected FanSpeed of
            // 1200 is this fan's, not SYS1's 800.
            fan.Add(new Dictionary<string, object> { { "name", "CPU fan" }, { "speed", 1200 } });
            fan.Add(new Dictionary<string, object> { { "name", "SYS1" }, { "speed", 800 } });
            var network = new DataItem(HardwareDataInfo.DataType.network);
            network.Add(new Dictionary<string, object> { { "name", "eth0" }, { "ReceivedPerSec", 1000f }, { "SentPerSec", 300f } });
            network.Add(new Dictionary<string, object> { { "name", "eth1" }, { "ReceivedPerSec", 24f }, { "SentPerSec", 12f } });
            return new List<DataItem> { cpu, gpu, ram, fan, network };
        }

        [Fact]
        public void DataItemsGoToJsonAndBackWithTypeKeysAndValues()
        {
            var items = Sample();
            var array = new JArray();
            foreach (var item in items)
            {
                array.Add(item.ToJson());
            }
            // The array is written to compact JSON text and parsed again, so Parse works on fresh
            // tokens rather than the objects ToJson returned.
            var parsed = DataItem.Parse(JArray.Parse(array.ToString(Newtonsoft.Json.Formatting.None)));

            Assert.Equal(items.Count, parsed.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Assert.Equal(items[i].DataType, parsed[i].DataType);
                Assert.Equal(items[i].Size, parsed[i].Size);
                for (int j = 0; j < items[i].Size; j++)
                {
                    // Assert.Equal compares the key collections as sequences, so the keys must
                    // also come back in the same order.
                    Assert.Equal(items[i][j].Keys, parsed[i][j].Keys);
                    foreach (var key in items[i][j].Keys)
                    {
                        // Values are compared by their ToString text, so a parsed value may have a
                        // different .NET type than the original as long as it prints the same.
                        Assert.Equal(items[i][j][key].ToString(), parsed[i][j][key].ToString());
                    }
                }
            }
        }

        [Fact]
        public void SensorListBecomesOneReadingPerTypeInTheHistory()
        {
            var history = new DrawStacked();
            DeviceService.UpdateDrawRecordData(Sample(), history);

            Assert.Equal(55.5f, history.GetValue(DataRecordType.TemperatureCPU, 0));
            Assert.Equal(3600, history.GetValue(DataRecordType.ColockCPU, 0));
            Assert.Equal(25, history.GetValue(DataRecordType.UsageRateCPU, 0));
            Assert.Equal(35, history.GetValue(DataRecordType.PowerCPU, 0));
            Assert.Equal(48, history.GetValue(DataRecordType.TemperatureGPU, 0));
            Assert.Equal(1500, history.GetValue(DataRecordType.ColockGPU, 0));
            Assert.Equal(20, history.GetValue(DataRecordType.UsageRateGPU, 0));
            Assert.Equal(6.5f, history.GetValue(DataRecordType.UsageRateRAM, 0));
            Assert.Equal(1200, history.GetValue(DataRecordType.FanSpeed, 0));
            // The network readings are summed over both adapters: 1000 + 24 = 1024 down and 300 +
            // 12 = 312 up.
            Assert.Equal(1024, history.GetValue(DataRecordType.NetworkDown, 0));
            Assert.Equal(312, history.GetValue(DataRecordType.NetworkUp, 0));

            // An empty list still adds a reading. GetValues(…, 3) is expected to give 0 for the
            // new, empty reading, then 55.5 from the first update, then 0 for a place never
            // filled.
            DeviceService.UpdateDrawRecordData(new List<DataItem>(), history);
            Assert.Equal(new float[] { 0, 55.5f, 0 }, history.GetValues(DataRecordType.TemperatureCPU, 3));
            Assert.Equal(new float[] { 0, 312, 0 }, history.GetValues(DataRecordType.NetworkUp, 3));
        }
    }
}
