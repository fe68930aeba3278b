/*
 * Runs the settings form in a message loop on a single-threaded apartment thread, as Windows Forms
 * requires.
 */
using System;
using System.Windows.Forms;

namespace drabevan.EventRedirector.Applet
{
    /// <summary>
    /// 設定ダイアログの起動。第1引数で設定ファイルを指定し、省略時は既定の設定ファイルを開く。
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new CplApplForm(args.Length > 0 ? args[0] : null));
        }
    }
}
