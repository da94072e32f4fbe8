// Replacement of the maker's general library (GenLib, not to be had): touch-screen message and prompt dialogs.
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.PIForms
{
	public static class piMessage
	{
		public static void Show(string text)
		{
			Show(text, "Message");
		}

		public static void Show(string text, string title)
		{
			Ask(text, title, "OK");
		}

		/// The text of the button clicked; empty when the dialog was closed otherwise.
		public static string Prompt(string text, string title, string button1, string button2)
		{
			return Ask(text, title, button1, button2);
		}

		static string Ask(string text, string title, params string[] buttons)
		{
			Form f = new Form { Text = title, ClientSize = new Size(420, 220) };
			f.Controls.Add(new Label { Text = text, Bounds = new Rectangle(10, 10, 400, 150) });
			string answer = string.Empty;
			for (int i = 0; i < buttons.Length; i++)
			{
				Button b = new Button { Text = buttons[i], DialogResult = DialogResult.OK, Bounds = new Rectangle(10 + i * 205, 170, 195, 40) };
				b.Click += (s, e) => answer = ((Button)s).Text;
				f.Controls.Add(b);
			}
			piSystem.ShowDialog(f);
			return answer;
		}
	}
}
