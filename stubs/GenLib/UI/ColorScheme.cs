// Replacement of the maker's general library (GenLib, not to be had): the colours of the screens.
using System.Drawing;

namespace GenLib.UI
{
	public class ColorScheme
	{
		public string Name;
		public Color Button;
		public Color ButtonText;
		public Color ButtonCheckedBackground;

		public static readonly ColorScheme Day = new ColorScheme { Name = "Day", Button = Color.Gainsboro, ButtonText = Color.Black, ButtonCheckedBackground = Color.SkyBlue };
		public static ColorScheme Current = Day;
	}
}
