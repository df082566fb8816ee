/*
 * Runs a background service that reads hardware sensors, shows the readings on USB LCD screens,
 * drives fan speeds from CPU temperature and talks to a client over UDP. It is used through one
 * shared instance, and InitConfig must succeed before Start, because Start uses the hardware
 * reader, UDP endpoint and system settings that InitConfig creates. Start binds a free UDP port,
 * starts hardware polling, fills the screen slots from the devices found and then starts two loops
 * that run while State is true. The timed loop samples sensors into drawStacked each second,
 * renders an overlay per screen and sends previews to the client, while the fan loop sets fan
 * percentages. Stop clears State, joins both loops and releases the USB listener, UDP, hardware
 * and all screens, and lcdLockObj keeps the USB callback and the timed loop from touching the
 * screen slots at the same time.
 */
using DeviceHelp.Image;
using HardwareHelp;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using StackedGraphics;

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Security.Cryptography;
using System.Threading;

using Ralsario;

namespace DeviceHelp
{
    public class DeviceService
    {
       
        #region ----定义----
        //语言配置文件位置
        public static readonly string LanguagePath = AppDomain.CurrentDomain.BaseDirectory + "language" + ".txt";
        //默认语言
        public static readonly string defLanguage = "Chinese";
        //默认风扇数量
        public static readonly int defFanCount = 6;
        //默认LCD数量
        public static readonly int defLcdCount = 8;

        /// <summary>
        /// Lazy creates the one shared instance on the first read of Singleton, and its default
        /// thread-safety mode means concurrent first reads still build only one object.
        /// </summary>
        private static readonly Lazy<DeviceService> instance = new Lazy<DeviceService>(() =>
        {
            return new DeviceService();
        });
        public static DeviceService Singleton
        {
            get
            {
                return instance.Value;
            }
        }
        #endregion
        #region ----变量----
        /// <summary>
        /// Holds the exception from the latest failed InitConfig, Start or Stop; a later success
        /// does not clear it, so check the returned bool first.
        /// </summary>
        public Exception LastError { get; private set; }
        //硬件类
        public HardwareHelp.Hardware hardware { get; private set; }
        //UDP服务端
        public Ralsario.UdpUtil udp { get; private set; }
       //USB插入事件
        private UsbNotificationHelp usb;
        //定时任务线程
        private Thread thread;
        //风扇控制线程
        private Thread thFanControl;

        //语言
        private string language;
        /// <summary>
        /// Reads null until InitConfig first assigns it from the INI file, and from then on it is
        /// always "English" or "Chinese".
        /// </summary>
        public string Language
        {
            get
            {
                return language;
            }
            set
            {
                // Only "English" and "Chinese" are accepted; anything else, null included, falls
                // back to defLanguage. Setting the current value again returns early without
                // reloading the file.
                if (value != "English" && value != "Chinese")
                {
                    value = defLanguage;
                }
                if (this.language == value)
                {
                    return;
                }

                this.language = value;
                LoadConfig(language);
            }
        }
        //加载语言
        private void LoadConfig(string languageName)
        {
            // Expects language.txt to hold a JSON object with one section per language name. Each
            // key present in the chosen section overwrites one entry of
            // DrawStackedHelp.DataRecordTypeNames, and absent keys keep the earlier text. For
            // example {"English":{"DataRecordType_FanSpeed":"Fan"}} changes only the FanSpeed
            // label. A missing file, invalid JSON or a section that is not an object throws inside
            // the try, and the catch swallows it, leaving every name unchanged.
            try
            {
                JObject languageJson = JObject.Parse(File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "language.txt"));
                // An unknown language name changes nothing, so the labels from the previous
                // language stay in place.
                if (languageJson.ContainsKey(languageName))
                {
                    JObject nowJson = (JObject)languageJson[languageName];
                    if (nowJson.ContainsKey("DataRecordType_None"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.None] = nowJson["DataRecordType_None"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_TemperatureCPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureCPU] = nowJson["DataRecordType_TemperatureCPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_TemperatureGPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.TemperatureGPU] = nowJson["DataRecordType_TemperatureGPU"].ToString();
                    }

                    if (nowJson.ContainsKey("DataRecordType_UsageRateCPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateCPU] = nowJson["DataRecordType_UsageRateCPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_UsageRateGPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateGPU] = nowJson["DataRecordType_UsageRateGPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_PowerCPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.PowerCPU] = nowJson["DataRecordType_PowerCPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_FanSpeed"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.FanSpeed] = nowJson["DataRecordType_FanSpeed"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_ColockCPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ColockCPU] = nowJson["DataRecordType_ColockCPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_ColockGPU"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.ColockGPU] = nowJson["DataRecordType_ColockGPU"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_UsageRateRAM"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.UsageRateRAM] = nowJson["DataRecordType_UsageRateRAM"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_NetworkUp"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.NetworkUp] = nowJson["DataRecordType_NetworkUp"].ToString();
                    }
                    if (nowJson.ContainsKey("DataRecordType_NetworkDown"))
                    {
                        DrawStackedHelp.DataRecordTypeNames[(int)DataRecordType.NetworkDown] = nowJson["DataRecordType_NetworkDown"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        //服务启动状态
        public bool State { get; private set; }

        //风扇配置
        public FanConfig[] fanConfigs;

        //LCD配置
        public LcdConfig[] lcdConfigs;
        //系统配置
        public SystemConfig systemConfig;
        //数据处理
        DataManage dataManage;
        #endregion
        #region ----构造方法----
        /// <summary>
        /// Does no setup; everything the service needs is created in InitConfig.
        /// </summary>
        public DeviceService()
        {
        }

        #endregion
        #region ----简单方法----
        /// <summary>
        /// 初始化配置
        /// </summary>
        /// <returns></returns>
        public bool InitConfig()
        {
            // Hardware, dataManage and udp are created only when null, so they survive Stop and
            // restarts. systemConfig is replaced on every call, fanConfigs is built only once, and
            // lcdConfigs is rebuilt only after Stop has set it to null. Any exception is stored in
            // LastError and reported as false instead of being thrown.
            try
            {
                if (!ConfigObject.CreateDirectory())
                {
                    throw new Exception("Creat CongifDirectory Fail");
                }
                if (hardware == null)
                {
                    hardware = new CPUIDHardware();
                }
                if (dataManage == null)
                {
                    dataManage = new DataManage(this);
                }
                if (udp == null)
                {
                    udp = new UdpUtil();
                    // The handler is attached only when udp is created, so repeated InitConfig
                    // calls never subscribe dataManage twice.
                    udp.Command_Recv += dataManage.Udp_Command_Recv;
                }
                // The value goes through the Language setter, so LoadConfig runs on the first call
                // and afterwards only when the INI value differs from the current language.
                Language = ReadWriteINI.ReadIniData("config", "Language", defLanguage, ReadWriteINI.DefaultPath);

                systemConfig = new SystemConfig();
                systemConfig.IsSave = true;
              
                if (fanConfigs == null)
                {
                    fanConfigs = new FanConfig[defFanCount];
                    for (int i = 0; i < defFanCount; i++)
                    {
                        fanConfigs[i] = new FanConfig(i);
                    }
                }
                if (lcdConfigs == null)
                {
                    lcdConfigs = new LcdConfig[defLcdCount];
                    for (int i = 0; i < defLcdCount; i++)
                    {
                        // Slots start empty and are filled only when UsbNotification_CallBack
                        // finds a screen at that index.
                        lcdConfigs[i] = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LastError = ex;
                return false;
            }

        }
        #endregion
        #region ----事件----

        //USB插入事件
        private void UsbNotification_CallBack()
        {
            // Rescans the devices and matches each screen slot against what the device layer
            // reports, holding lcdLockObj so Timedthread never draws while slots change. If a
            // screen is reported and the slot is empty or holds a different UUID, the old config
            // is disposed and a new one is created and started. If the UUID matches, the slot is
            // kept as it is. If no screen is reported, the slot is disposed and emptied. It runs
            // on USB events and once inside Start.
            try
            {
                DllWrapper.DeviceChange();
                DLLWrapperHelp.GetDeviceInfo(true);
                int width;
                int height;
                // This array is only a placeholder, because GetScreenPixel replaces it through its
                // out parameter.
                byte[] uuid = new byte[4];
                int type;
                lock (lcdLockObj)
                {
                    for (int i = 0; i < lcdConfigs.Length; i++)
                    {
                        if (DLLWrapperHelp.GetScreenPixel(i, out type, out width, out height, out uuid))
                        {
                            if (lcdConfigs[i] == null || !(lcdConfigs[i].GetUUID() == DLLWrapperHelp.ToUUIDString(uuid)))
                            {
                                if (lcdConfigs[i] != null)
                                {
                                    lcdConfigs[i].Dispose();
                                    lcdConfigs[i] = null;
                                }
                                lcdConfigs[i] = new LcdConfig(uuid, width, height);
                                // The slot index becomes the device code, while StartDownTask and
                                // SetDisplayInfo in Timedthread use the one-based number i + 1 for
                                // the same screen.
                                lcdConfigs[i].SetCode((uint)i);
                                lcdConfigs[i].SetDegree(DLLWrapperHelp.pDeviceDegree[i]);
                                lcdConfigs[i].IsSave = true;
                                // The config's own thread is opened before the theme directory and
                                // the download are set up.
                                lcdConfigs[i].OpenThread();
                                Ralsario.RalsarioHelp.CreateDirectory(lcdConfigs[i].DefThemesPath());
                                if (!lcdConfigs[i].ImageDownLoad)
                                {
                                    // The download starts only when the config reports that its
                                    // images have not been downloaded yet.
                                    lcdConfigs[i].StartDownTask(i + 1);
                                }
                            }
                        }
                        else
                        {
                            if (lcdConfigs[i] != null)
                            {
                                lcdConfigs[i].Dispose();
                                lcdConfigs[i] = null;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }
        #endregion
        #region ----启动停止----
        /// <summary>
        /// 启动服务
        /// </summary>
        public bool Start()
        {
            try
            {
                // Calling Start while running restarts cleanly: threads are joined and resources
                // released before setting up again, and InitConfig makes again the screen slots
                // that Stop clears.
                if (State)
                {
                    Stop();
                    if (!InitConfig())
                    {
                        throw LastError;
                    }
                }
                // The USB identifiers are passed to DllWrapper before the USB listener is created
                // and before the first screen scan below.
                DllWrapper.SetUsbID(0x0483, 0xaba7, 0x0145, 0x2007, 0);
                if (usb == null)
                {
                    usb = new UsbNotificationHelp();
                    usb.callBack += UsbNotification_CallBack;
                }
                // When the configured port cannot be bound, the search starts one above the larger
                // of that port and 2001 and moves upward. Because the increment comes before the
                // check, reaching IPEndPoint.MaxPort (65535) wraps straight to 2001, which is
                // tried next. For example, a busy 8000 tries 8001, 8002 and so on, and a
                // configured 500 starts at 2002. The port that binds is written back to
                // systemConfig.LocalPort.
                if (!udp.Bind(systemConfig.LocalPort))
                {
                    int port = systemConfig.LocalPort;
                    if (port < 2001)
                    {
                        port = 2001;
                    }
                    do
                    {
                        port++;
                        if (port >= System.Net.IPEndPoint.MaxPort)
                        {
                            port = 2001;
                        }
                    } while (!udp.Bind(port));
                    systemConfig.LocalPort = port;
                }
                if (!hardware.Start())
                {
                    throw new Exception("CPUID Start Fail");
                }
                // Adds up the "Capacity" values of the RAM entries, skipping any that are missing
                // or don't parse as ulong.
                var ramItemDatas = hardware.SystemData.GetSystemData(HardwareHelp.HardwareDataInfo.DataType.RAM);

                ulong n,sum=0;
                foreach (Dictionary<string, object> item in ramItemDatas)
                {
                    if (item.ContainsKey("Capacity")&& ulong.TryParse(item["Capacity"].ToString(),out n))
                    {
                        sum += n;
                    }
                }
                // Divides by 1024 three times with integer division, so a total of 17179869184
                // gives 16 and any remainder is dropped.
                DrawStackedHelp.RamMaxSize = sum/1024/1024/1024;
                hardware.OpenRefresh(1000);
                // Scanning here fills the screen slots before the drawing loop's first pass,
                // instead of waiting for a later USB event.
                UsbNotification_CallBack();
                udp.BeginReceive();
                // State must be true before the threads start, because both loops and Delay exit
                // as soon as State is false.
                State = true;
                if (thread == null)
                {
                    // Threads are created only when null, and Stop nulls them after Join, so each
                    // Start gets new Thread objects; a Thread cannot be started twice.
                    thread = new Thread(Timedthread);
                }
                thread.Start();

                if (thFanControl == null)
                {
                    thFanControl = new Thread(threadFanControl);
                }
                thFanControl.Start();
                Log.WriteLog("服务启动成功");
                return true;
            }
            catch (Exception ex)
            {
                // Any failure part-way through makes Stop release whatever had already been set
                // up, and the error is then stored and logged.
                Stop();
                LastError = ex;
                Log.WriteLog("服务启动失败,失败原因:" + LastError.Message);
                return false;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        public void Stop()
        {
            try
            {
                // Clearing State first lets both loops leave their Delay within about one 100 ms
                // sleep, so the Join calls below wait only for the iteration in progress.
                State = false;
                if (thread != null)
                {
                    // Joining before the UDP, hardware and screens are released keeps the loops
                    // from using them after they are closed.
                    thread.Join();
                    thread = null;
                }
                if (thFanControl != null)
                {
                    thFanControl.Join();
                    thFanControl = null;
                }
                if (usb != null)
                {
                    usb.Dispose();
                    usb = null;
                }

                udp.Close();
                hardware.Stop();

                if (lcdConfigs != null)
                {
                    for (int i = 0; i < lcdConfigs.Length; i++)
                    {
                        if (lcdConfigs[i] != null)
                        {
                            lcdConfigs[i].Dispose();
                            lcdConfigs[i] = null;
                        }
                    }
                    // Setting lcdConfigs to null makes the next InitConfig rebuild the eight empty
                    // slots.
                    lcdConfigs = null;
                }
            }
            catch (Exception ex)
            {
                LastError = ex;
            }

        }
        //延时等待
        private void Delay(int time)
        {
            // Sleeps in 100 ms steps until time milliseconds have passed or State turns false. The
            // check comes after each sleep, so a zero or negative time still sleeps once for 100
            // ms. Subtracting TickCount values still gives the right interval when the counter
            // wraps, because C# integer arithmetic is unchecked by default.
            int now = System.Environment.TickCount;
            while (State)
            {
                Thread.Sleep(100);
                if (System.Environment.TickCount - now >= time)
                {
                    break;
                }
            }
        }
        #endregion
        #region ----绘制相关------
       
        /// <summary>
        /// Shared history of sensor samples: Timedthread adds one value per type each second and
        /// passes the records to every screen's layout.
        /// </summary>
        public DrawStacked drawStacked { get; set; } = new DrawStacked();
        /// <summary>
        /// Guards the lcdConfigs slots between UsbNotification_CallBack and Timedthread; hold it
        /// whenever slots are read or replaced.
        /// </summary>
        public object lcdLockObj = new object();

        //设置当前图形图像
        private object icobmpLock = new object();
        /// <summary>
        /// Draws bmp onto a new transparent bitmap of the same size, so the caller keeps ownership
        /// of bmp. The copy is made outside the lock to keep the lock short. Only the swap and the
        /// Dispose of the old bitmap happen under icobmpLock, which DrawNowIco also takes, so it
        /// never draws a bitmap that has been disposed.
        /// </summary>
        public void SetNowIcoBmp(Bitmap bmp)
        {
            try
            {

                Bitmap ico1 = new Bitmap(bmp.Width, bmp.Height);
                using (Graphics ico1Gh = Graphics.FromImage(ico1))
                {
                    ico1Gh.Clear(Color.Transparent);
                    ico1Gh.DrawImage(bmp, new Point(0, 0));
                }
                lock (icobmpLock)
                {
                    if (nowIcoBmp != null)
                    {
                        nowIcoBmp.Dispose();
                    }
                    nowIcoBmp = ico1;
                }
            }
            catch (Exception ex)
            {
            }
        }

        private Bitmap nowIcoBmp;

        /// <summary>
        /// Draws nothing until SetNowIcoBmp has stored a bitmap, and draws it at the top-left
        /// corner of g.
        /// </summary>
        public void DrawNowIco(Graphics g)
        {
            try
            {
               
                    lock (icobmpLock)
                    {
                        if (nowIcoBmp != null)
                        {
                            g.DrawImage(nowIcoBmp, new Point(0, 0));
                        }
                    }
                
             
            }
            catch (Exception ex)
            {
            }
        }

        //数据请求处理
        public static void UpdateDrawRecordData(List<HardwareHelp.HardwareDataInfo.DataItem> list, DrawStacked drawStackedData)
        {
            // Locking list only excludes other code that locks the same list object.
            try
            {
                lock (list)
                {


                    // Every metric starts at 0, and a value that is never found is added as 0.
                    float TemperatureCPU = 0f;
                    float ClockCPU = 0;
                    float UsageRateCPU = 0;
                    float UsageRateGPU = 0;
                    float TemperatureGPU = 0;
                    float ClockGPU = 0;
                    float UsageRateRam = 0;
                    float PowerCPU = 0;
                    float FanSpeed = 0;
                    float NetworkUp = 0;
                    float NetworkDown = 0;
                    // Any missing key or failed float.Parse jumps to the catch before the AddData
                    // calls below, so that pass adds no sample for any type.
                    foreach (var item1 in list)
                    {
                        //CPU信息
                        if (item1.DataType == HardwareHelp.HardwareDataInfo.DataType.CPU)
                        {
                            foreach (Dictionary<string, object> item in item1)
                            {
                                // Takes the CPU values from the entry named "packge". "powers" is
                                // optional, and without it PowerCPU stays 0.
                                if (item["name"].ToString() == "packge")
                                {
                                    TemperatureCPU = float.Parse(item["temperature"].ToString());
                                    ClockCPU = float.Parse(item["clock"].ToString());
                                    UsageRateCPU = float.Parse(item["load"].ToString());
                                    if (!item.ContainsKey("powers"))
                                    {
                                        break;
                                    }
                                    PowerCPU = float.Parse(item["powers"].ToString());
                                    break;
                                }
                            }
                        }
                        else if (item1.DataType == HardwareHelp.HardwareDataInfo.DataType.GPU)
                        {//GPU信息
                            foreach (Dictionary<string, object> item in item1)
                            {
                                // Uses the first GPU entry that has clock, temperature and load.
                                if (item.ContainsKey("clock") && item.ContainsKey("temperature") && item.ContainsKey("load"))
                                {
                                    ClockGPU = float.Parse(item["clock"].ToString());
                                    TemperatureGPU = float.Parse(item["temperature"].ToString());
                                    UsageRateGPU = float.Parse(item["load"].ToString());
                                    break;
                                }
                            }
                        }
                        else if (item1.DataType == HardwareHelp.HardwareDataInfo.DataType.RAM)
                        {//内存信息
                            foreach (Dictionary<string, object> item in item1)
                            {
                                // TryParse sets UsageRateRam to 0 when it fails, so an entry that
                                // can't be parsed leaves 0 and the scan moves on to the next
                                // entry.
                                if (item.ContainsKey("Used Memory") && float.TryParse(item["Used Memory"].ToString(), out UsageRateRam))
                                {
                                    break;
                                }
                            }
                        }
                        else if (item1.DataType == HardwareHelp.HardwareDataInfo.DataType.fan)
                        {//风扇信息
                            foreach (Dictionary<string, object> item in item1)
                            {
                                // Prefers the first fan whose name contains "CPU" in any case. If
                                // there is none, the last fan listed wins: "Fan1" 700 and "Fan2"
                                // 900 give 900, while "Sys" 800 and "CPU Fan" 1200 give 1200.
                                if (item["name"].ToString().ToUpper().IndexOf("CPU") >= 0)
                                {
                                    FanSpeed = float.Parse(item["speed"].ToString());
                                    break;
                                }
                                else
                                {
                                    FanSpeed = float.Parse(item["speed"].ToString());
                                }
                            }
                        }
                        else if (item1.DataType == HardwareHelp.HardwareDataInfo.DataType.network)
                        {//网络信息
                            // Sums the rates of all network entries, so two adapters receiving 100
                            // and 250 give NetworkDown 350.
                            foreach (Dictionary<string, object> item in item1)
                            {

                                if (item.ContainsKey("ReceivedPerSec"))
                                {
                                    NetworkDown += float.Parse(item["ReceivedPerSec"].ToString());
                                }
                                if (item.ContainsKey("SentPerSec"))
                                {
                                    NetworkUp += float.Parse(item["SentPerSec"].ToString());
                                }

                            }
                        }
                    }



                    // Adds exactly one value for each of the eleven record types, keeping all
                    // series the same length.
                    drawStackedData.AddData(DataRecordType.TemperatureCPU, TemperatureCPU);
                    drawStackedData.AddData(DataRecordType.TemperatureGPU, TemperatureGPU);
                    drawStackedData.AddData(DataRecordType.UsageRateCPU, UsageRateCPU);
                    drawStackedData.AddData(DataRecordType.UsageRateGPU, UsageRateGPU);
                    drawStackedData.AddData(DataRecordType.PowerCPU, PowerCPU);
                    drawStackedData.AddData(DataRecordType.FanSpeed, FanSpeed);
                    drawStackedData.AddData(DataRecordType.ColockCPU, ClockCPU);
                    drawStackedData.AddData(DataRecordType.ColockGPU, ClockGPU);
                    drawStackedData.AddData(DataRecordType.UsageRateRAM, UsageRateRam);
                    drawStackedData.AddData(DataRecordType.NetworkDown, NetworkDown);
                    drawStackedData.AddData(DataRecordType.NetworkUp, NetworkUp);
                }


            }
            catch
            {

            }

        }


        /// <summary>
        /// 定时任务
        /// </summary>
        void Timedthread()
        {
            // Each pass does three things in order: it sends DllWrapper.BreatheSignal, samples
            // sensors into drawStacked, and renders every screen that has a layout while holding
            // lcdLockObj. Screens that are not video screens get a 320x320 frame pushed to the
            // device. For video screens the overlay is stored in lastDrawIco instead. A PNG
            // preview goes to the UDP client for the screen it has selected. Exceptions are
            // swallowed, so the loop keeps running until Stop.
            while (State)
            {
                // The start time is taken before the work, so the Delay at the end can subtract
                // the time the pass took.
                int now = Environment.TickCount;
                try
                {
                    DllWrapper.BreatheSignal();
                    //请求数据 处理数据
                    UpdateDrawRecordData(hardware.SystemData.GetSystemRunData(), drawStacked);

                    lock (lcdLockObj)
                    {
                        //数据绘制处理
                        for (int i = 0; i < lcdConfigs.Length; i++)
                        {
                            if (lcdConfigs[i] != null && lcdConfigs[i].GetDrawStacked() != null)
                            {

                                // Passes a ToArray copy of the records together with the
                                // configured temperature unit and the screen's size; a null result
                                // skips the screen for this pass.
                                SkiaSharp.SKBitmap overlay = lcdConfigs[i].GetDrawStacked().GetBitmap(drawStacked.dataRecords.ToArray(), Color.Transparent, systemConfig.TemperatureType, lcdConfigs[i].GetWidth(), lcdConfigs[i].GetHeight());
                                    if (overlay!=null)
                                    {
                                        // When DrawOpacity is not 1, the faded copy replaces
                                        // overlay and the original is disposed, so only one
                                        // SkiaSharp bitmap stays alive.
                                        if (lcdConfigs[i].DrawOpacity!=1)
                                        {
                                            var faded = overlay.ChangeBitmapOpacityWithCanvas(lcdConfigs[i].DrawOpacity);
                                            overlay.Dispose();
                                            overlay = faded;
                                        }
                                        // The GDI copy feeds both the device frame and the
                                        // preview; the Skia overlay itself is kept only for video
                                        // screens.
                                        System.Drawing.Bitmap gdiOverlay = overlay.ToSystemDrawingBitmap();
                                        try
                                        {
                                            if (lcdConfigs[i].GetDeviceType() != EnumDevicetype.VideoScreen)
                                            {
                                                using (System.Drawing.Bitmap scaled = new Bitmap(320, 320))//D320*320
                                                {
                                                    using (Graphics g = Graphics.FromImage(scaled))
                                                    {
                                                        
                                                            // Stretches the whole overlay to 320x320 whatever
                                                            // its source size.
                                                            g.DrawImage(gdiOverlay, new Rectangle(0, 0, 320, 320), new Rectangle(0, 0, gdiOverlay.Width, gdiOverlay.Height), GraphicsUnit.Pixel);
                                                    }
                                                    // Rotation applies only to 480x480 screens: Rotate 1
                                                    // turns 270°, 2 turns 180° and 3 turns 90°, and any
                                                    // other value leaves the frame as it is.
                                                    if (lcdConfigs[i].GetWidth() == 480 && lcdConfigs[i].GetHeight() == 480 && lcdConfigs[i].Rotate != 0)
                                                    {
                                                        if (lcdConfigs[i].Rotate == 1)
                                                        {
                                                            scaled.RotateFlip(RotateFlipType.Rotate270FlipNone);
                                                        }
                                                        else if (lcdConfigs[i].Rotate == 2)
                                                        {
                                                            scaled.RotateFlip(RotateFlipType.Rotate180FlipNone);
                                                        }
                                                        else if (lcdConfigs[i].Rotate == 3)
                                                        {
                                                            scaled.RotateFlip(RotateFlipType.Rotate90FlipNone);
                                                        }
                                                    }
                                                    var bits = ImageHelp.ToLcdBytes(scaled);
                                                    // Centres the 320x320 frame on the screen, so a
                                                    // 480x480 screen gets left = top = (480 - 320) / 2 =
                                                    // 80, and a 320x320 screen gets 0.
                                                    uint nowLeft = (uint)((lcdConfigs[i].GetWidth() - scaled.Width) / 2);
                                                    uint nowTop = (uint)((lcdConfigs[i].GetHeight() - scaled.Height) / 2);
                                                    // Screens are addressed one-based here, so slot 0 is
                                                    // sent as screen 1.
                                                    DllWrapper.SetDisplayInfo((uint)(i + 1), bits, (uint)bits.Length, nowLeft, nowTop);

                                                }
                                            }
                                            else
                                            {

                                                // The LcdConfig takes ownership of overlay here.
                                                // Nulling the local stops the Dispose in the
                                                // finally block from freeing the image the screen
                                                // now holds.
                                                lock (lcdConfigs[i].drawIcoLock)
                                                {

                                                    if (lcdConfigs[i].lastDrawIco != null)
                                                    {
                                                        lcdConfigs[i].lastDrawIco.Dispose();
                                                        lcdConfigs[i].lastDrawIco = null;
                                                    }
                                                    lcdConfigs[i].lastDrawIco = overlay;
                                                    overlay = null;
                                                }


                                            }


                                            // A preview is sent only for the screen the client
                                            // selected through dataManage, and only once a client
                                            // endpoint is known.
                                            if (dataManage.NowLcdNo == i && dataManage.clientIPEnd != null)
                                            {
                                                    // The preview canvas takes the size of the screen's
                                                    // current image when there is one, otherwise the
                                                    // sizes the screen reports.
                                                    int newImgW, newImgH;
                                                    if (lcdConfigs[i].GetNowImage() != null)
                                                    {
                                                        newImgW = lcdConfigs[i].GetNowImage().Width;
                                                        newImgH = lcdConfigs[i].GetNowImage().Height;
                                                    }
                                                    else
                                                    {
                                                        newImgW = lcdConfigs[i].GetHeight();//来自单片机的屏幕高度
                                                        newImgH = lcdConfigs[i].GetWidth();//来自单片机的屏幕宽度
                                                    }
                                                    using (Bitmap preview = new Bitmap(newImgW, newImgH))
                                                    {
                                                        using (Graphics g = Graphics.FromImage(preview))
                                                        {
                                                            // Centres the unscaled overlay on the canvas: a
                                                            // 480x480 canvas with a 320x320 overlay puts it at
                                                            // 80,80, and a larger overlay gets negative offsets
                                                            // and is cut off evenly on both sides.
                                                            var x = (float)(preview.Width - gdiOverlay.Width) / 2;
                                                            var y = (float)(preview.Height - gdiOverlay.Height) / 2;
                                                            g.DrawImage(gdiOverlay, new PointF(x, y));
                                                        }
                                                        using (MemoryStream ms = new MemoryStream())
                                                        {
                                                            preview.Save(ms, ImageFormat.Png);
                                                            byte[] curImgBytes = new byte[ms.Length];
                                                            // Save leaves the stream at its end, so Position is
                                                            // reset to 0 before the bytes are read back.
                                                            ms.Position = 0;
                                                            ms.Read(curImgBytes, 0, curImgBytes.Length);
                                                            //发送图片
                                                            ICombination combinationdraw = new Combination_GarreZa_V2();
                                                            // The preview is sent as a DrawLcdImage ASK command
                                                            // with MacNo 0 and the next shared sequence number,
                                                            // and the PNG bytes are its payload.
                                                            combinationdraw.MacNo = 0;
                                                            combinationdraw.cmdType = CommandDirection.ASK;
                                                            combinationdraw.Cmd = CommandNo.DrawLcdImage;
                                                            combinationdraw.CmdNumber = CombinationData.GetNextNumber();
                                                            combinationdraw.Data = curImgBytes;
                                                            udp.Send(combinationdraw, dataManage.clientIPEnd);

                                                        }

                                                    }
                                                
                                            }
                                        }
                                        finally
                                        {
                                            // Both copies are released even when sending fails.
                                            if (gdiOverlay != null)
                                            {
                                                gdiOverlay.Dispose();
                                            }
                                            if (overlay != null)
                                            {
                                                overlay.Dispose();
                                            }
                                        }
                                    }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                }

                // Waits for the rest of the one-second period: a pass of 300 ms leads to
                // Delay(700). A pass longer than a second still sleeps once for 100 ms.
                Delay(1000 - (System.Environment.TickCount - now));
            
            }
        }

        //执行风扇策略
        void threadFanControl()
        {
            // About once a second, reads the CPU package temperature and, only when it is above 0,
            // sends a percentage for each of the defFanCount fans. No package entry, or a reading
            // of 0 or below, means no fan command is sent that round.
            while (State)
            {
                try
                {
                    float temperature = -1;
                    var cpuData = hardware.SystemData.GetSystemRunData(HardwareHelp.HardwareDataInfo.DataType.CPU);
                    if (cpuData != null)
                    {
                        foreach (Dictionary<string, object> item in cpuData)
                        {
                            if (item["name"].ToString() == "packge")
                            {
                                temperature = float.Parse(item["temperature"].ToString());
                                break;
                            }
                        }
                    }

                    if (temperature > 0)
                    {
                        byte[] percents = new byte[DeviceService.defFanCount];
                        // Fan data is refreshed once before GetFanSpeed is queried for each index.
                        DLLWrapperHelp.GetFanData();
                        for (int i = 0; i < DeviceService.defFanCount; i++)
                        {
                            // A fan that reports a speed of 0 or less gets 0%, so only running
                            // fans receive the temperature-based value.
                            if (DLLWrapperHelp.GetFanSpeed(i) <= 0)
                            {
                                percents[i] = 0;
                                continue;
                            }
                            // Each fan's own config maps the temperature to a percentage, which is
                            // cast to byte.
                            percents[i] = (byte)fanConfigs[i].GetPercent(temperature);
                        }
                        // All fan percentages are sent together in a single call.
                        DllWrapper.SetFanSpeed(percents);
                    }
                }
                catch
                {

                }
                // Uses a fixed one-second Delay, unlike Timedthread, so the period here grows by
                // the time the pass itself takes.
                Delay(1000);
            }
        }

        #endregion
    }

}
