/*
 * xUnit tests drive MainForm through its real controls. The dialogs they open block the test
 * thread, so each test first queues a one-shot timer callback that acts on whichever window opens
 * next (a file dialog, a message box or the main form), then triggers the control that opens it.
 * Apply is checked through the lines printed to redirected standard output and through the Skin
 * value under the Today registry key.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace TodayThemeChanger.Tests
{
	public class MainFormTests
	{
		private const string TodayKey = "HKEY_CURRENT_USER\\Software\\Microsoft\\Today";

		[DllImport("libc")]
		private static extern int dup(int fd);

		[DllImport("libc")]
		private static extern int dup2(int oldfd, int newfd);

		// Runs the action with standard output, where the phone's stand-ins print, sent to a file, and returns its lines.
		private static string[] Output(Action action)
		{
			string path = Path.GetTempFileName();
			// Descriptor 1 is duplicated first so the finally block can restore standard output
			// even when the action throws.
			int saved = dup(1);
			using (FileStream file = File.OpenWrite(path))
			{
				dup2((int)file.SafeFileHandle.DangerousGetHandle(), 1);
				try
				{
					action();
				}
				finally
				{
					dup2(saved, 1);
				}
			}
			return File.ReadAllLines(path);
		}

		private static void OnTimer(Action action)
		{
			// A Windows Forms timer ticks through the UI message loop, so the callback runs while
			// a modal dialog or Application.Run is pumping messages; disposing it on the first
			// tick makes it fire only once.
			Timer timer = new Timer();
			timer.Interval = 500;
			timer.Tick += delegate
			{
				timer.Dispose();
				action();
			};
			timer.Start();
		}

		private static Form LastOpenForm()
		{
			// The most recently opened form is taken to be the window the queued callback is
			// waiting for.
			return Application.OpenForms[Application.OpenForms.Count - 1];
		}

		private static Control FindByText(Control parent, string text)
		{
			foreach (Control control in parent.Controls)
			{
				// Depth-first search by displayed text that returns the first match, or null when
				// nothing matches.
				Control found = control.Text == text ? control : FindByText(control, text);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		private static void Click(Form form, string name)
		{
			((Button)form.Controls.Find(name, true)[0]).PerformClick();
		}

		// Clicks "..." and answers the file dialog: with the path and Open, or with Cancel when path is null.
		private static void Browse(Form form, string path)
		{
			OnTimer(delegate
			{
				Form dialog = LastOpenForm();
				if (path != null)
				{
					FindByText(dialog, "openFileDialog1").Text = path;
				}
				((Button)FindByText(dialog, path != null ? "Open" : "Cancel")).PerformClick();
			});
			Click(form, "buttonBrowse");
		}

		private static string ThemeFile()
		{
			string path = Path.Combine(Path.GetTempPath(), "my theme.tsk");
			// Creates or empties the file so that the dialog and Apply get a path that exists.
			File.WriteAllText(path, string.Empty);
			return path;
		}

		[Fact]
		public void StartOpensMainForm()
		{
			string title = null;
			OnTimer(delegate
			{
				title = LastOpenForm().Text;
				LastOpenForm().Close();
			});
			// The entry point blocks until the timer callback closes the main form, so the title
			// is already captured when the assertion runs.
			typeof(MainForm).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });
			Assert.Equal("更改今日主题", title);
		}

		[Fact]
		public void BrowseShowsChosenPathAndCancelKeepsIt()
		{
			string path = ThemeFile();
			using (MainForm form = new MainForm())
			{
				form.Show();
				Control box = form.Controls.Find("textBoxTSKLocation", true)[0];
				Browse(form, path);
				Assert.Equal(path, box.Text);
				Browse(form, null);
				Assert.Equal(path, box.Text);
			}
		}

		[Fact]
		public void CancelClosesForm()
		{
			using (MainForm form = new MainForm())
			{
				form.Show();
				Click(form, "btnCancel");
				Assert.True(form.IsDisposed);
			}
		}

		[Fact]
		public void ApplyWritesSkinAndCloses()
		{
			string path = ThemeFile();
			using (MainForm form = new MainForm())
			{
				form.Show();
				Browse(form, path);
				// The installer has run to its end before the refresh is broadcast.
				string[] output = Output(delegate { Click(form, "btnApply"); });
				Assert.Equal(new string[] { "wceload", "/delete", "0", "/noui", path, "SendMessage 0xffff 0x1a 0xf2 0" }, output);
				Assert.True(form.IsDisposed);
			}
			Assert.Equal(path, Registry.GetValue(TodayKey, "Skin", null));
		}

		[Fact]
		public void ApplyWithoutFileWarnsAndStays()
		{
			// A known earlier value lets the last assertion show that the warning path leaves the
			// registry unchanged.
			Registry.SetValue(TodayKey, "Skin", "earlier.tsk");
			bool warned = false;
			using (MainForm form = new MainForm())
			{
				form.Show();
				OnTimer(delegate
				{
					// Any form other than the main one counts as the warning.
					warned = LastOpenForm() != form;
					LastOpenForm().Close();
				});
				Click(form, "btnApply");
				Assert.True(warned);
				Assert.False(form.IsDisposed);
			}
			Assert.Equal("earlier.tsk", Registry.GetValue(TodayKey, "Skin", null));
		}
	}
}
