// Replacement of the maker's general library (GenLib, not to be had): deletes old files.
using System;
using System.IO;

namespace GenLib.Utils
{
	public class FileCleaner
	{
		public static readonly FileCleaner Instance = new FileCleaner();

		/// Deletes the files of that folder matching the pattern and older than that many days.
		public void SetFolder(string folder, string pattern, int days)
		{
			if (!Directory.Exists(folder)) return;
			foreach (string file in Directory.GetFiles(folder, pattern))
			{
				if (File.GetLastWriteTime(file) < DateTime.Now.AddDays(-days)) File.Delete(file);
			}
		}
	}
}
