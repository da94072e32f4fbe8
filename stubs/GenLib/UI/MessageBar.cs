// Replacement of the maker's general library (GenLib, not to be had): the bar that shows the newest status
// message in its type's colour, flickering when asked, with its action button.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.UI
{
	public class MessageBar : Panel
	{
		readonly Label _text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleLeft };
		readonly Button _action = new Button { Dock = DockStyle.Right, Width = 110 };
		readonly Timer _flicker = new Timer { Interval = 500 };
		StatusMessage _shown;

		public MessageBar()
		{
			Height = 40;
			Visible = false;
			Controls.Add(_text);
			Controls.Add(_action);
			_action.Click += (s, e) => { if (_shown != null) _shown.RaiseAction(); };
			_flicker.Tick += (s, e) => _text.Visible = !_text.Visible;
			StatusMessageMgr.Global.Changed += (s, e) =>
			{
				if (InvokeRequired) BeginInvoke(new MethodInvoker(ShowNewest));
				else ShowNewest();
			};
		}

		void ShowNewest()
		{
			_shown = StatusMessageMgr.Global.Newest;
			Visible = _shown != null && (_shown.Text.Length > 0 || _shown.ActionButtonVisible);
			if (_shown == null) return;
			_text.Text = _shown.Text + (string.IsNullOrEmpty(_shown.DetailText) ? "" : " (" + _shown.DetailText + ")");
			BackColor = _shown.Type == StatusMessageType.Warning ? Color.OrangeRed : _shown.Type == StatusMessageType.Alert ? Color.Gold : Color.LightSteelBlue;
			_action.Visible = _shown.ActionButtonVisible;
			_action.Text = _shown.ActionButtonText;
			_flicker.Enabled = _shown.Flicker;
			_text.Visible = true;
		}
	}
}
