/*
 * Tests the UDP transport and the framing of Combination_GarreZa commands. Two UdpUtil endpoints
 * on loopback exchange a small command and a 300000-byte one. RecvDataClass must rebuild commands
 * from split or joined byte chunks and drop a command whose last byte is corrupted. A V1 command
 * is also checked to read back through Create. BindFree and Command are the shared helpers.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Threading;
using Ralsario;
using Xunit;

namespace ValvoLio.Tests.DeviceHelp
{
    public class UdpTests
    {
        static UdpUtil BindFree(out int port)
        {
            var udp = new UdpUtil();
            // Starts at a random port from 40000 to 59999 and moves up one port at a time until
            // Bind succeeds, which skips ports already in use.
            for (port = 40000 + new Random().Next(20000); !udp.Bind(port); port++) { }
            return udp;
        }

        static Combination_GarreZa_V2 Command(CommandNo cmd, byte[] data)
        {
            return new Combination_GarreZa_V2 { cmdType = CommandDirection.ASK, Cmd = cmd, CmdNumber = CombinationData.GetNextNumber(), Data = data };
        }

        [Fact]
        public void CommandsArriveWholeWithTheSenderSetEvenPastOneDatagram()
        {
            var server = BindFree(out int serverPort);
            var client = BindFree(out int clientPort);
            try
            {
                // A second socket binding the server's port must be refused.
                Assert.False(new UdpUtil().Bind(serverPort));
                var received = new BlockingCollection<ICombination>();
                server.Command_Recv += received.Add;
                server.BeginReceive();
                // 300000 bytes is more than one UDP datagram can carry (at most 65507 bytes of
                // payload over IPv4), so it only arrives whole if UdpUtil splits it and joins the
                // pieces again.
                byte[] big = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
                var target = new IPEndPoint(IPAddress.Loopback, serverPort);
                client.Send(Command(CommandNo.CheckService, null), target);
                client.Send(Command(CommandNo.DrawLcdImage, big), target);

                Assert.True(received.TryTake(out var first, 5000));
                Assert.True(received.TryTake(out var second, 5000));
                // The commands are expected in the order they were sent.
                Assert.Equal(CommandNo.CheckService, first.Cmd);
                Assert.Equal(CommandNo.DrawLcdImage, second.Cmd);
                Assert.Equal(big, second.Data);
                // The received command records the sender's endpoint, whose port is the one the
                // client bound.
                Assert.Equal(clientPort, second.remoteEP.Port);
            }
            finally
            {
                server.Close();
                client.Close();
            }
        }

        [Fact]
        public void PartialCommandWaitsForItsRestAndBadChecksumIsDropped()
        {
            byte[] bytes = Command(CommandNo.RunData, new byte[] { 1, 2, 3, 4, 5 }).GetBytes();
            var recv = new RecvDataClass();
            // With only the first 8 bytes buffered, GetCombinations returns null rather than an
            // empty list.
            recv.AddData(bytes.Take(8).ToArray());
            Assert.Null(recv.GetCombinations());
            recv.AddData(bytes.Skip(8).ToArray());
            var commands = recv.GetCombinations();
            Assert.Single(commands);
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, commands[0].Data);

            // Flipping all bits of the last byte is expected to make the whole command be dropped,
            // so nothing comes out.
            bytes[bytes.Length - 1] ^= 0xff;
            recv.AddData(bytes);
            Assert.Null(recv.GetCombinations());
        }

        [Fact]
        public void CommandFollowedByTheHeadOfAnotherKeepsThatHead()
        {
            byte[] first = Command(CommandNo.CheckService, null).GetBytes();
            byte[] second = Command(CommandNo.RunData, new byte[] { 1, 2, 3, 4, 5 }).GetBytes();
            var recv = new RecvDataClass();
            // One whole command plus the first 15 bytes of the next. Only the first command is
            // returned, and the 15-byte head must wait in the buffer for the rest.
            recv.AddData(first.Concat(second.Take(15)).ToArray());
            Assert.Single(recv.GetCombinations());
            recv.AddData(second.Skip(15).ToArray());
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, Assert.Single(recv.GetCombinations()).Data);
        }

        [Fact]
        public void V1CommandReadBackInItsOwnLayout()
        {
            var v1 = new Combination_GarreZa_V1 { cmdType = CommandDirection.ANS, Cmd = CommandNo.FanSpeed, MacNo = 0x01020304, Data = new byte[] { 9, 8 } };
            int pos = 0;
            var parsed = Combination_GarreZa_V1.Create(v1.GetBytes(), ref pos, out int len);
            // For 2 bytes of data Create reports a length of 13, so the V1 frame has 11 bytes
            // besides the data. MacNo is compared as a boxed uint, so its type must match as well
            // as its value.
            Assert.Equal(new object[] { CommandDirection.ANS, CommandNo.FanSpeed, 0x01020304u, 13 }, new object[] { parsed.cmdType, parsed.Cmd, parsed.MacNo, len });
            Assert.Equal(v1.Data, parsed.Data);
        }
    }
}
