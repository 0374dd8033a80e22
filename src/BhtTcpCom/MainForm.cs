/*
 * A settings window for a TCP receive server, with start, stop and shutdown handling. On load it
 * lists the local IP addresses, restores the saved settings from the current user's registry key,
 * and loads saved commit data when the save type is 3. Start checks the save target and the work
 * folder, then builds a TcpIpListener and hands it the save type, the encoding and the shared
 * CDat/SetCount pair. Stopping is asynchronous: timer2 polls the listener's save thread until it
 * ends. Timer1 repeatedly runs the Module1.qp check. Closing writes CDat to TmpCdfFile and saves
 * the settings back to the registry.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Drawing;
namespace BhtTcpCom
{
	public class MainForm : System.Windows.Forms.Form
	{
		private SetDataBaseForm SdbForm;

		private System.Random rnd;

		private Microsoft.Win32.RegistryKey rkey;

		private string BhtTcpComCSubKey;

		private System.Net.IPHostEntry IpEntry;

		private global::BhtTcpCom.TcpIpListener tcpL;

		private int OldSaveType;

		private string SaveFolder;

		private global::System.Data.OleDb.OleDbConnection dbcn;

		private global::System.Data.DataTable dt;

		private string TmpCdfFile;

		private string CdfFolder;

		private int SetCount;

		/// <summary>
		/// Allocated with 20 entries in the constructor. The same array instance is passed to the
		/// CDF read/write helpers, SetDataBaseForm and the listener, so they all work on shared
		/// data; SetCount travels alongside it.
		/// </summary>
		private global::CommitData.CommitDat[] CDat;

		/// <summary>
		/// Stays false while MainForm_Load sets combo indexes, so SaveTypeCB_SelectedIndexChanged
		/// ignores those changes and does not clear the restored path.
		/// </summary>
		private bool SetFlag;

		private int SampleTime;

		/// <summary>
		/// When this is 1, MainForm_Load ends by calling StartBtn_Click, which starts receiving
		/// immediately.
		/// </summary>
		private int Start;

		private global::System.Text.Encoding saveec;

		private Label label1;

		private Label label2;

		private Label label3;

		private Label label4;

		private Label DSlabel;

		private ComboBox IpAdrCB;

		private TextBox PortTB;

		private ComboBox SaveTypeCB;

		private Button DbSetBtn;

		private TextBox SaveFolderTB;

		private Button StartBtn;

		private Button StopBtn;

		private Button EndBtn;

		private Button SFolderBtn;

		private TextBox WorkFolderTB;

		private Button WFolderBtn;

		private FolderBrowserDialog folderBrowserDialog1;

		private OpenFileDialog openFileDialog1;

		private global::System.ComponentModel.IContainer components;

		private global::System.Windows.Forms.Timer timer1;

		private global::System.Windows.Forms.Timer timer2;

		private OpenFileDialog openFileDialog2;

		private Label 保存文字ｺｰﾄﾞLB;

		private ComboBox 保存文字ｺｰﾄﾞCB;

		public MainForm(int start)
		{
			// Stays true if InitializeComponent or any later step throws, so the finally block
			// disposes the half-built form; the exception still propagates to the caller.
			bool flag = true;
			try
			{
				InitializeComponent();
				rnd = new System.Random();
				SetCount = 0;
				CDat = new CommitData.CommitDat[20];
				dbcn = new OleDbConnection();
				Start = start;
				flag = false;
			}
			finally
			{
				if (flag)
				{
					base.Dispose(true);
				}
			}
		}

		private void DisposeComponents()
		{
			if (components != null)
			{
				components.Dispose();
			}
		}

		private void InitializeComponent()
		{
			components = new global::System.ComponentModel.Container();
			EndBtn = new global::System.Windows.Forms.Button();
			StartBtn = new global::System.Windows.Forms.Button();
			label1 = new global::System.Windows.Forms.Label();
			label2 = new global::System.Windows.Forms.Label();
			PortTB = new global::System.Windows.Forms.TextBox();
			StopBtn = new global::System.Windows.Forms.Button();
			IpAdrCB = new global::System.Windows.Forms.ComboBox();
			DSlabel = new global::System.Windows.Forms.Label();
			SaveFolderTB = new global::System.Windows.Forms.TextBox();
			SFolderBtn = new global::System.Windows.Forms.Button();
			folderBrowserDialog1 = new global::System.Windows.Forms.FolderBrowserDialog();
			timer1 = new global::System.Windows.Forms.Timer(components);
			SaveTypeCB = new global::System.Windows.Forms.ComboBox();
			label4 = new global::System.Windows.Forms.Label();
			timer2 = new global::System.Windows.Forms.Timer(components);
			openFileDialog1 = new global::System.Windows.Forms.OpenFileDialog();
			WorkFolderTB = new global::System.Windows.Forms.TextBox();
			WFolderBtn = new global::System.Windows.Forms.Button();
			label3 = new global::System.Windows.Forms.Label();
			DbSetBtn = new global::System.Windows.Forms.Button();
			openFileDialog2 = new global::System.Windows.Forms.OpenFileDialog();
			保存文字ｺｰﾄﾞLB = new global::System.Windows.Forms.Label();
			保存文字ｺｰﾄﾞCB = new global::System.Windows.Forms.ComboBox();
			SuspendLayout();
			EndBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			EndBtn.Location = new global::System.Drawing.Point(255, 125);
			EndBtn.Name = "EndBtn";
			EndBtn.Size = new global::System.Drawing.Size(55, 24);
			EndBtn.TabIndex = 2;
			EndBtn.Text = "終了";
			EndBtn.UseVisualStyleBackColor = true;
			EndBtn.Click += new global::System.EventHandler(EndBtn_Click);
			StartBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			StartBtn.Location = new global::System.Drawing.Point(5, 125);
			StartBtn.Name = "StartBtn";
			StartBtn.Size = new global::System.Drawing.Size(55, 24);
			StartBtn.TabIndex = 0;
			StartBtn.Text = "スタート";
			StartBtn.UseVisualStyleBackColor = true;
			StartBtn.Click += new global::System.EventHandler(StartBtn_Click);
			label1.AutoSize = true;
			label1.Location = new global::System.Drawing.Point(6, 8);
			label1.Name = "label1";
			label1.Size = new global::System.Drawing.Size(53, 12);
			label1.TabIndex = 11;
			label1.Text = "ＩＰアドレス";
			label2.AutoSize = true;
			label2.Location = new global::System.Drawing.Point(206, 8);
			label2.Name = "label2";
			label2.Size = new global::System.Drawing.Size(57, 12);
			label2.TabIndex = 12;
			label2.Text = "ポート番号";
			PortTB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			PortTB.Location = new global::System.Drawing.Point(265, 4);
			PortTB.Name = "PortTB";
			PortTB.RightToLeft = global::System.Windows.Forms.RightToLeft.Yes;
			PortTB.Size = new global::System.Drawing.Size(47, 19);
			PortTB.TabIndex = 4;
			PortTB.Text = "20000";
			StopBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			StopBtn.Enabled = false;
			StopBtn.Location = new global::System.Drawing.Point(66, 125);
			StopBtn.Name = "StopBtn";
			StopBtn.Size = new global::System.Drawing.Size(55, 24);
			StopBtn.TabIndex = 1;
			StopBtn.Text = "ストップ";
			StopBtn.UseVisualStyleBackColor = true;
			StopBtn.Click += new global::System.EventHandler(StopBtn_Click);
			IpAdrCB.Cursor = global::System.Windows.Forms.Cursors.Hand;
			IpAdrCB.Font = new global::System.Drawing.Font("ＭＳ ゴシック", 9f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 128);
			IpAdrCB.FormattingEnabled = true;
			IpAdrCB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			IpAdrCB.Location = new global::System.Drawing.Point(82, 4);
			IpAdrCB.Name = "IpAdrCB";
			IpAdrCB.Size = new global::System.Drawing.Size(120, 20);
			IpAdrCB.TabIndex = 3;
			IpAdrCB.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(IpAdrCB_KeyPress);
			DSlabel.Location = new global::System.Drawing.Point(4, 56);
			DSlabel.Name = "DSlabel";
			DSlabel.Size = new global::System.Drawing.Size(78, 12);
			DSlabel.TabIndex = 14;
			DSlabel.Text = "保存ﾌｫﾙﾀﾞ-";
			SaveFolderTB.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			SaveFolderTB.Location = new global::System.Drawing.Point(82, 52);
			SaveFolderTB.Name = "SaveFolderTB";
			SaveFolderTB.RightToLeft = global::System.Windows.Forms.RightToLeft.No;
			SaveFolderTB.Size = new global::System.Drawing.Size(184, 19);
			SaveFolderTB.TabIndex = 7;
			SFolderBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			SFolderBtn.Location = new global::System.Drawing.Point(272, 50);
			SFolderBtn.Name = "SFolderBtn";
			SFolderBtn.Size = new global::System.Drawing.Size(40, 20);
			SFolderBtn.TabIndex = 8;
			SFolderBtn.Text = "参照";
			SFolderBtn.UseVisualStyleBackColor = true;
			SFolderBtn.Click += new global::System.EventHandler(SFolderBtn_Click);
			folderBrowserDialog1.Description = "保存フォルダーを設定してください。";
			timer1.Interval = 5000;
			timer1.Tick += new global::System.EventHandler(timer1_Tick);
			SaveTypeCB.Cursor = global::System.Windows.Forms.Cursors.Hand;
			SaveTypeCB.FormattingEnabled = true;
			SaveTypeCB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			SaveTypeCB.Items.AddRange(new object[]
			{
				"固定長データ",
				"カンマ区切りデータ",
				"ｶﾝﾏ区切り(項目ﾃﾞｰﾀを\"で括る)",
				"Accessテーブル"
			});
			SaveTypeCB.Location = new global::System.Drawing.Point(82, 28);
			SaveTypeCB.Name = "SaveTypeCB";
			SaveTypeCB.Size = new global::System.Drawing.Size(181, 20);
			SaveTypeCB.TabIndex = 5;
			SaveTypeCB.SelectedIndexChanged += new global::System.EventHandler(SaveTypeCB_SelectedIndexChanged);
			SaveTypeCB.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(IpAdrCB_KeyPress);
			label4.AllowDrop = true;
			label4.Location = new global::System.Drawing.Point(4, 32);
			label4.Name = "label4";
			label4.Size = new global::System.Drawing.Size(78, 16);
			label4.TabIndex = 13;
			label4.Text = "保存ﾃﾞｰﾀ形式";
			timer2.Tick += new global::System.EventHandler(timer2_Tick);
			openFileDialog1.Filter = "Accessテータ|*.mdb;*.mde;*.accdb";
			WorkFolderTB.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			WorkFolderTB.Location = new global::System.Drawing.Point(82, 100);
			WorkFolderTB.Name = "WorkFolderTB";
			WorkFolderTB.RightToLeft = global::System.Windows.Forms.RightToLeft.No;
			WorkFolderTB.Size = new global::System.Drawing.Size(184, 19);
			WorkFolderTB.TabIndex = 9;
			WFolderBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			WFolderBtn.Location = new global::System.Drawing.Point(272, 100);
			WFolderBtn.Name = "WFolderBtn";
			WFolderBtn.Size = new global::System.Drawing.Size(40, 20);
			WFolderBtn.TabIndex = 10;
			WFolderBtn.Text = "参照";
			WFolderBtn.UseVisualStyleBackColor = true;
			WFolderBtn.Click += new global::System.EventHandler(WFolderBtn_Click);
			label3.Location = new global::System.Drawing.Point(4, 104);
			label3.Name = "label3";
			label3.Size = new global::System.Drawing.Size(78, 12);
			label3.TabIndex = 15;
			label3.Text = "作業ﾌｫﾙﾀﾞｰ";
			DbSetBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			DbSetBtn.Location = new global::System.Drawing.Point(272, 26);
			DbSetBtn.Name = "DbSetBtn";
			DbSetBtn.Size = new global::System.Drawing.Size(40, 20);
			DbSetBtn.TabIndex = 6;
			DbSetBtn.Text = "設定";
			DbSetBtn.UseVisualStyleBackColor = true;
			DbSetBtn.Visible = false;
			DbSetBtn.Click += new global::System.EventHandler(DbSetBtn_Click);
			openFileDialog2.Filter = "Excelデータ|*.xls;*.xlsx";
			保存文字ｺｰﾄﾞLB.Location = new global::System.Drawing.Point(4, 80);
			保存文字ｺｰﾄﾞLB.Name = "保存文字ｺｰﾄﾞLB";
			保存文字ｺｰﾄﾞLB.Size = new global::System.Drawing.Size(78, 12);
			保存文字ｺｰﾄﾞLB.TabIndex = 16;
			保存文字ｺｰﾄﾞLB.Text = "保存文字コ＾ド";
			保存文字ｺｰﾄﾞCB.Cursor = global::System.Windows.Forms.Cursors.Hand;
			保存文字ｺｰﾄﾞCB.FormattingEnabled = true;
			保存文字ｺｰﾄﾞCB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			保存文字ｺｰﾄﾞCB.Items.AddRange(new object[]
			{
				"シフトJIS",
				"UTF-8",
				"UTF-16(Unicode)",
				"IBM290(EBCDIC)"
			});
			保存文字ｺｰﾄﾞCB.Location = new global::System.Drawing.Point(82, 76);
			保存文字ｺｰﾄﾞCB.Name = "保存文字ｺｰﾄﾞCB";
			保存文字ｺｰﾄﾞCB.Size = new global::System.Drawing.Size(100, 20);
			保存文字ｺｰﾄﾞCB.TabIndex = 17;
			AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.None;
			base.AutoSize = true;
			base.ClientSize = new global::System.Drawing.Size(317, 156);
			Controls.Add(保存文字ｺｰﾄﾞCB);
			Controls.Add(保存文字ｺｰﾄﾞLB);
			Controls.Add(DbSetBtn);
			Controls.Add(label3);
			Controls.Add(WFolderBtn);
			Controls.Add(WorkFolderTB);
			Controls.Add(label4);
			Controls.Add(SaveTypeCB);
			Controls.Add(SFolderBtn);
			Controls.Add(SaveFolderTB);
			Controls.Add(DSlabel);
			Controls.Add(IpAdrCB);
			Controls.Add(StopBtn);
			Controls.Add(PortTB);
			Controls.Add(label2);
			Controls.Add(label1);
			Controls.Add(StartBtn);
			Controls.Add(EndBtn);
			FormBorderStyle = global::System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			ImeMode = global::System.Windows.Forms.ImeMode.On;
			MaximizeBox = false;
			base.MinimumSize = new global::System.Drawing.Size(100, 100);
			base.Name = "MainForm";
			ShowIcon = false;
			StartPosition = global::System.Windows.Forms.FormStartPosition.Manual;
			Text = "BhtTcpCom";
			FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(MainForm_FormClosing);
			FormClosed += new global::System.Windows.Forms.FormClosedEventHandler(MainForm_FormClosed);
			Load += new global::System.EventHandler(MainForm_Load);
			ResumeLayout(false);
			PerformLayout();
		}

		private void MainForm_Load(object sender, global::System.EventArgs e)
		{
			SetFlag = false;
			OldSaveType = 0;
			IpEntry = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
			// Combo items are added in AddressList order, so IpAdrCB.SelectedIndex can index
			// IpEntry.AddressList directly when StartBtn_Click builds the endpoint.
			for (int i = 0; i < IpEntry.AddressList.Length; i++)
			{
				IpAdrCB.Items.Add(IpEntry.AddressList[i].ToString());
			}
			IpAdrCB.SelectedIndex = 0;
			SaveTypeCB.SelectedIndex = 0;
			BhtTcpComCSubKey = "Software\\Computer Assist\\BhtTcpCom";
			int posX = 0;
			int posY = 0;
			try
			{
				rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, writable: true);
				if (rkey != null)
				{
					// Any failed cast or read here resets only the position to 1,1. Values already
					// read before the failure stay applied, and the key is still closed
					// afterwards.
					try
					{
						posX = (int)rkey.GetValue("DspX", 1);
						posY = (int)rkey.GetValue("DspY", 1);
						PortTB.Text = (string)rkey.GetValue("Port", "20000");
						int saveType = (int)rkey.GetValue("SaveType", 0);
						// Stored values outside 0..4 fall back to 0.
						if (saveType < 0 || saveType > 4)
						{
							saveType = 0;
						}
						SaveTypeCB.SelectedIndex = saveType;
						OldSaveType = saveType;
						// DspSaveType at the end of Load sets these labels and visibility again
						// from the final index.
						if (SaveTypeCB.SelectedIndex < 3)
						{
							DSlabel.Text = "保存ﾌｫﾙﾀﾞｰ";
							保存文字ｺｰﾄﾞCB.Visible = true;
							保存文字ｺｰﾄﾞLB.Visible = true;
						}
						else
						{
							DSlabel.Text = "ﾃﾞｰﾀｿｰｽ";
							保存文字ｺｰﾄﾞCB.Visible = false;
							保存文字ｺｰﾄﾞLB.Visible = false;
						}
						SaveFolderTB.Text = (string)rkey.GetValue("SaveFolder", "");
						WorkFolderTB.Text = (string)rkey.GetValue("WorkFolder", "");
						CdfFolder = (string)rkey.GetValue("CdfFolder", "");
						TmpCdfFile = (string)rkey.GetValue("TmpCdfFile", "");
						保存文字ｺｰﾄﾞCB.SelectedIndex = (int)rkey.GetValue("Encode", 0);
					}
					catch (global::System.Exception)
					{
						posX = 1;
						posY = 1;
					}
					rkey.Close();
				}
				else
				{
					posX = 1;
					posY = 1;
				}
			}
			catch (global::System.Exception)
			{
				posX = 1;
				posY = 1;
			}
			if (string.IsNullOrEmpty(PortTB.Text))
			{
				PortTB.Text = "20000";
			}
			// Restored coordinates below -325 or -161 are reset to 1, so a far off-screen position
			// is replaced.
			if (posX < -325)
			{
				posX = 1;
			}
			if (posY < -161)
			{
				posY = 1;
			}
			SetDesktopLocation(posX, posY);
			SampleTime = 1800;
			Text = "BHTデータ受信簡易サーバー Ver1.31";
			timer1.Interval = 5000;
			if (string.IsNullOrEmpty(CdfFolder))
			{
				CdfFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);
			}
			if (string.IsNullOrEmpty(TmpCdfFile))
			{
				TmpCdfFile = System.IO.Path.GetDirectoryName(System.IO.Path.GetTempPath()) + "\\TmpBhtCommitData.cdf";
			}
			// Only save type 3 restores the previously stored commit data from the temp CDF file
			// into CDat.
			if (SaveTypeCB.SelectedIndex == 3)
			{
				SetCount = input.CCommitPara.UseCdfRead(TmpCdfFile, CDat, SetCount);
			}
			SetFlag = true;
			DspSaveType(SaveTypeCB.SelectedIndex);
			timer1.Start();
			if (Start == 1)
			{
				StartBtn_Click(sender, e);
			}
		}

		private void EndBtn_Click(object sender, global::System.EventArgs e)
		{
			Close();
		}

		private void MainForm_FormClosing(object sender, global::System.Windows.Forms.FormClosingEventArgs e)
		{
			// EndBtn is disabled from Start until timer2 sees the save thread end, so the window
			// cannot close while the listener is running.
			if (EndBtn.Enabled)
			{
				e.Cancel = false;
			}
			else
			{
				e.Cancel = true;
			}
		}

		private void MainForm_FormClosed(object sender, global::System.Windows.Forms.FormClosedEventArgs e)
		{
			try
			{
				dbcn?.Close();
			}
			catch (global::System.Exception)
			{
			}
			// Persists CDat and SetCount regardless of save type. MainForm_Load reads them back
			// only for type 3.
			input.CCommitPara.CdfWrite(TmpCdfFile, CDat, SetCount);
			try
			{
				rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, writable: true);
			}
			catch (global::System.Exception)
			{
			}
			// If the key cannot be opened it is created. When both fail, the settings are silently
			// not saved.
			if (rkey == null)
			{
				try
				{
					rkey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(BhtTcpComCSubKey);
				}
				catch (global::System.Exception)
				{
				}
			}
			if (rkey != null)
			{
				rkey.SetValue("DspX", Location.X, Microsoft.Win32.RegistryValueKind.DWord);
				rkey.SetValue("DspY", Location.Y, Microsoft.Win32.RegistryValueKind.DWord);
				rkey.SetValue("Port", PortTB.Text, Microsoft.Win32.RegistryValueKind.String);
				rkey.SetValue("SaveType", SaveTypeCB.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
				rkey.SetValue("SaveFolder", SaveFolderTB.Text, Microsoft.Win32.RegistryValueKind.String);
				rkey.SetValue("WorkFolder", WorkFolderTB.Text, Microsoft.Win32.RegistryValueKind.String);
				rkey.SetValue("CdfFolder", CdfFolder, Microsoft.Win32.RegistryValueKind.String);
				rkey.SetValue("TmpCdfFile", TmpCdfFile, Microsoft.Win32.RegistryValueKind.String);
				rkey.SetValue("Encode", 保存文字ｺｰﾄﾞCB.SelectedIndex, Microsoft.Win32.RegistryValueKind.DWord);
				rkey.Flush();
				rkey.Close();
			}
		}

		private void StartBtn_Click(object sender, global::System.EventArgs e)
		{
			SaveFolderTB.Text = SaveFolderTB.Text.Trim();
			string saveFolder = SaveFolderTB.Text;
			// Types 0-2 write into a folder, which must already exist. Types 3 and above use a
			// data source file, which ConnectDataBase checks instead.
			if (SaveTypeCB.SelectedIndex < 3)
			{
				if (saveFolder.Length < 1)
				{
					System.Windows.Forms.MessageBox.Show("保存フォルダーを入力してください", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
				if (!System.IO.Directory.Exists(saveFolder))
				{
					System.Windows.Forms.MessageBox.Show("保存フォルダーが存在しません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}
			if (SaveTypeCB.SelectedIndex <= 2 || ConnectDataBase())
			{
				WorkFolderTB.Text = WorkFolderTB.Text.Trim();
				string workFolder = WorkFolderTB.Text;
				if (workFolder.Length < 1)
				{
					System.Windows.Forms.MessageBox.Show("作業フォルダーを入力してください", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else if (!System.IO.Directory.Exists(workFolder))
				{
					System.Windows.Forms.MessageBox.Show("作業フォルダーが存在しません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				else
				{
					switch (保存文字ｺｰﾄﾞCB.SelectedIndex)
					{
					case 0:
						saveec = System.Text.Encoding.GetEncoding("shift-jis");
						break;
					case 1:
						saveec = System.Text.Encoding.UTF8;
						break;
					case 2:
						saveec = System.Text.Encoding.Unicode;
						break;
					case 3:
						// Code page 20290 backs the combo item labelled IBM290(EBCDIC). Any other
						// index, including -1 when nothing is selected, falls back to Shift-JIS.
						saveec = System.Text.Encoding.GetEncoding(20290);
						break;
					default:
						saveec = System.Text.Encoding.GetEncoding("shift-jis");
						break;
					}
					System.Net.IPEndPoint localEP = new System.Net.IPEndPoint(IpEntry.AddressList[IpAdrCB.SelectedIndex], System.Convert.ToInt32(PortTB.Text));
					// Trailing backslashes are added so the listener receives directory paths in
					// one consistent form. For types 3 and above, saveFolder is a file path and
					// stays unchanged.
					if (SaveTypeCB.SelectedIndex < 3 && !saveFolder.EndsWith("\\"))
					{
						saveFolder += "\\";
					}
					if (!workFolder.EndsWith("\\"))
					{
						workFolder += "\\";
					}
					// ConnectDataBase left the connection open after validating it; it is closed
					// here before the listener takes over.
					dbcn?.Close();
					tcpL = new TcpIpListener(localEP, workFolder);
					tcpL.SaveType = SaveTypeCB.SelectedIndex;
					tcpL.SaveFolder = saveFolder;
					tcpL.SaveEc = saveec;
					tcpL.SetCount = SetCount;
					tcpL.CDat = CDat;
					tcpL.Start();
					StartBtn.Enabled = false;
					StopBtn.Enabled = true;
					EndBtn.Enabled = false;
					Text = "データ受信待ち";
				}
			}
		}

		private void StopBtn_Click(object sender, global::System.EventArgs e)
		{
			Text = "通信停止処理中";
			StopBtn.Enabled = false;
			// Stopping is completed by timer2_Tick once the listener's save thread has finished,
			// so the buttons stay disabled until then.
			tcpL.Stop();
			timer2.Start();
		}

		private void IpAdrCB_KeyPress(object sender, global::System.Windows.Forms.KeyPressEventArgs e)
		{
			// Replacing every typed character with '\0' blocks text entry, so this combo and
			// SaveTypeCB can only change through list selection.
			e.KeyChar = '\0';
		}

		private void SFolderBtn_Click(object sender, global::System.EventArgs e)
		{
			// Type 3 picks an Access file, type 4 an Excel file, and every other type a folder.
			// All three write into the same SaveFolderTB.
			if (SaveTypeCB.SelectedIndex == 3)
			{
				openFileDialog1.FileName = SaveFolderTB.Text;
				if (openFileDialog1.ShowDialog() == DialogResult.OK)
				{
					SaveFolderTB.Text = openFileDialog1.FileName;
				}
			}
			else if (SaveTypeCB.SelectedIndex == 4)
			{
				openFileDialog2.FileName = SaveFolderTB.Text;
				if (openFileDialog2.ShowDialog() == DialogResult.OK)
				{
					SaveFolderTB.Text = openFileDialog2.FileName;
				}
			}
			else
			{
				folderBrowserDialog1.SelectedPath = SaveFolderTB.Text;
				if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
				{
					SaveFolderTB.Text = folderBrowserDialog1.SelectedPath;
				}
			}
		}

		private void WFolderBtn_Click(object sender, global::System.EventArgs e)
		{
			folderBrowserDialog1.SelectedPath = WorkFolderTB.Text;
			if (folderBrowserDialog1.ShowDialog() == DialogResult.OK)
			{
				WorkFolderTB.Text = folderBrowserDialog1.SelectedPath;
			}
		}

		private void timer1_Tick(object sender, global::System.EventArgs e)
		{
			// Skips the check while a stop is pending, and when Module1.qp returns 10000.
			// Otherwise, when idle (EndBtn enabled) it shows the message and closes the form. When
			// running, it stops the listener and shortens the interval to 150 ms; once timer2
			// finishes the stop, the next tick reaches the idle branch and closes.
			if (timer2.Enabled || Module1.qp(1u, rnd) == 10000)
			{
				return;
			}
			if (EndBtn.Enabled)
			{
				timer1.Stop();
				System.Windows.Forms.MessageBox.Show("USBﾗｲｾﾝｽｷｰがありません！！", Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				Close();
				return;
			}
			tcpL.Stop();
			timer2.Start();
			timer1.Interval = 150;
		}

		private void timer2_Tick(object sender, global::System.EventArgs e)
		{
			// Polled every timer2 tick. UI state is restored only after the save thread is no
			// longer alive, so the listener is not disposed while that thread is still running.
			if (!tcpL.tSaveDat.IsAlive)
			{
				timer2.Stop();
				tcpL?.Dispose();
				StartBtn.Enabled = true;
				StopBtn.Enabled = false;
				EndBtn.Enabled = true;
				Text = "通信停止";
			}
		}

		private void SaveTypeCB_SelectedIndexChanged(object sender, global::System.EventArgs e)
		{
			if (SetFlag)
			{
				// The path is cleared only when crossing between folder types (0-2) and file types
				// (3+). For example, 0→1 keeps the text, while 1→3 and 3→0 both clear it.
				if (SaveTypeCB.SelectedIndex > 2 || OldSaveType > 2)
				{
					SaveFolderTB.Text = "";
				}
				OldSaveType = SaveTypeCB.SelectedIndex;
				DspSaveType(SaveTypeCB.SelectedIndex);
			}
		}

		/// <summary>
		/// Returns true with dbcn left open and dt filled with the table list. Every false return
		/// shows a message first. When no tables are found, the connection is closed before
		/// returning false.
		/// </summary>
		private bool ConnectDataBase()
		{
			if (string.IsNullOrEmpty(SaveFolderTB.Text))
			{
				System.Windows.Forms.MessageBox.Show("保存データソースを入力してください", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			if (!System.IO.File.Exists(SaveFolderTB.Text))
			{
				System.Windows.Forms.MessageBox.Show("保存データソースが存在しません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			try
			{
				dbcn?.Close();
				if (SaveTypeCB.SelectedIndex == 3)
				{
					// Type 3 connects to the file as an Access database. Any other type reaches
					// the else branch and opens it as Excel through the Excel 8.0 extended
					// property.
					dbcn.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0" + ";Data Source=" + SaveFolderTB.Text + ";Mode=ReadWrite|Share Deny None;Persist Security Info=False";
				}
				else
				{
					dbcn.ConnectionString = "Provider=Microsoft.ACE.OLEDB.12.0" + ";Data Source=" + SaveFolderTB.Text + ";Extended Properties=Excel 8.0" + ";Mode=ReadWrite|Share Deny None;Persist Security Info=False";
				}
				dbcn.Open();
			}
			catch (global::System.Exception)
			{
				System.Windows.Forms.MessageBox.Show("保存データソースに接続できません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			// The fourth restriction of the Tables schema is the table type, so only entries of
			// type "TABLE" are listed.
			object[] restrictions = new object[4]
			{
				null,
				null,
				null,
				"TABLE"
			};
			dt = dbcn.GetOleDbSchemaTable(global::System.Data.OleDb.OleDbSchemaGuid.Tables, restrictions);
			if (dt.Rows.Count < 1)
			{
				dbcn.Close();
				System.Windows.Forms.MessageBox.Show("保存データソースにテーブルがありません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Only case 3 shows DbSetBtn, and only the default case (types 0-2) shows the encoding
		/// selector, since file-based save types do not use saveec.
		/// </summary>
		private void DspSaveType(int st)
		{
			switch (st)
			{
			case 3:
				DbSetBtn.Visible = true;
				DSlabel.Text = "保存ﾃﾞｰﾀｿｰｽ";
				DSlabel.Visible = true;
				SaveFolderTB.Visible = true;
				SFolderBtn.Visible = true;
				保存文字ｺｰﾄﾞCB.Visible = false;
				保存文字ｺｰﾄﾞLB.Visible = false;
				break;
			case 4:
				DbSetBtn.Visible = false;
				DSlabel.Text = "保存ﾃﾞｰﾀｿｰｽ";
				DSlabel.Visible = true;
				SaveFolderTB.Visible = true;
				SFolderBtn.Visible = true;
				保存文字ｺｰﾄﾞCB.Visible = false;
				保存文字ｺｰﾄﾞLB.Visible = false;
				break;
			default:
				DbSetBtn.Visible = false;
				DSlabel.Text = "保存ﾌｫﾙﾀﾞ-";
				DSlabel.Visible = true;
				SaveFolderTB.Visible = true;
				SFolderBtn.Visible = true;
				保存文字ｺｰﾄﾞCB.Visible = true;
				保存文字ｺｰﾄﾞLB.Visible = true;
				break;
			}
		}

		private void DbSetBtn_Click(object sender, global::System.EventArgs e)
		{
			// The main window is hidden while SetDataBaseForm runs modally with the open
			// connection, the table list and the shared CDat. The SetCount it returns replaces the
			// form's own count.
			if (SaveTypeCB.SelectedIndex == 3 && ConnectDataBase())
			{
				Visible = false;
				SdbForm = new SetDataBaseForm(dbcn, dt, CDat, CdfFolder);
				SdbForm.SetCount = SetCount;
				SdbForm.ShowDialog();
				SetCount = SdbForm.SetCount;
				SdbForm.Dispose();
				Visible = true;
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Managed disposal releases the timers' container before the base Form. The finalizer
			// path only calls the base implementation.
			if (disposing)
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
