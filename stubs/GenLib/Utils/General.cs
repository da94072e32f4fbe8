// Replacement of the maker's general library (GenLib, not to be had): the program's folders and the device reset.
using System.IO;

namespace GenLib.Utils
{
	public static class General
	{
		/// The folder of RMS.exe (GenLib.dll lies beside it).
		public static readonly string CodePath = Path.GetDirectoryName(typeof(General).Assembly.Location);

		public static string DataPath
		{
			get { return Path.Combine(CodePath, "data") + Path.DirectorySeparatorChar; }
		}

		public static void DeviceReset()
		{
			Device.Reboot();
		}
	}
}
