using System.Data;

namespace RMSLib.AppData
{
	/// One of the session's data tables, named as the server's answers name it.
	public class dTable
	{
		public readonly DataTable DataTable;

		public dTable(string name)
		{
			DataTable = new DataTable(name);
		}
	}
}
