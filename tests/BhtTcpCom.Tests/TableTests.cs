/*
 * Tests save type 3 end to end. A Terminal sends STOR or APPE through ListenerFixture, and the
 * rows are read back from the database file with SqliteConnection, while the app-aliased
 * OleDbConnection opens that file for TourokuForm. With no CommitDat setting, the table is named
 * after the file and created with one TEXT column per field width. With a setting, STOR replaces
 * the rows using TableFld. The TourokuForm tests check the table list, the field combos and the
 * TableFld values written back into the CommitDat.
 */
extern alias app;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Mono.Data.Sqlite;
using Xunit;
using CommitDat = CommitData.CommitDat;
using OleDbConnection = app::System.Data.OleDb.OleDbConnection;
using OleDbSchemaGuid = app::System.Data.OleDb.OleDbSchemaGuid;

namespace BhtTcpCom.Tests
{
    /// <summary>
    /// Save type 3 and the registration dialog, on a SQLite file standing for the Access database
    /// </summary>
    public class TableTests
    {
        private static string MakeDb(string dir, string sql)
        {
            string file = Path.Combine(dir, "data.accdb");
            Exec(file, sql);
            return file;
        }

        private static void Exec(string file, string sql)
        {
            using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
            {
                cn.Open();
                // Runs the whole script in one call, which lets tests create two tables with one
                // semicolon-separated string.
                new SqliteCommand(sql, cn).ExecuteNonQuery();
            }
        }

        private static string Rows(string file, string sql)
        {
            using (SqliteConnection cn = new SqliteConnection("Data Source=" + file))
            {
                cn.Open();
                SqliteDataReader r = new SqliteCommand(sql, cn).ExecuteReader();
                string rows = "";
                while (r.Read())
                {
                    // Each row becomes its values joined by | and closed by ;, e.g. "ab|12345;",
                    // so a whole table compares as one string.
                    rows += string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r[i].ToString())) + ";";
                }
                return rows;
            }
        }

        /// <summary>
        /// The connection and table list MainForm hands the settings dialogs
        /// </summary>
        private static OleDbConnection Connect(string db, out DataTable dt)
        {
            OleDbConnection cn = new OleDbConnection();
            // "Share Deny None" opens the file read-write without locking out other connections to
            // it.
            cn.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + db + ";Mode=ReadWrite|Share Deny None;Persist Security Info=False";
            cn.Open();
            // The fourth restriction is TABLE_TYPE, so only user tables are listed.
            dt = cn.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
            return cn;
        }

        private static CommitDat Setting(string bhtFile, string table, params short[] tableFld)
        {
            CommitDat dat = new CommitDat();
            dat.BhtFName = bhtFile;
            dat.TableName = table;
            // BhtFldCount is the number of terminal fields, and TableFld[i] is the column index
            // that field i goes to, or -1 to drop it, as the mapped-columns test shows.
            dat.BhtFldCount = (short)tableFld.Length;
            tableFld.CopyTo(dat.TableFld, 0);
            return dat;
        }

        /// <summary>
        /// Dots become underscores in the table name while a hyphen is kept, e.g. DATA-1.DAT gives
        /// DATA-1_DAT.
        /// </summary>
        [Theory]
        [InlineData("DATA.DAT", "DATA_DAT")]
        [InlineData("DATA-1.DAT", "DATA-1_DAT")]
        public void WithoutSettingTheTableIsNamedAfterTheFileAndCreated(string file, string table)
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.SaveFolder = MakeDb(f.Dir, "CREATE TABLE OTHER(X TEXT)");
                f.Start(3);
                using (Terminal t = new Terminal(f.Port))
                {
                    // Widths 3 and 5 split "cd 6    " into "cd" and "6    ".
                    Assert.Equal("1000 9000", t.Transfer("STOR", file, new[] { "ab 12345", "cd 6    " }, 3, 5));
                }
                f.WaitLog("9100,0001," + file + ",");
                using (Terminal t = new Terminal(f.Port))
                {
                    Assert.Equal("1000 9000", t.Transfer("APPE", file, new[] { "ef 7    " }, 3, 5));
                }
                // Waits for a second 9100 line, the one written by the APPE save, before reading
                // the table.
                f.WaitLog("9100,0001," + file + ",", 2);
                // Trailing spaces are trimmed, so "6    " is stored as "6", and the APPE row ef|7
                // follows the STOR rows.
                Assert.Equal("ab|12345;cd|6;ef|7;", Rows(f.SaveFolder, "SELECT F1, F2 FROM [" + table + "]"));
                // Column sizes follow the field widths, TEXT(3) and TEXT(5), with columns named
                // F1, F2 and so on.
                Assert.Contains("F1 TEXT(3),F2 TEXT(5)", Rows(f.SaveFolder, "SELECT sql FROM sqlite_master WHERE name = '" + table + "'"));
            }
        }

        /// <summary>
        /// The second case puts spaces in both names, so they must be bracket-quoted to work.
        /// </summary>
        [Theory]
        [InlineData("ZAIKO", "QTY")]
        [InlineData("ZAIKO 1", "QTY SU")]
        public void WithSettingStorReplacesRowsInTheMappedColumns(string table, string column)
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                f.SaveFolder = MakeDb(f.Dir, "CREATE TABLE [" + table + "](CODE TEXT, [" + column + "] TEXT, NOTE TEXT)");
                Exec(f.SaveFolder, "INSERT INTO [" + table + "] VALUES('old', '0', 'x')");
                // Entry 0 maps a different file, so the lookup has to find ZAIKO.DAT at index 1
                // rather than take the first entry.
                f.CDat[0] = Setting("OTHER.DAT", "OTHER", 0);
                // Worked mapping: field 0 goes to column 1 (the QTY/QTY SU column), field 1 is
                // dropped, field 2 goes to column 0 (CODE), and NOTE is unmapped.
                f.CDat[1] = Setting("ZAIKO.DAT", table, 1, -1, 0);
                f.SetCount = 2;
                f.Start(3);
                using (Terminal t = new Terminal(f.Port))
                {
                    // Widths 3, 2 and 4 split "A01xx12  " into "A01", "xx" and "12  ".
                    Assert.Equal("1000 9000", t.Transfer("STOR", "ZAIKO.DAT", new[] { "A01xx12  ", "B02yy7   " }, 3, 2, 4));
                }
                f.WaitLog("9100,0001,ZAIKO.DAT,");
                // The old row is gone after STOR. Traced: CODE is "12", the mapped column is
                // "A01", and NOTE reads back as an empty string.
                Assert.Equal("12|A01|;7|B02|;", Rows(f.SaveFolder, "SELECT * FROM [" + table + "]"));
            }
        }

        [Fact]
        public void TourokuFormRegistersTheChosenTableAndFields()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                OleDbConnection cn = Connect(MakeDb(f.Dir, "CREATE TABLE ZAIKO(CODE TEXT, QTY TEXT); CREATE TABLE TANA(A TEXT)"), out DataTable dt);
                CommitDat dat = new CommitDat();
                // The last argument is -1 here, with an empty CommitDat, and 0 in the next test,
                // where the CommitDat already holds a setting.
                TourokuForm form = new TourokuForm(cn, dt, new CommitDat[20], dat, -1);
                form.Show();
                ListBox tables = (ListBox)form.Controls.Find("TableLB", true)[0];
                // TANA is listed before ZAIKO even though ZAIKO was created first.
                Assert.Equal(new[] { "TANA", "ZAIKO" }, tables.Items.Cast<string>());
                form.Controls.Find("BhtFileTB", true)[0].Text = "ZAIKO.DAT";
                form.Controls.Find("BhtFldTB", true)[0].Text = "3";
                tables.SelectedIndex = 1;
                ComboBox[] fields = Enumerable.Range(1, 3).Select(i => (ComboBox)form.Controls.Find("TFCB" + i, true)[0]).ToArray();
                // Item 0 is the "ignore" choice, so combo index k stands for column k-1: CODE is 1
                // and QTY is 2.
                Assert.Equal(new[] { "ﾃﾞｰﾀを無視する", "CODE", "QTY" }, fields[0].Items.Cast<string>());
                fields[0].SelectedIndex = 2;
                fields[1].SelectedIndex = 0;
                fields[2].SelectedIndex = 1;
                ((Button)form.Controls.Find("SetBtn", true)[0]).PerformClick();
                // Clicking SetBtn is expected to close and dispose the form.
                Assert.True(form.IsDisposed);
                cn.Close();
                Assert.Equal("ZAIKO.DAT", dat.BhtFName);
                Assert.Equal("ZAIKO", dat.TableName);
                Assert.Equal(3, dat.BhtFldCount);
                // Traced: combo 2 (QTY) gives 1, combo 0 (ignore) gives -1, combo 1 (CODE) gives
                // 0. The fourth entry, past BhtFldCount 3, stays -1.
                Assert.Equal(new short[] { 1, -1, 0, -1 }, dat.TableFld.Take(4));
            }
        }

        [Fact]
        public void TourokuFormKeepsTheMappingAcrossTableSwitchesAndScrolling()
        {
            using (ListenerFixture f = new ListenerFixture())
            {
                OleDbConnection cn = Connect(MakeDb(f.Dir, "CREATE TABLE BIG(A TEXT, B TEXT, C TEXT); CREATE TABLE SMALL(X TEXT, Y TEXT)"), out DataTable dt);
                // Twelve fields cycling through columns 0, 1 and 2, saved for a table GONE that
                // does not exist in this database.
                CommitDat dat = Setting("ZAIKO.DAT", "GONE", 0, 1, 2, 0, 1, 2, 0, 1, 2, 0, 1, 2);
                TourokuForm form = new TourokuForm(cn, dt, new CommitDat[20], dat, 0);
                form.Show();
                ListBox tables = (ListBox)form.Controls.Find("TableLB", true)[0];
                // Since GONE is missing, BIG is expected to be selected.
                Assert.Equal("BIG", tables.SelectedItem);
                tables.SelectedIndex = 1;
                Button down = (Button)form.Controls.Find("DownBtn", true)[0];
                // Two scrolls move the field combos down, so TFCB10 is no longer showing the tenth
                // field.
                down.PerformClick();
                down.PerformClick();
                tables.SelectedIndex = 0;
                // After passing through the two-column SMALL table and back to BIG, the combo is
                // expected to show B.
                Assert.Equal("B", ((ComboBox)form.Controls.Find("TFCB10", true)[0]).SelectedItem);
                // Closed without SetBtn; the assertion below still expects dat to carry the
                // changed mapping.
                form.Dispose();
                cn.Close();
                // Every former 2 (column C) has become 1 after the visit to SMALL, which has no
                // third column, and switching back to BIG does not restore it.
                Assert.Equal(new short[] { 0, 1, 1, 0, 1, 1, 0, 1, 1, 0, 1, 1 }, dat.TableFld.Take(12));
            }
        }
    }
}
