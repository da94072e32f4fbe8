// Stand-in for the crash-reporting service of the maker's general library (GenLib): events go to the log.
namespace GenLib
{
	public static class CrashReporter
	{
		public static void Setup()
		{
			Log.Add("Crash reporting stand-in set up.", "CrashReporter");
		}

		public static void TrackEvent(string text)
		{
			Log.Add(text, "CrashReporter");
		}
	}
}
