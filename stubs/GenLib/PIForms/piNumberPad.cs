// Replacement of the maker's general library (GenLib, not to be had): the touch-screen number pad.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.PIForms
{
	public static class piNumberPad
	{
		/// A click on the box opens the pad for it.
		public static void SetField(string caption, TextBox field, string type)
		{
			field.ReadOnly = true;
			field.BackColor = SystemColors.Window;
			field.Click += (s, e) =>
			{
				string value = field.Text;
				if (Prompt(caption, ref value, field.MaxLength, type)) field.Text = value;
			};
		}

		/// True on OK, with the typed value; type "integer" takes digits only, "text" anything.
		public static bool Prompt(string caption, ref string value, int maxLength, string type)
		{
			Form f = new Form { Text = caption, ClientSize = new Size(300, 330) };
			f.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(10, 5, 280, 30) });
			TextBox box = new TextBox { Text = value, MaxLength = maxLength, Bounds = new Rectangle(10, 38, 280, 24) };
			if (type == "integer") box.KeyPress += (s, e) => e.Handled = !char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar);
			f.Controls.Add(box);
			string[] keys = { "1", "2", "3", "4", "5", "6", "7", "8", "9", "DEL", "0", "CLR" };
			for (int i = 0; i < keys.Length; i++)
			{
				Button key = new Button { Text = keys[i], Bounds = new Rectangle(10 + i % 3 * 95, 70 + i / 3 * 52, 90, 48) };
				key.Click += (s, e) =>
				{
					string k = ((Button)s).Text;
					if (k == "CLR") box.Text = "";
					else if (k == "DEL") box.Text = box.Text.Substring(0, Math.Max(0, box.Text.Length - 1));
					else if (box.Text.Length < box.MaxLength) box.Text += k;
				};
				f.Controls.Add(key);
			}
			Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Bounds = new Rectangle(10, 280, 140, 40) };
			f.Controls.Add(ok);
			f.Controls.Add(new Button { Text = "CANCEL", DialogResult = DialogResult.Cancel, Bounds = new Rectangle(150, 280, 140, 40) });
			f.AcceptButton = ok;
			f.Shown += (s, e) => box.Focus();
			string typed = null;
			f.FormClosing += (s, e) => typed = box.Text;
			if (piSystem.ShowDialog(f) != DialogResult.OK) return false;
			value = typed;
			return true;
		}
	}
}
