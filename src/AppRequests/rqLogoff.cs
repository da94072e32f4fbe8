using System.Collections;
using GenLib.Responses;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppUI;

namespace RMSLib.AppRequests
{
	public static class rqLogoff
	{
		/// Ends the session at the server, then here; false with the reason on failure.
		public static bool Process(string odometer, bool isAuto, ref string error)
		{
			if (!tQueue.SyncRequest("logoff", new Hashtable { { "odometer", odometer }, { "auto", isAuto } }))
			{
				error = "Couldn't connect to the server, please try again.";
				return false;
			}
			QResponse response = tQueue.GetResponse("logoff", true);
			if (response.Error.Length > 0)
			{
				error = response.Error;
				return false;
			}
			aSession.Clear(true);
			uiMain.FireLogOff(isAuto);
			return true;
		}
	}
}
