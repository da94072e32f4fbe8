// Replacement of the maker's general library (GenLib, not to be had): where images are uploaded.
namespace GenLib.Configuration
{
	public enum ImageUploadDestination { LocalServer, Azure }
}
