/*
 * Lists the manager's alerts, with the current one prefixed by NOW, and rebuilds the list whenever
 * the control's visibility changes or the manager reports a new current alert. ShowAlerts reads
 * _manager directly, so DriverFatigueManager must be set before the control is first shown.
 */
using System.Windows.Forms;
using RMSLib.AppData;

namespace RMSLib.AppUI
{
	/// The fatigue alerts of the session, the current one marked.
	public class DriverFatigueView : UserControl
	{
		readonly ListBox _alerts = new ListBox { Dock = DockStyle.Fill };
		DriverFatigueManager _manager;

		public DriverFatigueView()
		{
			Controls.Add(_alerts);
			VisibleChanged += (s, e) => ShowAlerts();
		}

		public DriverFatigueManager DriverFatigueManager
		{
			get { return _manager; }
			set
			{
				_manager = value;
				_manager.CurrentAlertChanged += (s, e) => ShowAlerts();
			}
		}

		void ShowAlerts()
		{
			_alerts.Items.Clear();
			foreach (DriverFatigueAlert alert in _manager.Alerts)
			{
				// An alert after 120 minutes with 15 minutes of rest, when it is current, shows as
				// "NOW  After 120 min: rest 15 min. " followed by its description.
				_alerts.Items.Add(string.Format("{0}After {1} min: rest {2} min. {3}", alert == _manager.CurrentAlert ? "NOW  " : "",
					alert.TriggerTimeOffsetInMinutes, alert.RestTimeInMinutes, alert.Description));
			}
		}
	}
}
