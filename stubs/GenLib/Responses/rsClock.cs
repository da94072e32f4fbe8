// Replacement of the maker's general library (GenLib, not to be had): the server's clock answer. The
// device clock is not set here; the server's time and the device's are logged.
using System;

namespace GenLib.Responses
{
	public static class rsClock
	{
		public static void Process(QResponse response)
		{
			Log.Add(string.Format("Server time {0}, device time {1:yyyy/MM/dd HH:mm:ss}.", response.Field("time"), DateTime.Now), "rsClock");
		}
	}
}
