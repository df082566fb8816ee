// Stand-in for the reader over the sensor vendor's SDK, which cannot be had here. It fills
// HardwareDataInfo with the keys the service and the client read: load, clock, memory and network
// from /proc (and /sys), and what this machine has no sensor for (temperatures, CPU power, fans,
// GPU) from a readings file named by the environment variable SENSOR_READINGS (default
// readings.txt in the current directory), read again on every refresh. Its lines are key=value:
//   cpu.temperature=55      cpu.power=35       cpu.clock=3600 (only when /proc has no clock)
//   gpu.name=GPU 0          gpu.temperature=48 gpu.clock=1500   gpu.load=20
//   fan.CPU=1200            fan.SYS1=800       (one line per fan, rpm)
//   ram.manufacturer=Generic
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace HardwareHelp
{
    public class CPUIDHardware : Hardware
    {
        private long lastIdle, lastTotal, lastReceived, lastSent;
        private DateTime lastTime = DateTime.MinValue;

        private static Dictionary<string, string> ReadReadings()
        {
            var readings = new Dictionary<string, string>();
            string path = Environment.GetEnvironmentVariable("SENSOR_READINGS") ?? "readings.txt";
            if (!File.Exists(path))
            {
                return readings;
            }
            foreach (string line in File.ReadAllLines(path))
            {
                int i = line.IndexOf('=');
                if (i > 0 && !line.StartsWith("#"))
                {
                    readings[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return readings;
        }

        private static float Reading(Dictionary<string, string> readings, string key, float def = 0)
        {
            float value;
            string text;
            return readings.TryGetValue(key, out text) && float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : def;
        }

        private static string[] ReadLines(string path)
        {
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        private static Dictionary<string, long> ReadMemInfo()
        {
            var memInfo = new Dictionary<string, long>();
            foreach (string line in ReadLines("/proc/meminfo"))
            {
                string[] parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                long kb;
                if (parts.Length >= 2 && long.TryParse(parts[1], out kb))
                {
                    memInfo[parts[0]] = kb * 1024;
                }
            }
            return memInfo;
        }

        private static float ReadClock()
        {
            var mhz = ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("cpu MHz")).Select(l => float.Parse(l.Split(':')[1], CultureInfo.InvariantCulture)).ToList();
            if (mhz.Count > 0)
            {
                return mhz.Average();
            }
            foreach (string line in ReadLines("/sys/devices/system/cpu/cpu0/cpufreq/scaling_cur_freq"))
            {
                return float.Parse(line, CultureInfo.InvariantCulture) / 1000;
            }
            return 0;
        }

        protected override List<HardwareDataInfo.DataItem> ReadSystemData()
        {
            var readings = ReadReadings();
            var cpu = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.CPU);
            string name = ReadLines("/proc/cpuinfo").Where(l => l.StartsWith("model name")).Select(l => l.Split(':')[1].Trim()).FirstOrDefault();
            cpu.Add(new Dictionary<string, object> { { "Name", name ?? Environment.ProcessorCount + " x CPU" } });
            var ram = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.RAM);
            long total;
            ReadMemInfo().TryGetValue("MemTotal", out total);
            string manufacturer;
            readings.TryGetValue("ram.manufacturer", out manufacturer);
            ram.Add(new Dictionary<string, object> { { "Capacity", total }, { "Manufacturer", manufacturer ?? "RAM" } });
            return new List<HardwareDataInfo.DataItem> { cpu, ram };
        }

        protected override List<HardwareDataInfo.DataItem> ReadSystemRunData()
        {
            var readings = ReadReadings();
            var items = new List<HardwareDataInfo.DataItem>();
            DateTime now = DateTime.UtcNow;
            double seconds = (now - lastTime).TotalSeconds;

            // CPU load from the /proc/stat counters since the last refresh
            float load = 0;
            string[] stat = ReadLines("/proc/stat").FirstOrDefault()?.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (stat != null && stat[0] == "cpu")
            {
                long[] values = stat.Skip(1).Select(long.Parse).ToArray();
                long idle = values[3] + (values.Length > 4 ? values[4] : 0);
                long total = values.Sum();
                if (total > lastTotal)
                {
                    load = 100f * (1 - (float)(idle - lastIdle) / (total - lastTotal));
                }
                lastIdle = idle;
                lastTotal = total;
            }
            float clock = ReadClock();
            var cpu = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.CPU);
            var package = new Dictionary<string, object>
            {
                { "name", "packge" },
                { "temperature", Reading(readings, "cpu.temperature") },
                { "clock", clock > 0 ? clock : Reading(readings, "cpu.clock") },
                { "load", load },
            };
            if (readings.ContainsKey("cpu.power"))
            {
                package["powers"] = Reading(readings, "cpu.power");
            }
            cpu.Add(package);
            items.Add(cpu);

            if (readings.Keys.Any(k => k.StartsWith("gpu.")))
            {
                var gpu = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.GPU);
                string gpuName;
                readings.TryGetValue("gpu.name", out gpuName);
                gpu.Add(new Dictionary<string, object>
                {
                    { "name", gpuName ?? "GPU" },
                    { "clock", Reading(readings, "gpu.clock") },
                    { "temperature", Reading(readings, "gpu.temperature") },
                    { "load", Reading(readings, "gpu.load") },
                });
                items.Add(gpu);
            }

            var memInfo = ReadMemInfo();
            long memTotal, memAvailable;
            memInfo.TryGetValue("MemTotal", out memTotal);
            memInfo.TryGetValue("MemAvailable", out memAvailable);
            var ram = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.RAM);
            ram.Add(new Dictionary<string, object> { { "Used Memory", (float)((memTotal - memAvailable) / 1024.0 / 1024 / 1024) } });
            items.Add(ram);

            var fan = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.fan);
            foreach (var reading in readings.Where(r => r.Key.StartsWith("fan.")))
            {
                fan.Add(new Dictionary<string, object> { { "name", reading.Key.Substring(4) }, { "speed", Reading(readings, reading.Key) } });
            }
            items.Add(fan);

            // network rates from the /proc/net/dev byte counters, loopback left out
            long received = 0, sent = 0;
            foreach (string line in ReadLines("/proc/net/dev").Skip(2))
            {
                string[] parts = line.Split(new[] { ':', ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length > 9 && parts[0] != "lo")
                {
                    received += long.Parse(parts[1]);
                    sent += long.Parse(parts[9]);
                }
            }
            var network = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.network);
            bool first = lastTime == DateTime.MinValue;
            network.Add(new Dictionary<string, object>
            {
                { "name", "network" },
                { "ReceivedPerSec", first ? 0f : (float)((received - lastReceived) / seconds) },
                { "SentPerSec", first ? 0f : (float)((sent - lastSent) / seconds) },
            });
            items.Add(network);
            lastReceived = received;
            lastSent = sent;
            lastTime = now;

            var disks = new HardwareDataInfo.DataItem(HardwareDataInfo.DataType.DISKS);
            if (Directory.Exists("/sys/block"))
            {
                foreach (string disk in Directory.GetDirectories("/sys/block").Select(Path.GetFileName).Where(d => !d.StartsWith("loop") && !d.StartsWith("ram") && !d.StartsWith("zram")))
                {
                    disks.Add(new Dictionary<string, object> { { "name", disk } });
                }
            }
            if (disks.Size > 0)
            {
                items.Add(disks);
            }
            return items;
        }
    }
}
