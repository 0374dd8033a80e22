using System.IO;
using Xunit;

namespace BhtTcpCom.Tests
{
    public class TransferTests
    {
        [Fact]
        public void StorSavesFixedLengthRecords()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.Start(0);
                using (Terminal t = new Terminal(f.Port))
                {
                    Assert.Equal("1000 9000", t.Transfer("STOR", "DATA.DAT", new[] { "ABC1234", "DE 5678" }, 3, 4));
                    Assert.Equal("9000", t.Answer());
                }
                f.WaitLog(9100, "DATA.DAT");
                Assert.Equal("ABC1234\r\nDE 5678\r\n", File.ReadAllText(f.SaveFolder + "DATA.DAT"));
            }
        }
    }
}
