using drabevan.EventRedirector.LogFile;

namespace drabevan.EventRedirector.LogFile {
    /// <summary>
    /// ログフィルタリング処理一致時のイベントハンドラ
    /// </summary>
    /// <param name="filename">
    /// フィルタリング元のファイル名
    /// </param>
    /// <param name="lineData">
    /// フィルタリング一致した行データ
    /// </param>
    public delegate void FilterHandler(string filename, string lineData);
}
