using System.Drawing;
using System.Windows.Forms;

namespace WeltaZo.Setup.Database.Controls
{
	/// <summary>
	/// A button that, with ShowSplit set, draws a drop-down arrow at its right edge and opens its
	/// ContextMenuStrip below itself.
	/// </summary>
	public class SplitButton : Button
	{
		private const int SplitWidth = 16;
		private bool showSplit;

		public bool ShowSplit
		{
			get { return showSplit; }
			set
			{
				showSplit = value;
				Invalidate();
			}
		}

		/// <summary>
		/// Opens the context menu under the button; does nothing without one.
		/// </summary>
		public void ShowContextMenuStrip()
		{
			if (ContextMenuStrip != null)
			{
				ContextMenuStrip.Show(this, new Point(0, Height), ToolStripDropDownDirection.BelowRight);
			}
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			if (!showSplit)
			{
				return;
			}
			int x = Width - SplitWidth / 2 - 4;
			int y = Height / 2 - 1;
			Point[] arrow = { new Point(x - 3, y - 1), new Point(x + 4, y - 1), new Point(x, y + 3) };
			pevent.Graphics.FillPolygon(Enabled ? SystemBrushes.ControlText : SystemBrushes.GrayText, arrow);
		}
	}
}
