// Stand-in for the image upload and download service of the maker's general library (GenLib): nothing is moved.
using GenLib.Configuration;

namespace GenLib.Utils
{
	public class FileManager
	{
		readonly string _folder;

		public FileManager(string folder, long maxBytes, string uploadUrl, string downloadUrl, ImageUploadDestination destination)
		{
			_folder = folder;
		}

		public void StartUploadDownload()
		{
			Log.Add("Image upload stand-in started for " + _folder, "FileManager");
		}

		public void StopUploadDownload()
		{
			Log.Add("Image upload stand-in stopped.", "FileManager");
		}
	}
}
