using System;
using System.Data;

namespace RMSLib.AppData
{
	/// The route's stops. A stop may carry "correctuntil", the time until which it may be corrected.
	public class dStops : dTable
	{
		public dStops() : base("stops")
		{
		}

		/// Locks the stops whose correction period has ended.
		public void CheckCorrectionPeriod()
		{
			if (!DataTable.Columns.Contains("correctuntil")) return;
			if (!DataTable.Columns.Contains("locked")) DataTable.Columns.Add("locked");
			bool changed = false;
			foreach (DataRow row in DataTable.Rows)
			{
				DateTime until;
				if (row["locked"] is DBNull && DateTime.TryParse(row["correctuntil"].ToString(), out until) && until < DateTime.Now)
				{
					row["locked"] = "yes";
					changed = true;
				}
			}
			if (changed) AppVars.RefreshStops();
		}
	}
}
