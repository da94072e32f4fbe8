// Stand-in for the VTC truck computer's watchdog of the maker's general library (GenLib): there is none here.
namespace GenLib.VTC
{
	public static class VTCDevice
	{
		public static class WatchDog
		{
			public static int TimeoutInSec;

			public static void Enable()
			{
			}

			public static void Disable()
			{
			}

			public static void StartFeeding()
			{
			}
		}
	}
}
