/*
 * Records a note twice under one id and timestamp: as a row in the session's notes table, so it is
 * saved with the session, and as a "note" request on tQueue.
 */
using System;
using System.Collections;
using System.Data;
using GenLib.Threads;

namespace RMSLib.AppRequests
{
	public static class rqNote
	{
		public static void AddDeviceStatusNote(string text)
		{
			string newId = string.Empty;
			// Callers that do not need the new id use this overload, which throws it away.
			AddDeviceStatusNote(text, ref newId);
		}

		/// Keeps the note in the session's notes and queues it for the server.
		public static void AddDeviceStatusNote(string text, ref string newId)
		{
			// The "N" format gives 32 hex digits with no hyphens.
			newId = Guid.NewGuid().ToString("N");
			string time = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
			DataTable notes = AppVars.dataNotes.DataTable;
			lock (notes)
			{
				// The columns are created on first use, inside the lock, so two threads cannot
				// both add them.
				if (notes.Columns.Count == 0) foreach (string column in new[] { "id", "time", "text" }) notes.Columns.Add(column);
				notes.Rows.Add(newId, time, text);
			}
			tQueue.AddRequest("note", new Hashtable { { "id", newId }, { "time", time }, { "text", text } });
		}
	}
}
