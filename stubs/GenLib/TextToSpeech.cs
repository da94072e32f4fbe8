// Stand-in for the device's speech engine used by the maker's general library (GenLib): nothing to free.
namespace GenLib
{
	public static class TextToSpeech
	{
		public static void ClearUp()
		{
		}
	}
}
