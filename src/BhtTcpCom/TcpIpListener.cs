/*
 * Receives files over TCP and stores them. A listener thread accepts connections on the bound
 * endpoint and hands each one to a TcpClientD in one of five slots. A save thread takes finished
 * transfers from the shared TcpCom queue and writes each one to a file in a folder, an OLE DB
 * table or an Excel sheet. Both threads share the TcpCom object, whose queues pass slot numbers
 * and received-file records between threads and whose semaphores guard them. The constructor binds
 * and listens, Start launches both threads, Stop wakes them and waits for them to end, and Dispose
 * writes the temporary-file sequence number back to the registry.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TcpCommon;
using TcpClient;
using CommitData;
using Microsoft.Win32;
using System.Data.OleDb;
using System.IO;
using System.Data;

namespace BhtTcpCom
{
  /// <summary>
  /// ソケット通信管理（サーバー）
  /// </summary>
  public class TcpIpListener : IDisposable
  {
    /// <summary>
    /// リスナースレッド
    /// </summary>
    public Thread tListen;
    /// <summary>
    /// 取込みスレッド
    /// </summary>
    public Thread tSaveDat;

    /// <summary>
    /// 取込みタイプ(配信フォルダ 0: text/csv, 1: 置き換え, 2: 追加, 取込みDB 3:table, 4:Excel)
    /// </summary>
    public int SaveType;

    /// <summary>
    /// 取込み先格納フォルダ
    /// </summary>
    public string SaveFolder;

    /// <summary>
    /// 取込みファイルの文字コード
    /// </summary>
    public Encoding SaveEc;

    /// <summary>
    /// 取込みﾚｺｰﾄﾞの設定数
    /// </summary>
    public int SetCount;

    /// <summary>
    /// 取込データ定義設定
    /// </summary>
    public CommitDat[] CDat;

    /// <summary>
    /// レジストリサブキー
    /// </summary>
    private RegistryKey rkey;

    /// <summary>
    /// 受信ファイル名用サブキー名 
    /// </summary>
    private string BhtTcpComCSubKey;

    /// <summary>
    /// テンポラリファイル名用のシーケンス番号
    /// </summary>
    private int TmpFSN;

    /// <summary>
    /// ListenStart処理制御フラグ
    /// </summary>
    private bool ConnectFlg;

    /// <summary>
    /// Work folder passed to TcpCom and copied into every client handler at accept time.
    /// </summary>
    private string WorkFolder;

    /// <summary>
    /// Non-blocking IPv4 TCP socket, bound and put into listening by the constructor, so the port
    /// is held from construction until ListenLoop, Stop or Dispose closes it.
    /// </summary>
    private Socket ListenerSocket;

    /// <summary>
    /// Endpoint given to the constructor; Bind throws there if another socket already holds it.
    /// </summary>
    private IPEndPoint ListenerEndPoint;

    /// <summary>
    /// Accept用のSocketAsyncEventArgsオブジェクト
    /// </summary>
    private SocketAsyncEventArgs LsAcceptEventArg;

    /// <summary>
    /// 接続要求用(Disconnect)イベントオブジェクト
    /// </summary>
    private ManualResetEvent AcceptEvent;

    private TcpClientD TmpTcpClient;

    /// <summary>
    /// Five client handler slots. A slot number is taken from BtComm.WaitSocketQue when a
    /// connection is accepted, and is given back after it appears in BtComm.DelSocketQue.
    /// </summary>
    private TcpClientD [] TcpC;

    /// <summary>
    /// 受信ソケット
    /// </summary>
    private Socket TmpSocket;

    /// <summary>
    /// Shared with every TcpClientD; holds the slot queues, the received-file queue, the log and
    /// the semaphores that guard them.
    /// </summary>
    private TcpCom BtComm;

    /// <summary>
    /// Scratch builder reused by the save methods for the target path and SQL text, so those
    /// methods must not run at the same time; here only SaveLoop calls them.
    /// </summary>
    private StringBuilder strb;

    private FileStream TmpFs;

    private FileStream Fs;

    /// <summary>
    /// shift_jis文字コード
    /// </summary>
    private Encoding sjec;

    /// <summary>
    /// utf-16文字コード
    /// </summary>
    private Encoding utfec;

    /// <summary>
    /// 取込み作業用バッファー
    /// </summary>
    private byte[] DatBuf;

    /// <summary>
    /// 取込みファイル、項目開始位置
    /// </summary>
    private int[] BhtFldTop;

    /// <summary>
    /// コンストラクター
    /// </summary>
    public TcpIpListener(IPEndPoint lep, string wf)
    {
      ListenerEndPoint = lep;
      WorkFolder = wf;
      strb = new StringBuilder(256);
      sjec = Encoding.GetEncoding(932);
      utfec = Encoding.Unicode;
      // Holds one fixed-length record during table and sheet imports, so the field widths plus two
      // must not exceed 65535 bytes.
      DatBuf = new byte[65535];
      BhtFldTop = new int[30];
      BtComm = new TcpCom(WorkFolder);

      // All five slots start empty; the free slot numbers themselves come from
      // BtComm.WaitSocketQue.
      TcpC = new TcpClientD[5];
      for (int Idx = 0; Idx < 5; Idx++)
      {
        TcpC[Idx] = null;
      }

      //受信ソケット用オブジェクトを用意
      LsAcceptEventArg = new SocketAsyncEventArgs();
      // OnAccept runs only when AcceptAsync finishes asynchronously; ListenLoop reads the
      // synchronous case directly.
      LsAcceptEventArg.Completed +=
              new EventHandler<SocketAsyncEventArgs>(OnAccept);
      // Starts unsignalled; OnAccept and Stop set it, and ListenLoop resets it after each wait.
      AcceptEvent = new ManualResetEvent(false);

      //サーバーソケットを用意する
      ListenerSocket =
          new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
      ListenerSocket.Blocking = false;
      ListenerSocket.ReceiveTimeout = 1000;
      ListenerSocket.SendTimeout = 1000;

      //サーバーソケットをバインド
      ListenerSocket.Bind(ListenerEndPoint);
      //サーバーソケットをLISTEN状態に
      ListenerSocket.Listen(5);

      //転送ファイルの保存先はテンポラリファイルにしました。
      //テンポラリにしたくないってことであれば削除しなきゃね。
      BhtTcpComCSubKey = "Software\\Computer Assist\\BhtTcpCom";
      try
      {
        // This registry value carries the sequence number across restarts, and ReleaseAll writes
        // it back.
        rkey = Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, true);
        if (rkey != null)
        {
          try
          {
            // When the value is absent, GetValue returns the empty-string default, the int cast
            // throws, and the counter starts from 0.
            TmpFSN = ((int)rkey.GetValue("TmpFileSN1", ""));
          }
          catch (Exception)
          {
            TmpFSN = 0;
          }
          rkey.Close();
        }
        else
        {
          TmpFSN = 0;
        }
      }
      catch (Exception)
      {
        TmpFSN = 0;
      }
    }

    /// <summary>
    /// 終了処理
    /// </summary>
    private void ReleaseAll()
    {
      // Called from Dispose; after Stop or the end of ListenLoop the listener is already null,
      // hence the checks.
      if (ListenerSocket != null)
      {
        ListenerSocket.Close();
      }
      if (ListenerSocket != null)
      {
        ListenerSocket.Dispose();
      }
      for (int ix = 0; ix < 5; ix++)
      {
        if (TcpC[ix] != null)
        {
          TcpC[ix].Dispose();
        }
      }
      TcpC = null;
      if (BtComm != null)
      {
        BtComm.Dispose();
      }
      DatBuf = null;
      BhtFldTop = null;
      try
      {
        // Reopened because the constructor closed its handle. If the key is missing it is created
        // so the counter can still be stored.
        rkey = Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, true);
      }
      catch (Exception)
      {
        // なし
      }
      if (rkey == null)
      {
        try
        {
          rkey = Registry.CurrentUser.CreateSubKey(BhtTcpComCSubKey);
        }
        catch (Exception)
        {
          // なし
        }
      }
      if (rkey != null)
      {
        // Stored as a DWORD so that the constructor's int cast reads it back on the next start.
        rkey.SetValue("TmpFileSN1", TmpFSN, RegistryValueKind.DWord);
        rkey.Close();
      }
    }

    /// <summary>
    /// リスナースレッド開始
    /// </summary>
    public void Start()
    {
      // SaveLoop's exit test reads tListen.IsAlive, so tListen must exist before the save thread
      // runs. Both are background threads and do not keep the process alive.
      tListen = new Thread(new ThreadStart(ListenLoop));
      tListen.IsBackground = true;
      tListen.Priority = ThreadPriority.AboveNormal;

      tSaveDat = new Thread(new ThreadStart(SaveLoop));
      tSaveDat.IsBackground = true;
      tSaveDat.Priority = ThreadPriority.Normal;

      tListen.Start();
      tSaveDat.Start();
    }

    /// <summary>
    /// スレッド醜い感じで中止
    /// </summary>
    public void Stop()
    {
      // Clearing the flag and setting the event wakes a ListenLoop that is blocked on a pending
      // accept. With no accepted socket it leaves its loop and closes the listener itself.
      ConnectFlg = false;
      AcceptEvent.Set();
      // Polls every 100 ms. ListenLoop may take up to 30 minutes per occupied slot while it joins
      // client threads.
      while (tListen.IsAlive)
      {
        Thread.Sleep(100);
      }
      try
      {
        tListen.Abort();
      }
      catch (Exception)
      {
        // なし
      }
      if (ListenerSocket != null)
      {
        ListenerSocket.Close();
        ListenerSocket.Dispose();
        ListenerSocket = null;
      }

      // SaveLoop ends only once its queue is empty and the listener thread has died, so entries
      // still queued are saved before Stop returns.
      while (tSaveDat.IsAlive)
      {
        Thread.Sleep(100);
      }
      try
      {
        tSaveDat.Abort();
      }
      catch (Exception)
      {
        // なし
      }
      return;
    }

    /// <summary>
    /// リスナーのメインループ
    /// </summary>
    public void ListenLoop()
    {
      int slot, delSlot;
      // Four ASCII bytes sent to a client that is turned away because no slot is free.
      byte[] busyRes = Encoding.UTF8.GetBytes("0000");

      ConnectFlg = true;
      while (ConnectFlg)
      {
        // Cleared on each pass so that a wake-up from Stop, with no accept completed, reads as
        // null and ends the loop.
        TmpSocket = null;
        LsAcceptEventArg.AcceptSocket = null;
        bool onwaiting;
        try
        {
          // True means the accept is pending and OnAccept will signal AcceptEvent; false means it
          // finished at once and the socket is already in AcceptSocket.
          onwaiting = ListenerSocket.AcceptAsync(LsAcceptEventArg);
        }
        catch (Exception ex)
        {
          // An accept failure is logged and ends listening for good.
          BtComm.ErrLogSave("TcpListener", "接続許可", ex.Message);
          ConnectFlg = false;
          break;
        }

        if (onwaiting)
        {
          AcceptEvent.WaitOne();
          // Reset so that the next pending accept blocks again instead of passing straight
          // through.
          AcceptEvent.Reset();
        }
        else
        {
          TmpSocket = LsAcceptEventArg.AcceptSocket;
        }
        if (TmpSocket == null)
        {
          break;
        }

        // Before a slot is taken, at most one slot released by a finished handler is reclaimed:
        // its handler is disposed and its number returns to the free queue.
        BtComm.SocketQueSmp.WaitOne();
        if (BtComm.DelSocketQue.Count > 0)
        {
          delSlot = BtComm.DelSocketQue.Dequeue();
          if (TcpC[delSlot] != null)
          {
            TcpC[delSlot].Dispose();
          }
          TcpC[delSlot] = null;
          BtComm.WaitSocketQue.Enqueue(delSlot);
        }
        // slot is -1 when the free queue is empty.
        if (BtComm.WaitSocketQue.Count > 0)
        {
          slot = BtComm.WaitSocketQue.Dequeue();
        }
        else
        {
          slot = -1;
        }
        BtComm.SocketQueSmp.Release();

        if (slot >= 0)
        {
          // A peer that dropped before being handed over gives its slot back at once.
          if (!TmpSocket.Connected)
          {
            TmpSocket.Close();
            TmpSocket.Dispose();
            BtComm.SocketQueSmp.WaitOne();
            BtComm.WaitSocketQue.Enqueue(slot);
            BtComm.SocketQueSmp.Release();
          }
          else
          {
            // The accepted socket switches to blocking mode with one-second send and receive
            // timeouts before the handler gets it.
            TmpSocket.Blocking = true;
            TmpSocket.ReceiveTimeout = 1000;
            TmpSocket.SendTimeout = 1000;
            TcpC[slot] = new TcpClientD(slot, TmpSocket);
            TcpC[slot].BtComm = BtComm;
            // Each connection gets the next sequence number, which wraps to 1: a stored 9999999
            // becomes 10000000, exceeds the limit and is reset to 1.
            TmpFSN++;
            if (TmpFSN > 9999999)
            {
              TmpFSN = 1;
            }
            TcpC[slot].TmpFSN1 = TmpFSN;
            // Settings are copied at accept time, so later changes to SaveType, SaveFolder,
            // WorkFolder or SetCount affect only later connections; CDat is shared by reference.
            TcpC[slot].SaveType = SaveType;
            TcpC[slot].SaveFolder = String.Copy(SaveFolder);
            TcpC[slot].WorkFolder = String.Copy(WorkFolder);
            TcpC[slot].SetCount = SetCount;
            TcpC[slot].CDat = CDat;
            TcpC[slot].Start();
          }
        }
        else
        {
          // The busy reply is sent, and after a 100 ms pause both directions are shut down. Errors
          // are ignored because the socket is closed either way.
          if (TmpSocket.Connected)
          {
            try
            {
              TmpSocket.Send(busyRes, 4, SocketFlags.None);
              Thread.Sleep(100);
              TmpSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
              // なし
            }
          }
          TmpSocket.Close();
          TmpSocket.Dispose();
        }
        
        // Every slot queued for release since the earlier check is reclaimed here, and the
        // sequence number advances once more if any are found.
        BtComm.SocketQueSmp.WaitOne();
        int delCount = BtComm.DelSocketQue.Count;
        if (delCount > 0)
        {
          TmpFSN++;
          if (TmpFSN > 9999999)
          {
            TmpFSN = 1;
          }
          for (int ix = 0; ix < delCount; ix++)
          {
            slot = BtComm.DelSocketQue.Dequeue();
            if (TcpC[slot] != null)
            {
              TcpC[slot].Dispose();
            }
            TcpC[slot] = null;
            BtComm.WaitSocketQue.Enqueue(slot);
          }
        }
        BtComm.SocketQueSmp.Release();
      }
      
      // Reached when Stop clears the flag, when an accept wakes with no socket, or after an accept
      // error.
      ListenerSocket.Close();
      ListenerSocket.Dispose();
      ListenerSocket = null;
      
      // Each client thread still in a slot gets up to 1800000 ms (30 minutes) to finish before it
      // is aborted.
      for (int ix = 0; ix < 5; ix++)
      {
        if (TcpC[ix] != null)
        {
          if (!TcpC[ix].tRcvDat.Join(1800000))
          {
            TcpC[ix].tRcvDat.Abort();
          }
        }
      }
      BtComm.ErrLogSave("TcpListener", "ListenLoop", "終了");

    }

    /// <summary>
    /// Acceptが完了した時に呼ばれる
    /// </summary>
    private void OnAccept(object sender, SocketAsyncEventArgs e)
    {
      // Any other completed operation leaves TmpSocket null, which ListenLoop treats as the end of
      // listening.
      if (e.LastOperation == SocketAsyncOperation.Accept)
      {
        TmpSocket = e.AcceptSocket;
      }
      else
      {
        TmpSocket = null;
      }
      AcceptEvent.Set();
    }

    /// <summary>
    /// 指定された形で取込みファイルを保存
    /// </summary>
    public int SaveDatFile(RcvFileInfo RFInfo)
    {
      StreamReader tmpsr = null;
      StreamWriter tmpsw = null;
      int ret;

      // A device file name for which TcpCom.LeavesFolder returns true is refused with 9106 before
      // any path is built.
      if (TcpCom.LeavesFolder(RFInfo.BhtFile))
      {
        return 9106;
      }
      if (strb.Length > 0)
      {
        strb.Remove(0, strb.Length);
      }
      // SaveFolder is joined to the file name with no separator added, so it must end with one.
      strb.Append(SaveFolder);
      strb.Append(RFInfo.BhtFile);
      // Append mode re-encodes line by line. The temporary file is read as Shift_JIS and written
      // in SaveEc, appended to any existing target, and each line ends with the writer's newline.
      if (RFInfo.AddFlag == true)
      {
        try
        {
          tmpsr = new StreamReader(RFInfo.TmpFile, sjec);
        }
        catch (Exception)
        {
          return 9103;
        }
        try
        {
          tmpsw = new StreamWriter(strb.ToString(), RFInfo.AddFlag, SaveEc);
        }
        catch (Exception)
        {
          tmpsr.Close();
          return 9104;
        }

        try
        {
          while (!tmpsr.EndOfStream)
          {
            tmpsw.WriteLine(tmpsr.ReadLine());
          }
          ret = 9100;
        }
        catch (Exception)
        {
          ret = 9105;
        }
        tmpsw.Close();
        tmpsr.Close();
        return ret;
      }

      try
      {
        // Otherwise the temporary file is copied byte for byte, overwriting the target, so no
        // encoding conversion happens in this mode.
        File.Copy(RFInfo.TmpFile, strb.ToString(), true);
        ret = 9100;
      }
      catch (Exception)
      {
        ret = 9106;
      }

      return ret;
    }

    /// <summary>
    /// テーブルに取込む
    /// </summary>
    public int SaveDatTable(RcvFileInfo RFInfo)
    {
      int tmpcnt;
      OleDbCommand tmpcmd;
      OleDbConnection DBcon;
      FileStream tmpfs = null;
      DBcon = null;
      tmpcmd = null;
      int movelen, fldtop;
      string tmpTable, tmpInsCmd;
      OleDbDataReader tmpdr = null;
      int x, fld, fidx;
      int SaveFileCnt;

      try
      {
        tmpfs = new FileStream(RFInfo.TmpFile, FileMode.Open, FileAccess.Read);
      }
      catch (Exception)
      {
        return 9103;
      }

      try
      {
        DBcon = new OleDbConnection();
        if (DBcon != null)
        {
          DBcon.Close();
        }

        // Here SaveFolder is the database file opened through the ACE OLE DB provider.
        DBcon.ConnectionString =
          "Provider=Microsoft.ACE.OLEDB.12.0" +
          ";Data Source=" + SaveFolder +
          ";Mode=ReadWrite|Share Deny None" +
          ";Persist Security Info=False";
        DBcon.Open();
      }
      catch (Exception)
      {
        if (DBcon != null)
        {
          DBcon.Close();
        }
        tmpfs.Close();
        return 9201;
      }

      try
      {
        tmpcmd = new OleDbCommand();
        tmpcmd.Connection = DBcon;
        tmpcmd.CommandTimeout = 30;
        tmpcmd.CommandType = CommandType.Text;
        // The DELETE and all INSERTs below run in this one transaction and are rolled back
        // together on a later error.
        tmpcmd.Transaction = DBcon.BeginTransaction();
      }
      catch (Exception)
      {
        DBcon.Close();
        tmpfs.Close();
        return 9202;
      }

      // A CDat index selects its table name. A negative index derives the name from the file name,
      // so DATA.TXT becomes [DATA_TXT]. Any ']' becomes '_' so that the name stays inside the
      // brackets.
      x = RFInfo.Index;
      if (x >= 0)
      {
        tmpTable = CDat[x].TableName;
      }
      else
      {
        tmpTable = RFInfo.BhtFile.Replace('.', '_');
      }
      tmpTable = "[" + tmpTable.Replace(']', '_') + "]";

      try
      {
        // A failing SELECT is taken to mean the table is missing. The table is then created with
        // columns F1..Fn of TEXT sized to the field widths, so widths 10 and 5 give F1 TEXT(10),
        // F2 TEXT(5).
        tmpcmd.CommandText = "SELECT * FROM " + tmpTable;
        tmpdr = tmpcmd.ExecuteReader();
      }
      catch (Exception)
      {
        if (strb.Length > 0)
        {
          strb.Remove(0, strb.Length);
        }
        strb.Append("CREATE TABLE " + tmpTable + "(");
        for (x = 0; x < RFInfo.FldCnt; x++)
        {
          if (x > 0)
          {
            strb.Append(",");
          }
          strb.Append("F" + (x + 1));
          strb.Append(" TEXT(" + RFInfo.Fld[x] + ")");
        }
        strb.Append(")");
        try
        {
          tmpcmd.CommandText = strb.ToString();
          tmpcmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
          DBcon.Close();
          tmpfs.Close();
          return 9203;
        }
        try
        {
          tmpcmd.CommandText = "SELECT * FROM " + tmpTable;
          tmpdr = tmpcmd.ExecuteReader();
        }
        catch (Exception)
        {
          tmpcmd.Transaction.Rollback();
          DBcon.Close();
          tmpfs.Close();
          return 9204;
        }
      }
      // The reader supplies only the column count and names, and is closed before any row is
      // written.
      SaveFileCnt = tmpdr.FieldCount;
      if (strb.Length > 0)
      {
        strb.Remove(0, strb.Length);
      }
      strb.Append("INSERT INTO ");
      strb.Append(tmpTable);
      strb.Append("(");
      tmpcnt = 0;
      // With a definition, each incoming field maps through TableFld to a table column ordinal,
      // and a value outside 0 to 255 drops that field. Without one, every table column is listed
      // in order.
      if (RFInfo.Index >= 0)
      {
        for (x = 0; x < RFInfo.FldCnt; x++)
        {
          fidx = CDat[RFInfo.Index].TableFld[x];
          if (fidx > -1 && fidx < 256)
          {
            if (tmpcnt > 0)
            {
              strb.Append(",");
            }
            strb.Append("[" + tmpdr.GetName(fidx) + "]");
            tmpcnt = 1;
          }
        }
      }
      else
      {
        for (x = 0; x < SaveFileCnt; x++)
        {
          if (tmpcnt > 0)
          {
            strb.Append(",");
          }
          strb.Append("[" + tmpdr.GetName(x) + "]");
          tmpcnt = 1;
        }
      }
      strb.Append(") VALUES(");
      tmpInsCmd = strb.ToString();
      tmpdr.Close();
      // A table with no columns (9205), or with fewer columns than incoming fields when there is
      // no definition (9206), aborts before any row changes.
      if (SaveFileCnt < 1)
      {
        tmpcmd.Transaction.Rollback();
        DBcon.Close();
        tmpfs.Close();
        return 9205;
      }
      if (RFInfo.Index < 0)
      {
        if (SaveFileCnt < RFInfo.FldCnt)
        {
          tmpcmd.Transaction.Rollback();
          DBcon.Close();
          tmpfs.Close();
          return 9206;
        }
      }

      // Replace mode empties the table inside the transaction first.
      if (!RFInfo.AddFlag)
      {
        try
        {
          tmpcmd.CommandText = "DELETE FROM " + tmpTable;
          tmpcmd.ExecuteNonQuery();
        }
        catch (Exception)
        {
          tmpcmd.Transaction.Rollback();
          DBcon.Close();
          tmpfs.Close();
          return 9207;
        }
      }

      // Record length is the sum of the field widths plus two bytes that are read but not stored.
      // Widths 10, 5 and 3 give a 20-byte record with fields at offsets 0, 10 and 15.
      movelen = 0;
      for (x = 0; x < RFInfo.FldCnt; x++)
      {
        movelen += RFInfo.Fld[x];
      }
      movelen += 2;
      x = 0;
      try
      {
        // A short read ends the import, so a trailing partial record is ignored. An insert
        // affecting no rows also stops it, and the rows already inserted are still committed.
        while (tmpfs.Read(DatBuf, 0, movelen) == movelen)
        {
          if (strb.Length > 0)
          {
            strb.Remove(0, strb.Length);
          }
          strb.Append(tmpInsCmd);
          tmpcmd.Parameters.Clear();
          fldtop = 0;
          tmpcnt = 0;
          for (fld = 0; fld < RFInfo.FldCnt; fld++)
          {
            if (RFInfo.Index >= 0)
            {
              fidx = CDat[RFInfo.Index].TableFld[fld];
              if (fidx > -1 && fidx < 256)
              {
                if (tmpcnt > 0)
                {
                  strb.Append(",");
                }
                strb.Append("?");
                // Each field is decoded from Shift_JIS and trimmed. OLE DB binds '?' markers by
                // position, so parameters must be added in the same order as the markers.
                tmpcmd.Parameters.AddWithValue("@p" + fld, sjec.GetString(DatBuf, fldtop, RFInfo.Fld[fld]).Trim());
                tmpcnt = 1;
              }
            }
            else
            {
              if (tmpcnt > 0)
              {
                strb.Append(",");
              }
              strb.Append("?");
              tmpcmd.Parameters.AddWithValue("@p" + fld, sjec.GetString(DatBuf, fldtop, RFInfo.Fld[fld]).Trim());
              tmpcnt = 1;
            }
            // The offset advances for dropped fields too, keeping later fields aligned.
            fldtop += RFInfo.Fld[fld];
          }
          strb.Append(")");
          tmpcmd.CommandText = strb.ToString();
          if (tmpcmd.ExecuteNonQuery() < 1)
          {
            break;
          }
        }
      }
      catch (Exception)
      {
        tmpcmd.Transaction.Rollback();
        DBcon.Close();
        tmpfs.Close();
        return 9208;
      }

      try
      {
        tmpcmd.Transaction.Commit();
      }
      catch (Exception)
      {
        tmpcmd.Transaction.Rollback();
        DBcon.Close();
        tmpfs.Close();
        return 9209;
      }
      DBcon.Close();
      tmpfs.Close();
      return 9100;
    }

    /// <summary>
    /// Excelシートに取込む
    /// </summary>
    public int SaveDatSheet(RcvFileInfo RFInfo)
    {
      int tmpcnt;
      OleDbCommand tmpcmd;
      OleDbConnection DBcon;
      FileStream tmpfs = null;
      DBcon = null;
      tmpcmd = null;
      int movelen, fldtop;
      string tmpBhtFile, tmpcmdtxt, tmpInsCmd;
      OleDbDataReader tmpdr = null;
      int x, fld;
      int SaveFileCnt;

      try
      {
        tmpfs = new FileStream(RFInfo.TmpFile, FileMode.Open, FileAccess.Read);
      }
      catch (Exception)
      {
        return 9103;
      }

      try
      {
        DBcon = new OleDbConnection();
        if (DBcon != null)
        {
          DBcon.Close();
        }

        // Extended Properties select the Excel format, so SaveFolder names a workbook file here.
        DBcon.ConnectionString =
          "Provider=Microsoft.ACE.OLEDB.12.0" +
          ";Data Source=" + SaveFolder +
          ";Mode=ReadWrite|Share Deny None" +
          ";Persist Security Info=False" +
          ";Extended Properties=Excel 8.0;";
        DBcon.Open();
      }
      catch (Exception)
      {
        if (DBcon != null)
        {
          DBcon.Close();
        }
        tmpfs.Close();
        return 9107;
      }

      try
      {
        tmpcmd = new OleDbCommand();
        tmpcmd.Connection = DBcon;
        tmpcmd.CommandTimeout = 30;
        tmpcmd.CommandType = CommandType.Text;
        tmpcmd.Transaction = DBcon.BeginTransaction();
      }
      catch (Exception)
      {
        DBcon.Close();
        tmpfs.Close();
        return 9108;
      }

      // The sheet is addressed as name$, so DATA.TXT gives [DATA_TXT$]. If that select fails, a
      // sheet is created under the name without the $ using char columns sized to the field
      // widths, then read back.
      tmpBhtFile = RFInfo.BhtFile.Replace('.', '_').Replace(']', '_');
      tmpcmdtxt = "[" + tmpBhtFile + "$]";

      try
      {
        tmpcmd.CommandText = "SELECT * FROM " + tmpcmdtxt;
        tmpdr = tmpcmd.ExecuteReader();
      }
      catch (Exception)
      {
        if (strb.Length > 0)
        {
          strb.Remove(0, strb.Length);
        }
        strb.Append("CREATE TABLE [" + tmpBhtFile + "](");
        for (x = 0; x < RFInfo.FldCnt; x++)
        {
          if (x > 0)
          {
            strb.Append(",");
          }
          strb.Append("F" + (x + 1));
          strb.Append(" char(" + RFInfo.Fld[x] + ")");
        }
        strb.Append(")");
        try
        {
          tmpcmd.CommandText = strb.ToString();
          tmpcmd.ExecuteNonQuery();
          tmpcmd.CommandText = "SELECT * FROM " + tmpcmdtxt;
          tmpdr = tmpcmd.ExecuteReader();
          tmpcnt = 0;
        }
        catch (Exception)
        {
          DBcon.Close();
          tmpfs.Close();
          return 9109;
        }
      }
      SaveFileCnt = tmpdr.FieldCount;
      if (strb.Length > 0)
      {
        strb.Remove(0, strb.Length);
      }
      strb.Append("INSERT INTO ");
      strb.Append(tmpcmdtxt);
      strb.Append("(");
      // Every sheet column is used in order, with no CDat mapping and no clearing of existing
      // rows, so rows are appended whatever AddFlag holds.
      for (x = 0; x < SaveFileCnt; x++)
      {
        if (x > 0)
        {
          strb.Append(",");
        }
        strb.Append("[" + tmpdr.GetName(x) + "]");
      }
      strb.Append(") VALUES(");
      tmpInsCmd = strb.ToString();
      tmpdr.Close();
      // 9109 covers both a failed create and a sheet with no columns.
      if (SaveFileCnt < 1)
      {
        DBcon.Close();
        tmpfs.Close();
        return 9109;
      }

      // Same fixed-length layout as SaveDatTable: field widths plus two bytes per record, with
      // short reads and zero-row inserts ending the loop.
      movelen = 0;
      for (x = 0; x < RFInfo.FldCnt; x++)
      {
        movelen += RFInfo.Fld[x];
      }
      movelen += 2;
      try
      {
        while (tmpfs.Read(DatBuf, 0, movelen) == movelen)
        {
          if (strb.Length > 0)
          {
            strb.Remove(0, strb.Length);
          }
          strb.Append(tmpInsCmd);
          tmpcmd.Parameters.Clear();
          fldtop = 0;
          tmpcnt = 0;
          for (fld = 0; fld < RFInfo.FldCnt; fld++)
          {
            if (tmpcnt > 0)
            {
              strb.Append(",");
            }
            strb.Append("?");
            tmpcmd.Parameters.AddWithValue("@p" + fld, sjec.GetString(DatBuf, fldtop, RFInfo.Fld[fld]).Trim());
            fldtop += RFInfo.Fld[fld];
            tmpcnt = 1;
          }
          strb.Append(")");
          tmpcmd.CommandText = strb.ToString();
          if (tmpcmd.ExecuteNonQuery() < 1)
          {
            break;
          }
        }
      }
      catch (Exception)
      {
        tmpcmd.Transaction.Rollback();
        DBcon.Close();
        tmpfs.Close();
        return 9111;
      }

      try
      {
        tmpcmd.Transaction.Commit();
      }
      catch (Exception)
      {
        tmpcmd.Transaction.Rollback();
        DBcon.Close();
        tmpfs.Close();
        return 9112;
      }
      DBcon.Close();
      tmpfs.Close();
      return 9100;
    }

    /// <summary>
    /// 取込みファイル保存スレッドのメインループ
    /// </summary>
    public void SaveLoop()
    {
      RcvFileInfo RFInfo;
      int errcd;

      while (true)
      {
        // Only the dequeue runs under RcvQueSmp; saving happens outside it, so the semaphore is
        // not held during slow file or database work.
        BtComm.RcvQueSmp.WaitOne();
        if (BtComm.RcvFileQue.Count > 0)
        {
          RFInfo = BtComm.RcvFileQue.Dequeue();
        }
        else
        {
          RFInfo = null;
        }
        BtComm.RcvQueSmp.Release();
        // An empty queue ends the thread only once the listener thread has died; otherwise it
        // polls again after 500 ms.
        if (RFInfo == null)
        {
          if (!tListen.IsAlive)
          {
            break;
          }
          Thread.Sleep(500);
          continue;
        }

        // A missing temporary file is logged as 9101 and skipped.
        if (!File.Exists(RFInfo.TmpFile))
        {
          BtComm.LogSmp.WaitOne();
          BtComm.SaveLog(9101, RFInfo.HtNo, RFInfo.BhtFile, Path.GetFileName(RFInfo.TmpFile));
          BtComm.LogSmp.Release();
          continue;
        }

        // SaveType 0 to 2 go to a file, 3 to a database table and any larger value to an Excel
        // sheet; negative values also take the file path.
        if (SaveType < 3)
        {
          errcd = SaveDatFile(RFInfo);
        }
        else if (SaveType == 3)
        {
          errcd = SaveDatTable(RFInfo);
        }
        else
        {
          errcd = SaveDatSheet(RFInfo);
        }
        // The temporary file is deleted only on success. On failure it is kept and its name is
        // logged with the error code, with LogSmp held around each SaveLog call.
        if (errcd == 9100)
        {
          BtComm.LogSmp.WaitOne();
          BtComm.SaveLog(9100, RFInfo.HtNo, RFInfo.BhtFile, "");
          BtComm.LogSmp.Release();

          File.Delete(RFInfo.TmpFile);
        }
        else
        {
          BtComm.LogSmp.WaitOne();
          BtComm.SaveLog(errcd, RFInfo.HtNo, RFInfo.BhtFile, Path.GetFileName(RFInfo.TmpFile));
          BtComm.LogSmp.Release();
        }
      }
    }

    /// <summary>
    /// デストラクター
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      // ReleaseAll runs whatever the disposing flag holds.
      ReleaseAll();
    }

    /// <summary>
    /// リソースの解放
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
  }
}
