/*
 * Fill rebuilds the whole view from a DataTable each time: one 140-pixel column per data column,
 * and each cell converted with Convert.ToString, which turns DBNull into empty text. SelectRow
 * ignores indexes out of range, so FirstRow on an empty list does nothing.
 */
using System;
using System.Data;
using System.Windows.Forms;

namespace RMSLib.AppUI
{
	/// A list that shows the rows of one of the session's data tables.
	public class DataListView : ListView
	{
		public DataListView()
		{
			View = View.Details;
			FullRowSelect = true;
			HideSelection = false;
			Dock = DockStyle.Fill;
		}

		public void Fill(DataTable table)
		{
			BeginUpdate();
			Columns.Clear();
			Items.Clear();
			foreach (DataColumn column in table.Columns) Columns.Add(column.ColumnName, 140);
			foreach (DataRow row in table.Rows) Items.Add(new ListViewItem(Array.ConvertAll(row.ItemArray, Convert.ToString)));
			EndUpdate();
		}

		public void SelectRow(int index)
		{
			if (index >= 0 && index < Items.Count) Items[index].Selected = true;
		}

		public void FirstRow()
		{
			SelectRow(0);
		}
	}
}
