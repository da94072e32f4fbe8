// Replacement of the maker's general library (GenLib, not to be had): the program's settings, read from config.xml.
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

namespace GenLib
{
	[XmlRoot("config")]
	public class Config
	{
		static readonly string FileName = Path.Combine(Utils.General.CodePath, "config.xml");
		public static Config Vars = Load();

		public bool AllowRememberPin { get; set; }
		public bool AutoLoginEnabled { get; set; }
		public int AutoLoginIdleTime { get; set; } = 60;
		public int AutoResumeTimeoutInSec { get; set; } = 10;
		public string ConfigVersion { get; set; } = "";
		public bool Debug { get; set; }
		public bool DriverFatigueTabEnabled { get; set; }
		public bool ExitCode { get; set; }
		public string ImageDownloadURL { get; set; } = "";
		public bool ImageUploadToAzure { get; set; }
		public string ImageUploadURL { get; set; } = "";
		public bool LogFirstChanceExceptions { get; set; }
		public int LogOffInterval { get; set; } = 900;
		public bool LoginAutoRetryAutoReboot { get; set; }
		public int LoginAutoRetryMaxAttempt { get; set; } = 5;
		public int LoginAutoRetryMaxDuration { get; set; } = 600;
		public int LoginAutoRetryMaxInterval { get; set; } = 60;
		public int LoginAutoRetryMinInterval { get; set; } = 5;
		public int LoginAutoRetryMaxRebootCount { get; set; } = 3;
		public int RebootIntervalInMinute { get; set; }
		public bool RestartCode { get; set; }
		public bool Resume { get; set; } = true;
		public bool RunDateAlwaysToday { get; set; }
		public string SiteName { get; set; } = "";
		public bool WatchDogEnabled { get; set; }
		public int WatchDogTimeout { get; set; } = 60;
		/// The RMS server's URL, ending in '/': each request is posted to URL + its name.
		public string ServerUrl { get; set; } = "";
		[XmlArrayItem("id")]
		public List<string> DeviceIds { get; set; } = new List<string>();

		static Config Load()
		{
			if (!File.Exists(FileName)) return new Config();
			using (StreamReader sr = new StreamReader(FileName))
			{
				return (Config)new XmlSerializer(typeof(Config)).Deserialize(sr);
			}
		}

		public static void SaveConfigAsLastWorking()
		{
			if (File.Exists(FileName)) File.Copy(FileName, FileName + ".lastworking", true);
		}
	}
}
