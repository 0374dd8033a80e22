/*
 * Exercises TcpIpListener through its socket protocol: STOR, APPE and TRFN receives and the text
 * saved from them, RETR sends laid out by a .asfld field file, answers and log entries for test,
 * unknown and bad commands, a cut-short transfer, reuse of the five connection slots, and Stop.
 * Each test starts its own ListenerFixture and talks through a Terminal. It waits for the save
 * thread's log line before checking files, because saving happens after the answers.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace BhtTcpCom.Tests
{
    public class TransferTests
    {
        private static readonly Encoding sjis = Encoding.GetEncoding("shift-jis");

        /// <summary>
        /// Type 0 keeps the fixed-width text, type 1 trims the fields and joins them with commas,
        /// and type 2 also quotes each field. The inner space in "5 6" is kept in every case.
        /// </summary>
        [Theory]
        [InlineData(0, "ABC1234\r\nDE 5 6 \r\n")]
        [InlineData(1, "ABC,1234\r\nDE,5 6\r\n")]
        [InlineData(2, "\"ABC\",\"1234\"\r\n\"DE\",\"5 6\"\r\n")]
        public void StorSavesInTheSaveType(int saveType, string saved)
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(saveType);
                using (Terminal t = new Terminal(f.Port))
                {
                    Assert.Equal("1000 9000", t.Transfer("STOR", "DATA.DAT", new[] { "ABC1234", "DE 5 6 " }, 3, 4));
                    // After the transfer answers, one more 9000 arrives before the connection is
                    // closed.
                    Assert.Equal("9000", t.Answer());
                }
                f.WaitLog("9100,0001,DATA.DAT,");
                Assert.Equal(saved, File.ReadAllText(f.SaveFolder + "DATA.DAT"));
            }
        }

        [Fact]
        public void AppeAppendsInTheSaveEncoding()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0, Encoding.UTF8);
                using (Terminal t = new Terminal(f.Port))
                {
                    // The first STOR creates the file in ASCII-range text that the APPE below
                    // extends.
                    t.Transfer("STOR", "ZAIKO.DAT", new[] { "A01" }, 3);
                }
                f.WaitLog("9100,0001,ZAIKO.DAT,");
                using (Terminal t = new Terminal(f.Port))
                {
                    Assert.Equal("1000 9000", t.Transfer("APPE", "ZAIKO.DAT", new[] { "在庫" }, 4));
                    Assert.Equal("9000", t.Answer());
                }
                f.WaitLog("9100,0001,ZAIKO.DAT,", 2);
                // Expected bytes: "A01" with CRLF, then 在庫, which the terminal sent in shift-jis,
                // re-encoded in UTF-8, the save encoding.
                byte[] expected = Encoding.ASCII.GetBytes("A01\r\n").Concat(Encoding.UTF8.GetBytes("在庫" + Environment.NewLine)).ToArray();
                Assert.Equal(expected, File.ReadAllBytes(f.SaveFolder + "ZAIKO.DAT"));
            }
        }

        [Fact]
        public void TrfnReceivesSeveralFilesInOneConnection()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                using (Terminal t = new Terminal(f.Port))
                {
                    // TRFN with a blank 14-character name and "02" announces two files, each then
                    // sent with its own STOR on the same connection.
                    t.Send("TRFN0001" + new string(' ', 14) + "02");
                    Assert.Equal("1000", t.Answer());
                    Assert.Equal("1000 9000", t.Transfer("STOR", "A.DAT", new[] { "a1", "a2" }, 2));
                    Assert.Equal("1000 9000", t.Transfer("STOR", "B.DAT", new[] { "b1" }, 2));
                    Assert.Equal("9000", t.Answer());
                }
                // WaitLog scans the whole log, so waiting for B before A works whatever order the
                // lines were written in.
                f.WaitLog("9100,0001,B.DAT,");
                f.WaitLog("9100,0001,A.DAT,");
                Assert.Equal("a1\r\na2\r\n", File.ReadAllText(f.SaveFolder + "A.DAT"));
                Assert.Equal("b1\r\n", File.ReadAllText(f.SaveFolder + "B.DAT"));
            }
        }

        /// <summary>
        /// FIX with widths, CSV with widths, and a single width all give records padded to the
        /// widths, e.g. CSV "cde,1 3" becomes "cde" + "1 3  ". The header is 1000 plus the record
        /// count 00000002, then the field count and the widths.
        /// </summary>
        [Theory]
        [InlineData("FIX 3 5", "ab 12345\r\ncde1 3  \r\n", "0200030005")]
        [InlineData("CSV 3,5", "\"ab\",\"12345\"\r\ncde,1 3\r\n", "0200030005")]
        [InlineData("CSV 3,5", "\"ab\",12345\r\ncde,\"1 3\"\r\n", "0200030005")]
        [InlineData("8", "ab 12345\r\ncde1 3  \r\n", "010008")]
        public void RetrSendsTheFileLaidOutByItsFieldFile(string fields, string file, string widths)
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                File.WriteAllText(f.SaveFolder + "SEND.DAT", file, sjis);
                File.WriteAllText(f.SaveFolder + "SEND.asfld", fields + "\r\n", sjis);
                f.Start(0);
                using (Terminal t = new Terminal(f.Port))
                {
                    t.Send("RETR0001" + "SEND.DAT".PadRight(14));
                    // The header arrives as a 256-byte block padded with NUL bytes, which are
                    // trimmed before comparing.
                    Assert.Equal("100000000002" + widths, Encoding.ASCII.GetString(t.Read(256)).TrimEnd('\0'));
                    Assert.Equal("ab 12345cde1 3  ", Encoding.ASCII.GetString(t.Read(16)));
                    // After the terminal acknowledges with 0000, the listener answers 9500 and
                    // logs it.
                    t.Send("0000");
                    Assert.Equal("9500", t.Answer());
                }
                f.WaitLog("9500,0001,SEND.DAT,");
            }
        }

        /// <summary>
        /// TEST gets 9990, an unknown command gets 1001, and a STOR with a blank file name gets
        /// 1002. Only the last logs the terminal number.
        /// </summary>
        [Theory]
        [InlineData("TEST0001              ", "9990", "9990,,,")]
        [InlineData("XXXX0001              ", "1001", "1001,,,")]
        [InlineData("STOR0001              000000010103", "1002", "1002,0001,,")]
        public void CommandsAreAnsweredAndLogged(string command, string answer, string logged)
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                using (Terminal t = new Terminal(f.Port))
                {
                    t.Send(command);
                    Assert.Equal(answer, t.Answer());
                }
                f.WaitLog(logged);
            }
        }

        [Fact]
        public void StorCutShortIsAnErrorAndNotSaved()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                using (Terminal t = new Terminal(f.Port))
                {
                    // Announces 2 records of width 3, i.e. 6 bytes, but only 3 are sent before the
                    // send side is shut.
                    t.Send(Terminal.Command("STOR", "DATA.DAT", 2, 3));
                    Assert.Equal("1000", t.Answer());
                    t.Send("ABC");
                    t.ShutdownSend();
                    // A transfer cut short is answered 9001, and no file is saved.
                    Assert.Equal("9001", t.Answer());
                }
                f.WaitLog("9001,0001,DATA.DAT,");
                Assert.False(File.Exists(f.SaveFolder + "DATA.DAT"));
            }
        }

        [Fact]
        public void FreedSlotsServeSixTransfersInARow()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                // Six transfers in a row exceed the five slots TcpCom queues, so each slot must
                // return to the pool when its connection ends.
                for (int i = 0; i < 6; i++)
                {
                    using (Terminal t = new Terminal(f.Port))
                    {
                        Assert.Equal("1000 9000", t.Transfer("STOR", "N" + i + ".DAT", new[] { "x" }, 1));
                        Assert.Equal("9000", t.Answer());
                    }
                }
                f.WaitLog("9100,0001,N5.DAT,");
            }
        }

        [Fact]
        public void ListenerServesOnAfterARefusedTerminalResets()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                // Five TRFN connections announcing a file each hold all five slots.
                Terminal[] busy = Enumerable.Range(0, 5).Select(i => new Terminal(f.Port)).ToArray();
                foreach (Terminal t in busy)
                {
                    t.Send("TRFN0001" + new string(' ', 14) + "01");
                    Assert.Equal("1000", t.Answer());
                }
                // A sixth connection arrives with no free slot and resets at once, and the
                // listener is expected to keep serving afterwards.
                new Terminal(f.Port).Reset();
                // Gives the listener time to handle the reset before the busy slots are freed.
                Thread.Sleep(500);
                foreach (Terminal t in busy)
                {
                    t.Dispose();
                }
                // Closing the five connections before their announced file arrives is expected to
                // log 1001 five times.
                f.WaitLog("1001,0001,,", 5);
                using (Terminal t = new Terminal(f.Port))
                {
                    t.Send("TEST0001" + new string(' ', 14));
                    Assert.Equal("9990", t.Answer());
                }
            }
        }

        [Fact]
        public void StopEndsListenerAndSaveThread()
        {
            ListenerFixture f = new ListenerFixture();
            f.Start(0);
            using (Terminal t = new Terminal(f.Port))
            {
                t.Send("TEST0001" + new string(' ', 14));
                Assert.Equal("9990", t.Answer());
            }
            f.Listener.Stop();
            // Both threads are expected to have ended by the time Stop returns.
            Assert.False(f.Listener.tListen.IsAlive);
            Assert.False(f.Listener.tSaveDat.IsAlive);
            f.Listener.Dispose();
            // After Dispose nothing listens on the port, so the connection is refused.
            Assert.Throws<SocketException>(() => new Terminal(f.Port));
        }
    }
}
