/*
 * Starts the WPF application with software-only rendering for the whole process, then loads icon
 * images through GlobalObject and shuts the application down if that load throws.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace ValvoLio
{
    /// <summary>
    /// App 类
    /// </summary>
    public partial class App : System.Windows.Application
    {

        protected override void OnStartup(StartupEventArgs e)
        {
            // Set before base.OnStartup so it is already in force when Startup event handlers run.
            RenderOptions.ProcessRenderMode = RenderMode.SoftwareOnly;//进程硬件加速关闭
            base.OnStartup(e);
            try
            {
                GlobalObject.InitIcoImage();
            }
            catch (Exception)
            {
                // The exception is dropped without being shown or logged.
                Shutdown();
            }
        }
        private void HandleException(Exception ex)
        {
            // 记录异常
            string logMessage = $"发生未处理异常: {ex}";
            System.Diagnostics.Debug.WriteLine(logMessage);
            // 显示友好的错误信息
            MessageBox.Show($"程序发生错误: {ex.Message}",
                           "错误",
                           MessageBoxButton.OK,
                           MessageBoxImage.Error);

        }

    }
}
