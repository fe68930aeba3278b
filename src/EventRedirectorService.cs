/*
 * Loads the default configuration when the service starts, then switches monitoring on or off for
 * each checker the model visits as the service is started, stopped, paused or continued. OnStart
 * must come first, because the other handlers use the model it loads and none of them reload it.
 */
using System.ServiceProcess;
using drabevan.EventRedirector.Model;

namespace drabevan.EventRedirector
{
    /// <summary>
    /// "Event Redirector" サービス。
    /// 既定の設定ファイルを読み込み、各ログ監視定義の監視を開始・停止します。
    /// </summary>
    public class EventRedirectorService : ServiceBase
    {
        private ReportModel model_;

        public EventRedirectorService()
        {
            this.ServiceName = "Event Redirector";
            this.CanPauseAndContinue = true;
        }

        protected override void OnStart(string[] args)
        {
            model_ = ReportModel.Deserialize();
            setMonitor(true);
        }

        protected override void OnStop()
        {
            setMonitor(false);
        }

        protected override void OnPause()
        {
            setMonitor(false);
        }

        protected override void OnContinue()
        {
            setMonitor(true);
        }

        /// <summary>
        /// Stop and Pause share this path, so a paused service keeps the model loaded at start and
        /// Continue only switches the same checkers back on.
        /// </summary>
        private void setMonitor(bool monitor)
        {
            model_.ForEach(delegate(LogFileChecker checker) {
                checker.Monitor = monitor;
            }
            );
        }

        static void Main()
        {
            ServiceBase.Run(new EventRedirectorService());
        }
    }
}
