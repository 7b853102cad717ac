/*
 * Static wrappers over MessageBox.Show that pass a parent form and hold a CenterWinDialog object
 * for exactly the duration of each modal call.
 */
using System.Windows.Forms;

namespace WeltaZo.Setup.Database
{
	internal sealed class MessageBoxLauncher
	{
		/// <summary>
		/// The private constructor blocks instances, since every member is static.
		/// </summary>
		private MessageBoxLauncher()
		{
		}

		static MessageBoxLauncher()
		{
		}

		public static DialogResult Show(Form parent, string text)
		{
			// The using block disposes the CenterWinDialog only after MessageBox.Show returns,
			// once the user has closed the box.
			using(new CenterWinDialog(parent))
				return MessageBox.Show(parent, text);
		}
		
		public static DialogResult Show(Form parent, string text, string caption)
		{
			using(new CenterWinDialog(parent))
				return MessageBox.Show(parent, text, caption);
		}
		
		public static DialogResult Show(Form parent, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			using(new CenterWinDialog(parent))
				return MessageBox.Show(parent, text, caption, buttons, icon);
		}

		public static DialogResult Show(Form parent, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
		{
			using(new CenterWinDialog(parent))
				return MessageBox.Show(parent, text, caption, buttons, icon, defaultButton);
		}
	}
}
