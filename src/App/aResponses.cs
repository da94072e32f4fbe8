using System.Data;
using GenLib;
using GenLib.Responses;
using GenLib.Threads;
using RMSLib.AppData;
using RMSLib.AppUI;

namespace RMSLib.App
{
	public static class aResponses
	{
		/// Applies the server's answers to the queued requests: their data tables are merged into the
		/// session's tables of the same name. True when any table changed.
		public static bool Process()
		{
			bool changed = false;
			foreach (QResponse response in tQueue.TakeResponses())
			{
				if (response.Error.Length > 0) Log.Add(response.Name + " refused: " + response.Error, "aResponses");
				if (response.Name == "clock") rsClock.Process(response);
				foreach (dTable t in AppVars.All)
				{
					DataTable answered = response.Data.Tables[t.DataTable.TableName];
					if (answered == null) continue;
					lock (t.DataTable) t.DataTable.Merge(answered, false, MissingSchemaAction.Add);
					changed = true;
				}
			}
			if (changed) uiMain.RefreshAllData();
			return changed;
		}
	}
}
