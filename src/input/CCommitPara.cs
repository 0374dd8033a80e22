/*
 * Reads and writes CommitDat settings as UTF-8 text, one tab-separated line per setting with 64
 * columns: file name, mode, table, field count, 30 lengths, then 30 table fields. CdfWrite writes
 * the columns in the order UseCdfRead parses them.
 */
using System;
using System.IO;
using System.Text;
using CommitData;

namespace input
{
    /// <summary>
    /// 取込データ定義設定ファイル(.cnf/.cdf)の読み書き
    /// 1行1設定、タブ区切り: BHTﾌｧｲﾙ 通信方向 ﾃｰﾌﾞﾙ ﾌｨｰﾙﾄﾞ数 桁数×30 対応ﾌｨｰﾙﾄﾞ×30
    /// </summary>
    public static class CCommitPara
    {
        /// <summary>
        /// 設定を読み込み、読んだ数(最大20)を返す。読めない時は setCount のまま
        /// </summary>
        public static int UseCdfRead(string file, CommitDat[] cdat, int setCount)
        {
            // Settings are parsed into a scratch array first, so a failure partway through leaves
            // cdat untouched and returns the caller's old count.
            CommitDat[] tmp = new CommitDat[20];
            int n = 0;
            try
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    // Lines after the 20th are ignored.
                    if (n >= 20)
                    {
                        break;
                    }
                    // A missing file, a blank line, fewer than 64 columns or a non-numeric number
                    // throws and fails the whole read; extra columns are ignored.
                    string[] s = line.Split('\t');
                    CommitDat dat = new CommitDat();
                    dat.BhtFName = s[0];
                    dat.Mode = Convert.ToInt32(s[1]);
                    dat.TableName = s[2];
                    dat.BhtFldCount = Convert.ToInt16(s[3]);
                    for (int i = 0; i < 30; i++)
                    {
                        dat.BhtFldLen[i] = Convert.ToInt16(s[4 + i]);
                        dat.TableFld[i] = Convert.ToInt16(s[34 + i]);
                    }
                    tmp[n++] = dat;
                }
            }
            catch (Exception)
            {
                return setCount;
            }
            // cdat must have room for n entries; entries from n onward keep their old values.
            Array.Copy(tmp, cdat, n);
            return n;
        }

        /// <summary>
        /// 設定を書き込む
        /// </summary>
        public static void CdfWrite(string file, CommitDat[] cdat, int setCount)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < setCount; i++)
            {
                CommitDat dat = cdat[i];
                sb.Append(dat.BhtFName + "\t" + dat.Mode + "\t" + dat.TableName + "\t" + dat.BhtFldCount);
                sb.Append("\t" + string.Join("\t", dat.BhtFldLen));
                sb.Append("\t" + string.Join("\t", dat.TableFld));
                // These line ends are among those ReadAllLines splits on.
                sb.Append("\r\n");
            }
            File.WriteAllText(file, sb.ToString(), Encoding.UTF8);
        }
    }
}
