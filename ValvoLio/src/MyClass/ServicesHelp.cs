/*
 * Installs, relocates, uninstalls, starts, stops and looks up Windows services through
 * ServiceController, AssemblyInstaller and the service's registry key. Every public method reports
 * failure by returning false or null and storing the exception in LastException, rather than
 * throwing. GetService is the lookup the others rely on; a null from it means either no such
 * service or a failed query.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;
using System.Threading;
using Microsoft.Win32;

namespace ValvoLio.MyClass

{
    public class ServicesHelp
    {
        #region 定义

        public class ErrorMessage
        {
            public static readonly string error1 = "Service installation failed, please restart the computer and reinstall";
        }

        #endregion

        #region 属性

        /// <summary>
        /// Holds the most recent failure from any method here; it is overwritten on each failure
        /// and never cleared.
        /// </summary>
        public static Exception LastException { get; private set; } = null;

        #endregion

        #region 静态函数

        /// <summary>
        /// 安装服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <param name="servicePath"></param>
        /// <returns></returns>
        public static bool Install(string serviceName,string servicePath)
        {
            try
            {
                if (GetService(serviceName) == null)
                {
                    return Install(servicePath);
                }

                using RegistryKey _service = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + serviceName, true);

                if (_service != null)
                {
                    // The ImagePath value is stored with quotes, so they are stripped before the
                    // comparison; "\"D:\App\Svc.exe\"" compares as D:\App\Svc.exe.
                    DirectoryInfo currentServicePath = new DirectoryInfo(_service.GetValue("ImagePath").ToString().Replace("\"", string.Empty));
                    DirectoryInfo _servicePath = new DirectoryInfo(servicePath);
                    if (!currentServicePath.FullName.Equals(_servicePath.FullName, StringComparison.OrdinalIgnoreCase))
                    {
                        //服务目录不一致，停止服务并修改服务目录
                        if (!Stop(serviceName))
                        {
                            throw new Exception("服务停止失败");
                        }

                        // Written back inside quotes, the same form as the value read above.
                        _service.SetValue("ImagePath", "\"" + servicePath + "\"");
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // The original exception is replaced by the fixed reinstall message.
                LastException =new Exception( ErrorMessage.error1);
                return false;
            }
        }

        /// <summary>
        /// 安装服务
        /// </summary>
        /// <returns></returns>
        public static bool Install(string servicePath)
        {
            try
            {
                using (AssemblyInstaller installer = new AssemblyInstaller())
                {
                    installer.UseNewContext = true;
                    installer.Path = Path.Combine(new String[] { servicePath });
                    IDictionary savedState = new Hashtable();
                    installer.Install(savedState);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }

        /// <summary>
        /// 获得服务执行文件目录
        /// </summary>
        /// <param name="serviceName"></param>
        public static string GetServiceFilePath(string serviceName = "")
        {
            // OpenSubKey returns null for a missing service key, so GetValue on it throws.
            // Callers such as UnInstall run this inside a try.
            string keyPath = "SYSTEM\\CurrentControlSet\\Services\\" + serviceName;
            using RegistryKey _key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
            FileInfo _file = new FileInfo(_key.GetValue("ImagePath").ToString().Replace("\"", string.Empty));
            return _file.Directory.ToString();
        }


        /// <summary>
        /// 获得服务执行文件文件名称
        /// </summary>
        /// <param name="serviceName"></param>
        public static string GetServiceFileFullName(string serviceName = "")
        {
            // Same lookup as GetServiceFilePath, but returns the full executable path; a missing
            // service key throws to the caller.
            string keyPath = "SYSTEM\\CurrentControlSet\\Services\\" + serviceName;
            using RegistryKey _key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(keyPath);
            FileInfo _file = new FileInfo(_key.GetValue("ImagePath").ToString().Replace("\"", string.Empty));
            return _file.FullName;
        }

        /// <summary>
        /// 卸载服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool UnInstall(string serviceName)
        {
            try
            {
                if (GetService(serviceName) == null)
                {
                    return true;
                }
                //停止服务
                if (!Stop(serviceName))
                {
                    return false;
                }        
                string _path = GetServiceFilePath(serviceName);
                using (AssemblyInstaller installer = new AssemblyInstaller())
                {
                    installer.UseNewContext = true;
                    // The executable is taken to be named after the service, inside the folder
                    // from the registry.
                    installer.Path = Path.Combine(_path,serviceName+".exe");
                    installer.Uninstall(null);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }


        /// <summary>
        /// 是否安装了服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static bool IsInstall(string serviceName)
        {
            try
            {
                if (GetService(serviceName) != null)
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }


        /// <summary>
        /// 获得该服务
        /// </summary>
        /// <param name="serviceName"></param>
        /// <returns></returns>
        public static ServiceController GetService(string serviceName)
        {
            try
            {
                ServiceController[] services = ServiceController.GetServices();
                ServiceController found = null;
                foreach (ServiceController service in services)
                {
                    // Names are matched without regard to case; the controllers not returned are
                    // disposed.
                    if (service.ServiceName.ToLower() == serviceName.ToLower())
                    {
                        found = service;
                    }
                    else
                    {
                        service.Dispose();
                    }
                }
                return found;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return null;
            }
        }

        /// <summary>
        /// 获得所有服务
        /// </summary>
        /// <returns></returns>
        public static ServiceController[] GetService()
        {
            try
            {
                return ServiceController.GetServices();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return null;
            }
        }

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <returns></returns>
        public static bool Start(string serviceName)
        {
            try
            {
                using (ServiceController _service = GetService(serviceName))
                {
                    if (_service.Status != ServiceControllerStatus.StartPending &&
                        _service.Status != ServiceControllerStatus.Running)
                    {
                        _service.Start();
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                Console.WriteLine(e.Message);
                return false;
            }
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <returns></returns>
        public static bool Stop(string serviceName,int delay=60*1000)
        {
            try
            {
                ServiceController _service = null;
                int current = Environment.TickCount;
                while (true)
                {
                    _service = GetService(serviceName);
                    if (_service == null)
                    {
                        break;
                    }
                    if (_service.Status == ServiceControllerStatus.Running)
                    {
                        _service.Stop();
                    }else if (_service.Status == ServiceControllerStatus.Stopped)
                    {
                        break;
                    }
                    else if (Environment.TickCount - current > delay)
                    {
                        return false;
                    }
                    Thread.Sleep(100);
                }
                return true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                LastException = e;
                return false;
            }
        }

        #endregion
    }
}
