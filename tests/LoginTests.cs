/*
 * Drives the login screen against the test server. It checks the title and configuration label, a
 * login that brings the truck's stops, the server's own refusal text, the retries and give-up
 * offering a reboot, the reboot count kept in lastLogin.xml.txt, and auto-login at start. Attempts
 * are counted from "Trying to login" log lines, taken before a click and compared after it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using GenLib;
using GenLib.UI;
using RMSLib;
using RMSLib.App;
using RMSLib.AppUI;
using Xunit;
using static RMS.Tests.Harness;

namespace RMS.Tests
{
	public class LoginTests
	{
		/// <summary>
		/// Newest message of the global status manager, or null when nothing has been posted.
		/// </summary>
		static StatusMessage Status
		{
			get { return StatusMessageMgr.Global.Newest; }
		}

		[Fact]
		public void StartShowsTheLoginScreenWithTitleAndConfiguration()
		{
			Reset();
			// The queue is emptied first because the title shows the queue state, such as "1 item
			// to send", instead of Ready.
			SendQueue();
			Assert.Equal("[" + Device.DeviceId + "] - Ready", Ui(() => Main.Text));
			Assert.Equal("Configuration: 2026.12 bulk\r\nSite: North Depot", Ui(() => uiMain.LabelConfigVersion.Text));
		}

		[Fact]
		public void LoginShowsTheTrucksStopsAfterTheStartChecklist()
		{
			Login("101", "1234", "T1", "5000");
			SendQueue();
			// Truck T1 has three stops in the server data, and the server hands each stop to a
			// session only once.
			WaitFor(() => AppVars.RStopsList.Items.Count == 3);
			Assert.Equal("Greenfield School", Ui(() => AppVars.RStopsList.Items[0].SubItems[1].Text));
			// kind=start is the checklist field the server logs, which shows that the start
			// checklist was sent.
			Assert.Contains("kind=start", ServerLog());
		}

		[Fact]
		public void WrongPinShowsTheServersWordsAndStopsTrying()
		{
			Reset();
			Fill("101", "9999", "T1", "5000");
			int attempts = LogCount("Trying to login");
			Click(uiBLogin.bnLogin);
			// The dialog text is its title and body joined by "|"; the body is the server's error
			// text as it stands.
			Assert.Equal("Unable to login|Wrong PIN for driver 101.", Answer("OK"));
			System.Threading.Thread.Sleep(2500);
			// After 2.5 s exactly one attempt has been made, so a refusal from the server is not
			// retried and leaves no status message.
			Assert.Equal(attempts + 1, LogCount("Trying to login"));
			Assert.Null(Status);
			Assert.False(aSession.HasLoggedIn);
		}

		[Fact]
		public void WithoutServerLoginRetriesOnceAClickThenGivesUpOfferingReboot()
		{
			Reset();
			Ui(() => Config.Vars.ServerUrl = DeadUrl);
			Fill("101", "1234", "T1", "5000");
			Click(uiBLogin.bnLogin);
			WaitFor(() => Status != null && Status.Text.StartsWith("Couldn't connect (attempt 1/3), will try again in"));
			System.Threading.Thread.Sleep(1500);
			int attempts = LogCount("Trying to login");
			// The message bar's single button retries at once and, after the last failure, becomes
			// the Reboot button.
			Button action = Ui(() => All(uiMain.MessageBar).OfType<Button>().Single());
			Ui(() => action.PerformClick());
			Assert.Equal(attempts + 1, LogCount("Trying to login"));
			WaitFor(() => Status.Text == "Login failed. Max attempt exceeded (3), given up. Recommend reboot.");
			Assert.Equal("Reboot", Ui(() => action.Text));
			Click(action);
			Assert.Contains("Are you sure to reboot the device?", Answer("Cancel"));
			// The two added attempts are the button's retry and the third, automatic one; the
			// Reboot click adds none.
			Assert.Equal(attempts + 2, LogCount("Trying to login"));
		}

		[Fact]
		public void LoginOverAnUnfinishedSessionAsksFirst()
		{
			Login("101", "1234", "T1", "5000");
			Ui(() =>
			{
				// Restore brings the saved session back, so the next login click meets an
				// unfinished login.
				aSession.Restore();
				uiMain.DisplayForm("login");
			});
			int attempts = LogCount("Trying to login");
			Click(uiBLogin.bnLogin);
			Assert.Contains("You have a previous unfinished login.", Answer("CANCEL"));
			Assert.True(aSession.HasLoggedIn);
			// Cancelling keeps the session and makes no login attempt.
			Assert.Equal(attempts, LogCount("Trying to login"));
		}

		static int SavedRebootCount()
		{
			return LoginInfo.FromFile(Path.Combine(Bin, "lastLogin.xml.txt")).AutoRebootCount;
		}

		[Fact]
		public void AutoRebootHappensMaxRebootCountTimesThenWarns()
		{
			Reset();
			Ui(() =>
			{
				Config.Vars.ServerUrl = DeadUrl;
				Config.Vars.LoginAutoRetryAutoReboot = true;
				Config.Vars.LoginAutoRetryMaxRebootCount = 2;
			});
			Fill("101", "1234", "T1", "5000");
			for (int reboot = 1; reboot <= 2; reboot++)
			{
				Click(uiBLogin.bnLogin);
				Assert.Contains("Are you sure to reboot the device?", Answer("Cancel"));
				// Each failed login with auto-reboot on saves a count that rises 1, 2, and Cancel
				// keeps the program running.
				Assert.Equal(reboot, SavedRebootCount());
			}
			Click(uiBLogin.bnLogin);
			Assert.StartsWith("Warning", Answer("OK"));
			// Past the maximum of 2 the third click warns instead and saves the count as 0.
			Assert.Equal(0, SavedRebootCount());
		}

		[Fact]
		public void AutoLoginStartsByItselfWhenNobodyTouchesTheScreen()
		{
			LoginInfo last = new LoginInfo { DeviceId = "DEV-NORTH" };
			last.DeviceInfo.Add(new DeviceLoginInfo { Id = "DEV-NORTH", DriverId = "102", TruckNo = "T2", Odometer = "10", PinNumber = "4321", RememberPin = true });
			// The fresh start gets a saved login for DEV-NORTH with a remembered PIN, and an idle
			// time of 0 lets auto-login begin at once; the log is returned once it shows a
			// successful login.
			string log = StartAnew(new Config { ServerUrl = Url, DeviceIds = Config.Vars.DeviceIds, AutoLoginEnabled = true, AutoLoginIdleTime = 0 }, dir =>
			{
				using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "lastLogin.xml.txt"))) new XmlSerializer(typeof(LoginInfo)).Serialize(sw, last);
			}, text => text.Contains("Login successfully."));
			Assert.Contains("StartLogin, checkUnfinishedLogin=False", log);
			Assert.Contains("Login successfully.", log);
		}
	}
}
