using DeviceHelp;
using System;
using System.ServiceProcess;

namespace ValvoLioService
{
    static class Program
    {
        /// <summary>
        /// Runs as a Windows service; given one argument (for example -console) it runs the same
        /// start in the console until Enter or the end of input, then stops.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                ServiceBase.Run(new DeviceHostService());
                return 0;
            }
            if (!DeviceHostService.StartDevice())
            {
                Console.WriteLine(DeviceService.Singleton.LastError);
                return 1;
            }
            Console.WriteLine("{0} started on UDP port {1}; press Enter to stop.", DeviceHostService.Name, DeviceService.Singleton.systemConfig.LocalPort);
            Console.ReadLine();
            DeviceService.Singleton.Stop();
            return 0;
        }
    }
}
