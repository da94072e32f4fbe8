namespace RMSLib.AppData
{
	/// A rest the driver is told to take once that many minutes have passed since login.
	public class DriverFatigueAlert
	{
		public int TriggerTimeOffsetInMinutes;
		public int RestTimeInMinutes;
		public string Description;
	}
}
