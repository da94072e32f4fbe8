using System;
using System.Collections;
using GenLib.Responses;
using GenLib.Threads;
using RMSLib.App;

namespace RMSLib.AppRequests
{
	public static class rqLogin
	{
		/// Starts the error of a login that may be tried again (the server did not answer).
		public const string ShouldAutoRetry = "Server not reachable";

		/// Logs the driver in at the server and starts the session; false with the reason on failure.
		public static bool BProcess(string driver, string truck, string odometer, string pin, bool maintPerformed, ref bool noRetry, ref string error)
		{
			Hashtable fields = new Hashtable { { "driver", driver }, { "truck", truck }, { "odometer", odometer }, { "pin", pin }, { "maint", maintPerformed } };
			if (!tQueue.SyncRequest("login", fields))
			{
				error = ShouldAutoRetry + ".";
				return false;
			}
			QResponse response = tQueue.GetResponse("login", true);
			if (response.Error.Length > 0)
			{
				error = response.Error;
				return false;
			}
			aSession.SessionKey = response.Field("session");
			aSession.SetQueue();
			aSession.RouteNumber = response.Field("route");
			aSession.RouteDate = response.Field("date");
			aSession.LoginTime = DateTime.Now;
			aSession.HasLoggedIn = aSession.HasActiveSession = true;
			aSession.StartRunChecklistDone = aSession.EndRunChecklistDone = false;
			aSession.SaveSession();
			return true;
		}
	}
}
