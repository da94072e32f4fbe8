// Stand-in for the modem's watcher program that the maker's general library (GenLib) brings forward: there is none here.
namespace GenLib.UI
{
	public static class NetworkStatusIcon
	{
		public static void BringForwardSierraWatcher()
		{
			Log.Add("Modem watcher stand-in: nothing to bring forward.", "NetworkStatusIcon");
		}
	}
}
