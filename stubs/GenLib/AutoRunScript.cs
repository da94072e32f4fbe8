// Stand-in for the device's start-up scripts run by the maker's general library (GenLib): there are none here.
namespace GenLib
{
	public static class AutoRunScript
	{
		public static void RunScripts()
		{
		}
	}
}
