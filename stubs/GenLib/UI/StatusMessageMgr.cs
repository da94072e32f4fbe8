// Replacement of the maker's general library (GenLib, not to be had): the status messages shown, newest last.
using System;
using System.Collections.Generic;

namespace GenLib.UI
{
	public class StatusMessageMgr
	{
		public static readonly StatusMessageMgr Global = new StatusMessageMgr();
		readonly List<StatusMessage> _messages = new List<StatusMessage>();
		public event EventHandler Changed;

		public StatusMessage this[string id]
		{
			set
			{
				lock (_messages)
				{
					_messages.RemoveAll(m => m.Id == id);
					_messages.Add(value);
				}
				OnChanged();
			}
		}

		public void Remove(string id)
		{
			lock (_messages) _messages.RemoveAll(m => m.Id == id);
			OnChanged();
		}

		public StatusMessage Newest
		{
			get
			{
				lock (_messages) return _messages.Count == 0 ? null : _messages[_messages.Count - 1];
			}
		}

		internal void OnChanged()
		{
			if (Changed != null) Changed(this, EventArgs.Empty);
		}
	}
}
