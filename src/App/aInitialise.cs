/*
 * Creates the data folder, turning any exception into a shown message and a false result.
 */
using System;
using System.IO;
using GenLib.Utils;

namespace RMSLib.App
{
	public static class aInitialise
	{
		/// Prepares the data folder; false on failure.
		public static bool Process()
		{
			try
			{
				// Succeeds without change when the folder already exists.
				Directory.CreateDirectory(General.DataPath);
				return true;
			}
			catch (Exception ex)
			{
				aError.Show(ex.Message, "Unable to initialise");
				return false;
			}
		}
	}
}
