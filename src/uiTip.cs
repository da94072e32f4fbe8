/*
 * Refills List from dataTip's table, optionally selecting its first row; Program must set List
 * first.
 */
namespace RMSLib.AppUI
{
	/// The tip screen's list.
	public static class uiTip
	{
		public static DataListView List;

		public static void RefreshData(bool pbFirstRow)
		{
			List.Fill(AppVars.dataTip.DataTable);
			if (pbFirstRow) List.FirstRow();
		}
	}
}
