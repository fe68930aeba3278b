// Stand-in for the Windows service control manager's System.ServiceProcess.ServiceController,
// whose Mono version throws NotImplementedException on Linux. Built only off Windows (see
// src/EventRedirector.csproj). It drives the service under Mono's service host, mono-service: Start
// runs the ImagePath of the service's registry key with a lock file of its own, the lock file holds
// the host's process id, and Stop, Pause and Continue send it SIGTERM, SIGUSR1 and SIGUSR2.
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public class ServiceController
    {
        private string serviceName_;
        // mono-service の起動スクリプトは引数を空白で区切るため、空白を含まない名前にする
        private string lockFile_;
        // 一時停止中であることを示すファイル
        private string pausedFile_;

        public ServiceController(string name, string machineName)
        {
            serviceName_ = name;
            lockFile_ = Path.Combine(Path.GetTempPath(), name.Replace(' ', '_') + ".lock");
            pausedFile_ = lockFile_ + ".paused";
        }

        public string ServiceName
        {
            get { return serviceName_; }
        }

        /// <summary>
        /// The service declares CanPauseAndContinue.
        /// </summary>
        public bool CanPauseAndContinue
        {
            get { return true; }
        }

        public ServiceControllerStatus Status
        {
            get
            {
                if (processId() == null)
                {
                    return ServiceControllerStatus.Stopped;
                }
                return File.Exists(pausedFile_) ? ServiceControllerStatus.Paused : ServiceControllerStatus.Running;
            }
        }

        public void Start()
        {
            string imagePath;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey("SYSTEM\\CurrentControlSet\\Services\\" + serviceName_))
            {
                imagePath = (string)key.GetValue("ImagePath");
            }
            File.Delete(pausedFile_);
            run("mono-service", "-l:" + lockFile_ + " " + imagePath);
        }

        public void Stop()
        {
            signal("TERM");
            File.Delete(pausedFile_);
        }

        public void Pause()
        {
            signal("USR1");
            File.WriteAllText(pausedFile_, "");
        }

        public void Continue()
        {
            signal("USR2");
            File.Delete(pausedFile_);
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            DateTime limit = DateTime.Now + timeout;
            while (Status != desiredStatus)
            {
                if (DateTime.Now > limit)
                {
                    throw new System.ServiceProcess.TimeoutException(serviceName_ + ": " + desiredStatus);
                }
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// The host's process id while the process named in the lock file lives, else null.
        /// </summary>
        private string processId()
        {
            try
            {
                string pid = File.ReadAllText(lockFile_).Trim();
                return (pid.Length > 0 && Directory.Exists("/proc/" + pid)) ? pid : null;
            }
            catch (IOException)
            {
                return null;
            }
        }

        private void signal(string name)
        {
            string pid = processId();
            if (pid != null)
            {
                run("kill", "-" + name + " " + pid);
            }
        }

        private static void run(string fileName, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, arguments);
            info.UseShellExecute = false;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
            }
        }
    }
}
