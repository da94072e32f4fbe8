using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using GenLib;
using GenLib.Threads;
using RMSLib;
using RMSLib.App;
using RMSLib.AppUI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RMS.Tests
{
	/// Runs the program as its start joins it, once for all tests, on a UI thread of its own, with the
	/// server replacement on a free loopback port; the tests drive it as a driver would.
	public static class Harness
	{
		public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public static readonly string Url = "http://127.0.0.1:" + FreePort() + "/rms/";
		public static readonly string DeadUrl = "http://127.0.0.1:" + FreePort() + "/rms/";
		public static Form Main;

		static Harness()
		{
			if (Directory.Exists(Path.Combine(Bin, "data"))) Directory.Delete(Path.Combine(Bin, "data"), true);
			File.Delete(Path.Combine(Bin, "lastLogin.xml.txt"));
			File.Delete(ServerLogFile);
			new Thread(() => RmsServer.Program.Main(new[] { Url })) { IsBackground = true }.Start();
			Settings();
			ManualResetEvent ready = new ManualResetEvent(false);
			Form form = null;
			Thread ui = new Thread(() =>
			{
				form = Program.CreateMainForm();
				uiMain.Initialise(form, GenLib.Environment.PlatformEnum.PC, AppConfig.AppTypeEnum.Bulk);
				ready.Set();
				Application.Run(form);
			}) { IsBackground = true };
			ui.SetApartmentState(ApartmentState.STA);
			ui.Start();
			ready.WaitOne();
			Main = form;
		}

		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		public static string ServerLogFile
		{
			get { return Path.Combine(Bin, "server-log.txt"); }
		}

		public static string ServerLog()
		{
			return File.Exists(ServerLogFile) ? Read(ServerLogFile) : "";
		}

		public static string Read(string path)
		{
			using (StreamReader r = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))) return r.ReadToEnd();
		}

		public static T Ui<T>(Func<T> f)
		{
			return (T)Main.Invoke(f);
		}

		public static void Ui(Action a)
		{
			Main.Invoke(a);
		}

		/// Runs on the UI thread without waiting, for what opens a dialog.
		public static void Post(Action a)
		{
			Main.BeginInvoke(a);
		}

		public static void WaitFor(Func<bool> condition, int seconds = 15)
		{
			DateTime end = DateTime.Now.AddSeconds(seconds);
			while (!Ui(condition))
			{
				if (DateTime.Now > end) throw new TimeoutException("Condition not met in " + seconds + " s.");
				Thread.Sleep(100);
			}
		}

		/// Waits for a dialog with that button, clicks it and returns the dialog's title and words.
		public static string Answer(string button, int seconds = 15)
		{
			string said = null;
			WaitFor(() =>
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				{
					if (f == Main || !f.Visible) continue;
					Button b = All(f).OfType<Button>().FirstOrDefault(c => c.Text.StartsWith(button) && c.Visible);
					if (b == null) continue;
					said = f.Text + "|" + string.Join("|", All(f).OfType<Label>().Select(l => l.Text));
					Main.BeginInvoke(new Action(b.PerformClick));
					return true;
				}
				return false;
			}, seconds);
			Thread.Sleep(300);
			return said;
		}

		public static IEnumerable<Control> All(Control parent)
		{
			foreach (Control c in parent.Controls)
			{
				yield return c;
				foreach (Control d in All(c)) yield return d;
			}
		}

		public static string Page
		{
			get { return Ui(() => uiMain.tabMain.SelectedTab.Name); }
		}

		/// Logged out, on the login page, with the settings of config.xml and the live server.
		public static void Reset()
		{
			Ui(() =>
			{
				aSession.Clear(true);
				tQueue.SessionKey = string.Empty;
				Settings();
				uiMain.DisplayForm("login");
			});
		}

		static void Settings()
		{
			Config.Vars.ServerUrl = Url;
			Config.Vars.LoginAutoRetryMinInterval = 3;
			Config.Vars.LoginAutoRetryMaxAttempt = 3;
			Config.Vars.LoginAutoRetryAutoReboot = false;
			Config.Vars.RestartCode = true;
			Config.Vars.ExitCode = false;
			Config.Vars.LogOffInterval = 900;
		}

		/// Clicks the control as a person would, on the UI thread without waiting.
		public static void Click(Control c)
		{
			Post(() => Raise(c, "OnClick"));
		}

		public static void Raise(Control c, string method)
		{
			typeof(Control).GetMethod(method, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
		}

		/// Types into the open pad or keyboard and clicks OK; returns its caption.
		public static string Type(string text)
		{
			WaitFor(() => Application.OpenForms.Cast<Form>().Any(f => f != Main && All(f).OfType<TextBox>().Any()));
			Ui(() => All(Application.OpenForms.Cast<Form>().Last(f => f != Main)).OfType<TextBox>().First().Text = text);
			return Answer("OK");
		}

		public static int LogCount(string text)
		{
			string log = Path.Combine(Bin, "log-rolling-" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
			return Read(log).Split('\n').Count(l => l.Contains(text));
		}

		public static void Fill(string driver, string pin, string truck, string odometer)
		{
			Ui(() =>
			{
				uiBLogin.tbDriverId.Text = driver;
				uiBLogin.tbPinNumber.Text = pin;
				uiBLogin.tbTruckNo.Text = truck;
				uiBLogin.tbOdometer.Text = odometer;
			});
		}

		/// Logs in through the Login button and answers the start-run checklist.
		public static void Login(string driver, string pin, string truck, string odometer)
		{
			Reset();
			Fill(driver, pin, truck, odometer);
			Click(uiBLogin.bnLogin);
			Answer("OK");
			WaitFor(() => aSession.HasActiveSession && uiMain.tabMain.SelectedTab.Name == "menu");
		}

		public static void SwitchTenant(string id)
		{
			Click(uiBLogin.bnTenants);
			WaitFor(() => Application.OpenForms.OfType<DeviceTenantList>().Any());
			Ui(() => Application.OpenForms.OfType<DeviceTenantList>().Single().SelectedDeviceId = id);
			Answer("OK");
		}

		/// Sends the queue now and waits until it is empty.
		public static void SendQueue()
		{
			tQueue.SendQueue(true);
			WaitFor(() => tQueue.RequestCount == 0);
			Thread.Sleep(300);
		}

		public static void Input(string line)
		{
			File.AppendAllText(GenLib.Periphery.PeripheryManager.InputFile, line + "\n");
		}

		/// Starts RMS.exe anew in a folder of its own with that config and what prepare puts there, until
		/// done holds for its log or 40 s have passed; then ends it, removes the folder and returns the log.
		public static string StartAnew(Config config, Action<string> prepare, Func<string, bool> done)
		{
			string dir = Path.Combine(Path.GetTempPath(), "rms-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				foreach (string file in new[] { "RMS.exe", "GenLib.dll", "staticlists.xml" }) File.Copy(Path.Combine(Bin, file), Path.Combine(dir, file));
				using (StreamWriter sw = new StreamWriter(Path.Combine(dir, "config.xml"))) new XmlSerializer(typeof(Config)).Serialize(sw, config);
				prepare(dir);
				string log = Path.Combine(dir, "log-rolling-" + DateTime.Now.ToString("yyyyMMdd") + ".txt");
				using (Process program = Process.Start(new ProcessStartInfo("mono", "RMS.exe") { WorkingDirectory = dir, UseShellExecute = false }))
				{
					DateTime end = DateTime.Now.AddSeconds(40);
					while (!done(File.Exists(log) ? Read(log) : "") && DateTime.Now < end) Thread.Sleep(200);
					program.Kill();
					program.WaitForExit();
				}
				return File.Exists(log) ? Read(log) : "";
			}
			finally
			{
				Directory.Delete(dir, true);
			}
		}

		public static List<string> Notes()
		{
			return Ui(() => AppVars.dataNotes.DataTable.Rows.Cast<System.Data.DataRow>().Select(r => (string)r["text"]).ToList());
		}
	}
}
