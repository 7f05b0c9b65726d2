/*
 * Lets the user pick a .tsk file, then applies it as the Today screen skin. The browse handler
 * stores the chosen path in tskfile and shows it in the text box. Apply writes that path to the
 * Today registry key's Skin value, runs wceload.exe on it, broadcasts a settings change and closes
 * the form.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;

namespace TodayThemeChanger
{
	public class MainForm : Form
	{
		public const int HWND_BROADCAST = 0xFFFF;
		public const int WM_WININICHANGE = 0x1A;

		private TextBox textBoxTSKLocation;
		private Button buttonBrowse;
		private OpenFileDialog openFileDialog1;
		private Button btnCancel;
		private Button btnApply;
		private Panel panel1;

		[DllImport("coredll.dll", EntryPoint = "SendMessage")]
		private static extern int SendMessage(IntPtr hWnd, uint msg, int wParam, int lParam);

		private string tskfile = string.Empty;
		private System.ComponentModel.IContainer components = null;

		public MainForm()
		{
			InitializeComponent();
		}

		private void BtnApplyClick(object sender, EventArgs e)
		{
			// tskfile stays empty until a file is chosen in the dialog, so Apply without a choice
			// only shows a prompt.
			if (tskfile != string.Empty)
			{
				Registry.SetValue("HKEY_CURRENT_USER\\Software\\Microsoft\\Today", "Skin", tskfile);
				// Waiting for wceload to exit makes the broadcast below happen after it finishes.
				Process.Start("\\Windows\\wceload.exe", "/delete 0 /noui \"" + tskfile + "\"").WaitForExit();
				RefreshTodayScreen();
				Close();
			}
			else
			{
				MessageBox.Show("请选择有效的tsk文件");
			}
		}

		private void BtnCancelClick(object sender, EventArgs e)
		{
			Close();
		}

		public static void RefreshTodayScreen()
		{
			// Sent to every top-level window so the Today screen rereads its settings.
			SendMessage((IntPtr)HWND_BROADCAST, WM_WININICHANGE, 0xF2, 0);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.panel1 = new Panel();
			this.buttonBrowse = new Button();
			this.btnCancel = new Button();
			this.textBoxTSKLocation = new TextBox();
			this.btnApply = new Button();
			this.openFileDialog1 = new OpenFileDialog();
			this.panel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.buttonBrowse);
			this.panel1.Controls.Add(this.btnCancel);
			this.panel1.Controls.Add(this.textBoxTSKLocation);
			this.panel1.Controls.Add(this.btnApply);
			this.panel1.Location = new Point(4, 2);
			this.panel1.Name = "panel1";
			this.panel1.Size = new Size(225, 113);
			this.panel1.TabIndex = 0;
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Location = new Point(14, 38);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new Size(32, 20);
			this.buttonBrowse.TabIndex = 16;
			this.buttonBrowse.Text = "...";
			this.buttonBrowse.Click += new EventHandler(this.ButtonBrowseClick);
			// 
			// btnCancel
			// 
			this.btnCancel.Location = new Point(141, 78);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "取消";
			this.btnCancel.Click += new EventHandler(this.BtnCancelClick);
			// 
			// textBoxTSKLocation
			// 
			this.textBoxTSKLocation.Enabled = false;
			this.textBoxTSKLocation.Location = new Point(52, 39);
			this.textBoxTSKLocation.MaxLength = 1;
			this.textBoxTSKLocation.Name = "textBoxTSKLocation";
			this.textBoxTSKLocation.Size = new Size(164, 20);
			this.textBoxTSKLocation.TabIndex = 6;
			// 
			// btnApply
			// 
			this.btnApply.Location = new Point(52, 78);
			this.btnApply.Name = "btnApply";
			this.btnApply.Size = new Size(75, 23);
			this.btnApply.TabIndex = 0;
			this.btnApply.Text = "应用";
			this.btnApply.Click += new EventHandler(this.BtnApplyClick);
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.FileName = "openFileDialog1";
			// 
			// MainForm
			// 
			this.ClientSize = new Size(232, 120);
			this.Controls.Add(this.panel1);
			this.Name = "MainForm";
			this.Text = "更改今日主题";
			this.panel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void ButtonBrowseClick(object sender, EventArgs e)
		{
			openFileDialog1.Filter = "tsk 文件 (*.tsk) |*.tsk";
			if (openFileDialog1.ShowDialog() == DialogResult.OK)
			{
				// The path is kept in the field because the disabled text box only displays it.
				tskfile = openFileDialog1.FileName;
				textBoxTSKLocation.Text = openFileDialog1.FileName;
			}
		}
	}
}
