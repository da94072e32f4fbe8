using System;
using RMSLib.AppData;
using RMSLib.AppUI;

namespace RMSLib
{
	/// The session's data tables and the stops list that shows them.
	public static class AppVars
	{
		public static readonly dTable dataBins = new dTable("bins");
		public static readonly dTable dataBinsOnBoard = new dTable("binsonboard");
		public static readonly dTable dataFuel = new dTable("fuel");
		public static readonly dTable dataMsgDispatch = new dTable("msgdispatch");
		public static readonly dTable dataMsgTruck = new dTable("msgtruck");
		public static readonly dStops dataStops = new dStops();
		public static readonly dTable dataTip = new dTable("tip");
		public static readonly dTable dataTipLocations = new dTable("tiplocations");
		public static readonly dTable dataNotes = new dTable("notes");
		public static readonly dTable[] All = { dataBins, dataBinsOnBoard, dataFuel, dataMsgDispatch, dataMsgTruck, dataStops, dataTip, dataTipLocations, dataNotes };

		public static DataListView RStopsList;
		public static int CurrentRow;
		static readonly Random _random = new Random();

		public static void RefreshStops()
		{
			RStopsList.Fill(dataStops.DataTable);
			RStopsList.SelectRow(CurrentRow);
		}

		/// A new 4-digit code to show, and the code dispatch gives back for it: each digit taken from 9.
		public static void GetExitCode(ref string shown, ref string expected)
		{
			int code = _random.Next(1000, 10000);
			shown = code.ToString();
			expected = (9999 - code).ToString("0000");
		}
	}
}
