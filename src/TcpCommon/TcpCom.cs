/*
 * Shares data among the listener, connection and import threads and keeps a timestamped log in the
 * work folder. Three one-slot semaphores guard the log and the queues. WaitSocketQue is a pool of
 * five free slot numbers, and RcvFileQue carries RcvFileInfo entries from connection threads to
 * the import thread. Callers take the matching semaphore around each queue access, because
 * WriteLog and the queues take no lock themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace TcpCommon
{
    /// <summary>
    /// 受信ファイル情報(通信スレッド → 取込みスレッド)
    /// </summary>
    public class RcvFileInfo
    {
        public string HtNo;
        public string BhtFile;
        public string TmpFile;
        public bool AddFlag;
        public int Index;
        public int FldCnt;
        public short[] Fld;
    }

    /// <summary>
    /// リスナー・通信・取込みスレッドの共有データとログ
    /// </summary>
    public class TcpCom : IDisposable
    {
        /// <summary>
        /// Semaphore(1, 1) starts free with a single slot, so it works as a mutex that any thread
        /// may release.
        /// </summary>
        public Semaphore LogSmp = new Semaphore(1, 1);
        public Semaphore SocketQueSmp = new Semaphore(1, 1);
        public Semaphore RcvQueSmp = new Semaphore(1, 1);
        /// <summary>
        /// Filled with slot numbers 0 to 4 by the constructor, giving five slots for connections.
        /// </summary>
        public Queue<int> WaitSocketQue = new Queue<int>();
        public Queue<int> DelSocketQue = new Queue<int>();
        public Queue<RcvFileInfo> RcvFileQue = new Queue<RcvFileInfo>();
        private string LogFile;

        public TcpCom(string workFolder)
        {
            LogFile = workFolder;
            // Adds a backslash only when it is missing, so "work" and "work\" both end in
            // "work\BhtTcpCom.log".
            if (!LogFile.EndsWith("\\"))
            {
                LogFile += "\\";
            }
            LogFile += "BhtTcpCom.log";
            for (int i = 0; i < 5; i++)
            {
                WaitSocketQue.Enqueue(i);
            }
        }

        /// <summary>
        /// 端末のファイル名がフォルダーの外を指すか(\ / :を含む)
        /// </summary>
        public static bool LeavesFolder(string bhtFile)
        {
            // True when any of the three characters appears, e.g. "..\A.DAT" or "C:A.DAT". A plain
            // "A.DAT" gives false.
            return bhtFile.IndexOfAny(new char[] { '\\', '/', ':' }) >= 0;
        }

        /// <summary>
        /// 結果コードのログ
        /// </summary>
        public void SaveLog(int code, string htNo, string bhtFile, string info)
        {
            // "d4" pads the code to four digits, so 1 becomes "0001" and 9100 stays "9100".
            WriteLog(code.ToString("d4") + "," + htNo + "," + bhtFile + "," + info);
        }

        /// <summary>
        /// エラー・状態のログ
        /// </summary>
        public void ErrLogSave(string where, string what, string message)
        {
            WriteLog(where + "," + what + "," + message);
        }

        private void WriteLog(string line)
        {
            try
            {
                // Prefixes local time and ends each line with CRLF. Any failure, such as a missing
                // folder or a locked file, is caught, so logging never throws to the caller.
                File.AppendAllText(LogFile, DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "," + line + "\r\n", Encoding.UTF8);
            }
            catch (Exception)
            {
                // なし
            }
        }

        public void Dispose()
        {
            // Only the semaphores hold handles to release; the queues and the log file are not
            // kept open.
            LogSmp.Close();
            SocketQueSmp.Close();
            RcvQueSmp.Close();
        }
    }
}
