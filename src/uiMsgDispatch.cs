namespace RMSLib.AppUI
{
	/// The list of dispatch's messages to the truck.
	public static class uiMsgDispatch
	{
		public static DataListView List;

		public static void RefreshData()
		{
			List.Fill(AppVars.dataMsgDispatch.DataTable);
		}
	}
}
