/*
 * Writes the message with its title to the log under the aError source, then shows it through
 * piMessage.
 */
using GenLib;
using GenLib.PIForms;

namespace RMSLib.App
{
	public static class aError
	{
		public static void Show(string text, string title)
		{
			Log.Add(title + ": " + text, "aError");
			piMessage.Show(text, title);
		}
	}
}
