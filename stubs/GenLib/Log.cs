// Replacement of the maker's general library (GenLib, not to be had): the rolling log beside the program.
using System;
using System.IO;
using System.Windows.Forms;

namespace GenLib
{
	public static class Log
	{
		static readonly object _lock = new object();
		public static bool LogFirstChanceException;

		public static void Add(string text, string source)
		{
			lock (_lock)
			{
				File.AppendAllText(Path.Combine(Utils.General.CodePath, "log-rolling-" + DateTime.Now.ToString("yyyyMMdd") + ".txt"),
					string.Format("{0:HH:mm:ss.fff} [{1}] {2}\n", DateTime.Now, source, text));
			}
		}

		public static void HookupUnhandleExceptionEvents()
		{
			AppDomain.CurrentDomain.UnhandledException += (s, e) => Add("Unhandled: " + e.ExceptionObject, "Exception");
			Application.ThreadException += (s, e) => Add("Unhandled: " + e.Exception, "Exception");
			AppDomain.CurrentDomain.FirstChanceException += (s, e) =>
			{
				if (LogFirstChanceException) Add("First chance: " + e.Exception.Message, "Exception");
			};
		}
	}
}
