/*
 * Keeps the driver's session in static fields and saves or reloads them as one XML DataSet.
 * SaveSession writes a one-row "session" table of string values next to a copy of every table in
 * AppVars.All, with schema. Restore parses those strings back and replaces each table's rows with
 * the saved ones. Clear resets the fields, raises OnClear and can save at once, so a later Restore
 * finds the cleared state.
 */
using System;
using System.Data;
using System.Globalization;
using System.IO;
using GenLib;
using GenLib.Threads;
using GenLib.Utils;
using RMSLib.AppData;

namespace RMSLib.App
{
	/// The driver's session: kept in session.xml under the data folder with the session's data tables,
	/// so that it can be resumed after a restart.
	public static class aSession
	{
		public delegate void OnClearDelegate();
		public static event OnClearDelegate OnClear;

		public static bool HasLoggedIn;
		public static bool HasActiveSession;
		public static bool StartRunChecklistDone;
		public static bool EndRunChecklistDone;
		public static string RouteNumber = string.Empty;
		public static string RouteDate = string.Empty;
		public static string SessionKey = string.Empty;
		public static DateTime LoginTime;
		/// True once a saved session was read.
		public static bool CanRestore;

		static string FileName
		{
			get { return General.DataPath + "session.xml"; }
		}

		/// Logged in, on a route of today.
		public static bool CanResume
		{
			// RouteDate is compared as text with today in "yyyy/MM/dd" form, so a date held in any
			// other format never matches and the session cannot be resumed.
			get { return HasLoggedIn && RouteDate == DateTime.Today.ToString("yyyy/MM/dd"); }
		}

		public static void Restore()
		{
			if (!File.Exists(FileName)) return;
			try
			{
				DataSet saved = new DataSet();
				// ReadSchema takes back the schema written by SaveSession; the session columns
				// were written untyped and so read back as strings, which is what the casts below
				// expect.
				saved.ReadXml(FileName, XmlReadMode.ReadSchema);
				DataRow s = saved.Tables["session"].Rows[0];
				HasLoggedIn = bool.Parse((string)s["loggedin"]);
				StartRunChecklistDone = bool.Parse((string)s["startdone"]);
				EndRunChecklistDone = bool.Parse((string)s["enddone"]);
				RouteNumber = (string)s["route"];
				RouteDate = (string)s["date"];
				SessionKey = (string)s["key"];
				// RoundtripKind together with the "o" format used in SaveSession keeps the
				// DateTimeKind of LoginTime across the round trip.
				LoginTime = DateTime.Parse((string)s["logintime"], CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				foreach (dTable t in AppVars.All)
				{
					// Clearing first means a table that is missing from the file ends up empty
					// instead of keeping rows from before; Merge without preserved changes and
					// with MissingSchemaAction.Add also brings in any saved columns the live table
					// lacks.
					t.DataTable.Clear();
					if (saved.Tables.Contains(t.DataTable.TableName)) t.DataTable.Merge(saved.Tables[t.DataTable.TableName], false, MissingSchemaAction.Add);
				}
				// Reached only when every step succeeded; on any exception the fields assigned
				// before the failure keep their new values, but CanRestore stays as it was.
				CanRestore = true;
			}
			catch (Exception ex)
			{
				Log.Add("Unable to restore the session: " + ex.Message, "aSession");
			}
		}

		public static void SaveSession()
		{
			DataSet saved = new DataSet("session");
			DataTable s = saved.Tables.Add("session");
			// Columns added without a type are string columns, which is why every value is written
			// with ToString and parsed again in Restore.
			foreach (string column in new[] { "loggedin", "startdone", "enddone", "route", "date", "key", "logintime" }) s.Columns.Add(column);
			s.Rows.Add(HasLoggedIn.ToString(), StartRunChecklistDone.ToString(), EndRunChecklistDone.ToString(), RouteNumber, RouteDate, SessionKey, LoginTime.ToString("o"));
			foreach (dTable t in AppVars.All)
			{
				// The same lock that rqNote takes while adding a row, so the copy never sees a
				// half-added note; a copy is needed because a DataTable can belong to only one
				// DataSet.
				lock (t.DataTable) saved.Tables.Add(t.DataTable.Copy());
			}
			Directory.CreateDirectory(General.DataPath);
			saved.WriteXml(FileName, XmlWriteMode.WriteSchema);
		}

		/// Hands the session key to the queue, so that the requests go out under this session.
		public static void SetQueue()
		{
			tQueue.SessionKey = SessionKey;
		}

		public static void Clear(bool pbSave)
		{
			// LoginTime and CanRestore are left as they are.
			HasLoggedIn = HasActiveSession = StartRunChecklistDone = EndRunChecklistDone = false;
			RouteNumber = RouteDate = SessionKey = string.Empty;
			// Raised after the reset, so handlers already see the empty fields.
			if (OnClear != null) OnClear();
			// Saving overwrites session.xml, so a restart cannot bring back the cleared session.
			if (pbSave) SaveSession();
		}
	}
}
