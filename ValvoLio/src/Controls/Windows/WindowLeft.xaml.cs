/*
 * A left-side panel that lists up to eight connected LCD screens as selectable controls and
 * previews the selected one. LcdConnect_Changed parses a device report and rebuilds the entries of
 * GlobalObject.lcdConfigs for screens that appeared, changed UUID or disappeared, then LoadLcdList
 * maps the filled entries onto the controls. The selection lives in
 * GlobalObject.NowSelectLcdconfig, and the click, brightness and rotate handlers all work on it.
 * LoadLcdConfig is subscribed to GlobalObject.SelectLcdConfig_Changed to refresh the preview, and
 * settings changes are sent with COMMHelp.Singleton.UpdateLcdConfig.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using DeviceHelp;
using ValvoLio.Controls.MyControls;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// WindowLeft.xaml 的交互逻辑
    /// </summary>
    public partial class WindowLeft : UserControl
    {
        /// <summary>
        /// lcd控件
        /// </summary>
        public List<LCDConnectControl> lcdCtls { get; private set; } = new List<LCDConnectControl>();
        /// <summary>
        /// The eight controls are kept in order lcd0 to lcd7 and stay hidden until LoadLcdList
        /// shows those that have a screen.
        /// </summary>
        public WindowLeft()
        {
            InitializeComponent();
            lcdCtls.Add(lcd0);
            lcdCtls.Add(lcd1);
            lcdCtls.Add(lcd2);
            lcdCtls.Add(lcd3);
            lcdCtls.Add(lcd4);
            lcdCtls.Add(lcd5);
            lcdCtls.Add(lcd6);
            lcdCtls.Add(lcd7);
            foreach (var item in this.lcdCtls)
            {
                item.Visibility = Visibility.Hidden;
            }
            GlobalObject.SelectLcdConfig_Changed += LoadLcdConfig;

        }

        /// <summary>
        /// lcd显示配置
        /// </summary>
        /// <param name="lcd"></param>
        public void LoadLcdConfig(LcdConfig lcd)
        {
            if (lcd == null)
            {
                this.lcdName.Text = "";
                this.lcdScreenCtl.PlayImage(null);
                this.lcdScreenCtl.image1.Source = null;
                this.lightBrightness.Value = 0;
                return;
            }
            this.lcdScreenCtl.SetLcdMode(lcd.StackedMode);
            this.lcdScreenCtl.PlayImage(lcd.ImagePath);
            this.lightBrightness.Value = lcd.Brightness;
            foreach (var item in this.lcdCtls)
            {
                // This compares references. The title is bound to the control's name text, so a
                // later rename of that control shows here too.
                if (item.Tag == lcd)
                {
                    this.lcdName.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = item.txtName });
                }
            }
        }
        /// <summary>
        /// lcd连接发生变动
        /// </summary>
        /// <param name="data"></param>
        public void LcdConnect_Changed(byte[] data)
        {
            try
            {
                int width = 0;
                int height = 0;
                byte[] uuid = new byte[16];
                int type = 0;
                bool is_change = false;

                int deviceInfoLength = (data[0] << 8) | data[1];
                byte[] deviceInfo = new byte[deviceInfoLength];
                byte[] degrees = new byte[data.Length - 2 - deviceInfoLength];
                Array.Copy(data, 2, deviceInfo, 0, deviceInfo.Length);
                Array.Copy(data, 2 + deviceInfoLength, degrees, 0, degrees.Length);
                // A slot whose screen has the same UUID keeps its existing config and settings. A
                // new or different UUID replaces the config, and a slot with no screen has its
                // config disposed. The list is rebuilt only if something changed.
                for (int i = 0; i < DeviceService.defLcdCount; i++)
                {
                    if (DllWrapper.GetScreenPixel(deviceInfo, i, out type, out width, out height, out uuid))
                    {
                        if (GlobalObject.lcdConfigs[i] == null || GlobalObject.lcdConfigs[i].GetUUID() != DLLWrapperHelp.ToUUIDString(uuid))
                        {
                            if (GlobalObject.lcdConfigs[i] != null)
                            {
                                GlobalObject.lcdConfigs[i].Dispose();
                                GlobalObject.lcdConfigs[i] = null;
                            }
                            GlobalObject.lcdConfigs[i] = new LcdConfig(uuid, width, height);
                            // degrees is indexed by slot, so the tail needs a byte for every slot
                            // that reports a screen.
                            GlobalObject.lcdConfigs[i].SetDegree(degrees[i]);
                            GlobalObject.lcdConfigs[i].SetCode((uint)i);
                            GlobalObject.lcdConfigs[i].IsSave = false;
                            is_change = true;
                        }
                    }
                    else if (GlobalObject.lcdConfigs[i] != null)
                    {
                        GlobalObject.lcdConfigs[i].Dispose();
                        GlobalObject.lcdConfigs[i] = null;
                        is_change = true;
                    }
                }
                if (is_change)
                {
                    LoadLcdList();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// lcd显示配置
        /// </summary>
        public void LoadLcdList()
        {
            bool isSelLcd = false;
            int firstNo = -1;
            int num = 0;
            for (int i = 0; i < GlobalObject.lcdConfigs.Length; i++)
            {
                if (GlobalObject.lcdConfigs[i] != null)
                {
                    if (firstNo < 0)
                    {
                        firstNo = i;
                    }
                    this.lcdCtls[num].Visibility = Visibility.Visible;
                    this.lcdCtls[num].txtName.Text = GlobalObject.lcdConfigs[i].LcdName;
                    this.lcdCtls[num].Tag = GlobalObject.lcdConfigs[i];
                    if (GlobalObject.lcdConfigs[i] == GlobalObject.NowSelectLcdconfig)
                    {
                        this.lcdCtls[num].State = true;
                        isSelLcd = true;
                    }
                    else
                    {
                        this.lcdCtls[num].State = false;
                    }
                    num++;
                }
            }
            for (; num < this.lcdCtls.Count; num++)
            {
                this.lcdCtls[num].txtName.Text = "";
                this.lcdCtls[num].Visibility = Visibility.Hidden;
            }
            // If the current selection is no longer listed, the first visible control is selected,
            // or the selection is cleared when no screen remains.
            if (!isSelLcd)
            {
                if (firstNo < 0)
                {
                    GlobalObject.NowSelectLcdconfig = null;
                }
                else
                {
                    // Control 0 holds the config of slot firstNo because packing puts the first
                    // filled slot first.
                    LCDConnectControl_Click(this.lcdCtls[0], null);
                }
            }
        }
        /// <summary>
        /// 设置lcd前景透明度
        /// </summary>
        /// <param name="val"></param>
        public void SetDisplayDrawOpacity(double val)
        {
            Console.WriteLine($"opacity={val}");
            this.lcdScreenCtl.image1.Opacity = val==0 ? 0:1;
            this.lcdScreenCtl.lcdGridMove.Opacity = val;
        }
        /// <summary>
        /// 设置lcd背景透明度
        /// </summary>
        /// <param name="val"></param>
        public void SetDisplayBackOpacity(double val)
        {
            this.lcdScreenCtl.image0.Opacity = val;
        }

        #region 业务逻辑
        /// <summary>
        /// The preview dimming is the inverse of brightness: 100 gives 0 and 30 gives 0.7. The
        /// value is truncated to an int, so 45.8 becomes 45, and it is sent only when it changes.
        /// </summary>
        private void lightBrightness_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.lcdScreenCtl.BlockOpacity = (1 - this.lightBrightness.Value / 100d);
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    int v = (int)this.lightBrightness.Value;
                    if (GlobalObject.NowSelectLcdconfig.Brightness != v)
                    {
                        GlobalObject.NowSelectLcdconfig.Brightness = v;
                        COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig }, 0);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        private void lightSpeed_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }
        //lcd选择
        private void LCDConnectControl_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                LCDConnectControl temp = sender as LCDConnectControl;
                if (temp != null)
                {
                    if (temp.State)
                    {
                        return;
                    }
                    LcdConfig config = temp.Tag as LcdConfig;
                    if (config != null)
                    {
                        GlobalObject.NowSelectLcdconfig = config;
                    }
                    foreach (var item in this.lcdCtls)
                    {
                        if (item == temp)
                        {
                            item.State = true;
                        }
                        else
                        {
                            item.State = false;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Rotate cycles 0, 1, 2, 3, then back to 0, and each click sends the selected config.
        /// </summary>
        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    GlobalObject.NowSelectLcdconfig.Rotate = GlobalObject.NowSelectLcdconfig.Rotate + 1;
                    if (GlobalObject.NowSelectLcdconfig.Rotate > 3)
                    {
                        GlobalObject.NowSelectLcdconfig.Rotate = 0;
                    }
                    COMMHelp.Singleton.UpdateLcdConfig(new LcdConfig[] { GlobalObject.NowSelectLcdconfig }, 0);
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
    }
}
