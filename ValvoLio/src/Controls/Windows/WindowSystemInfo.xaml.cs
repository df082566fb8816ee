/*
 * Live system dashboard of nine chart controls: chart0 to chart2 for CPU temperature, clock and
 * usage, chart3 to chart5 for the same GPU values, chart6 for RAM, and chart7 and chart8 for
 * network send and receive. The constructor styles, captions and colours them, subscribes to
 * device callbacks and asks COMMHelp for hardware data. CallBack_RecvData routes StaticData
 * replies to UpdateHardware, which sets device names and total RAM. RunData replies go into the
 * shared drawStacked history and then to UpdateRunHardware, which draws that history on the UI
 * thread. Disk cards are built only while the disk stack is visible.
 */
using DeviceHelp;
using HardwareHelp;
using Newtonsoft.Json.Linq;
using StackedGraphics;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ValvoLio.Controls.MyControls;
using Ralsario;
using static HardwareHelp.HardwareDataInfo;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// WindowSystemInfo.xaml 的交互逻辑
    /// </summary>
    public partial class WindowSystemInfo : UserControl
    {

        /// <summary>
        /// Total installed RAM in bytes, summed by UpdateHardware from each RAM entry's Capacity.
        /// </summary>
        public ulong maxRamCapacity;
        /// <summary>
        /// Null until the first load; once set, LoadHardDiskInfo refreshes existing cards instead
        /// of rebuilding them.
        /// </summary>
        List<HardDiskInfo> hardDiskInfos;
        public WindowSystemInfo()
        {
            InitializeComponent();
            // StyleIndex groups the charts the same way as the colours below: 0 for CPU, 1 for
            // GPU, 2 for RAM and network.
            chart0.StyleIndex = 0;
            chart1.StyleIndex = 0;
            chart2.StyleIndex = 0;

            chart3.StyleIndex = 1;
            chart4.StyleIndex = 1;
            chart5.StyleIndex = 1;
            
            chart6.StyleIndex = 2;
            chart7.StyleIndex = 2;
            chart8.StyleIndex = 2;

            chart0.Txt0 = "";
            // The caption t1_0 is a one-way binding to the named property of the inherited
            // DataContext; the Txt values set beside it are only starting text, which the update
            // methods later replace.
            chart0.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Temperature"), Mode = BindingMode.OneWay });
            chart0.Txt1_1 = "";
            chart0.Txt1_2 = "";
            chart0.Txt2 = "0°C";

            chart1.Txt0 = "";
            chart1.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Frequency"), Mode = BindingMode.OneWay });
            chart1.Txt1_1 = "0";
            chart1.Txt1_2 = "[0]";
            chart1.Txt2 = "Mhz";

            chart2.Txt0 = "";
            chart2.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Usage"), Mode = BindingMode.OneWay });
            chart2.Txt1_1 = "";
            chart2.Txt1_2 = "";
            chart2.Txt2 = "0%";

            // GPU charts bind to the same property names as the CPU charts, so the same captions
            // appear; only Txt0 tells them apart.
            chart3.Txt0 = "GPU";
            chart3.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Temperature"), Mode = BindingMode.OneWay });
            chart3.Txt1_1 = "";
            chart3.Txt1_2 = "";
            chart3.Txt2 = "0°C";

            chart4.Txt0 = "GPU";
            chart4.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Frequency"), Mode = BindingMode.OneWay });
            chart4.Txt1_1 = "0";
            chart4.Txt1_2 = "[0]";
            chart4.Txt2 = "Mhz";

            chart5.Txt0 = "GPU";
            chart5.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Usage"), Mode = BindingMode.OneWay });
            chart5.Txt1_1 = "";
            chart5.Txt1_2 = "";
            chart5.Txt2 = "0%";

            chart6.Txt0 = "";
            chart6.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Used"), Mode = BindingMode.OneWay });
            chart6.Txt1_1 = "0";
            chart6.Txt1_2 = "[0]";
            chart6.Txt2 = "GB";

            chart7.Txt0 = "";
            chart7.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Sending"), Mode = BindingMode.OneWay });
            chart7.Txt1_1 = "";
            chart7.Txt1_2 = "";
            chart7.Txt2 = "Kbps";

            chart8.Txt0 = "";
            chart8.t1_0.SetBinding(TextBlock.TextProperty, new Binding() { Path = new PropertyPath("System_Accept"), Mode = BindingMode.OneWay });
            chart8.Txt1_1 = "";
            chart8.Txt1_2 = "";
            chart8.Txt2 = "Kbps";

            chart0.Color = System.Windows.Media.Color.FromArgb(255, 8, 188, 10);
            chart1.Color = System.Windows.Media.Color.FromArgb(255, 8, 188, 10);
            chart2.Color = System.Windows.Media.Color.FromArgb(255, 8, 188, 10);

            chart3.Color = System.Windows.Media.Color.FromArgb(255, 63, 169, 245);
            chart4.Color = System.Windows.Media.Color.FromArgb(255, 63, 169, 245);
            chart5.Color = System.Windows.Media.Color.FromArgb(255, 63, 169, 245);

            chart6.Color = System.Windows.Media.Color.FromArgb(255, 134, 206, 220);
            chart7.Color = System.Windows.Media.Color.FromArgb(255, 45, 185, 133);
            chart8.Color = System.Windows.Media.Color.FromArgb(255, 45, 185, 133);


            // These start hidden; UpdateRunHardware still fills chart7 and chart8, and
            // LoadHardDiskInfo does nothing until hardDiskStack becomes visible.
            chart7.Visibility = Visibility.Hidden;
            chart8.Visibility = Visibility.Hidden;
            hardDiskStack.Visibility = Visibility.Hidden;

            // Subscribing before the request lets a reply raised during GetHardwareData reach
            // CallBack_RecvData.
            COMMHelp.Singleton.callBack += CallBack_RecvData;
            COMMHelp.Singleton.GetHardwareData();

            LoadHardDiskInfo();
        }
     
        /// <summary>
        /// The first call with the stack visible reads every disk and adds one HardDiskControl per
        /// entry; later calls re-read each card's own diskInfo and redraw it, so disks found after
        /// the first build get no card.
        /// </summary>
        public async void LoadHardDiskInfo()
        {
            if (this.hardDiskStack.Visibility != Visibility.Visible) return;

            if (hardDiskInfos == null)
            {
                HardDiskControl hd = null;
                hardDiskInfos = HardDiskInfo.ReadAll();
                // Clearing first keeps cards from an earlier build from staying beside the new
                // ones.
                this.hardDiskPanel.Children.Clear();
                for (int i = 0; i < hardDiskInfos.Count; i++)
                {
                    hd = new HardDiskControl();
                    hardDiskPanel.Children.Add(hd);
                    hd.LoadHardDiskInfo(hardDiskInfos[i]);
                }
            }
            else
            {
                // Children that are not HardDiskControl are skipped by the as-cast null check.
                for (int i = 0; i < VisualTreeHelper.GetChildrenCount(hardDiskPanel); i++)
                {

                    var hd = VisualTreeHelper.GetChild(hardDiskPanel, i) as HardDiskControl;
                    if (hd != null)
                    {
                        hd.diskInfo.Read();
                        hd.LoadHardDiskInfo(hd.diskInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Applies static hardware info: the CPU name captions all three CPU charts, RAM entries
        /// set the manufacturer caption and total size, and GPU and disk entries change nothing
        /// here.
        /// </summary>
        public void UpdateHardware(List<DataItem> list)
        {
            try
            {
                foreach (var item in list)
                {
                    // Size > 0 guards item[0]; any exception while reading an entry ends the whole
                    // loop through the catch below.
                    if (item.DataType == DataType.CPU && item.Size > 0)
                    {
                        chart0.Txt0 = "CPU:" + item[0]["Name"].ToString();
                        chart1.Txt0 = "CPU:" + item[0]["Name"].ToString();
                        chart2.Txt0 = "CPU:" + item[0]["Name"].ToString();
                    }
                    else if (item.DataType == DataType.GPU && item.Size > 0)
                    {

                    }
                    else if (item.DataType == DataType.DISKS && item.Size > 0)
                    {

                    }
                    else if (item.DataType == DataType.RAM && item.Size > 0)
                    {
                        ulong size;
                        foreach (var dict in item)
                        {
                            // Entries without Capacity, or whose text does not parse as an
                            // unsigned integer, add nothing.
                            if (dict.ContainsKey("Capacity") && ulong.TryParse(dict["Capacity"].ToString(), out size))
                            {
                                maxRamCapacity += size;
                            }
                        }
                        chart6.Txt0 = "RAM:" + item[0]["Manufacturer"].ToString();
                        // Integer division turns bytes into whole GiB, truncating: 17179869184
                        // bytes gives 16 and shows "[16]", while 9126805504 bytes (8.5 GiB) shows
                        // "[8]".
                        chart6.Txt1_2 = "[" + ((int)((maxRamCapacity / 1024 / 1024 / 1024))).ToString() + "]";
                        // The same whole-GiB total is handed to DrawStackedHelp as RamMaxSize.
                        DrawStackedHelp.RamMaxSize = maxRamCapacity / 1024 / 1024 / 1024;

                    }
                }
            }
            catch (Exception)
            {
            }
        }
        
        /// <summary>
        /// Redraws every chart from the recorded history; it returns at once while the panel is
        /// hidden, since the caller records data regardless.
        /// </summary>
        public void UpdateRunHardware(List<DataItem> list)
        {
            try
            {
                if (this.Visibility != Visibility.Visible)return;

                // Stays "GPU" when no GPU entry with data arrives in this list.
                string name_Gpu = "GPU";
                foreach (var item in list)//1:cpu温度 2:cpu频率 3:CPU占用率  4:gpu温度  5:gpu频率  6: gpu 7:gpu占用率 8:内存  9：ssd名字 10:发送速率 11:接收速率
                {
                    if (item.DataType == DataType.DISKS && item.Size > 0)
                    {
                        // The first disk entry's name captions both network charts.
                        chart7.Txt0 = chart8.Txt0 = item[0]["name"].ToString();
                    }
                    else if (item.DataType == DataType.GPU && item.Size > 0)
                    {
                        name_Gpu = "GPU:" + item[0]["name"].ToString();
                    }
                    
                }

                this.chart3.Txt0 = this.chart4.Txt0 = this.chart5.Txt0 = name_Gpu;
                DataRecordType recordType = DataRecordType.TemperatureCPU;
                // Each block reads one record type from the shared history, charts the formatted
                // series and shows the series' last element as the current value; an empty array
                // throws at the index and the catch drops the rest of this refresh.
                var array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                var currentValue = array[array.Length - 1];

                chart0.SetData(DrawStackedHelp.FormatRate(array, recordType));
                // Only the shown number is converted to Fahrenheit; the series passed to SetData
                // above stays as recorded.
                if (GlobalObject.systemConfig.TemperatureType == 0)
                {
                    // The "0" format rounds to a whole number, so 45.6 shows as "46".
                    chart0.SetValue(currentValue.ToString("0"), "°C");
                }
                else
                {
                    currentValue = RalsarioHelp.CelsiusToFahrenheit(currentValue);
                    chart0.SetValue(currentValue.ToString("0"), "°F");
                }

                recordType = DataRecordType.ColockCPU;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart1.SetData(DrawStackedHelp.FormatRate(array, recordType));
                chart1.SetValue(currentValue.ToString("0"), "MHZ");

                recordType = DataRecordType.UsageRateCPU;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart2.SetData(DrawStackedHelp.FormatRate(array, recordType));
                chart2.SetValue(currentValue.ToString("0"), "%");

                recordType = DataRecordType.TemperatureGPU;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart3.SetData(DrawStackedHelp.FormatRate(array, recordType));
                if (GlobalObject.systemConfig.TemperatureType == 0)
                {
                    chart3.SetValue(currentValue.ToString("0"), "°C");
                }
                else
                {
                    currentValue = RalsarioHelp.CelsiusToFahrenheit(currentValue);
                    chart3.SetValue(currentValue.ToString("0"), "°F");
                }


                recordType = DataRecordType.ColockGPU;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart4.SetData(DrawStackedHelp.FormatRate(array, recordType));
                chart4.SetValue(currentValue.ToString("0"), "MHZ");

                recordType = DataRecordType.UsageRateGPU;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart5.SetData(DrawStackedHelp.FormatRate(array, recordType));
                chart5.SetValue(currentValue.ToString("0"), "%");

                recordType = DataRecordType.UsageRateRAM;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                chart6.SetData(DrawStackedHelp.FormatRate(array, recordType));
                // The RAM chart shows the UsageRateRAM record with the unit GB.
                chart6.SetValue(currentValue.ToString("0"), "GB");

                recordType = DataRecordType.NetworkUp;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                float val = 0f;
                string unit = null;
                // The raw value is split into a scaled number and a unit name, and the unit
                // replaces the initial "Kbps" caption.
                DrawStackedHelp.ToNetworkBytesName(currentValue, out val, out unit);
                chart7.SetData(DrawStackedHelp.FormatRate(array, recordType));
                // Txt1_1 and Txt2 are set directly here instead of through SetValue.
                chart7.Txt1_1 = val.ToString("0");
                chart7.Txt2 = unit;

                recordType = DataRecordType.NetworkDown;
                array = GlobalObject.drawStacked.GetValues(recordType, 60, 1);
                currentValue = array[array.Length - 1];
                // val and unit are reused and overwritten for the receive chart.
                DrawStackedHelp.ToNetworkBytesName(currentValue, out val, out unit);
                chart8.SetData(DrawStackedHelp.FormatRate(array, recordType));
                chart8.Txt1_1 = val.ToString("0");
                chart8.Txt2 = unit;

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handles device replies only (CommandDirection.ANS). Runtime data goes into the history
        /// on the calling thread before the UI refresh, so recording continues while the panel is
        /// hidden.
        /// </summary>
        public void CallBack_RecvData(ICombination command)
        {
            try
            {
                if (command.cmdType == CommandDirection.ANS)
                {
                    if (command.Cmd == CommandNo.RunData)
                    {
                        // A null parse result drops the reply.
                        var list = GlobalObject.ToHardwareDataInfo(command.Data);
                        if (list != null)
                        {
                            // runDatas keeps only the latest list, replaced on every reply.
                            GlobalObject.runDatas = list;
                            DeviceService.UpdateDrawRecordData(list, GlobalObject.drawStacked);
                            // Dispatcher.Invoke is synchronous: the receiving thread waits until
                            // the chart update finishes on the UI thread, which the chart controls
                            // need.
                            Application.Current.Dispatcher.Invoke(() => {
                                UpdateRunHardware(list);
                            });
                           
                        }

                    }
                    else if (command.Cmd == CommandNo.StaticData)
                    {
                        var list = GlobalObject.ToHardwareDataInfo(command.Data);
                        if (list != null)
                        {
                            // staticDatas likewise holds only the latest static list.
                            GlobalObject.staticDatas = list;
                            Application.Current.Dispatcher.Invoke(() => {
                                UpdateHardware(list);
                            });
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }
    }

}
