/*
 * Lets the user edit one record that maps the fields of a named BHT file onto the columns of a
 * database table, with a transfer mode, a per-field length and a per-field column choice for up to
 * 30 fields. The caller passes in the connection, a table list, the array of existing records and
 * the record to edit, and the load handler fills the controls from that record. Change handlers
 * write each edit straight back into that record. A fixed set of 10 rows scrolls over the 30
 * possible fields through TopFld. SetFlag stays raised while the code sets control values, so the
 * change handlers ignore those updates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using System.Data.OleDb;

using CommitData;

namespace BhtTcpCom
{
    public class TourokuForm : Form
    {
        /// <summary>
        /// Number of leading entries in SetDat that the duplicate check in SetBtn_Click compares
        /// against; the caller must set it before the form is shown.
        /// </summary>
        public int SetCount = 0;          // 登録済み数
        OleDbConnection dbcn;             // DB接続
        /// <summary>
        /// Table list; the load handler reads each row's third column as a table name.
        /// </summary>
        DataTable dt;                     // DataTable
        //
        Label[] BFLabel;                  // BＨＴﾌｨｰﾙﾄﾞ番号Label
        TextBox[] BFTB;                   // ＢＨＴﾌｨｰﾙﾄﾞ桁数ﾃｷｽﾄ
        ComboBox[] TFCB;                  // テーブル・フィールド・コンボボックス
        /// <summary>
        /// While true, the TextChanged and SelectedIndexChanged handlers skip their work, so values
        /// set by code are not written back into EditData.
        /// </summary>
        bool SetFlag = false;             // フォーム表示用フラグ
        /// <summary>
        /// Set on each edit and on each column reload; nothing in this form reads it.
        /// </summary>
        bool ChangeFlag = false;          // 保存有りフラグ
        CommitDat[] SetDat;               // 対応テーブルデータ配列
        CommitDat EditData;               // 編集データ
        /// <summary>
        /// Position of EditData within SetDat, or a negative value for a new record; the duplicate
        /// check skips this position.
        /// </summary>
        int index;                        // 設定中のインデックス
        /// <summary>
        /// Field number shown in the first of the 10 rows; row k shows field TopFld + k.
        /// </summary>
        int TopFld = 0;                   // 表示中の先頭フィールド
        //
        public TourokuForm(OleDbConnection cn, DataTable t, CommitData.CommitDat[] SD, CommitData.CommitDat ed,int i)
        {
            InitializeComponent();
            dbcn = cn;
            dt = t;
            SetDat = SD;
            EditData = ed;
            index = i;
            //
            BFLabel = new Label[10];
            BFTB = new TextBox[10];
            TFCB = new ComboBox[10];
        }

        //
        // 初期表示
        //
        private void TourokuForm_Load(object sender, EventArgs e)
        {
            // Raised for the whole load so that setting the mode, table and text below does not
            // fire the edit handlers.
            SetFlag = true;
            //
            // ラベル・テキスト・コンボボックス格納
            BFLabel[0] = BFLabel1; BFLabel[1] = BFLabel2; BFLabel[2] = BFLabel3;
            BFLabel[3] = BFLabel4; BFLabel[4] = BFLabel5; BFLabel[5] = BFLabel6;
            BFLabel[6] = BFLabel7; BFLabel[7] = BFLabel8; BFLabel[8] = BFLabel9;
            BFLabel[9] = BFLabel10; 
            BFTB[0] = BFTB1; BFTB[1] = BFTB2; BFTB[2] = BFTB3;
            BFTB[3] = BFTB4; BFTB[4] = BFTB5; BFTB[5] = BFTB6;
            BFTB[6] = BFTB7; BFTB[7] = BFTB8; BFTB[8] = BFTB9;
            BFTB[9] = BFTB10; 
            TFCB[0] = TFCB1; TFCB[1] = TFCB2; TFCB[2] = TFCB3;
            TFCB[3] = TFCB4; TFCB[4] = TFCB5; TFCB[5] = TFCB6;
            TFCB[6] = TFCB7; TFCB[7] = TFCB8; TFCB[8] = TFCB9;
            TFCB[9] = TFCB10; 
            //
            BhtFileTB.Text = EditData.BhtFName;
            BhtFldTB.Text = EditData.BhtFldCount.ToString();
            // A mode index out of the combo's range would throw here.
            ModeCB.SelectedIndex = EditData.Mode;
            foreach (DataRow r in dt.Rows)
            {
                TableLB.Items.Add(r[2].ToString());
            }
            // When an existing record names a table, that table is reselected; if it is no longer
            // in the list, IndexOf gives -1 and Math.Max falls back to the first table.
            if(0 <= index && ! string.IsNullOrEmpty(EditData.TableName))
            {
                TableLB.SelectedIndex = Math.Max(0, TableLB.Items.IndexOf(EditData.TableName));
            }
            else
            {
                TableLB.SelectedIndex = 0;
            }
            // Called directly because SetFlag blocks TableLB_SelectedIndexChanged during load, and
            // the row combos need their column lists before DspEdit.
            GetTableField();                          // テーブルフィールド制御
            //
            if (0 > index || string.IsNullOrEmpty(BhtFileTB.Text))
            {
                for (int i = 0; i < 30; i++)
                {
                    // Items.Count - 1 is the table's column count, since GetTableField puts the
                    // ignore entry first; with 5 columns, fields 0 to 4 map to columns 0 to 4.
                    if (i < (TFCB[0].Items.Count - 1))
                    {
                        EditData.TableFld[i] = (short)i;
                    }
                    else
                    {
                        EditData.TableFld[i] = -1;
                    }
                }
            }
            //
            SetFlag = false;
            // A non-negative index means an existing record is being edited, so the button reads
            // as a change rather than a new registration.
            if (0 <= index)
            {
                this.SetBtn.Text = "変更";
            }
            TopFld = 0;
            DspEdit();                                // 編集データ表示
        }
        //
        // 閉じる
        //
        private void TourokuForm_FormClosing(object sender, FormClosingEventArgs e)
        {
        }

        private void TourokuForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        //
        // 登録
        //
        private void SetBtn_Click(object sender, EventArgs e)
        {
            int wlen;            // BHTﾌｨｰﾙﾄﾞ桁数
            int i;
            // Checks run in this order, and each one stops at the first failure after moving focus
            // to the control at fault.
            if (string.IsNullOrEmpty(EditData.BhtFName))
            {
                MessageBox.Show("BHTファイルを入力してください", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                BhtFileTB.Focus();
                return;
            }
            if (string.IsNullOrEmpty(BhtFldTB.Text))
            {
                MessageBox.Show("BHTフィールド数を入力してください", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                BhtFldTB.Focus();
                return;
            }
            if (string.IsNullOrEmpty(EditData.TableName))
            {
                MessageBox.Show("テーブルを選択してください", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                TableLB.Focus();
                return;
            }
            // Every field up to the count must have a length from 1 to 8192, whatever the mode.
            for (i = 0; i < EditData.BhtFldCount; i++) 
            {
                wlen = EditData.BhtFldLen[i];
                if (wlen < 1 || wlen > 8192)
                {
                    MessageBox.Show("BHTﾌｨｰﾙﾄﾞ桁数は、1～8192に設定してください", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
            }
            // Looks for the first field mapped to a real column; if the loop runs to the end, no
            // field is mapped and the record is refused.
            for (i = 0; i < EditData.BhtFldCount; i++) 
            {
                if(0 <= EditData.TableFld[i] ) break;
            }
            if(EditData.BhtFldCount <= i)
            {
                MessageBox.Show("ﾃｰﾌﾞﾙの対応ﾌｨｰﾙﾄﾞを設定してください", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Mappings past the field count are reset to -1, so fields dropped by lowering the
            // count are not kept.
            for (i = EditData.BhtFldCount; i < 30; i++)
            {
                EditData.TableFld[i] = -1;
            }
            // A record that shares the file name with a stored record is refused when their modes
            // clash; the entry at position index is the record itself and does not count.
            for (i = 0; i < SetCount; i++)
            {
                if (EditData.BhtFName == SetDat[i].BhtFName)
                {
                    switch (EditData.Mode)
                    {
                        // A record of this mode clashes only with stored records whose mode is IN
                        // or INOUT.
                        case (int)MODE.IN:
                            if (SetDat[i].Mode != (int)MODE.IN
                                && SetDat[i].Mode != (int)MODE.INOUT) break;
                            if (i != index)
                            {
                                MessageBox.Show("重複設定エラーです。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            break;
                        case (int)MODE.OUT:
                            // Stored records with a mode value at or below IN do not clash; any
                            // higher mode does.
                            if (SetDat[i].Mode <= (int)MODE.IN) break;
                            if (i != index)
                            {
                                MessageBox.Show("重複設定エラーです。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            break;
                        // Any other mode clashes with every stored record that has the same file
                        // name.
                        default:
                            if (i != index)
                            {
                                MessageBox.Show("重複設定エラーです。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            break;
                    }
                }
            }
            // Passing all checks only closes the form; EditData already holds the edits, because
            // the handlers wrote them as they happened.
            Close();
        }
        //
        // 取り消し
        //
        private void CancelBtn_Click(object sender, EventArgs e)
        {
            // Clears the file name on the edited record before closing, which leaves it looking
            // like a record with no file.
            EditData.BhtFName = "";
            Close();
        }
        //
        // フィールド取得
        //
        private void GetTableField()
        {
            int i;           // カウンター
            // Also stores the selected table in EditData, so picking a table in the list is what
            // sets the record's table name.
            EditData.TableName = TableLB.SelectedItem.ToString();
            string sqlselect;
            // The name is wrapped in brackets and any closing bracket is doubled, so a table name
            // with spaces or brackets still forms a single identifier.
            sqlselect = "SELECT * FROM [" + EditData.TableName.Replace("]", "]]") + "]";
            OleDbCommand cmd = new OleDbCommand(sqlselect, dbcn);
            OleDbDataReader reader = cmd.ExecuteReader();
            int cols = reader.FieldCount;
            for (int k = 0; k < 10; k++)
            {
                TFCB[k].Items.Clear();
                TFCB[k].Items.Add("ﾃﾞｰﾀを無視する");
                for (i = 0; i < cols; i++)
                {
                    TFCB[k].Items.Add(reader.GetName(i));
                }
                // Only the upper bound is clamped here: with 5 columns a stored 7 becomes 4;
                // negative values are handled later in DspEdit.
                if (EditData.TableFld[TopFld + k] >= cols)
                {
                    EditData.TableFld[TopFld + k] = (short)(cols - 1);
                }
                // Outside load this fires TFCB1_SelectedIndexChanged, which writes the same value
                // back.
                TFCB[k].SelectedIndex = EditData.TableFld[TopFld + k] + 1;
            }
            reader.Close();
            ChangeFlag = true;
        }

        //
        // 編集データ表示
        //
        private void DspEdit()
        {
            // Length boxes and their column heading appear only for modes above IN.
            if (ModeCB.SelectedIndex > (int)MODE.IN)
            {
                this.BFieldLabel.Text = "ＢＨＴフィールド\n No      桁数";
            }
            else
            {
                this.BFieldLabel.Text = "ＢＨＴフィールド\n No";
            }
            int i;
            int k = EditData.BhtFldCount;
            if (k > 10)
            {
                if ((k - TopFld) < 10)
                {
                    TopFld = k - 10;
                }
            }
            else
            {
                TopFld = 0;
            }

            // Raised so that filling the length boxes and combos below does not trigger their
            // handlers to write back into EditData.
            SetFlag = true;
            for (i = 0; i < EditData.BhtFldCount; i++)
            {
                // Stops at 10 because only 10 rows exist, even when the field count is higher.
                if(10 <= i) break;
                BFLabel[i].Visible = true;
                BFLabel[i].Text = (i + TopFld + 1).ToString();
                if (ModeCB.SelectedIndex > (int)MODE.IN)
                {
                    BFTB[i].Visible = true;
                    short wlen = EditData.BhtFldLen[TopFld + i];
                    BFTB[i].Text = wlen.ToString();
                }
                else
                {
                    BFTB[i].Visible = false;
                }
                TFCB[i].Visible = true;
                // Brings a stored mapping into the combo's range of -1 up to the last column
                // (Items.Count - 2), so the SelectedIndex below stays between 0 and Items.Count -
                // 1.
                if(EditData.TableFld[TopFld + i] < 0)
                {
                    EditData.TableFld[TopFld + i] = -1;
                }
                if (EditData.TableFld[TopFld + i] >= TFCB[i].Items.Count - 1)
                {
                    EditData.TableFld[TopFld + i] = (short)(TFCB[i].Items.Count - 2);
                }
                TFCB[i].SelectedIndex = EditData.TableFld[TopFld + i] + 1;
            }
            int icount;
            icount = EditData.BhtFldCount;
            // Hides rows beyond the field count, so a count of 3 shows only rows 1 to 3.
            if (icount < 10)
            {
                for (i = icount; i < 10; i++)
                {
                    BFLabel[i].Visible = false;
                    BFTB[i].Visible = false;
                    TFCB[i].Visible = false;
                }
            }
            if (TopFld > 0)
            {
                this.UpBtn.Enabled = true;
            }
            else
            {
                this.UpBtn.Enabled = false;
            }
            // Down stays enabled only while more than 10 fields lie at or past TopFld; with 15
            // fields and TopFld 5 exactly 10 remain, so it turns off.
            if ((EditData.BhtFldCount - TopFld) > 10)
            {
                this.DownBtn.Enabled = true;
            }
            else
            {
                this.DownBtn.Enabled = false;
            }
            SetFlag = false;
        }

        //
        // リターンキー・フォーカス制御
        //
        private void KeyDown0(object sender, KeyEventArgs e)
        {
            int i;

            if (e.KeyCode == Keys.Return)
            {
                if (sender.Equals(BhtFileTB))
                {
                    // ModeCB is created hidden, so Focus returns false and focus goes on to the
                    // field count box.
                    if (!ModeCB.Focus())
                    {
                        BhtFldTB.Focus();
                    }
                }
                else if (sender.Equals(ModeCB))
                {
                    BhtFldTB.Focus();
                }
                else if (sender.Equals(BhtFldTB))
                {
                    TableLB.Focus();
                }
                else if (sender.Equals(TableLB))
                {
                    // From the table list, focus goes to the first length box when the mode shows
                    // lengths, otherwise to the first column combo.
                    if (ModeCB.SelectedIndex > (int)MODE.IN)
                    {
                        BFTB[0].Focus();
                    }
                    else
                    {
                        TFCB[0].Focus();
                    }
                }
                else
                {
                    for (i = 0; i < EditData.BhtFldCount; i++)
                    {
                        if (sender.Equals(this.BFTB[i]))
                        {
                            // When lengths are shown, Enter in a length box goes to the combo on
                            // the same row; the code after this is reached only for modes whose
                            // length boxes are hidden.
                            if (ModeCB.SelectedIndex > (int)MODE.IN)
                            {
                                this.TFCB[i].Focus();
                                break;
                            }
                            if ((i + 1) < EditData.BhtFldCount)
                            {
                                if ((i + 1) < 10)
                                {
                                    this.BFTB[i + 1].Focus();
                                }
                                else if ((EditData.BhtFldCount - TopFld) > 10)
                                {
                                    TopFld = TopFld + 1;
                                    this.DspEdit();
                                    this.BFTB[i].Focus();
                                }
                            }
                            break;
                        }
                        if (sender.Equals(this.TFCB[i]))
                        {
                            if ((i + 1) < EditData.BhtFldCount)
                            {
                                if ((i + 1) < 10)
                                {
                                    if (ModeCB.SelectedIndex > (int)MODE.IN)
                                    {
                                        this.BFTB[i + 1].Focus();
                                    }
                                    else
                                    {
                                        this.TFCB[i + 1].Focus();
                                    }
                                }
                                else if ((EditData.BhtFldCount - TopFld) > 10)
                                {
                                    TopFld = TopFld + 1;
                                    this.DspEdit();
                                    if (ModeCB.SelectedIndex > (int)MODE.IN)
                                    {
                                        this.BFTB[i].Focus();
                                    }
                                    else
                                    {
                                        this.TFCB[i].Focus();
                                    }
                                }
                            }
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Clears every typed character, so the combos and list it is attached to can be changed
        /// only by selection, not by typing text.
        /// </summary>
        private void KeyPress0(object sender, KeyPressEventArgs e)
        {
            e.KeyChar = '\0';
        }

        //
        // BHT tbx 入力チェック(ex.SAKESU.DAT:英数＋ピリオド)
        //
        private void BhtFileTB_KeyPress(object sender, KeyPressEventArgs e)
        {
            int pPos;          // ピリオド位置
            int Pos;           // カーソル位置
            int i;             // カウンター

            if (!(e.KeyChar == (char)Keys.Back 
                || e.KeyChar == (char)Keys.Tab 
                || e.KeyChar == (char)Keys.Return))
            {
                if (!((0x30 <= e.KeyChar && e.KeyChar <= 0x39) 
                    || (0x41 <= e.KeyChar && e.KeyChar <= 0x5a) 
                    || (0x61 <= e.KeyChar && e.KeyChar <= 0x7a)
                    || e.KeyChar == '.' ))
                {
                    e.KeyChar = '\0';
                    return;
                }
                //
                Pos = BhtFileTB.SelectionStart;
                //
                pPos = BhtFileTB.Text.IndexOf('.');
                i = BhtFileTB.Text.Length;
                //
                if (e.KeyChar == '.')      // ﾋﾟﾘｵﾄﾞ入力?
                {
                    // A period cannot be the first character, and a second period is refused.
                    if(Pos == 0)
                    {
                        e.KeyChar = '\0';
                    }
                    else if(0 <= pPos)
                    {
                        e.KeyChar = '\0';
                    }
                }
                else
                {
                    if (pPos >= 0)         // ﾋﾟﾘｵﾄﾞ有り?
                    {
                        // When the name part already has 8 or more characters, typing before the
                        // period is refused; after the period, typing is refused once the
                        // extension reaches 3 characters.
                        if (pPos >= 8)     // ﾋﾟﾘｵﾄﾞ 8桁目以降?
                        {
                            if(Pos <= pPos)
                            {
                                e.KeyChar = '\0';
                            }
                            else if((i - pPos - 1) >= 3)
                            {
                                e.KeyChar = '\0';
                            }
                        }
                        else if (Pos > pPos && (i - pPos - 1) >= 3)
                        {
                            e.KeyChar = '\0';
                        }
                    }
                    else
                    {
                        // Without a period, the name part stops at 8 characters.
                        if(i >= 8)
                        {
                            e.KeyChar = '\0';
                        }
                    }
                }
            }
        }

        //
        // BHT tbx 編集時ﾃﾞｰﾀ取り込み
        //
        private void BhtFileTB_TextChanged(object sender, EventArgs e)
        {
            // Skipped during load so the initial text does not count as an edit.
            if (!SetFlag)
            {
                EditData.BhtFName = BhtFileTB.Text;
                ChangeFlag = true;
            }
        }
        //
        // BHTﾌｨｰﾙﾄﾞ数 tbx 入力チェック(数値)
        //
        private void BhtFldTB_KeyPress(object sender, KeyPressEventArgs e)
        {
            int Pos;          // カーソル位置
            int Len;
            int i;

            if (!(e.KeyChar == (char)Keys.Back
                || e.KeyChar == (char)Keys.Tab
                || e.KeyChar == (char)Keys.Return))
            {
                if (0x30 <= e.KeyChar && e.KeyChar <= 0x39)
                {
                    Len = BhtFldTB.Text.Length;
                    if (Len == 0)
                    {
                        if (e.KeyChar == '0')
                        {
                            e.KeyChar = '\0';
                        }
                    }
                    else
                    {
                        Pos = BhtFldTB.SelectionStart;
                        if ((Len > 0 && Pos == 0) && e.KeyChar == '0')
                        {
                            e.KeyChar = '\0';
                        }
                        else
                        {
                            i = (Convert.ToInt32(BhtFldTB.Text.Substring(0, Pos) + e.KeyChar + BhtFldTB.Text.Substring(Pos, Len - Pos)));
                            if (i > 30)
                            {
                                e.KeyChar = '\0';
                            }
                        }
                    }
                }
                else
                {
                    e.KeyChar = '\0';
                }
            }
        }
        //
        // ﾃﾞｰﾀ変更
        //
        private void BhtFldTB_TextChanged(object sender, EventArgs e)
        {
            // Empty text is ignored, so clearing the box keeps the previous count in EditData.
            if (!SetFlag && (! (BhtFldTB.Text == "")))
            {
                int i = Convert.ToInt32(BhtFldTB.Text);
                // Capped again at 30 because pasted text does not pass through the key filter.
                if (i > 30)
                {
                    i = 30;
                }
                EditData.BhtFldCount = (short)i;
                // Redrawn so that the number of visible rows and TopFld follow the new count.
                DspEdit();                                // 編集データ表示
                ChangeFlag = true;
            }
        }

        //
        // 通信方向変更
        //
        private void ModeCB_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!SetFlag)
            {
                // The combo index is stored as the mode value, then the rows are redrawn to show
                // or hide the length boxes.
                EditData.Mode = ModeCB.SelectedIndex;
                DspEdit();                                // 編集データ表示
                ChangeFlag = true;
            }
        }

        //
        // テーブル選択
        //
        private void TableLB_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!SetFlag)
            {
                // Reloading the columns also stores the new table name in EditData.TableName.
                GetTableField();                          // テーブルフィールド制御
                ChangeFlag = true;
            }
        }

        //
        // ＢＨＴフィールド桁数入力チェック(数値)
        //
        private void BFTB1_KeyPress(object sender, KeyPressEventArgs e)
        {
            int Pos;          // カーソル位置
            int Len;
            int i;

            if (!(e.KeyChar == (char)Keys.Back
                || e.KeyChar == (char)Keys.Tab
                || e.KeyChar == (char)Keys.Return))
            {
                if (0x30 <= e.KeyChar && e.KeyChar <= 0x39)
                {
                    Len = ((TextBox)sender).Text.Length;
                    if (Len == 0)
                    {
                        if (e.KeyChar == '0')
                        {
                            e.KeyChar = '\0';
                        }
                    }
                    else
                    {
                        Pos = ((TextBox)sender).SelectionStart;
                        if ((Len > 0 && Pos == 0) && e.KeyChar == '0')
                        {
                            e.KeyChar = '\0';
                        }
                        else
                        {
                            i = (Convert.ToInt32(((TextBox)sender).Text.Substring(0, Pos) + e.KeyChar + ((TextBox)sender).Text.Substring(Pos, Len - Pos)));
                            if (i > 8192)
                            {
                                e.KeyChar = '\0';
                            }
                        }
                    }
                }
                else
                {
                    e.KeyChar = '\0';
                }
            }
        }

        //
        // ﾃﾞｰﾀ変更(ﾌｨｰﾙﾄﾞ桁数)
        //
        private void BFTB1_TextChanged(object sender, EventArgs e)
        {
            if (!SetFlag && (!(((TextBox)sender).Text == "")))
            {
                int i;
                int p = Convert.ToInt32(((TextBox)sender).Text);
                if (p > 8192)
                {
                    p = 8192;
                }

                // Finds which of the 10 boxes raised the event and stores the length for the field
                // shown in that row, TopFld + i.
                for (i = 0; i < 10; i++)
                {
                    if (((TextBox)sender) == BFTB[i])
                    {
                        EditData.BhtFldLen[TopFld + i] = (short)p;
                        break;
                    }
                }
                ChangeFlag = true;
            }
        }

        //
        // テーブルフィールド コンボボックス 指定
        //
        private void TFCB1_SelectedIndexChanged(object sender, EventArgs e)
        {
            int i;

            if (!SetFlag)
            {
                for (i = 0; i < 10; i++)
                {
                    // Finds the row of the combo that changed; its index minus one is the column
                    // number, so "ignore" at index 0 stores -1.
                    if (((ComboBox)sender) == TFCB[i])
                    {
                        EditData.TableFld[TopFld + i] = (short)(((ComboBox)sender).SelectedIndex - 1);
                        break;
                    }
                }
                ChangeFlag = true;
            }
        }
        //
        // スクロールUpBtn
        //
        private void UpBtn_Click(object sender, EventArgs e)
        {
            int ic = EditData.BhtFldCount;
            // Scrolling only applies when there are more than 10 fields.
            if (ic < 11) return;

            if (0 < TopFld)
            {
                TopFld = TopFld - 1;
                DspEdit();
            }
            return;
        }
        //
        // スクロールＤｏｗｎＢｔｎ
        //
        private void DownBtn_Click(object sender, EventArgs e)
        {
            int icount;

            icount = EditData.BhtFldCount;
            if (icount < 11) return;

            // Moves down one field only while more than 10 fields remain from TopFld, so the last
            // row never goes past the final field.
            if((icount - TopFld) > 10)
            {
                TopFld = TopFld + 1;
                DspEdit();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Drops the references to the row control arrays; the controls themselves are disposed
            // with the form.
            BFTB = null;
            TFCB = null;
            BFLabel = null;
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and places the controls and wires their events: all 10 length boxes share the
        /// BFTB1 handlers and all 10 combos share the TFCB1 handlers, which find their row by
        /// comparing the sender with the arrays. ModeCB and its label start hidden, and only the
        /// first length box starts visible.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.BFTB10 = new System.Windows.Forms.TextBox();
            this.BFTB9 = new System.Windows.Forms.TextBox();
            this.BFTB8 = new System.Windows.Forms.TextBox();
            this.BFTB7 = new System.Windows.Forms.TextBox();
            this.BFTB6 = new System.Windows.Forms.TextBox();
            this.BFTB5 = new System.Windows.Forms.TextBox();
            this.BFTB4 = new System.Windows.Forms.TextBox();
            this.BFTB3 = new System.Windows.Forms.TextBox();
            this.BFTB2 = new System.Windows.Forms.TextBox();
            this.BFTB1 = new System.Windows.Forms.TextBox();
            this.TFCB10 = new System.Windows.Forms.ComboBox();
            this.TFCB9 = new System.Windows.Forms.ComboBox();
            this.TFCB8 = new System.Windows.Forms.ComboBox();
            this.TFCB7 = new System.Windows.Forms.ComboBox();
            this.TFCB6 = new System.Windows.Forms.ComboBox();
            this.TFCB5 = new System.Windows.Forms.ComboBox();
            this.TFCB4 = new System.Windows.Forms.ComboBox();
            this.TFCB3 = new System.Windows.Forms.ComboBox();
            this.BFLabel10 = new System.Windows.Forms.Label();
            this.BFLabel9 = new System.Windows.Forms.Label();
            this.BFLabel8 = new System.Windows.Forms.Label();
            this.BFLabel7 = new System.Windows.Forms.Label();
            this.TFCB2 = new System.Windows.Forms.ComboBox();
            this.TFCB1 = new System.Windows.Forms.ComboBox();
            this.BFLabel6 = new System.Windows.Forms.Label();
            this.BFLabel5 = new System.Windows.Forms.Label();
            this.BFLabel4 = new System.Windows.Forms.Label();
            this.BFLabel3 = new System.Windows.Forms.Label();
            this.BFLabel2 = new System.Windows.Forms.Label();
            this.BFLabel1 = new System.Windows.Forms.Label();
            this.DownBtn = new System.Windows.Forms.Button();
            this.UpBtn = new System.Windows.Forms.Button();
            this.SetBtn = new System.Windows.Forms.Button();
            this.CancelBtn = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.ModeCB = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.BhtFileTB = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.BhtFldTB = new System.Windows.Forms.TextBox();
            this.BFieldLabel = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.TableLB = new System.Windows.Forms.ListBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.BFTB10);
            this.panel1.Controls.Add(this.BFTB9);
            this.panel1.Controls.Add(this.BFTB8);
            this.panel1.Controls.Add(this.BFTB7);
            this.panel1.Controls.Add(this.BFTB6);
            this.panel1.Controls.Add(this.BFTB5);
            this.panel1.Controls.Add(this.BFTB4);
            this.panel1.Controls.Add(this.BFTB3);
            this.panel1.Controls.Add(this.BFTB2);
            this.panel1.Controls.Add(this.BFTB1);
            this.panel1.Controls.Add(this.TFCB10);
            this.panel1.Controls.Add(this.TFCB9);
            this.panel1.Controls.Add(this.TFCB8);
            this.panel1.Controls.Add(this.TFCB7);
            this.panel1.Controls.Add(this.TFCB6);
            this.panel1.Controls.Add(this.TFCB5);
            this.panel1.Controls.Add(this.TFCB4);
            this.panel1.Controls.Add(this.TFCB3);
            this.panel1.Controls.Add(this.BFLabel10);
            this.panel1.Controls.Add(this.BFLabel9);
            this.panel1.Controls.Add(this.BFLabel8);
            this.panel1.Controls.Add(this.BFLabel7);
            this.panel1.Controls.Add(this.TFCB2);
            this.panel1.Controls.Add(this.TFCB1);
            this.panel1.Controls.Add(this.BFLabel6);
            this.panel1.Controls.Add(this.BFLabel5);
            this.panel1.Controls.Add(this.BFLabel4);
            this.panel1.Controls.Add(this.BFLabel3);
            this.panel1.Controls.Add(this.BFLabel2);
            this.panel1.Controls.Add(this.BFLabel1);
            this.panel1.Controls.Add(this.DownBtn);
            this.panel1.Controls.Add(this.UpBtn);
            this.panel1.Location = new System.Drawing.Point(210, 28);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(243, 210);
            this.panel1.TabIndex = 4;
            // 
            // BFTB10
            // 
            this.BFTB10.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB10.Location = new System.Drawing.Point(40, 184);
            this.BFTB10.MaxLength = 4;
            this.BFTB10.Name = "BFTB10";
            this.BFTB10.Size = new System.Drawing.Size(34, 19);
            this.BFTB10.TabIndex = 23;
            this.BFTB10.Text = "1";
            this.BFTB10.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB10.Visible = false;
            this.BFTB10.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB10.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB10.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB9
            // 
            this.BFTB9.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB9.Location = new System.Drawing.Point(40, 164);
            this.BFTB9.MaxLength = 4;
            this.BFTB9.Name = "BFTB9";
            this.BFTB9.Size = new System.Drawing.Size(34, 19);
            this.BFTB9.TabIndex = 21;
            this.BFTB9.Text = "1";
            this.BFTB9.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB9.Visible = false;
            this.BFTB9.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB9.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB9.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB8
            // 
            this.BFTB8.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB8.Location = new System.Drawing.Point(40, 144);
            this.BFTB8.MaxLength = 4;
            this.BFTB8.Name = "BFTB8";
            this.BFTB8.Size = new System.Drawing.Size(34, 19);
            this.BFTB8.TabIndex = 19;
            this.BFTB8.Text = "1";
            this.BFTB8.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB8.Visible = false;
            this.BFTB8.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB8.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB8.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB7
            // 
            this.BFTB7.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB7.Location = new System.Drawing.Point(40, 124);
            this.BFTB7.MaxLength = 4;
            this.BFTB7.Name = "BFTB7";
            this.BFTB7.Size = new System.Drawing.Size(34, 19);
            this.BFTB7.TabIndex = 17;
            this.BFTB7.Text = "1";
            this.BFTB7.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB7.Visible = false;
            this.BFTB7.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB7.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB7.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB6
            // 
            this.BFTB6.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB6.Location = new System.Drawing.Point(40, 104);
            this.BFTB6.MaxLength = 4;
            this.BFTB6.Name = "BFTB6";
            this.BFTB6.Size = new System.Drawing.Size(34, 19);
            this.BFTB6.TabIndex = 15;
            this.BFTB6.Text = "1";
            this.BFTB6.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB6.Visible = false;
            this.BFTB6.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB6.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB5
            // 
            this.BFTB5.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB5.Location = new System.Drawing.Point(40, 84);
            this.BFTB5.MaxLength = 4;
            this.BFTB5.Name = "BFTB5";
            this.BFTB5.Size = new System.Drawing.Size(34, 19);
            this.BFTB5.TabIndex = 13;
            this.BFTB5.Text = "1";
            this.BFTB5.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB5.Visible = false;
            this.BFTB5.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB4
            // 
            this.BFTB4.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB4.Location = new System.Drawing.Point(40, 64);
            this.BFTB4.MaxLength = 4;
            this.BFTB4.Name = "BFTB4";
            this.BFTB4.Size = new System.Drawing.Size(34, 19);
            this.BFTB4.TabIndex = 11;
            this.BFTB4.Text = "1";
            this.BFTB4.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB4.Visible = false;
            this.BFTB4.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB3
            // 
            this.BFTB3.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB3.Location = new System.Drawing.Point(40, 44);
            this.BFTB3.MaxLength = 4;
            this.BFTB3.Name = "BFTB3";
            this.BFTB3.Size = new System.Drawing.Size(34, 19);
            this.BFTB3.TabIndex = 9;
            this.BFTB3.Text = "1";
            this.BFTB3.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB3.Visible = false;
            this.BFTB3.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB2
            // 
            this.BFTB2.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB2.Location = new System.Drawing.Point(40, 24);
            this.BFTB2.MaxLength = 4;
            this.BFTB2.Name = "BFTB2";
            this.BFTB2.Size = new System.Drawing.Size(34, 19);
            this.BFTB2.TabIndex = 7;
            this.BFTB2.Text = "1";
            this.BFTB2.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB2.Visible = false;
            this.BFTB2.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // BFTB1
            // 
            this.BFTB1.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BFTB1.Location = new System.Drawing.Point(40, 4);
            this.BFTB1.MaxLength = 4;
            this.BFTB1.Name = "BFTB1";
            this.BFTB1.Size = new System.Drawing.Size(34, 19);
            this.BFTB1.TabIndex = 5;
            this.BFTB1.Text = "1";
            this.BFTB1.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BFTB1.TextChanged += new System.EventHandler(this.BFTB1_TextChanged);
            this.BFTB1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BFTB1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BFTB1_KeyPress);
            // 
            // TFCB10
            // 
            this.TFCB10.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB10.FormattingEnabled = true;
            this.TFCB10.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB10.Location = new System.Drawing.Point(90, 184);
            this.TFCB10.Name = "TFCB10";
            this.TFCB10.Size = new System.Drawing.Size(127, 20);
            this.TFCB10.TabIndex = 24;
            this.TFCB10.Visible = false;
            this.TFCB10.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB10.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB10.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB9
            // 
            this.TFCB9.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB9.FormattingEnabled = true;
            this.TFCB9.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB9.Location = new System.Drawing.Point(90, 164);
            this.TFCB9.Name = "TFCB9";
            this.TFCB9.Size = new System.Drawing.Size(127, 20);
            this.TFCB9.TabIndex = 22;
            this.TFCB9.Visible = false;
            this.TFCB9.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB9.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB9.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB8
            // 
            this.TFCB8.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB8.FormattingEnabled = true;
            this.TFCB8.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB8.Location = new System.Drawing.Point(90, 144);
            this.TFCB8.Name = "TFCB8";
            this.TFCB8.Size = new System.Drawing.Size(127, 20);
            this.TFCB8.TabIndex = 20;
            this.TFCB8.Visible = false;
            this.TFCB8.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB8.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB8.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB7
            // 
            this.TFCB7.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB7.FormattingEnabled = true;
            this.TFCB7.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB7.Location = new System.Drawing.Point(90, 124);
            this.TFCB7.Name = "TFCB7";
            this.TFCB7.Size = new System.Drawing.Size(127, 20);
            this.TFCB7.TabIndex = 18;
            this.TFCB7.Visible = false;
            this.TFCB7.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB7.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB7.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB6
            // 
            this.TFCB6.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB6.FormattingEnabled = true;
            this.TFCB6.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB6.Location = new System.Drawing.Point(90, 104);
            this.TFCB6.Name = "TFCB6";
            this.TFCB6.Size = new System.Drawing.Size(127, 20);
            this.TFCB6.TabIndex = 16;
            this.TFCB6.Visible = false;
            this.TFCB6.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB6.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB6.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB5
            // 
            this.TFCB5.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB5.FormattingEnabled = true;
            this.TFCB5.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB5.Location = new System.Drawing.Point(90, 84);
            this.TFCB5.Name = "TFCB5";
            this.TFCB5.Size = new System.Drawing.Size(127, 20);
            this.TFCB5.TabIndex = 14;
            this.TFCB5.Visible = false;
            this.TFCB5.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB5.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB5.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB4
            // 
            this.TFCB4.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB4.FormattingEnabled = true;
            this.TFCB4.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB4.Location = new System.Drawing.Point(90, 64);
            this.TFCB4.Name = "TFCB4";
            this.TFCB4.Size = new System.Drawing.Size(127, 20);
            this.TFCB4.TabIndex = 12;
            this.TFCB4.Visible = false;
            this.TFCB4.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB4.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB4.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB3
            // 
            this.TFCB3.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB3.FormattingEnabled = true;
            this.TFCB3.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB3.Location = new System.Drawing.Point(90, 44);
            this.TFCB3.Name = "TFCB3";
            this.TFCB3.Size = new System.Drawing.Size(127, 20);
            this.TFCB3.TabIndex = 10;
            this.TFCB3.Visible = false;
            this.TFCB3.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB3.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB3.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // BFLabel10
            // 
            this.BFLabel10.AutoSize = true;
            this.BFLabel10.Location = new System.Drawing.Point(10, 190);
            this.BFLabel10.Name = "BFLabel10";
            this.BFLabel10.Size = new System.Drawing.Size(17, 12);
            this.BFLabel10.TabIndex = 34;
            this.BFLabel10.Text = "10";
            this.BFLabel10.Visible = false;
            // 
            // BFLabel9
            // 
            this.BFLabel9.AutoSize = true;
            this.BFLabel9.Location = new System.Drawing.Point(10, 170);
            this.BFLabel9.Name = "BFLabel9";
            this.BFLabel9.Size = new System.Drawing.Size(11, 12);
            this.BFLabel9.TabIndex = 33;
            this.BFLabel9.Text = "9";
            this.BFLabel9.Visible = false;
            // 
            // BFLabel8
            // 
            this.BFLabel8.AutoSize = true;
            this.BFLabel8.Location = new System.Drawing.Point(10, 150);
            this.BFLabel8.Name = "BFLabel8";
            this.BFLabel8.Size = new System.Drawing.Size(11, 12);
            this.BFLabel8.TabIndex = 32;
            this.BFLabel8.Text = "8";
            this.BFLabel8.Visible = false;
            // 
            // BFLabel7
            // 
            this.BFLabel7.AutoSize = true;
            this.BFLabel7.Location = new System.Drawing.Point(10, 130);
            this.BFLabel7.Name = "BFLabel7";
            this.BFLabel7.Size = new System.Drawing.Size(11, 12);
            this.BFLabel7.TabIndex = 31;
            this.BFLabel7.Text = "7";
            this.BFLabel7.Visible = false;
            // 
            // TFCB2
            // 
            this.TFCB2.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB2.FormattingEnabled = true;
            this.TFCB2.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB2.Location = new System.Drawing.Point(90, 24);
            this.TFCB2.Name = "TFCB2";
            this.TFCB2.Size = new System.Drawing.Size(127, 20);
            this.TFCB2.TabIndex = 8;
            this.TFCB2.Visible = false;
            this.TFCB2.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB2.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB2.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // TFCB1
            // 
            this.TFCB1.Cursor = System.Windows.Forms.Cursors.Hand;
            this.TFCB1.FormattingEnabled = true;
            this.TFCB1.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TFCB1.Location = new System.Drawing.Point(90, 4);
            this.TFCB1.Name = "TFCB1";
            this.TFCB1.Size = new System.Drawing.Size(127, 20);
            this.TFCB1.TabIndex = 6;
            this.TFCB1.Visible = false;
            this.TFCB1.SelectedIndexChanged += new System.EventHandler(this.TFCB1_SelectedIndexChanged);
            this.TFCB1.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TFCB1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // BFLabel6
            // 
            this.BFLabel6.AutoSize = true;
            this.BFLabel6.Location = new System.Drawing.Point(10, 110);
            this.BFLabel6.Name = "BFLabel6";
            this.BFLabel6.Size = new System.Drawing.Size(11, 12);
            this.BFLabel6.TabIndex = 28;
            this.BFLabel6.Text = "6";
            this.BFLabel6.Visible = false;
            // 
            // BFLabel5
            // 
            this.BFLabel5.AutoSize = true;
            this.BFLabel5.Location = new System.Drawing.Point(10, 90);
            this.BFLabel5.Name = "BFLabel5";
            this.BFLabel5.Size = new System.Drawing.Size(11, 12);
            this.BFLabel5.TabIndex = 27;
            this.BFLabel5.Text = "5";
            this.BFLabel5.Visible = false;
            // 
            // BFLabel4
            // 
            this.BFLabel4.AutoSize = true;
            this.BFLabel4.Location = new System.Drawing.Point(10, 70);
            this.BFLabel4.Name = "BFLabel4";
            this.BFLabel4.Size = new System.Drawing.Size(11, 12);
            this.BFLabel4.TabIndex = 26;
            this.BFLabel4.Text = "4";
            this.BFLabel4.Visible = false;
            // 
            // BFLabel3
            // 
            this.BFLabel3.AutoSize = true;
            this.BFLabel3.Location = new System.Drawing.Point(10, 50);
            this.BFLabel3.Name = "BFLabel3";
            this.BFLabel3.Size = new System.Drawing.Size(11, 12);
            this.BFLabel3.TabIndex = 25;
            this.BFLabel3.Text = "3";
            this.BFLabel3.Visible = false;
            // 
            // BFLabel2
            // 
            this.BFLabel2.AutoSize = true;
            this.BFLabel2.Location = new System.Drawing.Point(10, 30);
            this.BFLabel2.Name = "BFLabel2";
            this.BFLabel2.Size = new System.Drawing.Size(11, 12);
            this.BFLabel2.TabIndex = 24;
            this.BFLabel2.Text = "2";
            this.BFLabel2.Visible = false;
            // 
            // BFLabel1
            // 
            this.BFLabel1.AutoSize = true;
            this.BFLabel1.Location = new System.Drawing.Point(10, 10);
            this.BFLabel1.Name = "BFLabel1";
            this.BFLabel1.Size = new System.Drawing.Size(11, 12);
            this.BFLabel1.TabIndex = 23;
            this.BFLabel1.Text = "1";
            this.BFLabel1.Visible = false;
            // 
            // DownBtn
            // 
            this.DownBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.DownBtn.Enabled = false;
            this.DownBtn.Location = new System.Drawing.Point(218, 185);
            this.DownBtn.Name = "DownBtn";
            this.DownBtn.Size = new System.Drawing.Size(20, 20);
            this.DownBtn.TabIndex = 26;
            this.DownBtn.TabStop = false;
            this.DownBtn.Text = "▼";
            this.DownBtn.UseVisualStyleBackColor = true;
            this.DownBtn.Click += new System.EventHandler(this.DownBtn_Click);
            // 
            // UpBtn
            // 
            this.UpBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.UpBtn.Enabled = false;
            this.UpBtn.Location = new System.Drawing.Point(218, 3);
            this.UpBtn.Name = "UpBtn";
            this.UpBtn.Size = new System.Drawing.Size(20, 20);
            this.UpBtn.TabIndex = 25;
            this.UpBtn.TabStop = false;
            this.UpBtn.Text = "▲";
            this.UpBtn.UseVisualStyleBackColor = true;
            this.UpBtn.Click += new System.EventHandler(this.UpBtn_Click);
            // 
            // SetBtn
            // 
            this.SetBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SetBtn.Location = new System.Drawing.Point(10, 218);
            this.SetBtn.Name = "SetBtn";
            this.SetBtn.Size = new System.Drawing.Size(50, 20);
            this.SetBtn.TabIndex = 27;
            this.SetBtn.Text = "登録";
            this.SetBtn.UseVisualStyleBackColor = true;
            this.SetBtn.Click += new System.EventHandler(this.SetBtn_Click);
            // 
            // CancelBtn
            // 
            this.CancelBtn.Cursor = System.Windows.Forms.Cursors.Hand;
            this.CancelBtn.Location = new System.Drawing.Point(140, 218);
            this.CancelBtn.Name = "CancelBtn";
            this.CancelBtn.Size = new System.Drawing.Size(50, 20);
            this.CancelBtn.TabIndex = 28;
            this.CancelBtn.Text = "取消";
            this.CancelBtn.UseVisualStyleBackColor = true;
            this.CancelBtn.Click += new System.EventHandler(this.CancelBtn_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 60);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(67, 12);
            this.label2.TabIndex = 33;
            this.label2.Text = "保存テーブル";
            // 
            // ModeCB
            // 
            this.ModeCB.Cursor = System.Windows.Forms.Cursors.Hand;
            this.ModeCB.DropDownHeight = 240;
            this.ModeCB.DropDownWidth = 200;
            this.ModeCB.FormattingEnabled = true;
            this.ModeCB.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.ModeCB.IntegralHeight = false;
            this.ModeCB.ItemHeight = 12;
            this.ModeCB.Items.AddRange(new object[] {
            "BHT -->> ﾃｰﾌﾞﾙ",
            "BHT <<-- ﾃｰﾌﾞﾙ",
            "BHT <<-->> ﾃｰﾌﾞﾙ"});
            this.ModeCB.Location = new System.Drawing.Point(84, 199);
            this.ModeCB.Name = "ModeCB";
            this.ModeCB.Size = new System.Drawing.Size(120, 20);
            this.ModeCB.TabIndex = 1;
            this.ModeCB.Visible = false;
            this.ModeCB.SelectedIndexChanged += new System.EventHandler(this.ModeCB_SelectedIndexChanged);
            this.ModeCB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.ModeCB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(6, 10);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(56, 12);
            this.label3.TabIndex = 30;
            this.label3.Text = "BHTﾌｧｲﾙ";
            // 
            // BhtFileTB
            // 
            this.BhtFileTB.CharacterCasing = System.Windows.Forms.CharacterCasing.Upper;
            this.BhtFileTB.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BhtFileTB.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BhtFileTB.Location = new System.Drawing.Point(84, 4);
            this.BhtFileTB.MaxLength = 12;
            this.BhtFileTB.Name = "BhtFileTB";
            this.BhtFileTB.Size = new System.Drawing.Size(120, 19);
            this.BhtFileTB.TabIndex = 0;
            this.BhtFileTB.TextChanged += new System.EventHandler(this.BhtFileTB_TextChanged);
            this.BhtFileTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BhtFileTB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BhtFileTB_KeyPress);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(6, 34);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(77, 12);
            this.label4.TabIndex = 32;
            this.label4.Text = "BHTﾌｨｰﾙﾄﾞ数";
            // 
            // BhtFldTB
            // 
            this.BhtFldTB.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.BhtFldTB.Location = new System.Drawing.Point(84, 28);
            this.BhtFldTB.MaxLength = 2;
            this.BhtFldTB.Name = "BhtFldTB";
            this.BhtFldTB.Size = new System.Drawing.Size(50, 19);
            this.BhtFldTB.TabIndex = 2;
            this.BhtFldTB.Text = "1";
            this.BhtFldTB.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.BhtFldTB.TextChanged += new System.EventHandler(this.BhtFldTB_TextChanged);
            this.BhtFldTB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            this.BhtFldTB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.BhtFldTB_KeyPress);
            // 
            // BFieldLabel
            // 
            this.BFieldLabel.AutoSize = true;
            this.BFieldLabel.Location = new System.Drawing.Point(216, 2);
            this.BFieldLabel.Name = "BFieldLabel";
            this.BFieldLabel.Size = new System.Drawing.Size(74, 24);
            this.BFieldLabel.TabIndex = 34;
            this.BFieldLabel.Text = "ＢＨＴフィールド\r\n No      桁数";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(310, 2);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(109, 24);
            this.label6.TabIndex = 35;
            this.label6.Text = "  Ａｃｃｅｓｓﾃﾞｰﾀﾍﾞｰｽ\r\nﾃｰﾌﾞﾙの対応ﾌｨｰﾙﾄﾞ";
            // 
            // TableLB
            // 
            this.TableLB.FormattingEnabled = true;
            this.TableLB.ImeMode = System.Windows.Forms.ImeMode.Off;
            this.TableLB.ItemHeight = 12;
            this.TableLB.Location = new System.Drawing.Point(8, 74);
            this.TableLB.Name = "TableLB";
            this.TableLB.Size = new System.Drawing.Size(196, 124);
            this.TableLB.TabIndex = 3;
            this.TableLB.SelectedIndexChanged += new System.EventHandler(this.TableLB_SelectedIndexChanged);
            this.TableLB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.KeyPress0);
            this.TableLB.KeyDown += new System.Windows.Forms.KeyEventHandler(this.KeyDown0);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 203);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(53, 12);
            this.label1.TabIndex = 31;
            this.label1.Text = "通信方向";
            this.label1.Visible = false;
            // 
            // TourokuForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(458, 242);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.TableLB);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.BFieldLabel);
            this.Controls.Add(this.BhtFldTB);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.BhtFileTB);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.ModeCB);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.CancelBtn);
            this.Controls.Add(this.SetBtn);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "TourokuForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "対応テーブル/フィールド登録";
            this.TopMost = true;
            this.Load += new System.EventHandler(this.TourokuForm_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TourokuForm_FormClosed);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TourokuForm_FormClosing);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label BFieldLabel;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.TextBox BhtFileTB;
        private System.Windows.Forms.ComboBox ModeCB;
        private System.Windows.Forms.TextBox BhtFldTB;
        private System.Windows.Forms.ListBox TableLB;
        private System.Windows.Forms.Label BFLabel1;
        private System.Windows.Forms.Label BFLabel2;
        private System.Windows.Forms.Label BFLabel3;
        private System.Windows.Forms.Label BFLabel4;
        private System.Windows.Forms.Label BFLabel5;
        private System.Windows.Forms.Label BFLabel6;
        private System.Windows.Forms.Label BFLabel7;
        private System.Windows.Forms.Label BFLabel8;
        private System.Windows.Forms.Label BFLabel9;
        private System.Windows.Forms.Label BFLabel10;
        private System.Windows.Forms.TextBox BFTB1;
        private System.Windows.Forms.TextBox BFTB2;
        private System.Windows.Forms.TextBox BFTB3;
        private System.Windows.Forms.TextBox BFTB4;
        private System.Windows.Forms.TextBox BFTB5;
        private System.Windows.Forms.TextBox BFTB6;
        private System.Windows.Forms.TextBox BFTB7;
        private System.Windows.Forms.TextBox BFTB8;
        private System.Windows.Forms.TextBox BFTB9;
        private System.Windows.Forms.TextBox BFTB10;
        private System.Windows.Forms.ComboBox TFCB1;
        private System.Windows.Forms.ComboBox TFCB2;
        private System.Windows.Forms.ComboBox TFCB3;
        private System.Windows.Forms.ComboBox TFCB4;
        private System.Windows.Forms.ComboBox TFCB5;
        private System.Windows.Forms.ComboBox TFCB6;
        private System.Windows.Forms.ComboBox TFCB7;
        private System.Windows.Forms.ComboBox TFCB8;
        private System.Windows.Forms.ComboBox TFCB9;
        private System.Windows.Forms.ComboBox TFCB10;
        private System.Windows.Forms.Button SetBtn;
        private System.Windows.Forms.Button CancelBtn;
        private System.Windows.Forms.Button UpBtn;
        private System.Windows.Forms.Button DownBtn;
    }
}
