// Replacement of the maker's general library (GenLib, not to be had): the application's closing state.
using System;

namespace GenLib
{
	public static class Events
	{
		public static bool ApplicationClosing;
		public static event Action ApplicationClose;

		public static void OnApplicationClose()
		{
			ApplicationClosing = true;
			if (ApplicationClose != null) ApplicationClose();
		}
	}
}
