/*
 * Loads staticlists.xml from the program folder into the fatigue alerts and, through
 * Checklists.Load, the checklists; Read parses the file anew on each call, so one Load reads it
 * twice.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using GenLib.Utils;

namespace RMSLib.AppData
{
	/// The lists that come with the program in staticlists.xml: the checklists and the fatigue alerts.
	public static class dStaticList
	{
		public static readonly dChecklists Checklists = new dChecklists();
		public static readonly List<DriverFatigueAlert> FatigueAlerts = new List<DriverFatigueAlert>();

		internal static XElement Read()
		{
			return XElement.Load(Path.Combine(General.CodePath, "staticlists.xml"));
		}

		public static void Load()
		{
			FatigueAlerts.Clear();
			// The explicit int conversions throw when an alert lacks its "after" or "rest"
			// attribute or it is not an integer, leaving the alerts loaded up to that point.
			foreach (XElement alert in Read().Elements("fatigue").Elements("alert"))
			{
				FatigueAlerts.Add(new DriverFatigueAlert
				{
					TriggerTimeOffsetInMinutes = (int)alert.Attribute("after"),
					RestTimeInMinutes = (int)alert.Attribute("rest"),
					Description = alert.Value
				});
			}
			Checklists.Load();
		}
	}
}
