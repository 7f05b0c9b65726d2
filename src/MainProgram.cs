/*
 * Entry point that runs MainForm's message loop until the form closes.
 */
using System;
using System.Windows.Forms;

namespace TodayThemeChanger
{
	internal sealed class MainProgram
	{
		[STAThread]
		private static void Main(string[] args)
		{
			Application.Run(new MainForm());
		}
	}
}
