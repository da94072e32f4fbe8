// Replacement of the maker's general library (GenLib, not to be had): one answer of the RMS server, a
// DataSet whose one-row table "fields" holds its fields, beside its data tables.
using System.Data;
using System.IO;

namespace GenLib.Responses
{
	public class QResponse
	{
		public readonly string Name;
		public readonly DataSet Data = new DataSet();

		public QResponse(string name, string xml)
		{
			Name = name;
			Data.ReadXml(new StringReader(xml));
		}

		/// The field's value; empty when the answer lacks it.
		public string Field(string name)
		{
			DataTable fields = Data.Tables["fields"];
			if (fields == null || fields.Rows.Count == 0 || !fields.Columns.Contains(name)) return string.Empty;
			return fields.Rows[0][name].ToString();
		}

		/// The server's reason for refusing the request; empty when it was done.
		public string Error
		{
			get { return Field("error"); }
		}
	}
}
