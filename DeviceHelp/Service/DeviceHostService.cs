using DeviceHelp;
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace ValvoLioService
{
    /// <summary>
    /// The Windows service hosting DeviceService; the client installs, starts and stops it by Name.
    /// </summary>
    public class DeviceHostService : ServiceBase
    {
        public const string Name = "ValvoLioService";

        public DeviceHostService()
        {
            ServiceName = Name;
        }

        //InitConfig must run before each Start: Stop sets lcdConfigs to null
        public static bool StartDevice()
        {
            return DeviceService.Singleton.InitConfig() && DeviceService.Singleton.Start();
        }

        protected override void OnStart(string[] args)
        {
            if (!StartDevice())
            {
                throw DeviceService.Singleton.LastError;
            }
        }

        protected override void OnStop()
        {
            DeviceService.Singleton.Stop();
        }
    }

    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            Installers.Add(new ServiceProcessInstaller { Account = ServiceAccount.LocalSystem });
            Installers.Add(new ServiceInstaller { ServiceName = DeviceHostService.Name, StartType = ServiceStartMode.Automatic });
        }
    }
}
