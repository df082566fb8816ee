// Stand-in for the operating system's USB device-change notification (Windows WM_DEVICECHANGE),
// which this machine does not have. It watches the device stand-in's file (environment variable
// LCDCOMM_DEVICES, default devices.txt in the current directory) and raises callBack when the file
// appears, changes or goes away, as a screen being plugged in or out would.
using System;
using System.IO;
using System.Threading;

namespace HardwareHelp
{
    public class UsbNotificationHelp : IDisposable
    {
        public event Action callBack;

        private readonly string path;
        private readonly Timer timer;
        private string lastState;

        public UsbNotificationHelp()
        {
            path = Path.GetFullPath(Environment.GetEnvironmentVariable("LCDCOMM_DEVICES") ?? "devices.txt");
            lastState = GetState();
            timer = new Timer(Check, null, 500, 500);
        }

        private string GetState()
        {
            var info = new FileInfo(path);
            return info.Exists ? info.LastWriteTimeUtc.Ticks + ":" + info.Length : "";
        }

        private void Check(object state)
        {
            string now = GetState();
            if (now == lastState)
            {
                return;
            }
            lastState = now;
            callBack?.Invoke();
        }

        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
