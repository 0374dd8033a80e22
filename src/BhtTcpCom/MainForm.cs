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

		private global::CommitData.CommitDat[] CDat;

		private bool SetFlag;

		private int SampleTime;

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

		public MainForm(int S)
		{
			bool flag = true;
			try
			{
				InitializeComponent();
				rnd = new System.Random();
				SetCount = 0;
				CDat = new CommitData.CommitDat[20];
				dbcn = new OleDbConnection();
				Start = S;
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
			System.ComponentModel.IContainer container = components;
			if (container != null)
			{
				container.Dispose();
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
			global::System.Drawing.Point location = new global::System.Drawing.Point(255, 125);
			EndBtn.Location = location;
			EndBtn.Name = "EndBtn";
			global::System.Drawing.Size size = new global::System.Drawing.Size(55, 24);
			EndBtn.Size = size;
			EndBtn.TabIndex = 2;
			EndBtn.Text = "終了";
			EndBtn.UseVisualStyleBackColor = true;
			EndBtn.Click += new global::System.EventHandler(EndBtn_Click);
			StartBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			global::System.Drawing.Point location2 = new global::System.Drawing.Point(5, 125);
			StartBtn.Location = location2;
			StartBtn.Name = "StartBtn";
			global::System.Drawing.Size size2 = new global::System.Drawing.Size(55, 24);
			StartBtn.Size = size2;
			StartBtn.TabIndex = 0;
			StartBtn.Text = "スタート";
			StartBtn.UseVisualStyleBackColor = true;
			StartBtn.Click += new global::System.EventHandler(StartBtn_Click);
			label1.AutoSize = true;
			global::System.Drawing.Point location3 = new global::System.Drawing.Point(6, 8);
			label1.Location = location3;
			label1.Name = "label1";
			global::System.Drawing.Size size3 = new global::System.Drawing.Size(53, 12);
			label1.Size = size3;
			label1.TabIndex = 11;
			label1.Text = "ＩＰアドレス";
			label2.AutoSize = true;
			global::System.Drawing.Point location4 = new global::System.Drawing.Point(206, 8);
			label2.Location = location4;
			label2.Name = "label2";
			global::System.Drawing.Size size4 = new global::System.Drawing.Size(57, 12);
			label2.Size = size4;
			label2.TabIndex = 12;
			label2.Text = "ポート番号";
			PortTB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			global::System.Drawing.Point location5 = new global::System.Drawing.Point(265, 4);
			PortTB.Location = location5;
			PortTB.Name = "PortTB";
			PortTB.RightToLeft = global::System.Windows.Forms.RightToLeft.Yes;
			global::System.Drawing.Size size5 = new global::System.Drawing.Size(47, 19);
			PortTB.Size = size5;
			PortTB.TabIndex = 4;
			PortTB.Text = "20000";
			StopBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			StopBtn.Enabled = false;
			global::System.Drawing.Point location6 = new global::System.Drawing.Point(66, 125);
			StopBtn.Location = location6;
			StopBtn.Name = "StopBtn";
			global::System.Drawing.Size size6 = new global::System.Drawing.Size(55, 24);
			StopBtn.Size = size6;
			StopBtn.TabIndex = 1;
			StopBtn.Text = "ストップ";
			StopBtn.UseVisualStyleBackColor = true;
			StopBtn.Click += new global::System.EventHandler(StopBtn_Click);
			IpAdrCB.Cursor = global::System.Windows.Forms.Cursors.Hand;
			IpAdrCB.Font = new global::System.Drawing.Font("ＭＳ ゴシック", 9f, global::System.Drawing.FontStyle.Regular, global::System.Drawing.GraphicsUnit.Point, 128);
			IpAdrCB.FormattingEnabled = true;
			IpAdrCB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			global::System.Drawing.Point location7 = new global::System.Drawing.Point(82, 4);
			IpAdrCB.Location = location7;
			IpAdrCB.Name = "IpAdrCB";
			global::System.Drawing.Size size7 = new global::System.Drawing.Size(120, 20);
			IpAdrCB.Size = size7;
			IpAdrCB.TabIndex = 3;
			IpAdrCB.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(IpAdrCB_KeyPress);
			global::System.Drawing.Point location8 = new global::System.Drawing.Point(4, 56);
			DSlabel.Location = location8;
			DSlabel.Name = "DSlabel";
			global::System.Drawing.Size size8 = new global::System.Drawing.Size(78, 12);
			DSlabel.Size = size8;
			DSlabel.TabIndex = 14;
			DSlabel.Text = "保存ﾌｫﾙﾀﾞ-";
			SaveFolderTB.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			global::System.Drawing.Point location9 = new global::System.Drawing.Point(82, 52);
			SaveFolderTB.Location = location9;
			SaveFolderTB.Name = "SaveFolderTB";
			SaveFolderTB.RightToLeft = global::System.Windows.Forms.RightToLeft.No;
			global::System.Drawing.Size size9 = new global::System.Drawing.Size(184, 19);
			SaveFolderTB.Size = size9;
			SaveFolderTB.TabIndex = 7;
			SFolderBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			global::System.Drawing.Point location10 = new global::System.Drawing.Point(272, 50);
			SFolderBtn.Location = location10;
			SFolderBtn.Name = "SFolderBtn";
			global::System.Drawing.Size size10 = new global::System.Drawing.Size(40, 20);
			SFolderBtn.Size = size10;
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
			object[] items = new object[4]
			{
				"固定長データ",
				"カンマ区切りデータ",
				"ｶﾝﾏ区切り(項目ﾃﾞｰﾀを\"で括る)",
				"Accessテーブル"
			};
			SaveTypeCB.Items.AddRange(items);
			global::System.Drawing.Point location11 = new global::System.Drawing.Point(82, 28);
			SaveTypeCB.Location = location11;
			SaveTypeCB.Name = "SaveTypeCB";
			global::System.Drawing.Size size11 = new global::System.Drawing.Size(181, 20);
			SaveTypeCB.Size = size11;
			SaveTypeCB.TabIndex = 5;
			SaveTypeCB.SelectedIndexChanged += new global::System.EventHandler(SaveTypeCB_SelectedIndexChanged);
			SaveTypeCB.KeyPress += new global::System.Windows.Forms.KeyPressEventHandler(IpAdrCB_KeyPress);
			label4.AllowDrop = true;
			global::System.Drawing.Point location12 = new global::System.Drawing.Point(4, 32);
			label4.Location = location12;
			label4.Name = "label4";
			global::System.Drawing.Size size12 = new global::System.Drawing.Size(78, 16);
			label4.Size = size12;
			label4.TabIndex = 13;
			label4.Text = "保存ﾃﾞｰﾀ形式";
			timer2.Tick += new global::System.EventHandler(timer2_Tick);
			openFileDialog1.Filter = "Accessテータ|*.mdb;*.mde;*.accdb";
			WorkFolderTB.ImeMode = global::System.Windows.Forms.ImeMode.NoControl;
			global::System.Drawing.Point location13 = new global::System.Drawing.Point(82, 100);
			WorkFolderTB.Location = location13;
			WorkFolderTB.Name = "WorkFolderTB";
			WorkFolderTB.RightToLeft = global::System.Windows.Forms.RightToLeft.No;
			global::System.Drawing.Size size13 = new global::System.Drawing.Size(184, 19);
			WorkFolderTB.Size = size13;
			WorkFolderTB.TabIndex = 9;
			WFolderBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			global::System.Drawing.Point location14 = new global::System.Drawing.Point(272, 100);
			WFolderBtn.Location = location14;
			WFolderBtn.Name = "WFolderBtn";
			global::System.Drawing.Size size14 = new global::System.Drawing.Size(40, 20);
			WFolderBtn.Size = size14;
			WFolderBtn.TabIndex = 10;
			WFolderBtn.Text = "参照";
			WFolderBtn.UseVisualStyleBackColor = true;
			WFolderBtn.Click += new global::System.EventHandler(WFolderBtn_Click);
			global::System.Drawing.Point location15 = new global::System.Drawing.Point(4, 104);
			label3.Location = location15;
			label3.Name = "label3";
			global::System.Drawing.Size size15 = new global::System.Drawing.Size(78, 12);
			label3.Size = size15;
			label3.TabIndex = 15;
			label3.Text = "作業ﾌｫﾙﾀﾞｰ";
			DbSetBtn.Cursor = global::System.Windows.Forms.Cursors.Hand;
			global::System.Drawing.Point location16 = new global::System.Drawing.Point(272, 26);
			DbSetBtn.Location = location16;
			DbSetBtn.Name = "DbSetBtn";
			global::System.Drawing.Size size16 = new global::System.Drawing.Size(40, 20);
			DbSetBtn.Size = size16;
			DbSetBtn.TabIndex = 6;
			DbSetBtn.Text = "設定";
			DbSetBtn.UseVisualStyleBackColor = true;
			DbSetBtn.Visible = false;
			DbSetBtn.Click += new global::System.EventHandler(DbSetBtn_Click);
			openFileDialog2.Filter = "Excelデータ|*.xls;*.xlsx";
			global::System.Drawing.Point location17 = new global::System.Drawing.Point(4, 80);
			保存文字ｺｰﾄﾞLB.Location = location17;
			保存文字ｺｰﾄﾞLB.Name = "保存文字ｺｰﾄﾞLB";
			global::System.Drawing.Size size17 = new global::System.Drawing.Size(78, 12);
			保存文字ｺｰﾄﾞLB.Size = size17;
			保存文字ｺｰﾄﾞLB.TabIndex = 16;
			保存文字ｺｰﾄﾞLB.Text = "保存文字コ＾ド";
			保存文字ｺｰﾄﾞCB.Cursor = global::System.Windows.Forms.Cursors.Hand;
			保存文字ｺｰﾄﾞCB.FormattingEnabled = true;
			保存文字ｺｰﾄﾞCB.ImeMode = global::System.Windows.Forms.ImeMode.Disable;
			object[] items2 = new object[4]
			{
				"シフトJIS",
				"UTF-8",
				"UTF-16(Unicode)",
				"IBM290(EBCDIC)"
			};
			保存文字ｺｰﾄﾞCB.Items.AddRange(items2);
			global::System.Drawing.Point location18 = new global::System.Drawing.Point(82, 76);
			保存文字ｺｰﾄﾞCB.Location = location18;
			保存文字ｺｰﾄﾞCB.Name = "保存文字ｺｰﾄﾞCB";
			global::System.Drawing.Size size18 = new global::System.Drawing.Size(100, 20);
			保存文字ｺｰﾄﾞCB.Size = size18;
			保存文字ｺｰﾄﾞCB.TabIndex = 17;
			AutoScaleMode = global::System.Windows.Forms.AutoScaleMode.None;
			base.AutoSize = true;
			global::System.Drawing.Size clientSize = new global::System.Drawing.Size(317, 156);
			base.ClientSize = clientSize;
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
			global::System.Drawing.Size minimumSize = new global::System.Drawing.Size(100, 100);
			base.MinimumSize = minimumSize;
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
			global::System.Net.IPHostEntry hostEntry = System.Net.Dns.GetHostByName(System.Net.Dns.GetHostName());
			IpEntry = hostEntry;
			if (hostEntry.AddressList.Length > 0)
			{
				int first = 0;
				int last = IpEntry.AddressList.Length - 1;
				int i = first;
				if (i <= last)
				{
					do
					{
						IpAdrCB.Items.Add(IpEntry.AddressList[i].ToString());
						i = checked(i + 1);
					}
					while (i != last + 1);
				}
			}
			IpAdrCB.SelectedIndex = 0;
			SaveTypeCB.SelectedIndex = 0;
			BhtTcpComCSubKey = "Software\\Computer Assist\\BhtTcpCom";
			int posX = default(int);
			int posY = default(int);
			try
			{
				Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, writable: true);
				rkey = key;
				if (key != null)
				{
					try
					{
						posX = (int)rkey.GetValue("DspX", 1);
						posY = (int)rkey.GetValue("DspY", 1);
						PortTB.Text = (string)rkey.GetValue("Port", "20000");
						int saveType = 0;
						saveType = (int)rkey.GetValue("SaveType", 0);
						if (saveType < 0 || saveType > 4)
						{
							saveType = 0;
						}
						SaveTypeCB.SelectedIndex = saveType;
						OldSaveType = saveType;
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
				string tempFileName = System.IO.Path.GetTempPath();
				TmpCdfFile = tempFileName;
				TmpCdfFile = System.IO.Path.GetDirectoryName(tempFileName) + "\\TmpBhtCommitData.cdf";
			}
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
			input.CCommitPara.CdfWrite(TmpCdfFile, CDat, SetCount);
			try
			{
				rkey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(BhtTcpComCSubKey, writable: true);
			}
			catch (global::System.Exception)
			{
			}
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
				global::System.Drawing.Point location = Location;
				rkey.SetValue("DspX", location.X, Microsoft.Win32.RegistryValueKind.DWord);
				location = Location;
				rkey.SetValue("DspY", location.Y, Microsoft.Win32.RegistryValueKind.DWord);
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
						saveec = System.Text.Encoding.GetEncoding(20290);
						break;
					default:
						saveec = System.Text.Encoding.GetEncoding("shift-jis");
						break;
					}
					System.Net.IPEndPoint localEP = new System.Net.IPEndPoint(IpEntry.AddressList[IpAdrCB.SelectedIndex], System.Convert.ToInt32(PortTB.Text));
					if (SaveTypeCB.SelectedIndex < 3 && !saveFolder.EndsWith("\\"))
					{
						saveFolder += "\\";
					}
					if (!workFolder.EndsWith("\\"))
					{
						workFolder += "\\";
					}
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
			tcpL.Stop();
			timer2.Start();
		}

		private void IpAdrCB_KeyPress(object sender, global::System.Windows.Forms.KeyPressEventArgs e)
		{
			e.KeyChar = '\0';
		}

		private void SFolderBtn_Click(object sender, global::System.EventArgs e)
		{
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
				if (SaveTypeCB.SelectedIndex > 2 || OldSaveType > 2)
				{
					SaveFolderTB.Text = "";
				}
				OldSaveType = SaveTypeCB.SelectedIndex;
				DspSaveType(SaveTypeCB.SelectedIndex);
			}
		}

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
			object[] restrictions = new object[4]
			{
				null,
				null,
				null,
				"TABLE"
			};
			global::System.Data.DataTable oleDbSchemaTable = dbcn.GetOleDbSchemaTable(global::System.Data.OleDb.OleDbSchemaGuid.Tables, restrictions);
			dt = oleDbSchemaTable;
			if (oleDbSchemaTable.Rows.Count < 1)
			{
				dbcn.Close();
				System.Windows.Forms.MessageBox.Show("保存データソースにテーブルがありません", Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			return true;
		}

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

		[global::System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool e)
		{
			if (e)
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
