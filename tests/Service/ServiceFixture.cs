using DeviceHelp;
using Ralsario;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

// DeviceService is one per process and the settings files are shared: the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValvoLio.Tests.Service
{
    [CollectionDefinition("DeviceService")]
    public class DeviceServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }

    /// <summary>
    /// Starts DeviceService as the service program does, over the device and sensor stand-ins with
    /// files of its own, and talks to it through a UdpUtil on loopback.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        public const string ButtonUuid = "01A0B0C1";
        public const string VideoUuid = "02A0B0C2";
        public static readonly string Screens = $"screen 0 480 480 {ButtonUuid} 0 1.2\nscreen 1 960 480 {VideoUuid} 0 1.3\nfan 0 1200\nfan 1 900\n";

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "service-tests-" + Guid.NewGuid().ToString("N"));
        public string DevicesPath => Path.Combine(Dir, "devices.txt");
        public DeviceService Service => DeviceService.Singleton;
        private readonly UdpUtil client = new UdpUtil();
        private readonly BlockingCollection<ICombination> received = new BlockingCollection<ICombination>();

        public ServiceFixture()
        {
            Directory.CreateDirectory(Dir);
            // The service reads BaseDirectory + "language.txt"; xunit's BaseDirectory has no trailing slash.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language.txt"), DeviceService.LanguagePath, true);
            File.WriteAllText(DevicesPath, Screens);
            File.WriteAllText(Path.Combine(Dir, "readings.txt"), "cpu.temperature=60\nfan.CPU=1200\n");
            Environment.SetEnvironmentVariable("LCDCOMM_DEVICES", DevicesPath);
            Environment.SetEnvironmentVariable("LCDCOMM_OUT", Path.Combine(Dir, "out"));
            Environment.SetEnvironmentVariable("SENSOR_READINGS", Path.Combine(Dir, "readings.txt"));
            Assert.True(ValvoLioService.DeviceHostService.StartDevice(), Service.LastError?.ToString());
            int port = 40000;
            while (!client.Bind(port))
            {
                port++;
            }
            client.Command_Recv += received.Add;
            client.BeginReceive();
        }

        /// <summary>Sends a command to the service and returns its answer.</summary>
        public ICombination Ask(CommandNo cmd, byte[] data = null)
        {
            var command = new Combination_GarreZa_V2 { cmdType = CommandDirection.ASK, Cmd = cmd, CmdNumber = CombinationData.GetNextNumber(), Data = data };
            client.Send(command, new IPEndPoint(IPAddress.Loopback, Service.systemConfig.LocalPort));
            return Receive(c => c.cmdType == CommandDirection.ANS && c.CmdNumber == command.CmdNumber);
        }

        public ICombination Receive(Func<ICombination, bool> match, int timeoutMs = 5000)
        {
            return Take(received, match, timeoutMs);
        }

        /// <summary>Takes what arrives until the first command that matches, or null at the timeout.</summary>
        public static ICombination Take(BlockingCollection<ICombination> received, Func<ICombination, bool> match, int timeoutMs = 5000)
        {
            int start = Environment.TickCount;
            ICombination command;
            while (received.TryTake(out command, Math.Max(0, timeoutMs - (Environment.TickCount - start))))
            {
                if (match(command))
                {
                    return command;
                }
            }
            return null;
        }

        /// <summary>A file the device stand-in wrote, or null.</summary>
        public string Out(string name)
        {
            string path = Path.Combine(Dir, "out", name);
            return File.Exists(path) ? File.ReadAllText(path) : null;
        }

        public static void WaitUntil(Func<bool> condition, string what, int timeoutMs = 10000)
        {
            int start = Environment.TickCount;
            while (!condition())
            {
                Assert.True(Environment.TickCount - start < timeoutMs, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        public void Dispose()
        {
            client.Close();
            Service.Stop();
            Directory.Delete(Dir, true);
        }
    }
}
