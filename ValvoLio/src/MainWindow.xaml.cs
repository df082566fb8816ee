using System;
using System.Threading;
using System.Windows;
using DeviceHelp;

namespace ValvoLio
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        public static MainWindow Singleton { get; private set; }
        //设备查询线程
        private Timer devicesTimer;

        public MainWindow()
        {
            InitializeComponent();
            this.DataContext = LanguageNotify.Singleton;
            titleSystemInfo.title.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("Title_BtnSystemInfo"));
            titleDisplay.title.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("Title_BtnDisply"));
            titleLight.title.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("Title_BtnLight"));
            titleSetting.title.SetBinding(System.Windows.Controls.TextBlock.TextProperty, new System.Windows.Data.Binding("Title_BtnSetting"));
            // Each tab shows its page and hides it again when another tab is pressed.
            titleSystemInfo.SelectChanged += (sender, state) => pageSystemInfo.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            titleDisplay.SelectChanged += (sender, state) => pageDisplay.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            titleLight.SelectChanged += (sender, state) => pageLight.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            titleSetting.SelectChanged += (sender, state) => pageSetting.Visibility = state ? Visibility.Visible : Visibility.Collapsed;
            titleSystemInfo.IsSelect = true;
            if (GlobalObject.MinStart)
            {
                this.WindowState = WindowState.Minimized;
            }
            Singleton = this;
            // Started in Window_Loaded; created here so Window_Closed can always dispose it.
            devicesTimer = new Timer(GetDevices_Tick, null, Timeout.Infinite, Timeout.Infinite);
        }

        /// <summary>
        /// The service pushes no change of screens: ask at once, then about once a second. The
        /// first answer selects a screen, which needs the pages' Loaded work (LCDControl.playUtil).
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            devicesTimer.Change(0, Timeout.Infinite);
        }

        private void GetDevices_Tick(object state)
        {
            try
            {
                byte[] data = COMMHelp.Singleton.GetDevices();
                if (data != null)
                {
                    Dispatcher.BeginInvoke(new Action(() => leftPanel.LcdConnect_Changed(data)));
                }
            }
            catch (Exception)
            {
            }
            try
            {
                // Armed again only now, so a slow answer never overlaps the next question.
                devicesTimer.Change(1000, Timeout.Infinite);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Hidden windows such as the upload page stay open, so closing this one ends the program.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            devicesTimer.Dispose();
            Application.Current.Shutdown();
        }
    }
}
