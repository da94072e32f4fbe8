// Replacement of the maker's general library (GenLib, not to be had): the touch-screen keyboard.
namespace GenLib.PIForms
{
	public static class piKeyboard
	{
		public static bool Show(string caption, ref string value, int maxLength)
		{
			return piNumberPad.Prompt(caption, ref value, maxLength, "text");
		}
	}
}
