// Replacement of the maker's general library (GenLib, not to be had): messages from the worker threads
// waiting for the UI thread.
using System.Collections.Generic;

namespace GenLib.Threads
{
	public static class tUIMessage
	{
		public delegate void MessageAvailableDelegate();
		public static event MessageAvailableDelegate MessageAvailable;
		static readonly Queue<string[]> _messages = new Queue<string[]>();

		public static void Add(string action, string parameter)
		{
			lock (_messages) _messages.Enqueue(new[] { action, parameter });
		}

		public static bool PopMessage(ref string action, ref string parameter)
		{
			lock (_messages)
			{
				if (_messages.Count == 0) return false;
				string[] m = _messages.Dequeue();
				action = m[0];
				parameter = m[1];
				return true;
			}
		}

		public static void DeleteAll()
		{
			lock (_messages) _messages.Clear();
		}

		public static void CheckMessages()
		{
			int count;
			lock (_messages) count = _messages.Count;
			if (count > 0 && MessageAvailable != null) MessageAvailable();
		}
	}
}
