using System;
using System.Collections.Generic;
using System.Linq;
using RMSLib.App;

namespace RMSLib.AppData
{
	/// Chooses the fatigue alert whose time since login has come.
	public class DriverFatigueManager
	{
		public readonly List<DriverFatigueAlert> Alerts = new List<DriverFatigueAlert>();
		public DriverFatigueAlert CurrentAlert { get; private set; }
		public event EventHandler CurrentAlertChanged;

		public void LoadAlertsFromAppData()
		{
			Alerts.Clear();
			Alerts.AddRange(dStaticList.FatigueAlerts.OrderBy(a => a.TriggerTimeOffsetInMinutes));
			CurrentAlert = null;
		}

		/// The current alert is the last one due by the time since login; a change raises CurrentAlertChanged.
		public void UpdateCurrentAndNextAlert()
		{
			double minutes = (DateTime.Now - aSession.LoginTime).TotalMinutes;
			DriverFatigueAlert current = Alerts.LastOrDefault(a => a.TriggerTimeOffsetInMinutes <= minutes);
			if (current == CurrentAlert) return;
			CurrentAlert = current;
			if (CurrentAlertChanged != null) CurrentAlertChanged(this, EventArgs.Empty);
		}
	}
}
