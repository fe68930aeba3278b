using System;
using System.Threading;

namespace drabevan.EventRedirector.Timer
{
    /// <summary>
    /// 実行時間
    /// </summary>
    public class IntervalTimerItem : AbstractTimerItemImpl
    {
        // 周期実行時間(秒)
        private int interval_;

        // 現在時刻+timespan
        private DateTime currentDateTime_ = DateTime.Now;
        
        /// <summary>
        /// コンストラクタ。周期秒毎に時間到達デリゲートを実行
        /// </summary>
        /// <param name="handler">到達時間デリゲート</param>
        /// <param name="interval">周期秒</param>
        public IntervalTimerItem(TimeUpHandler handler, int interval)
            : base(handler)
        {
            this.interval_ = interval;
        }
        
        /// <summary>
        /// 次の実行時間を取得します。
        /// 実行時間がNullの場合はもう実行する時間が無い事を表します。
        /// </summary>
        /// <returns>実行時間</returns>
        public override DateTime? GetNextTimeToExec()
        {
            // A zero or negative interval means the item never runs again.
            if (interval_ <= 0)
            {
                return null;
            }
            // 現在時刻
            DateTime now = DateTime.Now;
            // 指定時間と現在時刻の差を秒に変換
            TimeSpan span = now - currentDateTime_;
            // Whole seconds only. Example: interval 10, base 12:00:00, now 12:00:25 gives a span
            // of 25, num = 25/10+1 = 3, and a next time of 12:00:30, the first one after now. Less
            // than one second elapsed gives num = 1; a base still ahead of now is kept.
            if (span.TotalSeconds >= 0)
            {
                int num = ((int)span.TotalSeconds / interval_) + 1;
                currentDateTime_ = currentDateTime_.AddSeconds(interval_ * num);
            }
            return currentDateTime_;
        }

        public override void OnTimeUp(DateTime dateTime)
        {
            // マネージャに次のアイテムを登録して再起動
            TimeManager.AddTimerItem(this);
            base.OnTimeUp(dateTime);
        }
    }
}
