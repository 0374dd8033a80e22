/*
 * Checks that CCommitPara.CdfWrite and UseCdfRead round-trip three CommitDat settings field by
 * field. It also checks what UseCdfRead returns once the file is gone.
 */
using System.IO;
using CommitData;
using input;
using Xunit;

namespace BhtTcpCom.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void CdfWriteThenReadKeepsEverySetting()
        {
            // Only the first three of the 20 entries are filled, matching the count 3 handed to
            // CdfWrite.
            CommitDat[] written = new CommitDat[20];
            for (int i = 0; i < 3; i++)
            {
                written[i] = new CommitDat();
                written[i].BhtFName = "F" + i + ".DAT";
                written[i].Mode = i;
                written[i].TableName = "在庫 " + i;
                written[i].BhtFldCount = (short)(10 + i);
                for (int j = 0; j < 30; j++)
                {
                    written[i].BhtFldLen[j] = (short)(j + i + 1);
                    // Every third field is -1, so the round trip also covers negative values next
                    // to positive ones.
                    written[i].TableFld[j] = (short)(j % 3 == 0 ? -1 : j + i);
                }
            }
            string file = Path.GetTempFileName();
            CCommitPara.CdfWrite(file, written, 3);
            CommitDat[] read = new CommitDat[20];
            Assert.Equal(3, CCommitPara.UseCdfRead(file, read, 0));
            for (int i = 0; i < 3; i++)
            {
                Assert.Equal(written[i].BhtFName, read[i].BhtFName);
                Assert.Equal(written[i].Mode, read[i].Mode);
                Assert.Equal(written[i].TableName, read[i].TableName);
                Assert.Equal(written[i].BhtFldCount, read[i].BhtFldCount);
                Assert.Equal(written[i].BhtFldLen, read[i].BhtFldLen);
                Assert.Equal(written[i].TableFld, read[i].TableFld);
            }
            File.Delete(file);
            // With the file deleted and 3 passed as the last argument, the read is expected to
            // return 3.
            Assert.Equal(3, CCommitPara.UseCdfRead(file, read, 3));
        }
    }
}
