// Replacement of the maker's general library (GenLib, not to be had): the requests to the RMS server, kept
// in order in a file under the data folder until the server has answered each.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using GenLib.Responses;

namespace GenLib.Threads
{
	public static class tQueue
	{
		public delegate void QueueChangedDelegate();
		public delegate void PreSendDelegate();
		public delegate void PostSendDelegate();
		public static event QueueChangedDelegate QueueChanged;
		public static event PreSendDelegate PreSend;
		public static event PostSendDelegate PostSend;

		public static string SessionKey = string.Empty;
		public static int AttemptNumber;
		public static bool IgnoreChanged;
		public static bool QueueAbort;

		static readonly DataTable _queue = new DataTable("queue") { Columns = { "name", "body" } };
		static readonly List<QResponse> _responses = new List<QResponse>();
		static readonly Dictionary<string, QResponse> _syncResponses = new Dictionary<string, QResponse>();
		static readonly object _sending = new object();

		static string QueueFile
		{
			get { return Utils.General.DataPath + "queue.xml"; }
		}

		public static int RequestCount
		{
			get { lock (_queue) return _queue.Rows.Count; }
		}

		/// Queues a request for the server, with the session key and device id of now.
		public static void AddRequest(string name, Hashtable fields)
		{
			lock (_queue)
			{
				_queue.Rows.Add(name, Encode(fields));
				SaveQueue();
			}
			if (QueueChanged != null) QueueChanged();
		}

		public static void LoadQueue()
		{
			lock (_queue)
			{
				_queue.Clear();
				if (File.Exists(QueueFile)) _queue.ReadXml(QueueFile);
			}
		}

		static void SaveQueue()
		{
			Directory.CreateDirectory(Utils.General.DataPath);
			_queue.WriteXml(QueueFile, XmlWriteMode.WriteSchema);
		}

		/// Sends the queued requests in order; with a session and nothing left, asks for new data.
		/// With pbWait false it returns at once when another send is running.
		public static void SendQueue(bool pbWait)
		{
			if (pbWait) Monitor.Enter(_sending);
			else if (!Monitor.TryEnter(_sending)) return;
			try
			{
				if (RequestCount == 0 && SessionKey.Length == 0) return;
				AttemptNumber++;
				if (PreSend != null) PreSend();
				bool answered = true;
				while (answered && RequestCount > 0)
				{
					DataRow row;
					lock (_queue) row = _queue.Rows[0];
					QResponse response = Post((string)row["name"], (string)row["body"]);
					answered = response != null;
					if (!answered) break;
					lock (_responses) _responses.Add(response);
					lock (_queue)
					{
						_queue.Rows.Remove(row);
						SaveQueue();
					}
					if (QueueChanged != null) QueueChanged();
				}
				if (answered && SessionKey.Length > 0)
				{
					QResponse response = Post("newdata", Encode(new Hashtable()));
					answered = response != null;
					if (answered) lock (_responses) _responses.Add(response);
				}
				if (answered) AttemptNumber = 0;
				if (PostSend != null) PostSend();
			}
			finally
			{
				Monitor.Exit(_sending);
			}
		}

		/// Sends one request at once, outside the queue; true when the server answered.
		public static bool SyncRequest(string name, Hashtable fields)
		{
			QResponse response = Post(name, Encode(fields));
			if (response == null) return false;
			lock (_syncResponses) _syncResponses[name] = response;
			return true;
		}

		public static QResponse GetResponse(string name, bool remove)
		{
			lock (_syncResponses)
			{
				QResponse response;
				if (!_syncResponses.TryGetValue(name, out response)) return null;
				if (remove) _syncResponses.Remove(name);
				return response;
			}
		}

		/// The answers of the queued requests since the last call.
		public static List<QResponse> TakeResponses()
		{
			lock (_responses)
			{
				List<QResponse> taken = new List<QResponse>(_responses);
				_responses.Clear();
				return taken;
			}
		}

		static string Encode(Hashtable fields)
		{
			StringBuilder body = new StringBuilder("session=" + Uri.EscapeDataString(SessionKey) + "&device=" + Uri.EscapeDataString(Device.DeviceId));
			foreach (DictionaryEntry field in fields)
			{
				body.Append("&" + Uri.EscapeDataString(field.Key.ToString()) + "=" + Uri.EscapeDataString(Convert.ToString(field.Value, System.Globalization.CultureInfo.InvariantCulture)));
			}
			return body.ToString();
		}

		static QResponse Post(string name, string body)
		{
			try
			{
				using (WebClient client = new WebClient())
				{
					client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					return new QResponse(name, client.UploadString(Config.Vars.ServerUrl + name, body));
				}
			}
			catch (WebException ex)
			{
				Log.Add(name + ": " + ex.Message, "tQueue");
				return null;
			}
		}
	}
}
