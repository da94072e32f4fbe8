// Replacement of the maker's general library (GenLib, not to be had): set-up of the touch-screen dialogs,
// and the list of those open so that CloseForms can close them.
using System.Collections.Generic;
using System.Windows.Forms;

namespace GenLib.PIForms
{
	public static class piSystem
	{
		static readonly List<Form> _open = new List<Form>();

		public static void PPCSetup(Form main)
		{
			main.FormBorderStyle = FormBorderStyle.None;
			main.WindowState = FormWindowState.Maximized;
		}

		public static void Initialise()
		{
			_open.Clear();
		}

		/// Setting true closes every open pi dialog, as if cancelled.
		public static bool CloseForms
		{
			set
			{
				if (!value) return;
				foreach (Form f in _open.ToArray()) f.DialogResult = DialogResult.Cancel;
			}
		}

		internal static DialogResult ShowDialog(Form dialog)
		{
			dialog.StartPosition = FormStartPosition.CenterScreen;
			dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
			_open.Add(dialog);
			try
			{
				return dialog.ShowDialog();
			}
			finally
			{
				_open.Remove(dialog);
				dialog.Dispose();
			}
		}
	}
}
