/*
 * Wraps a ServiceController for one service together with its startup mode. The startup mode is
 * read from, and saved to, the DWORD "Start" value under that service's key in
 * HKLM\SYSTEM\CurrentControlSet\Services. The constructor is private; GetModel returns null if
 * construction throws for any reason. Changes to StartMode stay in memory until Save is called.
 * Modified is a plain flag that callers set and clear.
 */
using System;
using Microsoft.Win32;
using System.ServiceProcess;

namespace drabevan.EventRedirector.Model
{
    public class ServiceModel : ModelItem
    {
        // サービスコントローラ
        private ServiceController serviceController_;

        // スタートアップモード
        private ServiceStartMode startMode_;
        // 変更フラグ
        private bool modified_;

        /// <summary>
        /// 制御対象のサービスを取得します。
        /// </summary>
        public ServiceController Service
        {
            get { return serviceController_; }
        }

        public String ServiceName
        {
            get { return serviceController_.ServiceName; }
        }

        public ServiceStartMode StartMode
        {
            get { return startMode_; }
            set { startMode_ = value; }
        }

        public bool Modified
        {
            get { return modified_; }
            set { modified_ = value; }
        }

        /// <summary>
        /// コンストラクタ。
        /// アクセス権限の無いサービスへはアクセスできない。
        /// </summary>
        /// <returns>nullの場合サービスが存在しない</returns>
        public static ServiceModel GetModel(String serviceName)
        {
            // "." is the local machine.
            return GetModel(serviceName, ".");
        }

        /// <summary>
        /// コンストラクタ。
        /// アクセス権限の無いサービスへはアクセスできない。
        /// </summary>
        /// <param name="serviceName">サーバ名</param>
        /// <param name="machineName">マシン名</param>
        /// <returns>nullの場合サービスが存在しない</returns>
        public static ServiceModel GetModel(String serviceName, String machineName)
        {
            try
            {
                return new ServiceModel(serviceName, machineName);
            }
            catch (Exception)
            {
                // Any failure, such as a registry key that can't be opened or read, yields null
                // instead of an exception.
                return null;
            }
        }

        private ServiceModel(String serviceName, String machineName)
        {
            serviceController_ = new ServiceController(serviceName, machineName);
            using (RegistryKey key = getStartModeKey(false))
            {
                // The registry's Start numbers line up with ServiceStartMode, e.g. 2 is Automatic,
                // 3 Manual, 4 Disabled. If OpenSubKey returns null for a missing key, this read
                // throws and GetModel returns null.
                startMode_ = (ServiceStartMode)key.GetValue("Start");
            }
        }

        public void Save()
        {
            using (RegistryKey key = getStartModeKey(true))
            {
                // The enum is stored as its integer, e.g. Manual is written as 3. This needs write
                // access to HKLM.
                key.SetValue("Start", (int)startMode_, RegistryValueKind.DWord);
            }
        }

        private RegistryKey getStartModeKey(bool update)
        {
            // Passing update as true opens the key writable; false opens it read-only.
            return Registry.LocalMachine.OpenSubKey(
                "SYSTEM\\CurrentControlSet\\Services\\" + serviceController_.ServiceName,
                update);
        }
    }
}
