/*
 * Settings panel that mirrors global options onto its toggles and radio buttons and writes changes
 * back to GlobalObject. The constructor loads autostart, minimized start, temperature unit,
 * language and versions. It then subscribes LoadLcdConfig to the LCD selection event and runs it
 * once for the current selection. The temperature toggle also sends the unit to the device through
 * COMMHelp and restores the switch when that fails. The reset button resets the selected LCD
 * config, raises the selection event so subscribers reload it, then sends the config to the
 * device. Each event handler swallows any exception.
 */
using DeviceHelp;
using HardwareHelp;
using StackedGraphics;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace ValvoLio.Controls.Windows
{
    /// <summary>
    /// WindowSetting.xaml 的交互逻辑
    /// </summary>
    public partial class WindowSetting : UserControl
    {
        //设置界面
        public WindowSetting()
        {
            InitializeComponent();

            btnAutoStart.IsChecked = GlobalObject.IsRunStart;
            btnMinStart.IsChecked = GlobalObject.MinStart;
            // Any non-zero TemperatureType turns the switch on; the system info panel shows 0 as
            // °C and other values as °F.
            btnTemperature.IsChecked = GlobalObject.systemConfig.TemperatureType != 0;

            System.Version version = System.Windows.Application.ResourceAssembly.GetName().Version;
            txtVersion_Software.Text = version.ToString();
            // Initial firmware text; the LoadLcdConfig call below overwrites it on a successful
            // read or hides it otherwise.
            txtVersion_Firmware.Text = "V1.0.0";

            // Any other Language value leaves both radio buttons unchecked.
            if (GlobalObject.Language == "Chinese")
            {
                radioChinese.IsChecked = true;
            }
            else if (GlobalObject.Language == "English")
            {
                radioEnglish.IsChecked = true;
            }

            // Subscribing here also makes the reset button's event refresh this panel's firmware
            // version.
            GlobalObject.SelectLcdConfig_Changed += LoadLcdConfig;
            LoadLcdConfig(GlobalObject.NowSelectLcdconfig);

        }
        /// <summary>
        /// Asks the device for the given LCD's version and shows it as two dotted fields; a null
        /// reply or any exception, such as a buffer shorter than four bytes, hides both firmware
        /// labels.
        /// </summary>
        public void LoadLcdConfig(DeviceHelp.LcdConfig lcd)
        {
            try
            {
                byte[] buffer = DeviceHelp.COMMHelp.Singleton.GetVersion(lcd);
                if (buffer == null)//读取失败
                {
                    txtFirmware.Visibility = Visibility.Hidden;
                    txtVersion_Firmware.Visibility = Visibility.Hidden;

                    return;
                }

                txtFirmware.Visibility = Visibility.Visible;
                txtVersion_Firmware.Visibility = Visibility.Visible;

                uint tempVersion;
                tempVersion = BitConverter.ToUInt32(buffer, 0);
                // High 16 bits give the first field and low 16 bits the second, each padded to two
                // digits: 0x00010002 is 65538, 65538 >> 16 = 1 and 65538 & 0xffff = 2, shown as
                // "01.02".
                var version = $"{(tempVersion >> 16):D2}.{(tempVersion & 0xffff):D2}";

                txtVersion_Firmware.Text = version;
            }
            catch (Exception)
            {
                txtFirmware.Visibility = Visibility.Hidden;
                txtVersion_Firmware.Visibility = Visibility.Hidden;
            }
        }
        /// <summary>
        /// Compares Visibility, not IsVisible, and only writes a console line; the firmware version
        /// is not reloaded here.
        /// </summary>
        private void UserControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            try
            {
                if (this.Visibility == Visibility.Visible)
                {
                    Console.WriteLine("显示出来了,需要加载硬件版本");
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Reads IsChecked instead of the event kind, so one handler serves check and uncheck; a
        /// null state counts as off.
        /// </summary>
        private void btnAutoStart_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if(btnAutoStart.IsChecked == true)
                {
                    GlobalObject.IsRunStart = true;
                }
                else
                {
                    GlobalObject.IsRunStart = false;
                }
            }
            catch 
            {
            }
        }
        private void btnMinStart_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (btnMinStart.IsChecked == true)
                {
                    GlobalObject.MinStart = true;
                }
                else
                {
                    GlobalObject.MinStart = false;
                }
            }
            catch
            {
            }
        }
        private void btnTemperature_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int temperatureType;
                if (btnTemperature.IsChecked==true)
                {
                    temperatureType = 1;
                }
                else
                {
                    temperatureType = 0;
                }
                // Checked and Unchecked both land here, as does the constructor's initial
                // IsChecked. This check sends the unit to the device only when it actually
                // changes. The unit is kept once the service answers; else the switch goes back.
                if (GlobalObject.systemConfig.TemperatureType != temperatureType)
                {
                    if (DeviceHelp.COMMHelp.Singleton.SetTemperatureType(temperatureType))
                    {
                        GlobalObject.systemConfig.TemperatureType = temperatureType;
                    }
                    else
                    {
                        btnTemperature.IsChecked = GlobalObject.systemConfig.TemperatureType != 0;
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Runs for whichever radio changed and acts on the one now checked before asking
        /// LanguageNotify to update all; if neither is checked nothing changes.
        /// </summary>
        private void radio_CheckChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                if (radioChinese.IsChecked == true)
                {
                    GlobalObject.Language = "Chinese";
                    LanguageNotify.Singleton.UpdateAll();
                }
                else if (radioEnglish.IsChecked == true)
                {
                    GlobalObject.Language = "English";
                    LanguageNotify.Singleton.UpdateAll();
                }
            }
            catch (Exception)
            {
            }
        }
        private void btnResetLcdConfig_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var array = new List<LcdConfig>();
                for (int i = 0; i < GlobalObject.lcdConfigs.Length; i++)
                {
                    // Matches by reference to the selected config and skips null slots, so only
                    // entries that are that same object are reset and sent.
                    if (GlobalObject.lcdConfigs[i] != null && GlobalObject.lcdConfigs[i] == GlobalObject.NowSelectLcdconfig)
                    {
                        GlobalObject.lcdConfigs[i].Reset();
                        array.Add(GlobalObject.lcdConfigs[i]);
                    }
                }
                // The event fires before the device update, so subscribers such as LoadLcdConfig
                // reload even if the send fails.
                if (GlobalObject.NowSelectLcdconfig != null)
                {
                    GlobalObject.SelectLcdConfig_Changed?.Invoke(GlobalObject.NowSelectLcdconfig);
                }
                // Nothing is sent when the selected config is not in lcdConfigs.
                if (array.Count > 0)
                {
                    COMMHelp.Singleton.UpdateLcdConfig(array.ToArray(), 0);
                }
            }
            catch (Exception)
            {
            }
        }

        private void btnUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the page through the shell; a launch failure is swallowed.
                Process.Start("https://www.xastrapc.com/software-display/");
            }
            catch (Exception)
            {
            }
        }
    }
}
