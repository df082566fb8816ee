/*
 * Sends and receives protocol commands over UDP on the loopback address. A background thread
 * started by BeginReceive reads datagrams and buffers them per sender endpoint until whole
 * commands can be taken out. It raises Command_Recv for each command on that thread, with the
 * sender's endpoint set so a reply can go back. Send cuts a command into datagrams of up to
 * MaxDatagramSize bytes. Bind must run first, since BeginReceive and Send do nothing without a
 * bound socket; Close ends the receive thread by clearing the socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Ralsario
{
    /// <summary>
    /// UDP收发：按发送方拼接数据（RecvDataClass），每个完整命令触发 Command_Recv
    /// </summary>
    public class UdpUtil
    {
        public delegate void ActiveEvent(ICombination command);
        public event ActiveEvent Command_Recv;

        //单个数据报的最大长度，更长的命令分多个数据报发送
        public static readonly int MaxDatagramSize = 60000;
        //同一发送方超过此时间未收到数据，丢弃未完成的部分
        public static readonly int RecvTimeout = 5000;

        private Socket socket;
        private Thread thRecv;
        private readonly object sendLock = new object();

        //绑定本机端口，端口被占用时返回false
        public bool Bind(int port)
        {
            // Closing first ends any earlier receive loop, and leaves the socket null if this bind
            // fails.
            Close();
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                s.ReceiveBufferSize = 4 * 1024 * 1024;
                //端口已被占用时绑定失败（Mono 默认允许地址重用）
                s.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                // Bound to loopback, so only processes on this machine can reach the socket.
                s.Bind(new IPEndPoint(IPAddress.Loopback, port));
                socket = s;
                return true;
            }
            catch (Exception)
            {
                s.Close();
                return false;
            }
        }

        //开始后台接收
        public void BeginReceive()
        {
            Socket s = socket;
            if (s == null)
            {
                return;
            }
            thRecv = new Thread(() => ReceiveLoop(s));
            thRecv.IsBackground = true;
            thRecv.Start();
        }

        private void ReceiveLoop(Socket s)
        {
            // 65536 bytes holds any UDP datagram, more than the 60000 that Send puts in one.
            byte[] buffer = new byte[65536];
            //每个发送方一个 RecvDataClass
            var recvDatas = new Dictionary<string, RecvDataClass>();
            // Checked on each pass: Close or a new Bind changes the field, and closing the socket
            // makes the blocking ReceiveFrom throw, so the loop ends by the break or by this
            // check.
            while (socket == s)
            {
                try
                {
                    EndPoint ep = new IPEndPoint(IPAddress.Any, 0);
                    int len = s.ReceiveFrom(buffer, ref ep);
                    IPEndPoint remoteEP = (IPEndPoint)ep;
                    byte[] data = new byte[len];
                    Array.Copy(buffer, data, len);
                    RecvDataClass recvData;
                    string mark = remoteEP.ToMark();
                    if (!recvDatas.TryGetValue(mark, out recvData))
                    {
                        recvData = new RecvDataClass(mark);
                        recvDatas[mark] = recvData;
                    }
                    else if (Environment.TickCount - recvData.lastAddTime > RecvTimeout)
                    {
                        recvData.ClearData();
                    }
                    recvData.AddData(data);
                    // Null until the buffered bytes hold at least one whole command.
                    ICombination[] commands = recvData.GetCombinations();
                    if (commands == null)
                    {
                        continue;
                    }
                    foreach (ICombination command in commands)
                    {
                        command.remoteEP = remoteEP;
                        try
                        {
                            // A throwing handler is ignored so that it can't stop the receive
                            // loop.
                            Command_Recv?.Invoke(command);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                catch (SocketException)
                {
                    //对方端口关闭（ICMP）等错误，继续接收
                }
            }
        }

        //发送命令（线程安全），超出一个数据报的部分按顺序分包
        public void Send(ICombination command, IPEndPoint remoteEP)
        {
            Socket s = socket;
            if (s == null || remoteEP == null)
            {
                return;
            }
            byte[] bytes = command.GetBytes();
            // The lock keeps the datagrams of two commands sent from different threads from
            // interleaving on this socket.
            lock (sendLock)
            {
                // Send errors are swallowed: the caller is not told, and any remaining chunks are
                // not sent.
                try
                {
                    // A 130000-byte command goes out as 60000, 60000 and 10000 bytes.
                    for (int pos = 0; pos < bytes.Length; pos += MaxDatagramSize)
                    {
                        if (pos > 0)
                        {
                            Thread.Sleep(1);
                        }
                        s.SendTo(bytes, pos, Math.Min(MaxDatagramSize, bytes.Length - pos), SocketFlags.None, remoteEP);
                    }
                }
                catch (Exception)
                {
                }
            }
        }

        public void Close()
        {
            Socket s = socket;
            socket = null;
            if (s != null)
            {
                s.Close();
            }
            Thread th = thRecv;
            thRecv = null;
            // Not joined from the receive thread itself, since a Command_Recv handler calling
            // Close would wait on its own thread; the join waits at most one second.
            if (th != null && th != Thread.CurrentThread)
            {
                th.Join(1000);
            }
        }
    }
}
