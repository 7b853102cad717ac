using System;
using System.Drawing;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database
{
	/// <summary>
	/// While it lives, the next dialog box that opens on the parent's thread is centred on the
	/// parent. It watches Application.Idle for the newly active form instead of hooking user32, so
	/// it works wherever Windows Forms runs.
	/// </summary>
	internal sealed class CenterWinDialog : IDisposable
	{
		private readonly Form owner;
		private bool centred;

		public CenterWinDialog(Form owner)
		{
			this.owner = owner;
			if (owner != null)
			{
				Application.Idle += this.OnIdle;
			}
		}

		private void OnIdle(object sender, EventArgs e)
		{
			Form dialog = Form.ActiveForm;
			if (centred || dialog == null || dialog == owner)
			{
				return;
			}
			centred = true;
			Rectangle frame = owner.Bounds;
			dialog.Location = new Point(frame.Left + (frame.Width - dialog.Width) / 2,
				frame.Top + (frame.Height - dialog.Height) / 2);
		}

		public void Dispose()
		{
			Application.Idle -= this.OnIdle;
		}
	}
}
