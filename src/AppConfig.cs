namespace RMSLib
{
	/// The app type the program runs as: Bulk (this program's) or the other one.
	public static class AppConfig
	{
		public enum AppTypeEnum { Bulk, Residential }

		public static AppTypeEnum AppType = AppTypeEnum.Bulk;

		public static bool Bulk
		{
			get { return AppType == AppTypeEnum.Bulk; }
		}
	}
}
