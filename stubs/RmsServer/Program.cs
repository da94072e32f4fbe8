// Replacement of the RMS server (not to be had): takes the program's requests on a loopback URL given on
// the command line, checks drivers and sessions against rmsdata.xml beside it, keeps notes, GPS positions
// and checklists in server-log.txt, and hands each session the stops and messages of its truck once.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;

namespace RmsServer
{
	public class Program
	{
		class Session
		{
			public string Truck;
			public int Odometer;
			public readonly HashSet<string> Sent = new HashSet<string>();
		}

		static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
		static readonly DataSet Data = new DataSet();
		static readonly Dictionary<string, Session> Sessions = new Dictionary<string, Session>();

		public static void Main(string[] args)
		{
			Data.ReadXml(Path.Combine(Folder, "rmsdata.xml"));
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(args[0]);
			listener.Start();
			Console.WriteLine("RMS server replacement listening on " + args[0]);
			while (true)
			{
				HttpListenerContext context = listener.GetContext();
				string name = context.Request.Url.Segments[context.Request.Url.Segments.Length - 1];
				NameValueCollection form;
				using (StreamReader sr = new StreamReader(context.Request.InputStream)) form = HttpUtility.ParseQueryString(sr.ReadToEnd());
				DataSet answer = Answer(name, form);
				byte[] body = Encoding.UTF8.GetBytes(ToXml(answer));
				context.Response.ContentType = "text/xml";
				context.Response.OutputStream.Write(body, 0, body.Length);
				context.Response.Close();
			}
		}

		static DataSet Answer(string name, NameValueCollection form)
		{
			DataSet answer = new DataSet("response");
			DataTable fields = answer.Tables.Add("fields");
			DataRow row = fields.NewRow();
			fields.Rows.Add(row);
			Session session;
			Sessions.TryGetValue(form["session"] ?? "", out session);
			switch (name)
			{
				case "login":
					DataRow[] drivers = Rows("driver", "number", form["driver"]);
					int odometer;
					if (drivers.Length == 0) Set(row, "error", "Unknown driver " + form["driver"] + ".");
					else if ((string)drivers[0]["pin"] != form["pin"]) Set(row, "error", "Wrong PIN for driver " + form["driver"] + ".");
					else if (!int.TryParse(form["odometer"], out odometer)) Set(row, "error", "The odometer must be a number.");
					else
					{
						string key = Guid.NewGuid().ToString("N");
						Sessions[key] = new Session { Truck = form["truck"], Odometer = odometer };
						Set(row, "session", key);
						Set(row, "route", "R-" + form["truck"]);
						Set(row, "date", DateTime.Today.ToString("yyyy/MM/dd"));
						Set(row, "drivername", (string)drivers[0]["name"]);
					}
					break;
				case "logoff":
					int finish;
					if (session == null) Set(row, "error", "Unknown session.");
					else if (!int.TryParse(form["odometer"], out finish) || finish < session.Odometer)
						Set(row, "error", string.Format("The finish odometer {0} is below the start odometer {1}.", form["odometer"], session.Odometer));
					else Sessions.Remove(form["session"]);
					break;
				case "clock":
					Set(row, "time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"));
					break;
				case "note":
				case "gps":
				case "checklist":
					StringBuilder line = new StringBuilder(DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + " " + name);
					foreach (string key in form.AllKeys) line.Append(" " + key + "=" + form[key]);
					File.AppendAllText(Path.Combine(Folder, "server-log.txt"), line + "\n");
					break;
				case "newdata":
					if (session == null)
					{
						Set(row, "error", "Unknown session.");
						break;
					}
					foreach (string table in new[] { "stops", "msgdispatch" })
					{
						DataTable rows = Data.Tables[table].Clone();
						rows.Columns.Remove("truck");
						foreach (DataRow r in Rows(table, "truck", session.Truck))
						{
							if (!session.Sent.Add(table + r["id"])) continue;
							DataRow copy = rows.NewRow();
							foreach (DataColumn c in rows.Columns) copy[c.ColumnName] = r[c.ColumnName];
							rows.Rows.Add(copy);
						}
						if (rows.Rows.Count > 0) answer.Tables.Add(rows);
					}
					break;
				default:
					Set(row, "error", "Unknown request " + name + ".");
					break;
			}
			Console.WriteLine("{0} {1}: {2}", DateTime.Now.ToString("HH:mm:ss"), name, row.Table.Columns.Contains("error") ? row["error"] : "ok");
			return answer;
		}

		static DataRow[] Rows(string table, string column, string value)
		{
			return Data.Tables[table].Rows.Cast<DataRow>().Where(r => (string)r[column] == value).ToArray();
		}

		static void Set(DataRow row, string field, string value)
		{
			if (!row.Table.Columns.Contains(field)) row.Table.Columns.Add(field);
			row[field] = value;
		}

		static string ToXml(DataSet answer)
		{
			StringWriter sw = new StringWriter();
			answer.WriteXml(sw, XmlWriteMode.WriteSchema);
			return sw.ToString();
		}
	}
}
