using RMSLib.App;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
	/// The other app type's login screen; this program shows the Bulk one (uiBLogin).
	public static class uiRLogin
	{
		public static event uiBLogin.LoginSuccessDelegate LoginSuccess;

		public static void DoLogout(bool shutdown, bool isAutoLogout)
		{
			DoLogout(shutdown, isAutoLogout, !isAutoLogout);
		}

		public static void DoLogout(bool shutdown, bool isAutoLogout, bool checkOdometer)
		{
			string error = string.Empty;
			if (!rqLogoff.Process("0", isAutoLogout, ref error)) aError.Show(error, "Unable to log off");
			else if (shutdown) uiMain.ShutdownWithCountdown();
		}

		/// Saves the session, so that it can be resumed after the reboot.
		public static void SaveLoginInfo(bool isLoggingOut, bool isAutoRebooting, bool saveSession)
		{
			if (saveSession) aSession.SaveSession();
		}
	}
}
