/*
 * Debug window with two buttons that only set FireNow on the GPS and queue threads, leaving the
 * work to those threads. Once a second it shows the title text, the last GPS position and the row
 * counts of stops and notes. The timer starts in the constructor and stops only when the form
 * closes.
 */
using System.Drawing;
using System.Windows.Forms;
using GenLib;
using GenLib.Threads;

namespace RMSLib.AppUI
{
	/// Fires the GPS and queue threads now and shows what came back.
	public class TestPanel : Form
	{
		readonly Label _result = new Label { Dock = DockStyle.Fill };
		/// <summary>
		/// A Windows Forms timer, so Tick runs on the UI thread and may set the label directly.
		/// </summary>
		readonly Timer _refresh = new Timer { Interval = 1000 };

		public TestPanel()
		{
			Text = "Test panel";
			Size = new Size(420, 300);
			Button gps = new Button { Text = "Fire GPS", Dock = DockStyle.Top, Height = 40 };
			Button queue = new Button { Text = "Fire queue", Dock = DockStyle.Top, Height = 40 };
			Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 40 };
			gps.Click += (s, e) => tThreads.GPSThread.FireNow = true;
			queue.Click += (s, e) => tThreads.QueueThread.FireNow = true;
			Controls.Add(_result);
			Controls.Add(close);
			Controls.Add(queue);
			// Added last, the GPS button docks first and sits at the very top, with the queue
			// button below it.
			Controls.Add(gps);
			_refresh.Tick += (s, e) => ShowResult();
			_refresh.Start();
			// Fills the label at once instead of waiting a second for the first tick.
			ShowResult();
		}

		void ShowResult()
		{
			Wastedge.Mapping.GpsPoint gps = Device.Peripheries.GPS.LastPosition;
			_result.Text = uiMain.GetTitleText()
				+ "\nLast GPS: " + (gps == null ? "none" : gps.Latitude + ", " + gps.Longitude)
				+ "\nStops: " + AppVars.dataStops.DataTable.Rows.Count
				+ "\nNotes: " + AppVars.dataNotes.DataTable.Rows.Count;
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			// Stops the timer so that it does not keep ticking after the form has closed.
			_refresh.Stop();
			base.OnFormClosed(e);
		}
	}
}
