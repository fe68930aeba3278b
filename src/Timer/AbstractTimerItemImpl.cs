using System;

namespace drabevan.EventRedirector.Timer
{
    /// <summary>
    /// タイマー項目のスケルトン
    /// </summary>
    public abstract class AbstractTimerItemImpl : TimerItem
    {
        /// <summary>
        /// タイマーアイテムの時間到達アクセスメソッド型
        /// </summary>
        /// <param name="item">タイマー項目</param>
        /// <param name="upTime">通知時間</param>
        public delegate void TimeUpHandler(TimerItem item, DateTime upTime);
        
        // 時間到達時に実行するメソッド
        private TimeUpHandler handler_;

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        /// <param name="handler">時間到達時に実行するデリゲート</param>
        public AbstractTimerItemImpl(TimeUpHandler handler)
        {
            // Adding to a null delegate field simply stores the handler.
            handler_ += handler;
        }

        /// <summary>
        /// 次の実行時間を取得します。
        /// 取得時間がNullの場合はもう実行する時間が無い事を表します。
        /// </summary>
        /// <returns></returns>
        public abstract DateTime? GetNextTimeToExec();

        /// <summary>
        /// 時間到達時の処理を仲介する
        /// </summary>
        /// <param name="dateTime">到達時間</param>
        public virtual void OnTimeUp(DateTime dateTime)
        {
            // Calls the handler passed to the constructor, with this item and the time reached.
            handler_(this, dateTime);
        }
    }
}
