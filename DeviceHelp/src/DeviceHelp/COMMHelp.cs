using Newtonsoft.Json.Linq;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

using Ralsario;

namespace DeviceHelp
{
    /// <summary>
    /// The client's side of the UDP protocol. Commands go to the service on this machine at
    /// SystemConfig.LocalPort, the setting both sides read; each answer is matched to its command
    /// by CmdNumber, and every command that arrives is raised through callBack.
    /// </summary>
    public class COMMHelp
    {
        #region ----定义----
        //等待应答的时间(毫秒)
        public static readonly int defAnswerTimeout = 1000;

        private static readonly Lazy<COMMHelp> instance = new Lazy<COMMHelp>(() =>
        {
            return new COMMHelp();
        });
        public static COMMHelp Singleton
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion
        #region ----变量----
        /// <summary>
        /// Every command that arrives: the answers and the service's DrawLcdImage previews.
        /// </summary>
        public event UdpUtil.ActiveEvent callBack;
        //UDP客户端
        private UdpUtil udp;
        //等待应答的命令,按包序
        private Dictionary<UInt16, TaskCompletionSource<ICombination>> waits = new Dictionary<UInt16, TaskCompletionSource<ICombination>>();
        // callBack runs on a thread of its own: a handler that waits for the UI thread then never
        // holds back the answer that a call made on the UI thread is waiting for.
        private BlockingCollection<ICombination> received = new BlockingCollection<ICombination>();
        //动态数据定时请求
        private Timer runDataTimer;
        #endregion
        #region ----构造方法----
        private COMMHelp()
        {
            udp = new UdpUtil();
            udp.Command_Recv += Udp_Command_Recv;
            // Port 0: the system gives a free port; the service answers to the sender's endpoint.
            udp.Bind(0);
            udp.BeginReceive();
            Thread thread = new Thread(() =>
            {
                foreach (ICombination command in received.GetConsumingEnumerable())
                {
                    callBack?.Invoke(command);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion
        #region ----收发----
        private void Udp_Command_Recv(ICombination command)
        {
            if (command.cmdType == CommandDirection.ANS)
            {
                lock (waits)
                {
                    TaskCompletionSource<ICombination> wait;
                    if (waits.TryGetValue(command.CmdNumber, out wait))
                    {
                        waits.Remove(command.CmdNumber);
                        wait.TrySetResult(command);
                    }
                }
            }
            received.Add(command);
        }

        /// <summary>
        /// Sends one ASK command. With a timeout above 0 it waits that many milliseconds for the
        /// answer and returns it; otherwise, or when no answer came, it returns null.
        /// </summary>
        private ICombination Send(CommandNo cmd, byte[] data, int timeout)
        {
            ICombination command = new Combination_GarreZa_V2();
            command.MacNo = 0;
            command.cmdType = CommandDirection.ASK;
            command.Cmd = cmd;
            command.CmdNumber = CombinationData.GetNextNumber();
            command.Data = data;
            TaskCompletionSource<ICombination> wait = null;
            if (timeout > 0)
            {
                wait = new TaskCompletionSource<ICombination>();
                lock (waits)
                {
                    waits[command.CmdNumber] = wait;
                }
            }
            udp.Send(command, new IPEndPoint(IPAddress.Loopback, new SystemConfig().LocalPort));
            if (wait == null)
            {
                return null;
            }
            bool answered = wait.Task.Wait(timeout);
            lock (waits)
            {
                waits.Remove(command.CmdNumber);
            }
            return answered ? wait.Task.Result : null;
        }
        #endregion
        #region ----命令----
        /// <summary>
        /// Sends the screens' settings: one JSON object per screen, with its section and the
        /// properties that DataManage and ConfigObject.SetValue read. No caller gives the second
        /// argument a meaning (each passes 0 or nothing): it is taken as the milliseconds to wait
        /// for the answer, 0 sending without waiting. True when the answer came.
        /// </summary>
        public bool UpdateLcdConfig(LcdConfig[] cfgs, int timeout = 0)
        {
            JArray jr = new JArray();
            foreach (LcdConfig cfg in cfgs)
            {
                JObject jb = new JObject();
                jb["section"] = cfg.section;
                jb["Rotate"] = cfg.Rotate;
                jb["Brightness"] = cfg.Brightness;
                jb["BackOpacity"] = cfg.BackOpacity;
                jb["DrawOpacity"] = cfg.DrawOpacity;
                jb["BackState"] = cfg.BackState;
                jb["DrawState"] = cfg.DrawState;
                jb["ImagePath"] = cfg.ImagePath;
                jb["StackedMode"] = cfg.StackedMode;
                jb["DrawStacked0"] = cfg.DrawStacked0;
                jb["DrawStacked1"] = cfg.DrawStacked1;
                jb["DrawStacked2"] = cfg.DrawStacked2;
                jb["DrawStacked3"] = cfg.DrawStacked3;
                jb["DrawStacked4"] = cfg.DrawStacked4;
                jb["DrawStacked5"] = cfg.DrawStacked5;
                jb["DrawStacked6"] = cfg.DrawStacked6;
                jr.Add(jb);
            }
            return Send(CommandNo.UpdateLcdConfig, Encoding.UTF8.GetBytes(jr.ToString(Newtonsoft.Json.Formatting.None)), timeout) != null;
        }

        /// <summary>
        /// The screen's firmware version as the service reads it (4 bytes), or null when the service
        /// has no such screen or did not answer.
        /// </summary>
        public byte[] GetVersion(LcdConfig lcd)
        {
            return Send(CommandNo.GetVersion, Encoding.UTF8.GetBytes(lcd.section), defAnswerTimeout)?.Data;
        }

        /// <summary>
        /// Sets the service's temperature unit (0 Celsius, 1 Fahrenheit). True when it answered.
        /// </summary>
        public bool SetTemperatureType(int temperatureType)
        {
            return Send(CommandNo.SetTemperatureType, new byte[] { (byte)temperatureType }, defAnswerTimeout) != null;
        }

        /// <summary>
        /// Asks for StaticData once, then for RunData about every second while the client runs; the
        /// answers come through callBack.
        /// </summary>
        public void GetHardwareData()
        {
            Send(CommandNo.StaticData, null, 0);
            runDataTimer = new Timer((object state) =>
            {
                try
                {
                    Send(CommandNo.RunData, null, 0);
                }
                catch (Exception)
                {
                }
            }, null, 0, 1000);
        }

        /// <summary>
        /// The screen table, as WindowLeft.LcdConnect_Changed parses it, or null without an answer.
        /// </summary>
        public byte[] GetDevices()
        {
            return Send(CommandNo.GetDevices, null, defAnswerTimeout)?.Data;
        }

        /// <summary>
        /// True when the service answers.
        /// </summary>
        public bool CheckService()
        {
            return Send(CommandNo.CheckService, null, defAnswerTimeout) != null;
        }

        /// <summary>
        /// Chooses the screen slot (0..7) whose DrawLcdImage previews the service sends to this
        /// client. True when it answered.
        /// </summary>
        public bool SetSendLcdNo(int lcdNo)
        {
            return Send(CommandNo.SetSendLcdNo, new byte[] { (byte)lcdNo }, defAnswerTimeout) != null;
        }

        /// <summary>
        /// Switches the service's language ("Chinese" or "English"). True when it answered.
        /// </summary>
        public bool UpdateLanguage(string language)
        {
            return Send(CommandNo.UpdateLanguage, Encoding.UTF8.GetBytes(language), defAnswerTimeout) != null;
        }
        #endregion
    }
}
