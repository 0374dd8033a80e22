/*
 * Serves one accepted TCP connection on its own thread. It reads text command headers, then either
 * stores uploaded fixed-width records in a temp file or sends a saved file back as fixed-width
 * records. Start launches TcpLoop, which reads a command, runs its transfer and repeats until
 * EndFlg turns nonzero; most steps answer the peer with a four-digit status code. Socket I/O goes
 * through three SocketAsyncEventArgs whose Completed handlers write EvStat and the byte counts and
 * then signal TcpClientEvent, which the worker thread waits on with a timeout. Header parsing
 * fills the shared Fld, FldCount, RecWidth and RecCount that the transfer methods read, so a
 * command must be parsed before its transfer runs.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TcpCommon;
using CommitData;
namespace TcpClient
{
    public partial class TcpClientD : IDisposable
    {
        /// <summary>
        /// Worker thread running TcpLoop; Start creates a new one on every call.
        /// </summary>
        public Thread tRcvDat;
        /// <summary>
        /// TcpLoop and Stop use its LogSmp, SocketQueSmp, SaveLog and WaitSocketQue without a null
        /// check, so it needs a value before Start or Stop.
        /// </summary>
        public TcpCom BtComm;
        /// <summary>
        /// 1 writes uploads as trimmed comma-separated lines, 2 as quoted comma-separated lines,
        /// anything else as raw records plus CRLF; 3 also enables the CDat lookup for uploads and
        /// refuses RETR with 9501.
        /// </summary>
        public int SaveType;
        /// <summary>
        /// Folder holding the data files sent by RETR and their matching .asfld field-width files.
        /// </summary>
        public string SaveFolder;
        /// <summary>
        /// Folder where each upload is written to a temp file named from TmpFSN1 and TmpFSN2.
        /// </summary>
        public string WorkFolder;
        /// <summary>
        /// Number of leading CDat entries that ChkFName searches.
        /// </summary>
        public int SetCount;
        public CommitDat[] CDat;
        /// <summary>
        /// Formatted as the seven-digit part of each temp file name.
        /// </summary>
        public int TmpFSN1;
        private Socket DatSocket;
        private SocketAsyncEventArgs CntSocketEventArg;
        private SocketAsyncEventArgs RxSocketEventArg;
        private SocketAsyncEventArgs TxSocketEventArg;
        /// <summary>
        /// Two-digit counter in temp file names; TcpLoop resets it to 0 and each upload increments
        /// it before use.
        /// </summary>
        private int TmpFSN2;
        /// <summary>
        /// Reset before each async operation, then set by a Completed handler or by Stop, so a
        /// waiting call wakes early.
        /// </summary>
        private ManualResetEvent TcpClientEvent;
        /// <summary>
        /// Outcome of the last socket operation; it stays None when a wait times out, which the
        /// callers treat as failure.
        /// </summary>
        private EventStat EvStat;
        private ThreadStart TdStart;
        /// <summary>
        /// The command names start at offsets 0, 5, 10, 15 and 20, which are the case labels in
        /// GetTcpCmdRcv.
        /// </summary>
        private string TcpCmdStr;
        /// <summary>
        /// Command set used while CmdStat is TRFN, so only STOR and APPE can match.
        /// </summary>
        private string TrfnCmdStr;
        /// <summary>
        /// Text of the last received command header, indexed by fixed character offsets in the
        /// Get*Info methods.
        /// </summary>
        private StringBuilder CmdStrB;
        private StringBuilder FNameSb;
        private StringBuilder TmpFileSb;
        private string TmpFile;
        /// <summary>
        /// Session status code; TcpLoop keeps running only while it is 0, and its final value is
        /// logged and sent to the peer.
        /// </summary>
        private int EndFlg;
        private int RxBytes;
        private int TxBytes;
        /// <summary>
        /// Upload size in bytes, RecWidth times RecCount.
        /// </summary>
        private int RcvLength;
        private int FileLength;
        private int RcvCount;
        private int RecCount;
        /// <summary>
        /// Sum of all field widths, i.e. bytes per record.
        /// </summary>
        private int RecWidth;
        private int FldCount;
        /// <summary>
        /// Width of each field in bytes; its 30 slots match the largest field count GetStorInfo
        /// accepts.
        /// </summary>
        private short[] Fld;
        /// <summary>
        /// Receive buffer shared by CntSocketEventArg and RxSocketEventArg; each receive reads at
        /// most 2100 bytes into it.
        /// </summary>
        private byte[] RxBuf;
        private byte[] DatBuf;
        private byte[] TxBuf;
        /// <summary>
        /// TmpBuf0 collects received or packed bytes that do not yet make a whole record or a full
        /// send block.
        /// </summary>
        private byte[] TmpBuf0;
        /// <summary>
        /// Holds a single record while it is formatted; two spare bytes past RecWidth take the CRLF
        /// in raw mode.
        /// </summary>
        private byte[] TmpBuf1;
        private int ComNo;
        /// <summary>
        /// Set to 1 when the .asfld line starts with CSV, making TxtDatSend parse each data line as
        /// comma-separated fields.
        /// </summary>
        private int CsvMode;
        /// <summary>
        /// Four characters after the command name, kept only for SaveLog calls.
        /// </summary>
        private string HtNo;
        private string BhtFile;
        /// <summary>
        /// Temp upload file; if it is still non-null when TcpLoop ends, the upload failed and the
        /// file is deleted.
        /// </summary>
        private FileStream Fs;
        /// <summary>
        /// Current state of TcpLoop: CMD or TRFN read a command, STOR/APPE receive data, RETR sends
        /// data.
        /// </summary>
        private TcpCmd CmdStat;
        private Encoding sjec;

        /// <summary>
        /// Only prepares buffers, event args and the thread start; no I/O happens until Start.
        /// </summary>
        public TcpClientD(int com, Socket soc)
        {
            ComNo = com;
            DatSocket = soc;
            CsvMode = 0;

            TcpCmdStr = "STOR,APPE,RETR,TRFN,TEST";
            TrfnCmdStr = "STOR,APPE";
            CmdStrB = new StringBuilder( 64 * 1024);

            FNameSb = new StringBuilder(256);
            TmpFileSb = new StringBuilder(256);

            Fld = new short[30];
            RxBuf = new byte[2100];
            DatBuf = new byte[65535];
            TxBuf = new byte[65535];
            TmpBuf0 = new byte[65535];
            TmpBuf1 = new byte[65535];
            CntSocketEventArg = new SocketAsyncEventArgs();
            CntSocketEventArg.Completed += OnCntSocketEv;
            CntSocketEventArg.DisconnectReuseSocket = false;
            // Shares RxBuf with the receive args; TcpDisconnect is the only user of these args.
            CntSocketEventArg.SetBuffer(RxBuf, 0, 2100);
            RxSocketEventArg = new SocketAsyncEventArgs();
            RxSocketEventArg.Completed += OnRxSocketEv;
            RxSocketEventArg.DisconnectReuseSocket = false;
            RxSocketEventArg.SetBuffer(RxBuf, 0, 2100);
            TxSocketEventArg = new SocketAsyncEventArgs();
            TxSocketEventArg.Completed += OnTxSocketEv;
            TxSocketEventArg.DisconnectReuseSocket = false;
            // The send length is narrowed to the actual payload in SendTxBuf before every send.
            TxSocketEventArg.SetBuffer(TxBuf, 0, 65535);
            TcpClientEvent = new ManualResetEvent(false);
            EvStat = EventStat.None;
            TdStart = new ThreadStart(TcpLoop);
            // Code page 932 is used to read the .asfld and data files and to encode the RETR
            // header and lines.
            sjec = Encoding.GetEncoding(932);
        }

        /// <summary>
        /// Finalizer-path cleanup: sets EndFlg to 9004 and drops buffer references without touching
        /// the event or the event args.
        /// </summary>
        private void FreeBuffers()
        {
            EndFlg = 9004;
            Fld = null;
            RxBuf = null;
            TxBuf = null;
        }

        public void Start()
        {
            // EndFlg and HtNo are reset before the thread starts, so Stop-era values and old
            // terminal ids are not carried over.
            EndFlg = 0;
            HtNo = "";
            tRcvDat = new Thread(TdStart);
            tRcvDat.IsBackground = true;
            // As a background thread it does not keep the process alive on exit.
            tRcvDat.Priority = ThreadPriority.Highest;
            tRcvDat.Start();
        }

        /// <summary>
        /// Logs status 1005 under LogSmp, then signals TcpClientEvent so a pending wait on the
        /// worker thread returns before its timeout.
        /// </summary>
        public void Stop()
        {
            EndFlg = 1005;
            BtComm.LogSmp.WaitOne();
            BtComm.SaveLog(EndFlg, HtNo, BhtFile, "");
            BtComm.LogSmp.Release();
            TcpClientEvent.Set();
        }

        ~TcpClientD()
        {
            Dispose(false);
        }

        /// <summary>
        /// The disposing path also closes the wait handle and disposes the three event args; the
        /// finalizer path only calls FreeBuffers.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                EndFlg = 9004;
                Fld = null;
                RxBuf = null;
                TxBuf = null;
                TcpClientEvent.Close();
                CntSocketEventArg.Dispose();
                RxSocketEventArg.Dispose();
                TxSocketEventArg.Dispose();
            }
            else
            {
                FreeBuffers();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            // After an explicit Dispose the finalizer would only repeat the buffer release, so it
            // is suppressed.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Records the byte count and sets Receive when the socket reports success; any socket
        /// error becomes Error and RxBytes is left as it was.
        /// </summary>
        private void DatRcvProc(SocketAsyncEventArgs e)
        {            
            if(e.SocketError == SocketError.Success)
            {
                RxBytes = e.BytesTransferred;
                EvStat = EventStat.Receive;
            }
            else
            {
                EvStat = EventStat.Error;
            }
        }

        private void DatSendProc(SocketAsyncEventArgs e)
        {
            if(e.SocketError == SocketError.Success)
            {
                TxBytes = e.BytesTransferred;
                EvStat = EventStat.Send;
            }
            else
            {
                EvStat = EventStat.Error;
            }
        }

        /// <summary>
        /// Maps the completed operation to EvStat and always signals the event, so any completion
        /// wakes the waiting thread.
        /// </summary>
        private void OnCntSocketEv(object sender, SocketAsyncEventArgs e)
        {
            if(e.LastOperation == SocketAsyncOperation.Connect)
            {
                EvStat = EventStat.Connect;            
            }
            else if(e.LastOperation == SocketAsyncOperation.Disconnect)
            {
                EvStat = EventStat.Disconnect;
            }
            else
            {
                EvStat = EventStat.Error;
            }
            TcpClientEvent.Set();
        }

        /// <summary>
        /// Completion handler for receives; a successful receive is handled by DatRcvProc, and a
        /// disconnect or any other operation is recorded first, then the waiter is woken.
        /// </summary>
        private void OnRxSocketEv(object sender, SocketAsyncEventArgs e)
        {
            if(e.LastOperation == SocketAsyncOperation.Disconnect)
            {
                EvStat = EventStat.Disconnect;
            }
            else if(e.LastOperation == SocketAsyncOperation.Receive)
            {
                DatRcvProc(e);
            }
            else
            {
                EvStat = EventStat.Error;
            }
            TcpClientEvent.Set();
        }

        /// <summary>
        /// Completion handler for sends, the same as OnRxSocketEv but routing successful sends
        /// through DatSendProc.
        /// </summary>
        private void OnTxSocketEv(object sender, SocketAsyncEventArgs e)
        {
            if(e.LastOperation == SocketAsyncOperation.Disconnect)
            {
                EvStat = EventStat.Disconnect;
            }
            else if(e.LastOperation == SocketAsyncOperation.Send)
            {
                DatSendProc(e);
            }
            else
            {
                EvStat = EventStat.Error;
            }
            TcpClientEvent.Set();
        }

        /// <summary>
        /// Asks the socket to disconnect only while it is connected, waiting up to 3000 ms for
        /// completion; an exception from DisconnectAsync makes it return at once.
        /// </summary>
        private void TcpDisconnect()
        {                     
            bool ioPending = false;
            if(DatSocket.Connected)
            {
                EvStat = EventStat.None;
                TcpClientEvent.Reset();
                try
                {
                    ioPending = DatSocket.DisconnectAsync(CntSocketEventArg);
                }
                catch(Exception)
                {
                    return;
                }

                if(ioPending == true)
                {
                    TcpClientEvent.WaitOne(3000, false);
                }
            }
        }

        /// <summary>
        /// Sends the first n bytes of TxBuf and returns 0 when the send succeeded with at least one
        /// byte, otherwise 9507; a 3000 ms timeout leaves EvStat at None and so also gives 9507.
        /// </summary>
        private int SendTxBuf(int n)
        {
            TxSocketEventArg.SetBuffer(TxBuf, 0, n);
            RxBytes = 0;
            TxBytes = 0;
            EvStat = EventStat.None;
            TcpClientEvent.Reset();
            bool ioPending = false;
            try
            {
                ioPending = DatSocket.SendAsync(TxSocketEventArg);
            }
            catch(Exception)
            {
                return 9507;
            }
            if(ioPending == true)
            {
                // Completed only fires when SendAsync returns true; a synchronous completion is
                // read from the args below instead.
                TcpClientEvent.WaitOne(3000, false);
            }
            else
            {
                if (TxSocketEventArg.SocketError == SocketError.Success)                
                {
                    TxBytes = TxSocketEventArg.BytesTransferred;
                    EvStat = EventStat.Send;
                }
                else
                {
                    EvStat = EventStat.Error;
                }
            }
            if (EvStat == EventStat.Send && TxBytes >= 1)
            {
                return 0;
            }
            else
            {
                return 9507;
            }
        }

        /// <summary>
        /// Sends a status code as four zero-padded digits, e.g. 1000 gives "1000" and 5 gives
        /// "0005"; returns 1003 if the send fails.
        /// </summary>
        private int SendRes(int res)
        {
            Array.Copy(Encoding.UTF8.GetBytes(res.ToString("d4")), 0, TxBuf, 0, 4);
            if(SendTxBuf(4) != 0)
            {
                return 1003;
            }
            else
            {
                return 0;               
            }
        }

        /// <summary>
        /// Parses a STOR/APPE header: chars 4-7 terminal id, 8-21 file name, 22-29 record count,
        /// 30-31 field count, then one four-digit width per field from char 32. Example: count
        /// 00000100, field count 03, widths 0010 0005 0020 give RecWidth 35 and RcvLength 3500.
        /// Returns 0 or 1002.
        /// </summary>
        private int GetStorInfo()
        {
            HtNo = CmdStrB.ToString(4, 4);
            short s;
            string fname = CmdStrB.ToString(8, 14).Trim();
            BhtFile = fname;
            if (string.IsNullOrEmpty(fname))
            {
                return 1002;
            }
            try
            {
              // A non-numeric count throws and is treated as 0, which the next check rejects.
              RecCount = Convert.ToInt32(CmdStrB.ToString(22, 8));
            }
            catch (Exception)
            {
                RecCount = 0;
            }
            if (RecCount < 1)
            {
                return 1002;
            }
            try
            {
                FldCount = Convert.ToInt32(CmdStrB.ToString(30, 2));
            }
            catch (Exception)
            {
                FldCount = 0;
            }
            // The upper bound of 30 keeps the field index inside Fld.
            if (FldCount >= 1 && FldCount <= 30)
            {
                RecWidth = 0;               
                try
                {
                    for (int j=0; j<FldCount; j++)
                    {
                        // Field j's width sits at char 32 + 4j, so the third field (j=2) is read
                        // from chars 40-43.
                        Fld[j] = (short)Convert.ToInt32(CmdStrB.ToString( j * 4 + 32, 4));
                        s = Fld[j];
                        // A width below 1 zeroes RecWidth so the total check below rejects the
                        // header; a non-numeric width does the same through the catch.
                        if (s < 1)
                        {
                            RecWidth = 0;
                            break;
                        }
                        RecWidth = s + RecWidth;
                    }
                }
                catch (Exception)
                {
                    RecWidth = 0;                    
                }
                RcvLength = RecWidth * RecCount;
                if(RcvLength <= 0)
                {
                    return 1002;
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return 1002;
            }
        }

        /// <summary>
        /// Prepares a RETR: checks that the data file and its .asfld file exist in SaveFolder,
        /// reads the field widths from the .asfld's first line, and counts the data file's lines
        /// into RecCount. Returns 0, or 1002 on any failure.
        /// </summary>
        private int GetRetrInfo()
        {
            StreamReader fsr = null;
            HtNo = CmdStrB.ToString(4, 4);
            int i;
            int err;
            string fname = CmdStrB.ToString(8, 14).Trim();
            BhtFile = fname;
            // Names that TcpCom.LeavesFolder flags are rejected before any path is built from
            // them.
            if (string.IsNullOrEmpty(fname) || TcpCom.LeavesFolder(fname))
            {
                return 1002;
            }
            FNameSb.Length = 0;
            FNameSb.Append(SaveFolder);
            if (!SaveFolder.EndsWith("\\"))
            {
                FNameSb.Append("\\");
            }
            TmpFileSb.Length = 0;
            TmpFileSb.Append(FNameSb.ToString());
            // The .asfld name drops everything from the first dot, so "DATA.TXT" gives
            // "DATA.asfld"; a name with no dot or a leading dot keeps its full text.
            int x = BhtFile.IndexOf('.');
            if (x > 0)
            {
                TmpFileSb.Append(BhtFile.Substring(0, x));
            }
            else
            {
                TmpFileSb.Append(BhtFile);
            }
            TmpFileSb.Append(".asfld");
            FNameSb.Append(BhtFile);
            if (!File.Exists(FNameSb.ToString()))
            {
                return 1002;
            }

            // フィールドファイル存在チェック
            if (!File.Exists(TmpFileSb.ToString()))
            {
                return 1002;
            }
            try
            {
                fsr = new StreamReader(TmpFileSb.ToString(), sjec, true);
            }
            catch (Exception)
            {
                return 1002;
            }
            if (fsr.BaseStream.Length < 1)
            {
                fsr.Close();
                return 1002;
            }
            try
            {
                TmpFileSb.Length = 0;
                TmpFileSb.Append(fsr.ReadLine());
            }
            catch (Exception)
            {
                fsr.Close();
                return 1002;
            }
            fsr.Close();
            // An optional case-insensitive CSV or FIX prefix is stripped; only CSV changes
            // CsvMode, and with no prefix the fixed-width layout applies.
            string Stmp = TmpFileSb.ToString(0, Math.Min(3, TmpFileSb.Length)).ToUpper();
            CsvMode = 0;
            if (Stmp == "CSV")
            {
               CsvMode = 1;
               TmpFileSb.Remove(0,3);
            }
            else if (Stmp == "FIX")
            {
               TmpFileSb.Remove(0,3);
            }
            // Commas become spaces and the text is split on single spaces, so "CSV10,5,20" yields
            // widths 10, 5, 20; two adjacent separators give an empty entry that fails conversion
            // and leads to 1002.
            TmpFileSb.Replace(',', ' ');
            Stmp = TmpFileSb.ToString().Trim();
            char[] delimiterChars = { ' ' };
            string[] data = Stmp.Split(delimiterChars);
            FldCount = data.Length;
            // RETR allows at most 20 fields, fewer than the 30 GetStorInfo accepts.
            if (FldCount >= 1 && FldCount <= 20)
            {
                RecWidth = 0;
                try
                {
                    for (i = 0; i < FldCount; i++)
                    {
                        Fld[i] = (short)Convert.ToInt32(data[i]);
                        short s = Fld[i];
                        if (s < 1)
                        {
                            RecWidth = 0;
                            break;
                        }
                        RecWidth = s + RecWidth;
                    }
                }
                catch (Exception)
                {
                    RecWidth = 0;
                }
                if (RecWidth < 1)
                {
                    return 1002;
                }
                try
                {
                    fsr = new StreamReader(FNameSb.ToString(), sjec, true);
                }
                catch (Exception)
                {
                    return 1002;
                }
                if (fsr.BaseStream.Length < 1)
                {
                    fsr.Close();
                    return 1002;
                }
                RecCount = 0;
                err = 0;
                // Each line of the data file counts as one record; a read error stops the count
                // and returns 1002.
                while (!fsr.EndOfStream && err == 0)
                {
                    try
                    {
                        Stmp =  fsr.ReadLine();
                        RecCount = RecCount + 1;
                    }
                    catch (Exception)
                    {
                        err = 1002;
                    }
                }
                fsr.Close();
                if (RecCount < 1)
                {
                    err = 1002;
                }
                else if (err == 0)
                {
                    return 0;
                }
                return err;
            }
            else
            {
                return 1002;
            }
        }

        /// <summary>
        /// Parses a TRFN header: terminal id at chars 4-7 and a two-digit count at chars 22-23,
        /// which must be positive; BhtFile is cleared for the log.
        /// </summary>
        private int GetTrfnInfo()
        {
            HtNo = CmdStrB.ToString(4, 4);
            BhtFile = "";
            try
            {
                RcvCount = Convert.ToInt32(CmdStrB.ToString(22, 2));
            }
            catch (Exception)
            {
                RcvCount = 0;
            }
            if (RcvCount <= 0)
            {
                return 1002;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Starts one receive into RxBuf and waits up to t ms when it is pending. Returns 9001 only
        /// if ReceiveAsync throws; a timeout or socket error still returns 0 with RxBytes at 0, so
        /// callers must check RxBytes.
        /// </summary>
        private int RcvRxBuf(int t)
        {
            RxBytes = 0;
            TxBytes = 0;
            EvStat = EventStat.None;
            TcpClientEvent.Reset();
            bool ioPending = false;
            try
            {
                ioPending = DatSocket.ReceiveAsync(RxSocketEventArg);
            }
            catch(Exception)
            {
                return 9001;
            }
            if(ioPending == true)
            {
                TcpClientEvent.WaitOne(t, false);
            }
            else
            {
                if (RxSocketEventArg.SocketError == SocketError.Success)
                {
                    RxBytes = RxSocketEventArg.BytesTransferred;
                    EvStat = EventStat.Receive;
                }
                else
                {
                    EvStat = EventStat.Error;
                }
            }
            return 0;
        }

        /// <summary>
        /// Reads one command header and dispatches on its first four chars, leaving the new state
        /// in CmdStat. Returns 0 to continue, 1001 for a short or unknown command, 9990 for TEST,
        /// or a parser's error code.
        /// </summary>
        private int GetTcpCmdRcv()
        {
            int err=0;
            int ret;

            if (RcvRxBuf(3000) > 0)
            {
                return 1001;
            }
            // Headers shorter than six bytes, including a timed-out receive with RxBytes 0, are
            // refused.
            if (RxBytes < 6)
            {
                return 1001;
            }
            CmdStrB.Length = 0;
            // The whole 2100-byte buffer is decoded, so the fixed offsets in the parsers count
            // from the start of RxBuf.
            CmdStrB.Append(Encoding.UTF8.GetString(RxBuf));
            if (CmdStat == TcpCmd.CMD)
            {
                // Example: a header starting "RETR" gives 10 and "TEST" gives 20; text matching no
                // name gives -1 and falls to ERR.
                ret = TcpCmdStr.IndexOf(CmdStrB.ToString(0, 4));
            }
            else
            {
                ret = TrfnCmdStr.IndexOf(CmdStrB.ToString(0, 4));
            }
            switch (ret)
            {
                case 0:
                    err = GetStorInfo();
                    if (err != 0)
                    {
                        break;
                    }
                    CmdStat = TcpCmd.STOR;
                    break;

                case 5:
                    err = GetStorInfo();
                    if (err != 0)
                    {
                        break;
                    }
                    CmdStat = TcpCmd.APPE;
                    break;

                case 10:
                    err = GetRetrInfo();
                    if (err != 0)
                    {
                        break;
                    }
                    CmdStat = TcpCmd.RETR;
                    break;

                case 15:
                    err = GetTrfnInfo();
                    if(err != 0)
                    {
                        break;
                    }
                    // TRFN is acknowledged with 1000 here; TcpLoop then reads the next command
                    // using only STOR and APPE.
                    SendRes(1000);
                    CmdStat = TcpCmd.TRFN;
                    break;

                case 20:
                    CmdStat = TcpCmd.TEST;
                    break;

                default:
                    CmdStat = TcpCmd.ERR;
                    break;
            }
            // TEST and ERR turn into nonzero codes so TcpLoop logs them, answers with them and
            // ends the session.
            switch (CmdStat)
            {
                case TcpCmd.TEST:
                    err = 9990;
                    break;

                case TcpCmd.ERR:
                    err = 1001;
                    break;
            }
            return err;
        }

        /// <summary>
        /// Returns the first index below SetCount whose BhtFName equals BhtFile, or -1 when there
        /// is no match or SetCount is below 1.
        /// </summary>
        private int ChkFName()
        {
            int err = -1;
            int i;
            if (SetCount < 1)
            {
                return -1;
            }
            for(i=0; i<SetCount; i++)
            {
                if(CDat[i].BhtFName == BhtFile)
                {
                    err = i;
                    break;
                }
            }
            return err;
        }

        /// <summary>
        /// Receives RcvLength bytes and writes them record by record to a new temp file in the
        /// format chosen by SaveType. Returns 0, or 9001 when the file cannot be created, a receive
        /// yields nothing or a write fails.
        /// </summary>
        private int TcpDatRcv()
        {
            TmpFileSb.Length = 0;
            TmpFileSb.Append(WorkFolder);
            if (!WorkFolder.EndsWith("\\"))
            {
                TmpFileSb.Append("\\");
            }
            int idx;
            int pos, len, last, dpos;
            // Example: TmpFSN1 42 and a first upload give "Tmp000004201.txt" in WorkFolder.
            TmpFileSb.AppendFormat("Tmp{0:D7}{1:D2}.txt", TmpFSN1, ++TmpFSN2);
            TmpFile = TmpFileSb.ToString();
            try
            {
                Fs = new FileStream(TmpFile, FileMode.Create, FileAccess.ReadWrite);
            }
            catch (Exception)
            {
                return 9001;
            }
            int rcnt=0;
            int err = 0;
            int t=0;
            // rcnt grows only by whole records written, so the loop runs until RecCount records
            // have been saved.
            while( rcnt < RcvLength && err == 0)
            {
                err = RcvRxBuf(3000);
                if(err > 0)
                {
                    break;
                }
                // Zero bytes means a timeout, a failed receive or a closed peer.
                if (RxBytes < 1)
                {
                    err = 9001;
                    break;
                }
                // t is the number of pending bytes in TmpBuf0; each receive appends after any
                // partial record kept from the last pass.
                Array.Copy(RxBuf, 0, TmpBuf0, t, RxBytes);
                t = RxBytes + t;
                if (t >= RecWidth)
                {
                    idx = 0;
                    while (t >= RecWidth)
                    {
                        if (err != 0)
                            break;
                        Array.Copy(TmpBuf0, idx, TmpBuf1, 0, RecWidth);

                        if (SaveType == 1)
                        {
                            pos = 0;
                            dpos = 0;
                            for (int fld = 0; fld < FldCount; fld++)
                            {
                                len = Fld[fld];
                                last = pos + len - 1;
                                // Trailing spaces are trimmed from each field; an all-space field
                                // shrinks to length 0.
                                while (last >= pos && TmpBuf1[last] == 0x20)
                                {
                                    len--;
                                    last--;
                                }
                                if (len > 0)
                                {
                                    Array.Copy(TmpBuf1, pos, DatBuf, dpos, len);
                                    dpos = len + dpos;
                                }
                                // Every field is followed by a comma; the last one is overwritten
                                // with CR below. Example: widths 3 and 4 with record "AB XY  "
                                // give "AB,XY" plus CRLF.
                                DatBuf[dpos] = (byte)',';
                                dpos++;
                                pos = Fld[fld] + pos;
                            }
                            DatBuf[dpos - 1] = (byte)'\r';
                            DatBuf[dpos] = (byte)'\n';
                            try
                            {
                                Fs.Write(DatBuf, 0, dpos + 1);
                            }
                            catch (Exception)
                            {
                                err = 9001;
                                break;
                            }
                        }
                        else if (SaveType == 2)
                        {
                            pos = 0;
                            dpos = 0;
                            for (int fld = 0; fld < FldCount; fld++)
                            {
                                len = Fld[fld];
                                last = pos + len - 1;
                                while (last >= pos && TmpBuf1[last] == 0x20)
                                {
                                    len--;
                                    last--;
                                }
                                // Each trimmed field is wrapped in quotes, so the same record
                                // gives "AB","XY" plus CRLF.
                                DatBuf[dpos] = (byte)'"';
                                dpos++;
                                if (len > 0)
                                {
                                    Array.Copy(TmpBuf1, pos, DatBuf, dpos, len);
                                    dpos = len + dpos;
                                }
                                DatBuf[dpos] = (byte)'"';
                                DatBuf[dpos + 1] = (byte)',';
                                dpos = dpos + 2;
                                pos = Fld[fld] + pos;
                            }
                            DatBuf[dpos - 1] = (byte)'\r';
                            DatBuf[dpos] = (byte)'\n';
                            try
                            {
                                Fs.Write(DatBuf, 0, dpos + 1);
                            }
                            catch (Exception)
                            {
                                err = 9001;
                                break;
                            }
                        }
                        else
                        {
                            // Other save types keep the record bytes unchanged and add CRLF.
                            TmpBuf1[RecWidth] = (byte)'\r';
                            TmpBuf1[RecWidth + 1] = (byte)'\n';
                            try
                            {
                                Fs.Write(TmpBuf1, 0, RecWidth + 2);
                            }
                            catch (Exception)
                            {
                                err = 9001;
                                break;
                            }
                        }

                        // Advances to the next record in TmpBuf0 and reduces the pending count.
                        rcnt = RecWidth + rcnt;
                        t = t - RecWidth;
                        idx = RecWidth + idx;
                    }
                    if (err == 0)
                    {
                        // The unfinished tail of TmpBuf0 is moved to its start so the next receive
                        // appends after it.
                        Array.Copy(TmpBuf0, idx, TmpBuf0, 0, t);
                    }
                }
            }
            Fs.Close();
            // Fs is cleared only on success; on error it stays set so TcpLoop deletes the
            // incomplete temp file.
            if (err == 0)
            {
                Fs = null;
            }
            return err;
        }

        /// <summary>
        /// Sends the file prepared by GetRetrInfo: a header block, the records packed to RecWidth
        /// bytes in 8000-byte blocks, then waits for the peer's "0000". Returns 9500 on success,
        /// 9507 for send or reply failures, 9501-9503 for file problems.
        /// </summary>
        private int TxtDatSend()
        {
            int ret, i, j, x, idx;
            int n = 0;
            byte[] LineBuf;
            int fill;
            StreamReader fsr = null;
            short len;
            string ReadLin=null;
            TmpFileSb.Length = 0;
            TmpFileSb.Append("1000");
            TmpFileSb.Append(RecCount.ToString("d8"));
            TmpFileSb.Append(FldCount.ToString("d2"));
            for(i=0; i<FldCount; i++)
            {
               len = Fld[i];
               TmpFileSb.Append(len.ToString("d4"));
            }
            // Header is "1000", RecCount in eight digits, FldCount in two and each width in four,
            // e.g. 100 records of widths 10 and 5 give "1000000001000200100005", 14 + 4*2 = 22
            // bytes.
            LineBuf = sjec.GetBytes(TmpFileSb.ToString());
            x = FldCount * 4 + 14;
            Array.Copy(LineBuf, 0, TxBuf, 0, x);
            // The header always goes out as a 256-byte block.
            if (SendTxBuf(256) > 0)
            {
                return 9507;
            }
            if (!File.Exists(FNameSb.ToString()))
            {
                return 9501;
            }
              
            try
            {
                fsr = new StreamReader(FNameSb.ToString(), sjec, true);
            }
            catch (Exception)
            {
                return 9502;
            }
            if (fsr.BaseStream.Length < 1)
            {
                fsr.Close();
                return 9503;
            }
            ret = 0;
            fill = 0;
            char delimitersep = ',';
            while(!fsr.EndOfStream && ret == 0)
            {
                try
                {
                    ReadLin = fsr.ReadLine();
                }
                catch(Exception)
                {
                    ret = 9013;
                    break;
                }
                LineBuf = sjec.GetBytes(ReadLin);
                // CSV lines are cut into fields at commas, dropping one leading and one trailing
                // quote. Example with widths 4 and 3: "AB",12 gives "AB" at x=1 to the comma at 4
                // (len 2) and "12" from the line end (len 2), packed as "AB  12 ".
                if (CsvMode == 1)
                {
                    x = 0;
                    idx = 0;
                   for (i = 0; i < FldCount; i++)
                   {
                       if (x < LineBuf.Length && LineBuf[x] == 34)
                       {
                           x = x + 1;
                       }
                       j = Array.IndexOf(LineBuf, (byte)delimitersep, x);
                       if (j > 0)
                       {
                            if (LineBuf[j-1] == 34)
                            {
                                n = 1;
                            }
                            else
                            {
                                n = 0;
                            }
                        } 
                        else
                        {
                            n = (LineBuf.Length > 0 && LineBuf[LineBuf.Length - 1] == 34) ? 1 : 0;
                        }
                        if( j >= x)
                        {
                           len = (short)(j - n - x);
                        }
                        else
                        {
                           len = (short)(LineBuf.Length - n - x);
                        }
                        // An empty field or a line with fewer fields than FldCount makes len less
                        // than 1 and ends the send with 9012, which is returned as 9507.
                        if (len < 1)
                        {
                            ret = 9012;
                            break;
                        }
                        // Fields longer than their width are cut; shorter ones are padded with
                        // spaces to exactly Fld[i] bytes.
                        if (len > Fld[i])
                        {
                            len =  Fld[i];
                        }
                        Array.Copy(LineBuf, x, TmpBuf0, fill + idx, len);
                        if (len < Fld[i])
                        {
                            for (int k = len; k < Fld[i]; k++)
                            {
                                TmpBuf0[fill + idx + k] = (byte)0x20;
                            }
                        }      
                        x = j + 1;
                        idx = Fld[i] + idx;
                   }
                   if (ret != 0)
                   {
                       break;
                   }
               }
               else
               {
                   // In fixed mode each line's code page 932 bytes must number exactly RecWidth.
                   if (LineBuf.Length != RecWidth)
                   {
                       ret = 9507;
                       break;
                   }
                   Array.Copy(LineBuf, 0, TmpBuf0, fill, RecWidth);
               }
               fill = RecWidth + fill;
               // Whole 8000-byte blocks are sent as soon as they fill. Example: RecWidth 35
               // reaches 8015 after 229 records, so 8000 bytes are sent and 15 carried over.
               if(fill >= 8000)
               { 
                   do
                   {
                       Array.Copy(TmpBuf0, 0, TxBuf, 0, 8000);
                       fill = fill - 8000;
                       if (fill > 0)
                       {
                           Array.Copy(TmpBuf0, 8000, TmpBuf0, 0, fill);
                       }
                       ret = SendTxBuf(8000);
                       if(ret != 0)
                       {
                           break;
                       }
                   }while (fill >= 8000);
               }
            }
            // The remaining partial block is sent only when nothing has failed.
            if(fill > 0)
            {
                if(ret == 0)
                {
                    Array.Copy(TmpBuf0, 0, TxBuf, 0, fill);
                    ret = SendTxBuf(fill);
                }
            }
            fsr.Close();
            if (ret != 0)
            {
                return 9507;
            }
            // 端末コード取得
            if (RcvRxBuf(RecCount*10) > 0)
            {
                return 9507;
            }
            // The reply wait above lasts RecCount*10 ms, e.g. 1000 ms for 100 records, and the
            // reply must begin with at least four bytes.
            if (RxBytes < 4)
            {
                return 9507;
            }
            ReadLin = Encoding.UTF8.GetString(RxBuf, 0, 4);        
            if(!ReadLin.Equals("0000"))
            {
                return 9507;
            }
            // 9500 is the success code that TcpLoop logs and sends back to the peer.
            return 9500;
        }
 
        private int TableDatSend()
        {
            return 9501;
        }


        /// <summary>
        /// Session state machine: reads commands, runs uploads and downloads, and answers each
        /// outcome until EndFlg is nonzero; then it deletes a failed temp file, closes the socket
        /// and hands ComNo back through BtComm.WaitSocketQue.
        /// </summary>
        private void TcpLoop()
        {
            int setIdx;
            TcpClientEvent.Reset();
            CmdStat = TcpCmd.CMD;
            TmpFSN2 = 0;
            RcvCount =1;
            EndFlg = 0;
            do
            {
                // A lost connection is logged and answered with 1004, though the send itself may
                // fail.
                if (!DatSocket.Connected)
                {
                    EndFlg = 1004;
                    BtComm.LogSmp.WaitOne();
                    BtComm.SaveLog(EndFlg, HtNo, BhtFile, "");
                    BtComm.LogSmp.Release();
                    SendRes(EndFlg);
                    break;
                }
                // Only CMD and TRFN read a new command; GetTcpCmdRcv updates CmdStat, which the
                // branches below then act on in the same pass.
                if (CmdStat == TcpCmd.CMD || CmdStat == TcpCmd.TRFN)
                {
                    EndFlg = GetTcpCmdRcv();
                    if (EndFlg > 0)
                    {
                        BtComm.LogSmp.WaitOne();
                        BtComm.SaveLog(EndFlg, HtNo, BhtFile, "");
                        BtComm.LogSmp.Release();
                        SendRes(EndFlg);
                        break;
                    }
                }
                if (CmdStat == TcpCmd.STOR || CmdStat == TcpCmd.APPE)
                {
                    // Only SaveType 3 looks up BhtFile in CDat; otherwise SetRcvInfo gets -1.
                    if(SaveType == 3)
                    {                       
                        setIdx = ChkFName();
                    }
                    else
                    {
                        setIdx = -1;
                    }
                    // 1000 tells the peer to start sending the data.
                    SendRes(1000);
                    EndFlg = TcpDatRcv();
                    if (EndFlg != 0)
                    {
                        BtComm.LogSmp.WaitOne();
                        BtComm.SaveLog(EndFlg, HtNo, BhtFile, "");
                        BtComm.LogSmp.Release();
                        SendRes(EndFlg);
                        break;
                    }
                    // 9000 is sent once the data is saved; a SetRcvInfo result of 0 or less sends
                    // 9000 again and ends the session.
                    SendRes(9000);
                    if (SetRcvInfo(setIdx) <= 0)
                    {
                        EndFlg = 9000;
                        SendRes(9000);
                        break;
                    }
                    // Back to CMD so the next pass reads another command from the full set.
                    CmdStat = TcpCmd.CMD;
                }
                else if (CmdStat == TcpCmd.RETR)
                {
                    if (SaveType < 3)
                    {
                        EndFlg = TxtDatSend();
                    }
                    else
                    {
                        EndFlg = 9501;
                    }
                    BtComm.LogSmp.WaitOne();
                    BtComm.SaveLog(EndFlg, HtNo, BhtFile, "");
                    BtComm.LogSmp.Release();
                    SendRes(EndFlg);
                    // RETR always ends the session after logging and answering its result.
                    break;
                }
            } while (EndFlg == 0);
            // Fs is only non-null here after a failed upload, so its incomplete temp file is
            // removed.
            if ( Fs != null)
            {
               Fs.Close();
               if (File.Exists(TmpFile))
               {
                   File.Delete(TmpFile);
               }
            }
            TcpDisconnect();
            // Shutdown errors are ignored so that Close, Dispose and the requeue below still run.
            try
            {
                DatSocket.Shutdown(SocketShutdown.Both);
            }
            catch(Exception)
            {
            }
            DatSocket.Close();
            DatSocket.Dispose();
            DatSocket = null;
            // ComNo is queued under SocketQueSmp so BtComm can see this slot as free again.
            BtComm.SocketQueSmp.WaitOne();
            BtComm.WaitSocketQue.Enqueue(ComNo);
            BtComm.SocketQueSmp.Release();
            return;
        }

    }
}
