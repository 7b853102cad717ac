/*
 * Starts Windows Forms with visual styles and runs the SetupDatabase form until it closes.
 */
using System;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.Run(new SetupDatabase());
		}
	}
}
