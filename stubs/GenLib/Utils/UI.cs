// Replacement of the maker's general library (GenLib, not to be had): layout helpers.
using System.Windows.Forms;

namespace GenLib.Utils
{
	public static class UI
	{
		public static void CenterControlHorizontal(Control parent, Control control)
		{
			if (control == null) return;
			control.Left = (parent.ClientSize.Width - control.Width) / 2;
		}
	}
}
