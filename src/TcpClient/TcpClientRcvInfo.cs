/*
 * Hands one received temporary file to the import thread. It copies this connection's current
 * transfer state into a RcvFileInfo and enqueues it under the shared receive-queue semaphore.
 */
using TcpCommon;

namespace TcpClient
{
    public partial class TcpClientD
    {
        /// <summary>
        /// 受信した一時ファイルを取込みスレッドへ渡し、残りの受信ファイル数を返す
        /// </summary>
        private int SetRcvInfo(int setIdx)
        {
            RcvFileInfo rfi = new RcvFileInfo();
            rfi.HtNo = HtNo;
            rfi.BhtFile = BhtFile;
            rfi.TmpFile = TmpFile;
            rfi.AddFlag = (CmdStat == TcpCmd.APPE);
            rfi.Index = setIdx;
            rfi.FldCnt = FldCount;
            // Cloned so the connection can keep reusing Fld for its next file without altering the
            // queued entry.
            rfi.Fld = (short[])Fld.Clone();
            // RcvQueSmp is a one-slot semaphore, so only one thread touches RcvFileQue at a time.
            BtComm.RcvQueSmp.WaitOne();
            BtComm.RcvFileQue.Enqueue(rfi);
            BtComm.RcvQueSmp.Release();
            // Pre-decrement, so with RcvCount 2 this returns 1.
            return --RcvCount;
        }
    }
}
