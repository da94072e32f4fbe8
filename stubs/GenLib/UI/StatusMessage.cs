// Replacement of the maker's general library (GenLib, not to be had): one message of the message bar.
using System;

namespace GenLib.UI
{
	public class StatusMessage
	{
		public readonly string Id;
		public string Text;
		public string DetailText = string.Empty;
		public StatusMessageType Type = StatusMessageType.Info;
		public bool Flicker;
		public bool ActionButtonVisible;
		public string ActionButtonText = string.Empty;
		public event EventHandler Action;

		public StatusMessage(string id, string text)
		{
			Id = id;
			Text = text;
		}

		/// Shows the changed fields on the message bar.
		public void Update()
		{
			StatusMessageMgr.Global.OnChanged();
		}

		internal void RaiseAction()
		{
			if (Action != null) Action(this, EventArgs.Empty);
		}
	}
}
