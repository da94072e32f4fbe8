// Replacement of the maker's general library (GenLib, not to be had): a message that answers OK by itself
// when its countdown, shown on the OK button, reaches zero.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GenLib.UI
{
	public class AutoTimeoutMessageBox : Form
	{
		readonly Label _message = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
		readonly PictureBox _image = new PictureBox { Dock = DockStyle.Left, Width = 48, SizeMode = PictureBoxSizeMode.CenterImage };
		readonly Button _ok = new Button { DialogResult = DialogResult.OK, Dock = DockStyle.Right, Width = 120 };
		readonly Button _cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Left, Width = 120 };
		readonly Timer _timer = new Timer { Interval = 1000 };
		public int Timeout = 30;
		public bool AllowToCancel = true;
		public ColorScheme ColorScheme;

		public AutoTimeoutMessageBox()
		{
			Size = new Size(460, 220);
			StartPosition = FormStartPosition.CenterParent;
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ControlBox = false;
			Panel buttons = new Panel { Dock = DockStyle.Bottom, Height = 44 };
			buttons.Controls.Add(_ok);
			buttons.Controls.Add(_cancel);
			Controls.Add(_message);
			Controls.Add(_image);
			Controls.Add(buttons);
			AcceptButton = _ok;
			_timer.Tick += (s, e) => { Timeout--; ShowCountdown(); if (Timeout <= 0) DialogResult = DialogResult.OK; };
		}

		public string Message
		{
			get { return _message.Text; }
			set { _message.Text = value; }
		}

		public Image Image
		{
			get { return _image.Image; }
			set { _image.Image = value; }
		}

		void ShowCountdown()
		{
			_ok.Text = string.Format("OK ({0})", Timeout);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			_cancel.Visible = AllowToCancel;
			if (ColorScheme != null) _ok.BackColor = _cancel.BackColor = ColorScheme.Button;
			ShowCountdown();
			_timer.Start();
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			_timer.Stop();
			base.OnFormClosed(e);
		}
	}
}
