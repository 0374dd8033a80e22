/*
 * Test helpers that talk to TcpIpListener over loopback. ListenerFixture creates fresh save and
 * work folders, picks a free port, configures and starts the listener, and polls its log. Terminal
 * is a raw TCP client that sends the fixed-width shift-jis commands and reads the 4-byte ASCII
 * answers. A test creates the fixture, sets SaveFolder, CDat or SetCount if needed, calls Start,
 * then opens one Terminal per connection.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using BhtTcpCom;

namespace BhtTcpCom.Tests
{
    /// <summary>
    /// A TcpIpListener on 127.0.0.1 with its own save and work folders, joined as MainForm joins it.
    /// </summary>
    public class ListenerFixture : IDisposable
    {
        public string Dir;
        public string SaveFolder;
        public string WorkFolder;
        public int Port;
        public TcpIpListener Listener;
        public CommitData.CommitDat[] CDat = new CommitData.CommitDat[20];
        public int SetCount;

        public ListenerFixture()
        {
            // A GUID per fixture keeps repeated or parallel tests from sharing folders and logs.
            Dir = Path.Combine(Path.GetTempPath(), "BhtTcpComTest" + Guid.NewGuid().ToString("N"));
            // The trailing backslash is needed because file names are appended straight onto these
            // paths, e.g. SaveFolder + "DATA.DAT".
            SaveFolder = Path.Combine(Dir, "save") + "\\";
            WorkFolder = Path.Combine(Dir, "work") + "\\";
            Directory.CreateDirectory(SaveFolder);
            Directory.CreateDirectory(WorkFolder);
            // Binding to port 0 lets the OS pick a free port, which is released again so the
            // listener can bind it.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
        }

        public void Start(int saveType, Encoding saveEc = null)
        {
            Listener = new TcpIpListener(new IPEndPoint(IPAddress.Loopback, Port), WorkFolder);
            Listener.SaveType = saveType;
            Listener.SaveFolder = SaveFolder;
            // Defaults to shift-jis unless a test passes another encoding, as the APPE test does
            // with UTF-8.
            Listener.SaveEc = saveEc ?? Encoding.GetEncoding("shift-jis");
            // SetCount stays 0 unless a test sets it together with CDat entries.
            Listener.SetCount = SetCount;
            Listener.CDat = CDat;
            Listener.Start();
        }

        public string Log
        {
            get
            {
                if (!File.Exists(WorkFolder + "BhtTcpCom.log"))
                {
                    return "";
                }
                // FileShare.ReadWrite lets the log be read while the listener may still be
                // appending to it.
                using (StreamReader r = new StreamReader(new FileStream(WorkFolder + "BhtTcpCom.log", FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    return r.ReadToEnd();
                }
            }
        }

        /// <summary>
        /// Waits until the log holds that many dated lines "yyyy/MM/dd HH:mm:ss,entry" (the save thread runs about 0.5 s later)
        /// </summary>
        public void WaitLog(string entry, int times = 1)
        {
            // Multiline makes ^ match at each line start, and Regex.Escape keeps the commas and
            // dots in entry literal.
            Regex line = new Regex(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d," + Regex.Escape(entry), RegexOptions.Multiline);
            // Polls every 100 ms for up to 100 tries, about 10 s, and stops as soon as times
            // matches are found.
            for (int i = 0; i < 100 && line.Matches(Log).Count < times; i++)
            {
                Thread.Sleep(100);
            }
            // Checks once more after the last sleep, so a line written during it still counts.
            if (line.Matches(Log).Count < times)
            {
                throw new TimeoutException("no log line " + entry + " in:\n" + Log);
            }
        }

        public void Dispose()
        {
            // Start may never have been called, so Listener can be null.
            if (Listener != null)
            {
                Listener.Stop();
                Listener.Dispose();
            }
        }
    }

    /// <summary>
    /// A BHT terminal (terminal no 0001) speaking the protocol.
    /// </summary>
    public class Terminal : IDisposable
    {
        private Socket socket;

        public Terminal(int port)
        {
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            // A 10 s receive timeout makes a missing answer fail the test instead of hanging it.
            socket.ReceiveTimeout = 10000;
            socket.Connect(IPAddress.Loopback, port);
        }

        /// <summary>
        /// STOR/APPE command: terminal no, file name (14), record count (8), field count (2), widths (4 each)
        /// </summary>
        public static string Command(string cmd, string file, int count, params int[] widths)
        {
            // Example: Command("STOR", "DATA.DAT", 2, 3) gives "STOR0001DATA.DAT
            // 00000002010003", with six spaces of padding, count 00000002, 01 field and width
            // 0003.
            return cmd + "0001" + file.PadRight(14) + count.ToString("d8") + widths.Length.ToString("d2")
                + string.Concat(widths.Select(w => w.ToString("d4")));
        }

        public void Send(string text)
        {
            socket.Send(Encoding.GetEncoding("shift-jis").GetBytes(text));
        }

        public void ShutdownSend()
        {
            socket.Shutdown(SocketShutdown.Send);
        }

        /// <summary>
        /// Closes the connection with a reset instead of a FIN
        /// </summary>
        public void Reset()
        {
            // Lingering on with a 0 s timeout makes Close send RST.
            socket.LingerState = new LingerOption(true, 0);
            socket.Close();
        }

        public byte[] Read(int n)
        {
            byte[] buf = new byte[n];
            int got = 0;
            // Receive can return fewer bytes than asked for, so this loops until n bytes arrive. A
            // return of 0 means the peer closed, reported with the byte count so far.
            while (got < n)
            {
                int r = socket.Receive(buf, got, n - got, SocketFlags.None);
                if (r == 0)
                {
                    throw new IOException("closed after " + got + " bytes");
                }
                got += r;
            }
            return buf;
        }

        public string Answer()
        {
            return Encoding.ASCII.GetString(Read(4));
        }

        /// <summary>
        /// Sends one STOR/APPE and its records; returns the answers up to the 9000 after the data
        /// </summary>
        public string Transfer(string cmd, string file, string[] records, params int[] widths)
        {
            // The record count comes from records.Length. Records go out back to back with no
            // separator, so each must already be as many shift-jis bytes long as the widths add up
            // to.
            Send(Command(cmd, file, records.Length, widths));
            string answers = Answer();
            Send(string.Concat(records));
            // Both answers joined by a space, e.g. "1000 9000" in the passing tests.
            return answers + " " + Answer();
        }

        public void Dispose()
        {
            socket.Close();
        }
    }
}
