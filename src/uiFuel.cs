/*
 * Refills List from dataFuel's table, optionally selecting its first row; Program must set List
 * first.
 */
namespace RMSLib.AppUI
{
	/// The fuel screen's list.
	public static class uiFuel
	{
		public static DataListView List;

		public static void RefreshData(bool pbFirstRow)
		{
			List.Fill(AppVars.dataFuel.DataTable);
			if (pbFirstRow) List.FirstRow();
		}
	}
}
