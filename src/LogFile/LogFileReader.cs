/*
 * Reads a text file from a byte offset to the end and hands every line, together with the file's
 * name, to each registered filter. The file is opened with FileShare.ReadWrite, so it can be read
 * while another process still has it open for writing. The offset is never advanced here, so each
 * ReadData call starts again at the offset given to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;

namespace drabevan.EventRedirector.LogFile
{
    public class LogFileReader
    {
        // ファイルパス
        private String filePath_;
        // オフセット位置
        private long fileOffset_;
        // フィルタ
        private List<LogDataFilter> filters_ = new List<LogDataFilter>();

        // アクセッサ
        //===========================
        public LogDataFilter[] Filters
        {
            // Returns a copy; changing the array does not change the reader's filters.
            get { return filters_.ToArray(); }
        }

        /// <summary>
        /// このリーダのフィルタにフィルタを追加する
        /// </summary>
        /// <param name="filter">定義を追加するフィルタ</param>
        public void AddFilter(LogDataFilter filter)
        {
            filters_.Add(filter);
        }

        /// <summary>
        /// このリーダのフィルタに複数のフィルタを追加する
        /// </summary>
        /// <param name="filters">定義を追加するフィルタ群</param>
        public void AddFilters(LogDataFilter[] filters)
        {
            filters_.AddRange(filters);
        }


        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">任意の定義を持ったファイルへのフルパス</param>
        /// <param name="offset">ファイルの開始場所</param>
        public LogFileReader(String path, long offset)
        {
            filePath_ = path;
            // A byte position from the file's start, used as the seek target in ReadData.
            fileOffset_ = offset;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="path">任意の定義を持ったファイルへのフルパス</param>
        /// <param name="offset">ファイルの開始場所</param>
        /// <param name="filter">任意の定義を持ったファイルに対して定義を追加するオブジェクト</param>
        public LogFileReader(String path, long offset, LogDataFilter filter)
            : this(path, offset)
        {
            filters_.Add(filter);
        }

        /// <summary>
        /// ファイルから、コンストラクタで与えられたオフセットからデータを読み込み、
        /// 指定されたフィルタに対してファイル名と行データを送ります。
        /// </summary>
        public void ReadData()
        {
            // ファイルを開く
            FileStream fileStream = new FileStream(filePath_, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // 指定位置に移動
            fileStream.Seek(fileOffset_, System.IO.SeekOrigin.Begin);

            // Decodes with Encoding.Default, the platform's default encoding, starting at the byte
            // offset.
            Encoding enc = System.Text.Encoding.Default;
            // ファイルを開き、1行ずつ登録されているフィルタに対して行を送る.
            using (TextReader reader = new StreamReader(fileStream, enc))
            {
                // ReadLine strips line terminators and returns null at end of file. Disposing the
                // reader also closes the underlying FileStream.
                for (String line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    // Every line goes to every filter in the order they were added. The file name
                    // passed on has no directory part.
                    filters_.ForEach(f => f.DoFilter(new FileInfo(filePath_).Name, line));
                }
            }
        }
    }
}
