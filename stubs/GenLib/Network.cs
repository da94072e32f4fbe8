// Stand-in for the modem logging of the maker's general library (GenLib): no modem log folder here.
namespace GenLib
{
	public static class Network
	{
		public static string LogFolder = string.Empty;
	}
}
