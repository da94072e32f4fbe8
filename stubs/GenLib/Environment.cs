// Replacement of the maker's general library (GenLib, not to be had): the platform the program runs on.
namespace GenLib
{
	public static class Environment
	{
		public enum PlatformEnum { PC, PPC }

		public static PlatformEnum Platform = PlatformEnum.PC;

		public static bool PlatformPPC
		{
			get { return Platform == PlatformEnum.PPC; }
		}
	}
}
