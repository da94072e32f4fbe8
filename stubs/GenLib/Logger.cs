// Replacement of the maker's general library (GenLib, not to be had): writes to the same log as Log.
namespace GenLib
{
	public static class Logger
	{
		public static void Info(string source, string text)
		{
			Log.Add(text, source);
		}
	}
}
