namespace RMSLib.AppUI
{
	/// The last login under one device id (tenant).
	public class DeviceLoginInfo
	{
		public string Id;
		public string DriverId;
		public string TruckNo;
		public string Odometer;
		public string RunDate;
		public string PinNumber;
		public bool RememberPin;
		public bool MaintPerformed;
	}
}
