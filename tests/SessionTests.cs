/*
 * Covers the life of a logged-in session: logout with its odometer checks, logout with shutdown,
 * resuming a saved session, logging in after a tenant switch, requests kept in the queue across a
 * restart, and automatic logout when idle. The server checks odometers and hands out stops per
 * truck; T1 has three stops and T2 has two.
 */
using System;
using System.IO;
using System.Linq;
using GenLib;
using GenLib.Threads;
using RMSLib;
using RMSLib.App;
using RMSLib.AppRequests;
using RMSLib.AppUI;
using Xunit;
using static RMS.Tests.Harness;

namespace RMS.Tests
{
	public class SessionTests
	{
		[Fact]
		public void LogoutChecksTheOdometerAndTheServerThenReturnsToLogin()
		{
			Login("101", "1234", "T1", "5000");
			Ui(() => uiBLogin.tbLogoutOdometer.Text = "-1");
			Click(uiBLogin.bnLogout);
			// A negative odometer is refused before anything goes to the server.
			Assert.Contains("Odometer must be a positive number.", Answer("OK"));
			Ui(() => uiBLogin.tbLogoutOdometer.Text = "4000");
			Click(uiBLogin.bnLogout);
			Assert.StartsWith("End of run checklist", Answer("OK"));
			// 4000 passes the local check and the end checklist, but the server refuses because
			// 4000 is below the 5000 given at login, so the session stays.
			Assert.Equal("Unable to log off|The finish odometer 4000 is below the start odometer 5000.", Answer("OK"));
			Assert.True(aSession.HasLoggedIn);
			Ui(() => uiBLogin.tbLogoutOdometer.Text = "5100");
			Click(uiBLogin.bnLogout);
			WaitFor(() => Page == "login" && !aSession.HasLoggedIn);
			SendQueue();
			// kind=end in the server log shows that the end checklist was sent.
			Assert.Contains("kind=end", ServerLog());
		}

		[Fact]
		public void LogoutAndShutdownEndsWithTheShutdownCountdown()
		{
			Login("102", "4321", "T2", "800");
			Ui(() => uiBLogin.tbLogoutOdometer.Text = "900");
			Click(uiBLogin.bnLogoutShutdown);
			// Answers the end checklist; the shutdown countdown comes next.
			Answer("OK");
			Assert.Contains("Device will be shutdown soon.", Answer("Cancel"));
			// Cancelling the countdown still leaves the session ended and the login screen shown.
			Assert.False(aSession.HasLoggedIn);
			Assert.Equal("login", Page);
		}

		[Fact]
		public void ResumeAtStartShowsTheSavedStopsAfterTheCountdown()
		{
			Login("102", "4321", "T2", "800");
			SendQueue();
			WaitFor(() => AppVars.dataStops.DataTable.Rows.Count == 2);
			Ui(() =>
			{
				// Clears the loaded data and login flags so that only Restore can bring the stops
				// back.
				foreach (var t in AppVars.All) t.DataTable.Clear();
				AppVars.RStopsList.Items.Clear();
				aSession.HasLoggedIn = aSession.HasActiveSession = false;
				aSession.Restore();
				uiMain.DisplayForm("login");
				uiBLogin.bnResume.Enabled = aSession.CanRestore && aSession.CanResume;
			});
			Post(() => uiMain.ShowWarningAndResume());
			Assert.Contains("Would you like to resume previous session?", Answer("OK"));
			WaitFor(() => Page == "menu" && AppVars.RStopsList.Items.Count == 2);
			// The route is "R-" plus the truck and the date is today as yyyy/MM/dd, both as the
			// server's login answer gives them.
			Assert.Contains("Resumed session (R-T2 on " + DateTime.Today.ToString("yyyy/MM/dd") + ") automatically.", Notes());
		}

		[Fact]
		public void LoginAfterATenantSwitchDropsTheOtherTenantsStops()
		{
			Login("101", "1234", "T1", "5000");
			SendQueue();
			WaitFor(() => AppVars.dataStops.DataTable.Rows.Count == 3);
			Ui(() =>
			{
				aSession.Restore();
				uiMain.DisplayForm("login");
			});
			SwitchTenant("DEV-SOUTH");
			Fill("102", "4321", "T2", "800");
			Click(uiBLogin.bnLogin);
			// CONTINUE answers the unfinished-login question and OK the dialog after it.
			Answer("CONTINUE");
			Answer("OK");
			SendQueue();
			WaitFor(() => AppVars.RStopsList.Items.Count == 2);
			// Only T2's stops 4 and 5 remain, so T1's stops were dropped.
			Assert.Equal(new[] { "4", "5" }, Ui(() => AppVars.dataStops.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["id"]).ToArray()));
			Reset();
			// Goes back to the tenant that the other tests expect.
			SwitchTenant("DEV-NORTH");
		}

		[Fact]
		public void QueuedRequestsOutliveARestartAndGoOnceTheServerIsBack()
		{
			Reset();
			// Emptying the queue first makes the new note its only item.
			SendQueue();
			Ui(() => Config.Vars.ServerUrl = DeadUrl);
			rqNote.AddDeviceStatusNote("Kept across a restart.");
			tQueue.SendQueue(true);
			WaitFor(() => Main.Text == "[" + Device.DeviceId + "] - 1 item to send");
			StartAnew(new Config { ServerUrl = Url, DeviceIds = Config.Vars.DeviceIds }, dir =>
			{
				Directory.CreateDirectory(Path.Combine(dir, "data"));
				// The new start gets a copy of queue.xml, so the note is sent from the restored
				// queue.
				File.Copy(Path.Combine(Bin, "data", "queue.xml"), Path.Combine(dir, "data", "queue.xml"));
			}, log => ServerLog().Contains("text=Kept across a restart."));
			Assert.Contains("text=Kept across a restart.", ServerLog());
		}

		[Fact]
		public void AnIdleSessionIsLoggedOutAutomatically()
		{
			Login("103", "5555", "T1", "10");
			// An interval of 1 makes the idle logout due soon; Answer is given a longer wait for
			// the prompt.
			Ui(() => Config.Vars.LogOffInterval = 1);
			Assert.Contains("Device will be shutdown soon.", Answer("Cancel", 40));
			Assert.False(aSession.HasLoggedIn);
			SendQueue();
			Assert.Contains("text=Logging-out automatically after 0 minutes of inactivity. And shutting down device.", ServerLog());
		}
	}
}
