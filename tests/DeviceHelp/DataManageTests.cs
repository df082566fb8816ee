using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using global::DeviceHelp;
using Ralsario;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class DataManageTests : ConfigFolderTest
    {
        [Fact]
        public void DevicesAndVersionsAreAnsweredEvenWithEmptySlots()
        {
            string devices = Path.Combine(dir, "devices.txt");
            File.WriteAllText(devices, "screen 0 480 480 01A0B0C1 0 1.2\n");
            Environment.SetEnvironmentVariable("LCDCOMM_DEVICES", devices);
            var service = new DeviceService();
            Assert.True(service.InitConfig());
            var client = new UdpUtil();
            int port = 41000 + new Random().Next(20000);
            while (!service.udp.Bind(port)) port++;
            var target = new IPEndPoint(IPAddress.Loopback, port);
            while (!client.Bind(++port)) { }
            try
            {
                service.lcdConfigs[0] = new LcdConfig(new byte[] { 0x01, 0xA0, 0xB0, 0xC1 }, 480, 480);
                service.udp.BeginReceive();
                var replies = new BlockingCollection<ICombination>();
                client.Command_Recv += replies.Add;
                client.BeginReceive();
                foreach (var (cmd, data) in new[] { (CommandNo.GetDevices, (byte[])null), (CommandNo.GetVersion, Encoding.UTF8.GetBytes("01A0B0C1")), (CommandNo.GetVersion, Encoding.UTF8.GetBytes("FFFFFFFF")) })
                {
                    client.Send(new Combination_GarreZa_V2 { cmdType = CommandDirection.ASK, Cmd = cmd, Data = data }, target);
                    Assert.True(replies.TryTake(out var reply, 5000));
                    Assert.Equal(CommandDirection.ANS, reply.cmdType);
                    Assert.Equal(cmd, reply.Cmd);
                    if (cmd == CommandNo.GetDevices)
                    {
                        Assert.Equal(202, reply.Data.Length);
                        Assert.Equal(new byte[] { 0, 100 }, reply.Data.Take(2));
                        Assert.Equal(new byte[] { 0x01, 0xE0, 0x01, 0xE0, 0x01, 0xA0, 0xB0, 0xC1, 0, 0 }, reply.Data.Skip(4).Take(10));
                    }
                    else if (data[0] == '0')
                    {
                        Assert.Equal((1u << 16) | 2, BitConverter.ToUInt32(reply.Data, 0));
                    }
                    else
                    {
                        Assert.Null(reply.Data);
                    }
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("LCDCOMM_DEVICES", null);
                service.udp.Close();
                client.Close();
                service.lcdConfigs[0]?.Dispose();
            }
        }
    }
}
