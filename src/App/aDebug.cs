using GenLib;

namespace RMSLib.App
{
	public static class aDebug
	{
		/// False, with a message, when config.xml lacks what a run needs.
		public static bool CheckConfig()
		{
			string missing = Config.Vars.ServerUrl.Length == 0 ? "ServerUrl" : Device.DeviceItems.Count == 0 ? "DeviceIds" : null;
			if (missing == null) return true;
			aError.Show("config.xml lacks " + missing + ".", "Configuration error");
			return false;
		}
	}
}
