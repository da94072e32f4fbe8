using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace RMSLib.AppUI
{
	/// The last login of each tenant of the device, kept in lastLogin.xml.txt.
	public class LoginInfo
	{
		public string DeviceId;
		public bool AutoRebooted;
		public int AutoRebootCount;
		public List<DeviceLoginInfo> DeviceInfo = new List<DeviceLoginInfo>();

		public DeviceLoginInfo CurrentDeviceInfo
		{
			get { return FindByDeviceId(DeviceId); }
		}

		public DeviceLoginInfo FindByDeviceId(string id)
		{
			return DeviceInfo.Find(d => d.Id == id);
		}

		/// The saved logins; an empty one when the file is missing or unreadable.
		public static LoginInfo FromFile(string path)
		{
			try
			{
				using (StreamReader sr = new StreamReader(path))
				{
					return (LoginInfo)new XmlSerializer(typeof(LoginInfo)).Deserialize(sr);
				}
			}
			catch (Exception)
			{
				return new LoginInfo();
			}
		}
	}
}
