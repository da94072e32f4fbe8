// Replacement of the maker's general library (GenLib, not to be had): the program's worker threads.
namespace GenLib.Threads
{
	public static class tThreads
	{
		public static readonly tTimerThread QueueThread = new tTimerThread("queue", 10000);
		public static readonly tTimerThread UIMsgThread = new tTimerThread("uimsg", 1000);
		public static readonly tTimerThread GPSThread = new tTimerThread("gps", 30000);
		public static readonly tTimerThread CorrectionThread = new tTimerThread("correction", 60000);

		public static void StartThreads()
		{
			QueueThread.Start();
			UIMsgThread.Start();
			GPSThread.Start();
			CorrectionThread.Start();
		}

		public static void StopThreads()
		{
			QueueThread.Stop();
			UIMsgThread.Stop();
			GPSThread.Stop();
			CorrectionThread.Stop();
		}
	}
}
