/*
 * Provides a dialog for editing the list of BHT file to table transfer settings held in a
 * CommitDat array. The caller supplies the array and the connection, and sets SetCount before the
 * dialog is shown. SetCount marks how many leading array slots are in use, and the list view rows
 * are kept in the same order as those slots. The add and edit buttons hand a working CommitDat to
 * TourokuForm and keep it only if it comes back with a BHT file name. The load and save buttons
 * read or write the whole array as a .cnf file.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using input;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;

namespace BhtTcpCom
{
    public class SetDataBaseForm : Form
    {
        /// <summary>
        /// Child dialog that fills in one entry, created anew for each add or edit.
        /// </summary>
        TourokuForm ParaSetForm;

        /// <summary>
        /// Must be set by the caller before Load runs, because Load lists only CDat[0] to
        /// CDat[SetCount - 1].
        /// </summary>
        public int SetCount = 0;              //ＰＣ設定数
        /// <summary>
        /// Connection received from the caller, passed on to TourokuForm, and closed when this form
        /// is disposed.
        /// </summary>
        OleDbConnection dbcn = null;
        System.Data.DataTable dt = null;
        /// <summary>
        /// Start folder for the open and save dialogs; after each confirmed dialog it becomes the
        /// chosen file's folder.
        /// </summary>
        string CdfFolder;

        /// <summary>
        /// Array owned by the caller and edited in place, so changes are visible to the caller
        /// after the form closes; index i matches list row i.
        /// </summary>
        CommitData.CommitDat[] CDat;
        /// <summary>
        /// Scratch row shared by SetDspComit and the edit and delete handlers.
        /// </summary>
        ListViewItem ListItem;

        private System.Windows.Forms.ListView SetTransLV;
        private System.Windows.Forms.ColumnHeader BHTﾌｧｲﾙ;
        private System.Windows.Forms.ColumnHeader 通信方向;
        private System.Windows.Forms.ColumnHeader 保存ﾃｰﾌﾞﾙ;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tpEndBtn;
        private System.Windows.Forms.ToolStripButton tpLoadBtn;
        private System.Windows.Forms.ToolStripButton tpSaveBtn;
        private System.Windows.Forms.ToolStripButton tpAddBtn;
        private System.Windows.Forms.ToolStripButton tpEditBtn;
        private System.Windows.Forms.ToolStripButton tpDelBtn;
        private System.Windows.Forms.OpenFileDialog openFileDialog1;
        private System.Windows.Forms.SaveFileDialog saveFileDialog1;
        private System.Windows.Forms.Timer timer1;
        private System.ComponentModel.IContainer components;

        //---------------------------------------------------------------
        public SetDataBaseForm(OleDbConnection cn, System.Data.DataTable t,CommitData.CommitDat[] SD,string cdf)
        {
            InitializeComponent();

            dbcn = cn;
            dt = t;
            CDat = SD;
            CdfFolder = cdf;
            //---------------------------------------------------------------
        }

        //---------------------------------------------------------------
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.SetTransLV = new System.Windows.Forms.ListView();
            this.BHTﾌｧｲﾙ = new System.Windows.Forms.ColumnHeader();
            this.通信方向 = new System.Windows.Forms.ColumnHeader();
            this.保存ﾃｰﾌﾞﾙ = new System.Windows.Forms.ColumnHeader();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tpEndBtn = new System.Windows.Forms.ToolStripButton();
            this.tpLoadBtn = new System.Windows.Forms.ToolStripButton();
            this.tpSaveBtn = new System.Windows.Forms.ToolStripButton();
            this.tpDelBtn = new System.Windows.Forms.ToolStripButton();
            this.tpEditBtn = new System.Windows.Forms.ToolStripButton();
            this.tpAddBtn = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer1
            // 
            this.timer1.Interval = 5000;
            // 
            // SetTransLV
            // 
            this.SetTransLV.BackgroundImageTiled = true;
            this.SetTransLV.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.SetTransLV.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.BHTﾌｧｲﾙ,
            this.通信方向,
            this.保存ﾃｰﾌﾞﾙ});
            this.SetTransLV.Cursor = System.Windows.Forms.Cursors.Hand;
            this.SetTransLV.FullRowSelect = true;
            this.SetTransLV.GridLines = true;
            this.SetTransLV.Location = new System.Drawing.Point(2, 26);
            this.SetTransLV.MultiSelect = false;
            this.SetTransLV.Name = "SetTransLV";
            this.SetTransLV.Size = new System.Drawing.Size(352, 180);
            this.SetTransLV.TabIndex = 1;
            this.SetTransLV.UseCompatibleStateImageBehavior = false;
            this.SetTransLV.View = System.Windows.Forms.View.Details;
            this.SetTransLV.SelectedIndexChanged += new System.EventHandler(this.SetTransLV_SelectedIndexChanged);
            // 
            // BHTﾌｧｲﾙ
            // 
            this.BHTﾌｧｲﾙ.Text = "BHTﾌｧｲﾙ";
            this.BHTﾌｧｲﾙ.Width = 80;
            // 
            // 通信方向
            // 
            this.通信方向.Text = "通信方向";
            this.通信方向.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            this.通信方向.Width = 63;
            // 
            // 保存ﾃｰﾌﾞﾙ
            // 
            this.保存ﾃｰﾌﾞﾙ.Text = "保存ﾃｰﾌﾞﾙ";
            this.保存ﾃｰﾌﾞﾙ.Width = 193;
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.AddExtension = false;
            this.openFileDialog1.Filter = "設定ファイル|*.cnf";
            this.openFileDialog1.Title = "設定ファイルを開く";
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.AddExtension = false;
            this.saveFileDialog1.Filter = "設定ファイル|*.cnf";
            this.saveFileDialog1.Title = "名前を付けて設定ファイルを保存";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tpEndBtn,
            this.tpLoadBtn,
            this.tpSaveBtn,
            this.tpDelBtn,
            this.tpEditBtn,
            this.tpAddBtn});
            this.toolStrip1.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(356, 25);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tpEndBtn
            // 
            this.tpEndBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpEndBtn.DoubleClickEnabled = true;
            this.tpEndBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpEndBtn.Name = "tpEndBtn";
            this.tpEndBtn.Size = new System.Drawing.Size(36, 22);
            this.tpEndBtn.Text = "終了";
            this.tpEndBtn.Click += new System.EventHandler(this.tpEndBtn_Click);
            // 
            // tpLoadBtn
            // 
            this.tpLoadBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpLoadBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpLoadBtn.Name = "tpLoadBtn";
            this.tpLoadBtn.Size = new System.Drawing.Size(84, 22);
            this.tpLoadBtn.Text = "設定読み込み";
            this.tpLoadBtn.Click += new System.EventHandler(this.tpLoadBtn_Click);
            // 
            // tpSaveBtn
            // 
            this.tpSaveBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpSaveBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpSaveBtn.Name = "tpSaveBtn";
            this.tpSaveBtn.Size = new System.Drawing.Size(108, 22);
            this.tpSaveBtn.Text = "名前を付けて保存";
            this.tpSaveBtn.Click += new System.EventHandler(this.tpSaveBtn_Click);
            // 
            // tpDelBtn
            // 
            this.tpDelBtn.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tpDelBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpDelBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpDelBtn.Name = "tpDelBtn";
            this.tpDelBtn.Size = new System.Drawing.Size(36, 22);
            this.tpDelBtn.Text = "削除";
            this.tpDelBtn.Click += new System.EventHandler(this.tpDelBtn_Click);
            // 
            // tpEditBtn
            // 
            this.tpEditBtn.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tpEditBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpEditBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpEditBtn.Name = "tpEditBtn";
            this.tpEditBtn.Size = new System.Drawing.Size(36, 22);
            this.tpEditBtn.Text = "編集";
            this.tpEditBtn.Click += new System.EventHandler(this.tpEditBtn_Click);
            // 
            // tpAddBtn
            // 
            this.tpAddBtn.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tpAddBtn.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.tpAddBtn.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tpAddBtn.Name = "tpAddBtn";
            this.tpAddBtn.Size = new System.Drawing.Size(36, 22);
            this.tpAddBtn.Text = "追加";
            this.tpAddBtn.Click += new System.EventHandler(this.tpAddBtn_Click);
            // 
            // SetDataBaseForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(356, 207);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.SetTransLV);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "SetDataBaseForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Tag = "";
            this.Text = "データ受信Accessテーブル設定";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.SetDataBaseForm_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.SetDataBaseForm_FormClosed);
            this.Load += new System.EventHandler(this.SetDataBaseForm_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        //---------------------------------------------------------------
        private void SetDataBaseForm_Load(object sender, EventArgs e)
        {
            // With no entries there is nothing to select, so edit and delete start disabled.
            if (SetCount > 0)
            {
                for (int i = 0; i < SetCount; ++i )
                {
                    SetDspComit(CDat[i],-1);
                }
                // Selecting row 0 raises SelectedIndexChanged, which enables edit and delete.
                SetTransLV.Items[0].Selected = true;
            }
            else
            {
                tpEditBtn.Enabled = false;
                tpDelBtn.Enabled = false;
            }
        }

        //---------------------------------------------------------------
        protected override void Dispose(bool disposing)
        {
            // Both branches close the connection; only an explicit dispose also releases the
            // designer components.
            if (disposing)
            {
                try
                {
                    DisposeAll();
                }
                finally
                {
                    // The finally block makes the base dispose run even if closing the connection
                    // throws.
                    base.Dispose(true);
                }
            }
            else
            {
                try
                {
                    DispData();
                }
                finally
                {
                    base.Dispose(false);
                }
            }
        }

        //---------------------------------------------------------------
        private void DisposeAll()
        {
            DispData();

            if (components != null)
            {
                components.Dispose();
            }
        }

        //---------------------------------------------------------------
        private void DispData()
        {
            // Closes the connection shared with the caller, so the caller cannot use it after this
            // form is disposed without reopening it.
            dbcn.Close();
        }

        //---------------------------------------------------------------
        private void SetDataBaseForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing with zero entries asks for confirmation, and choosing Cancel keeps the form
            // open.
            if (SetCount < 1)
            {
                if (MessageBox.Show("設定がありません。\n終了してもいいですか？", this.Text,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                        == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        //---------------------------------------------------------------
        private void SetDataBaseForm_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        //---------------------------------------------------------------------
        private void tpEndBtn_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        //---------------------------------------------------------------------
        private void tpLoadBtn_Click(object sender, EventArgs e)
        {
            openFileDialog1.InitialDirectory = CdfFolder;
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                CdfFolder = Path.GetDirectoryName(openFileDialog1.FileName);
                // SetCount takes the value returned by the read, and the list is rebuilt from the
                // array to match it.
                SetCount = CCommitPara.UseCdfRead(openFileDialog1.FileName, CDat, SetCount);
                SetTransLV.Items.Clear();
                if (SetCount > 0)
                {
                    for (int i = 0; i < SetCount; ++i)
                    {
                        SetDspComit(CDat[i], -1);
                    }
                    SetTransLV.Items[0].Selected = true;
                    tpEditBtn.Enabled = true;
                    tpDelBtn.Enabled = true;
                }
                else
                {
                    tpEditBtn.Enabled = false;
                    tpDelBtn.Enabled = false;
                }
            }
        }

        //--------------------------------------------------------------------
        private void tpSaveBtn_Click(object sender, EventArgs e)
        {
            saveFileDialog1.InitialDirectory = CdfFolder;

            if (saveFileDialog1.ShowDialog() == DialogResult.OK)
            {
                CdfFolder = Path.GetDirectoryName(saveFileDialog1.FileName);
                // Writes the first SetCount entries of the array to the chosen file.
                CCommitPara.CdfWrite(saveFileDialog1.FileName, CDat, SetCount);
            }
        }

        //---------------------------------------------------------------
        private void SetDspComit(CommitData.CommitDat DspDat,int index)
        {
            // Builds one row with the BHT file name, an arrow for the mode and the table name; OUT
            // shows "<<--", INOUT shows "<<-->>", and any other mode shows "-->>".
            ListItem = new ListViewItem(DspDat.BhtFName);

            switch (DspDat.Mode)
            {
                case (int)CommitData.MODE.OUT:
                    ListItem.SubItems.Add("<<--");
                    break;
                case (int)CommitData.MODE.INOUT:
                    ListItem.SubItems.Add("<<-->>");
                    break;
                default:
                    ListItem.SubItems.Add("-->>");
                    break;
            }

            ListItem.SubItems.Add(DspDat.TableName);

            // The index argument picks the placement: -2 appends the row and selects it, -1
            // appends it unselected (used for bulk listing), and 0 or more replaces the row at
            // that position and selects it.
            if (index == -2)
            {
                ListItem.Selected = true;
                SetTransLV.Items.Add(ListItem);
            }
            else if (index == -1)
            {
                SetTransLV.Items.Add(ListItem);
            }
            else
            {
                // The old row is removed and the new one inserted at the same position, so the row
                // order still matches CDat.
                SetTransLV.Items.RemoveAt(index);
                ListItem.Selected = true;
                SetTransLV.Items.Insert(index, ListItem);
            }
        }

        //---------------------------------------------------------------------
        private void tpAddBtn_Click(object sender, EventArgs e)
        {
            // Adding is refused once 20 or more entries exist, so CDat[SetCount] below stays
            // inside that range.
            if (SetCount >= 20)
            {
                MessageBox.Show("登録は最大50までです", this.Text,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                CommitData.CommitDat dat = new CommitData.CommitDat();

                // The form is hidden while the modal child dialog is open and shown again when it
                // returns.
                this.Visible = false;

                ParaSetForm = new TourokuForm(dbcn, dt, CDat, dat, -1);

                // The child dialog gets the current count, which the edit path does not pass.
                ParaSetForm.SetCount = SetCount;
                ParaSetForm.ShowDialog();

                this.Visible = true;

                // An empty BHT file name after the dialog means nothing is added; a filled one is
                // stored in the next free slot.
                if (!string.IsNullOrEmpty(dat.BhtFName))
                {
                    CDat[SetCount] = dat;
                    SetDspComit(dat,-2);

                    // The post-increment compares the old count. For example, adding to an empty
                    // list tests 0 < 1 and enables edit and delete, then SetCount becomes 1.
                    if (SetCount++ < 1)
                    {
                        tpEditBtn.Enabled = true;
                        tpDelBtn.Enabled = true;
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private void tpEditBtn_Click(object sender, EventArgs e)
        {
            //---------------------------------------------------------------
            if ((SetCount >= 1) && (SetTransLV.SelectedItems.Count >= 1))
            {
                // The row's position is also the CDat index, because rows and array slots share
                // one order.
                ListItem = SetTransLV.SelectedItems[0];
                int index = SetTransLV.Items.IndexOf(ListItem);

                // Edits are made on a copy, so the stored entry changes only if the dialog returns
                // a BHT file name.
                CommitData.CommitDat dat = new CommitData.CommitDat();
                dat.Mode = CDat[index].Mode;
                dat.TableName = CDat[index].TableName;
                dat.BhtFName = CDat[index].BhtFName;
                dat.BhtFldCount = CDat[index].BhtFldCount;

                for (int j = 0; j < dat.BhtFldCount; ++j)
                {
                    // Field lengths are copied only for modes whose value is above MODE.IN; for
                    // other modes each length is set to 1. Table field names are always copied.
                    if (dat.Mode > (int)CommitData.MODE.IN)
                    {
                        dat.BhtFldLen[j] = CDat[index].BhtFldLen[j];
                    }
                    else
                    {
                        dat.BhtFldLen[j] = 1;
                    }
                    dat.TableFld[j] = CDat[index].TableFld[j];
                }
                //--------------------------------------------------------------------

                this.Visible = false;

                ParaSetForm = new TourokuForm(dbcn, dt, CDat, dat, index);

                ParaSetForm.ShowDialog();
                this.Visible = true;

                if (!string.IsNullOrEmpty(dat.BhtFName))
                {
                    // The edited copy replaces the slot, and the row at the same index is redrawn
                    // and selected.
                    CDat[index] = dat;

                    SetDspComit(dat, index);
                }
            }
        }

        //---------------------------------------------------------------------
        private void tpDelBtn_Click(object sender, EventArgs e)
        {
            if ((SetCount >= 1) && (SetTransLV.SelectedItems.Count >= 1))
            {
                if (MessageBox.Show("設定を削除してもいいですか？", this.Text,
                        MessageBoxButtons.OKCancel, MessageBoxIcon.Question)
                        != DialogResult.Cancel)
                {
                    ListItem = SetTransLV.SelectedItems[0];
                    int index = SetTransLV.Items.IndexOf(ListItem);

                    SetTransLV.Items.RemoveAt(index);

                    // The removed entry is moved to the end of the used range rather than dropped.
                    // For example, with SetCount 3 and index 0, slots 0 and 1 take the old entries
                    // 1 and 2, and slot 2 holds the removed one.
                    CommitData.CommitDat removed = CDat[index];
                    for (int i = index; i < (SetCount - 1); ++i)
                    {
                        CDat[i] = CDat[i + 1];
                    }
                    CDat[SetCount - 1] = removed;

                    --SetCount;
                    // After the decrement, CDat[SetCount] is the removed entry's new slot, so it
                    // is disposed there.
                    if (CDat[SetCount] != null)
                    {
                        CDat[SetCount].Dispose();
                    }

                    if (SetCount > 0)
                    {
                        int lastindex = SetCount - 1;
                        // The selection stays at the same position, or moves to the new last row
                        // when the deleted row was the last one. For example, deleting index 2 of
                        // 3 selects index 1.
                        if (index > lastindex)
                        {
                            index = lastindex;
                        }
                        SetTransLV.Items[index].Selected = true;
                    }
                    else
                    {
                        tpEditBtn.Enabled = false;
                        tpDelBtn.Enabled = false;
                    }
                }
            }
        }

        //---------------------------------------------------------------------
        private void SetTransLV_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Edit and delete are enabled only while a row is selected.
            if (SetTransLV.SelectedItems.Count > 0)
            {
                tpEditBtn.Enabled = true;
                tpDelBtn.Enabled = true;
            }
            else
            {
                tpEditBtn.Enabled = false;
                tpDelBtn.Enabled = false;
            }
        }
    }
}
