/*
 * Builds one text report of device, queue and session state. The form shows it read-only, while
 * ShowSendDiagnoForm offers to send it as a note. Each path calls Diagnostics anew, so both show
 * the values of their own moment.
 */
using System.Drawing;
using System.Windows.Forms;
using GenLib;
using GenLib.PIForms;
using GenLib.Threads;
using RMSLib.App;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
	/// The device's diagnostics.
	public class DiagnoPanel : Form
	{
		public DiagnoPanel()
		{
			Text = "Diagnostics";
			Size = new Size(520, 400);
			Button close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 40 };
			// The text is taken once at construction and is not refreshed while the form stays
			// open.
			Controls.Add(new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, Text = Diagnostics() });
			Controls.Add(close);
			// Enter closes the form through the Close button.
			AcceptButton = close;
		}

		static string Diagnostics()
		{
			return string.Join("\r\n",
				"Device: " + Device.DeviceId,
				"System up time: " + Device.GetSystemUpTime(),
				"Program up time: " + Device.GetProgramUpTime(),
				"Power: " + Device.GetPowerLineStatus() + (Device.IsBatteryLifeTooLow() ? ", battery low" : ""),
				"Since last input: " + Device.ElapseSinceLastMovement(MovementTypes.User),
				"Items to send: " + tQueue.RequestCount,
				"Logged in: " + aSession.HasLoggedIn + " " + aSession.RouteNumber + " " + aSession.RouteDate,
				"Configuration: " + Config.Vars.ConfigVersion);
		}

		/// Shows the diagnostics and sends them to the server as a note when the driver says so.
		public static void ShowSendDiagnoForm()
		{
			string diagnostics = Diagnostics();
			// Only the exact answer "SEND" sends; anything else, Cancel included, does nothing.
			if (piMessage.Prompt(diagnostics, "Send diagnostics", "SEND", "CANCEL") == "SEND")
			{
				// The line breaks become "; " so that the note is sent as one line.
				rqNote.AddDeviceStatusNote("Diagnostics: " + diagnostics.Replace("\r\n", "; "));
			}
		}
	}
}
