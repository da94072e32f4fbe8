using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Net.NetworkInformation;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Drawing;

using GenLib;
using GenLib.Utils;
using GenLib.PIForms;
using GenLib.UI;

using RMSLib.App;
using RMSLib.AppRequests;

namespace RMSLib.AppUI
{
	/// @ingroup group_ui
	/// Hanldes username input box, truck no input box, odometer input box,
	/// login and logoff.\n
	///
	/// This class initializes the UI for bnLogin and bnLogoff.<br><br>
	/// 
	public class uiBLogin
	{
		/// variable to store the reference of the UI textbox for driver no
		public static TextBox tbDriverId;

		/// variable to store the reference of the UI textbox for truck number
		public static TextBox tbTruckNo;

		/// variable to store the reference of the UI textbox for odometer of the truck
		public static TextBox tbOdometer;

		/// variable to store the reference of the UI textbox for odometer at the end of day
		public static TextBox tbLogoutOdometer;

		/// variable to store the reference of the UI textbox for cancellation code
		public static TextBox tbCnclCode;

		/// variable to store the reference of the UI textbox for any unused Text
		public static TextBox tbDummy;
		/// variable to store the reference of the UI textbox for pin number
		public static TextBox tbPinNumber;

		public static CheckBox cbMaintPerformed;
		public static CheckBox cbRememberPin;
		static readonly string LogSource = "uiBLogin";

		/// variable to store the reference of the UI button for login
		public static Control bnLogin;

		/// variable to store the reference of the UI button for resume
		public static Control bnResume;

		/// variable to store the reference of the UI button for logoff
		public static Control bnLogout;

		/// variable to store the reference of the UI button for shutdown
		public static Control bnLogoutShutdown;

		/// variable to store the reference of the UI button for diagnostic
		public static Control bnDiagnostics;

		/// variable to store the reference of the UI button for bnWrench
		public static Control bnWrench;
        public static Control bnTenants;

		public static TabControl tabMain = null;
		public static Control bnReboot = null;

		static StatusMessage _networkStatus;
		
		public delegate void LoginSuccessDelegate();
		public static event LoginSuccessDelegate LoginSuccess;

		static int _iRunDateInc=0;
		static bool _bDateKnown;
		static DateTime _dtRun;
		readonly static string NetworkStatusID = "{BD11BC11-9C11-47ad-945B-25246D7007F6}";
		
		public static void Initialise() {
			//+++ intialise the text boxes and determine where they should be placed
			tbDummy = new TextBox();
			tbDummy.Location = new Point(1200, 1200);
			tbDummy.Size = new Size(152, 20);
			// tbDummy is placed far off-screen at (1200, 1200) in the same parent as the logout
			// odometer. It must be created after tbLogoutOdometer has a parent.
			tbLogoutOdometer.Parent.Controls.Add(tbDummy);

            piNumberPad.SetField("ENTER YOUR DRIVER NUMBER:", tbDriverId, "integer");
            piNumberPad.SetField("ENTER YOUR PIN NUMBER:", tbPinNumber, "integer");
            tbTruckNo.Click += new System.EventHandler(tbTruckNo_Click);
			piNumberPad.SetField("ENTER THE ODOMETER READING:", tbOdometer, "integer");
			piNumberPad.SetField("ENTER THE FINISH ODOMETER READING:", tbLogoutOdometer, "integer");

			// test if any of our variables indicate we currently dont have a good date
			CheckDateKnown();
            _iRunDateInc = 0;

			uiMain.bnResume	= bnResume;
			uiMain.bnLogin = bnLogin;
			uiMain.ShutdownScreen += new uiMain.ShutdownScreenDelegate(uiMain_ShutdownScreen);
			
			bnResume.Click +=new EventHandler(bnResume_Click);
			
			if (bnReboot != null)
				bnReboot.Click += new EventHandler(bnReboot_Click);
			
			bnLogin.Click +=new EventHandler(bnLogin_Click);

			InitAutoLogin();
			InitLoginAutoRetry();

			InitNetworkStatusMsg();
			
			NetworkChange.NetworkAvailabilityChanged += new NetworkAvailabilityChangedEventHandler(NetworkChange_NetworkAvailabilityChanged);
			UpdateNetworkAvailabilityStatus();

			if(bnLogout!=null)
				bnLogout.Click +=new EventHandler(bnLogout_Click);
			if(bnLogoutShutdown!=null)
				bnLogoutShutdown.Click +=new EventHandler(bnLogoutShutdown_Click);
			if(bnDiagnostics!=null)
				bnDiagnostics.Click +=new EventHandler(bnDiagnostics_Click);


			if(bnWrench!=null)
				bnWrench.Click +=new EventHandler(bnWrench_Click);

			if (bnTenants != null)
            {
				// The tenant button is shown only when the device has more than one tenant to
				// choose between.
				bnTenants.Visible = (Device.DeviceItems.Count > 1);
				bnTenants.Click+=new EventHandler(bnTenants_Click);
			}

			if (cbRememberPin != null) {
				cbRememberPin.Visible = Config.Vars.AllowRememberPin;
				// A hidden Remember PIN box is unticked, so saves never keep the PIN when the
				// feature is turned off.
				if (!cbRememberPin.Visible) {
					cbRememberPin.Checked = false;
				}
			}

			Device.DeviceIdChanged += new EventHandler(Device_DeviceIdChanged);
		}


		private static void Device_DeviceIdChanged(object sender, EventArgs e)
		{
			if (!string.IsNullOrEmpty(Device.DeviceId))
			{
				RefreshLoginInfo(Device.DeviceId);
			}
		}

		private static void bnTenants_Click(object sender, EventArgs e)
		{
			DeviceTenantList fDeviceTenants = new DeviceTenantList();
			fDeviceTenants.SelectedDeviceId = Device.DeviceId;
			if (fDeviceTenants.ShowDialog(uiMain.fMain) == DialogResult.OK)
			{
				// The fields are saved under the old tenant before DeviceId changes. Saving after
				// the switch would store this driver's data under the new tenant.
				SaveLoginInfo(false);
				Device.DeviceId = fDeviceTenants.SelectedDeviceId;
				RefreshLoginInfo(Device.DeviceId);
			}
			fDeviceTenants.Dispose();
		}

		static void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
		{
			UpdateNetworkAvailabilityStatus();
		}

		static void InitNetworkStatusMsg()
		{
			if (_networkStatus == null)
			{
				_networkStatus = new StatusMessage(NetworkStatusID, string.Empty);
				_networkStatus.Type = StatusMessageType.Warning;
				_networkStatus.Flicker = true;
				_networkStatus.ActionButtonVisible = true;
				_networkStatus.ActionButtonText = "Connect";	
				_networkStatus.Action += new EventHandler(_networkStatus_Action);
			}
			StatusMessageMgr.Global[NetworkStatusID] = _networkStatus;
		}

		static void _networkStatus_Action(object sender, EventArgs e)
		{
			NetworkStatusIcon.BringForwardSierraWatcher();
		}

		static bool _isRebooting = false;
		static void UpdateNetworkAvailabilityStatus()
		{
			// NetworkAvailabilityChanged comes on a worker thread, so the update is sent on to the
			// UI thread before any control is touched.
			if (uiMain.fMain.InvokeRequired)
			{
				uiMain.fMain.BeginInvoke(new MethodInvoker(UpdateNetworkAvailabilityStatus));
				return;
			}

			if (System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable())
			{
				if (bnLogin != null)
				{
					bnLogin.Enabled = true;
					bnLogin.Text = "Login";
				}
				StatusMessageMgr.Global.Remove(NetworkStatusID);
			}
			else 
			{
				if (bnLogin != null)
				{
					bnLogin.Enabled = false;
					bnLogin.Text = "NO NETWORK";
				}
				StatusMessageMgr.Global[NetworkStatusID] = _networkStatus;

				_networkStatus.Text = "Internet connection unavailable right now, please wait...";
				_networkStatus.Update();
			}
		}

		static void uiMain_ShutdownScreen()
		{
			// While a reboot is under way the file already holds the auto-reboot count. A plain
			// save here would reset that count to zero.
			if (!_isRebooting)
			{
				SaveLoginInfo(false, false);
			}
		}

		static AutoRetryOperation _loginAutoRetry;
		static StatusMessage _loginAutoRetryStatus;
		static void InitLoginAutoRetry()
		{
			if (_loginAutoRetry == null)
			{
				_loginAutoRetry = new AutoRetryOperation(new AutoRetryOperation.Operation(DoLogin), null, true);
				// Raising BeforeNextRetry every second keeps the countdown in the status message
				// current.
				_loginAutoRetry.RaiseBeforeRetryEverySecond = true;

				_loginAutoRetry.Succ += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_Succ);
				_loginAutoRetry.BeforeNextRetry += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_BeforeNextRetry);
				_loginAutoRetry.MaxAttemptExceeded += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_MaxAttemptExceeded);
				_loginAutoRetry.MaxDurationExceeded += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_MaxDurationExceeded);
				_loginAutoRetry.Stopped += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_Cancelled);
				_loginAutoRetry.Finished += new AutoRetryOperation.StatusEventHandler(_loginAutoRetry_Finished);

				_loginAutoRetry.MinInterval = Config.Vars.LoginAutoRetryMinInterval;
				_loginAutoRetry.MaxInterval = Config.Vars.LoginAutoRetryMaxInterval;
				_loginAutoRetry.MaxAttempt = Config.Vars.LoginAutoRetryMaxAttempt;
				_loginAutoRetry.MaxDuration = TimeSpan.FromSeconds(Config.Vars.LoginAutoRetryMaxDuration);
			}
		}

		private static void bnResume_Click(object sender, EventArgs e)
		{
			DisableAutoLogin();

			if (_loginAutoRetry != null)
			{
				_loginAutoRetry.Stop();
				_loginAutoRetry = null;
			}
		}	

		/// Method to handle truck number button
		private static void tbTruckNo_Click(object sender, EventArgs e)
		{
            //Open keyboard to enter Truck No.
            string sInput = ((Control)sender).Text;
            piKeyboard.Show("ENTER YOUR TRUCK NUMBER:", ref sInput, 6);
            ((Control)sender).Text = sInput;
		}

		
		static void CheckDateKnown()
		{
			// A system clock at or before 2005-01-01 is taken as never set. _dtRun is then not
			// updated and keeps its last value.
			if (DateTime.Today<=new DateTime(2005, 1, 1))
			{
				_bDateKnown = false;
			}	
			else
			{
				_bDateKnown = true;
				_dtRun = DateTime.Today;
			}
		}


		/// Clear the information being shown on the Log in screen
		public static void ClearLogin()
		{
			tbDriverId.Text="";
			tbPinNumber.Text = "";
			tbTruckNo.Text="";
			tbOdometer.Text="";
			tbLogoutOdometer.Text="";
			cbMaintPerformed.Checked=false;
			_iRunDateInc=0;
			CheckDateKnown();
		}

		static LoginInfo _lastLoginInfo = null;
		public static LoginInfo LastLoginInfo { get { return _lastLoginInfo; } }
		/// <summary>
		/// One file holds the login record for every tenant and is fully rewritten on each save.
		/// </summary>
		static readonly string _sLastLoginInfoFilename = General.CodePath + "/lastLogin.xml.txt";
		static string _lastLoginDeviceId = null;

		public static void LoadLastLoginInfo()
		{
			_lastLoginInfo = LoginInfo.FromFile(_sLastLoginInfoFilename);
			_lastLoginDeviceId = _lastLoginInfo.DeviceId;
		}

		private static void RefreshLoginInfo(string deviceId)
		{
			// Callers only pass a non-empty id. Device_DeviceIdChanged filters out empty ids
			// before calling.
			if (string.IsNullOrEmpty(deviceId)) throw new ArgumentNullException("deviceId");
			// Until LoadLastLoginInfo has run there is nothing to restore, and the screen fields
			// are left as they are.
			if (_lastLoginInfo == null) return;

			DeviceLoginInfo lastDevInfo = _lastLoginInfo.FindByDeviceId(deviceId);

			if (lastDevInfo == null)
			{
				// A record saved under an empty device id is taken over by the first real id that
				// is looked up, so data stored before a tenant was chosen moves to it instead of
				// being lost.
				lastDevInfo = _lastLoginInfo.FindByDeviceId(string.Empty);
				if (lastDevInfo != null)
				{
					lastDevInfo.Id = deviceId;
				}
				else
				{
					lastDevInfo = new DeviceLoginInfo();
					lastDevInfo.Id = deviceId;
					_lastLoginInfo.DeviceInfo.Add(lastDevInfo);
				}
			}
			// Setting DeviceId makes this record the CurrentDeviceInfo that SaveLoginInfo writes
			// to, so a save after this call lands under the new tenant.
			_lastLoginInfo.DeviceId = deviceId;

			cbMaintPerformed.Checked = _lastLoginInfo.AutoRebooted;
			_nAutoRebootCount = _lastLoginInfo.AutoRebootCount;

			tbDriverId.Text = lastDevInfo.DriverId;
			tbTruckNo.Text = lastDevInfo.TruckNo;
			tbOdometer.Text = lastDevInfo.Odometer;
			if (cbRememberPin != null) cbRememberPin.Checked = lastDevInfo.RememberPin;
			tbPinNumber.Text = (lastDevInfo.RememberPin ? lastDevInfo.PinNumber : string.Empty);

			/*
			 * All variables that appear to define a date are manipulated by _iRunDateInc which effectively sets the 
			 * app to use the date that was saved during write to storage;
			 */
			DateTime lastRunDt = default(DateTime);
			// _iRunDateInc is the whole-day offset from today to the saved run date, so the app
			// keeps using that day. Example: saved 2024/03/01 and today 2024/03/03 gives -2. It
			// stays 0 when RunDateAlwaysToday is set or the saved text does not parse.
			if ((!Config.Vars.RunDateAlwaysToday) && DateTime.TryParse(lastDevInfo.RunDate, out lastRunDt))
			{
				_iRunDateInc = (int)(lastRunDt - DateTime.Today).TotalDays;
			}
			else
			{
				_iRunDateInc = 0;
			}

			// Update the title text of the app
			uiMain.RefreshTitleText();
		}

		public static void SaveLoginInfo(bool isLoggingOut)
		{
			SaveLoginInfo(isLoggingOut, false);
		}

		public static void SaveLoginInfo(bool isLoggingOut, bool isAutoRebooting)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(LoginInfo));

				// The record is serialized in memory first, so the file is rewritten only when the
				// whole record is ready, and a failure leaves the saved logins in place.
				using (MemoryStream ms = new MemoryStream())
				using (StreamWriter sw = new StreamWriter(ms))
				{
					LoginInfo loginInfo = _lastLoginInfo;
					DeviceLoginInfo devInfo = _lastLoginInfo.CurrentDeviceInfo;

					if (isAutoRebooting)
					{
						// The auto-reboot flag and count are carried across a reboot in the file.
						// Any other save clears them, so the count only builds up over
						// back-to-back reboots.
						loginInfo.AutoRebooted = true;
						loginInfo.AutoRebootCount = _nAutoRebootCount;
					}
					else
					{
						loginInfo.AutoRebooted = false;
						loginInfo.AutoRebootCount = 0;

						devInfo.RememberPin = cbRememberPin != null && cbRememberPin.Checked;
						devInfo.MaintPerformed = false;
					}

					devInfo.DriverId = tbDriverId.Text;
					devInfo.TruckNo = tbTruckNo.Text;
					// At logout the finish odometer is stored, so the next login starts from where
					// the truck ended.
					devInfo.Odometer = (isLoggingOut ? tbLogoutOdometer.Text : tbOdometer.Text);
					devInfo.RunDate = _dtRun.ToString("yyyy/MM/dd");
					if (cbRememberPin != null && cbRememberPin.Checked)
					{
						devInfo.RememberPin = true;
					}
					else
					{
						devInfo.RememberPin = false;
					}
					// The PIN is written only when Remember PIN is ticked. Otherwise an empty
					// string is saved, which also wipes any PIN stored earlier.
					devInfo.PinNumber = (devInfo.RememberPin ? tbPinNumber.Text : string.Empty);

					xs.Serialize(sw, loginInfo);
					File.WriteAllBytes(_sLastLoginInfoFilename, ms.ToArray());
				}
			}
			catch (Exception ex)
			{
				Log.Add("Unable to save login info: " + ex.Message, LogSource);
			}
		}

		private static void bnLogin_Click(object sender, EventArgs e)
		{
			StartLogin();
		}

		static Timer tmAutoLogin;
		static void InitAutoLogin()
		{
			if (Config.Vars.AutoLoginEnabled) 
			{
				tmAutoLogin = new Timer();
				tmAutoLogin.Interval = 2000;
				tmAutoLogin.Tick += new EventHandler(tmAutoLogin_Tick);
				tmAutoLogin.Start();
			}
		}

		static void DisableAutoLogin()
		{
			if (tmAutoLogin != null) 
			{
				// The timer is disposed but the field is not set to null. A later call runs again
				// on the disposed timer.
				tmAutoLogin.Tick -= new EventHandler(tmAutoLogin_Tick);
				tmAutoLogin.Stop();
				tmAutoLogin.Dispose();
			}
		}

		static void tmAutoLogin_Tick(object sender, EventArgs e)
		{
			// AutoLoginIdleTime is in seconds and has a floor of 10 s. A config of 5 still waits
			// 10 s.
			long idleForMs = Config.Vars.AutoLoginIdleTime * 1000;
            if (idleForMs < 10000)
                idleForMs = 10000;

			TimeSpan ts = Device.ElapseSinceLastMovement(MovementTypes.User);
			// A negative elapsed time is treated as idle too, so auto login can still fire when no
			// valid time of the last user movement is available.
			if (ts.TotalMilliseconds < 0 ||
				ts.TotalMilliseconds > idleForMs)
			{
				if (tbDriverId != null && tbDriverId.Text.Length > 0 &&
					tbTruckNo != null && tbTruckNo.Text.Length > 0 &&
					tbOdometer != null && tbOdometer.Text.Length > 0)
				{
					// Auto login ticks the maintenance box and skips the unfinished-session
					// prompt, because nobody is at the screen to answer it.
					if (cbMaintPerformed != null) cbMaintPerformed.Checked = true;
					StartLogin(false);
				}
			}
		}

		public static void StartLogin()
		{
			StartLogin(true);
		}

		public static void StartLogin(bool checkUnfinishedLogin)
		{
			Log.Add("StartLogin, checkUnfinishedLogin=" + checkUnfinishedLogin, LogSource);

			// Stop timer that defect idle state
			DisableAutoLogin();

			// Pressing Login while a retry is waiting skips the wait and reuses the running
			// operation instead of starting a second one.
			if (_loginAutoRetry != null && _loginAutoRetry.CurrState == AutoRetryOperation.State.Postponed)
			{
				_loginAutoRetry.RetryNow();
				return;
			}


			//+++ If the AutoRetry Operation is not initialised yet, do it now.
			if (_loginAutoRetry == null)
			{
				InitLoginAutoRetry();
			}

			if (checkUnfinishedLogin && Config.Vars.Resume && aSession.CanRestore && aSession.CanResume)
			{
				if (piMessage.Prompt("You have a previous unfinished login.  By logging in you will lose these changes.  Do you want to continue?", "CONFIRM LOGON", "CONTINUE", "CANCEL") != "CONTINUE")
				{
					return;
				}
			}

			// The previous session is cleared, whether or not the device id (tenant) changed.
			if (_lastLoginDeviceId != Device.DeviceId) 
			{
				Log.Add(string.Format("Device id changed from {0} to {1}. Clearing previous data.", _lastLoginDeviceId, Device.DeviceId), "Login");
			}
			aSession.Clear(false);

			if (_loginAutoRetryStatus == null) _loginAutoRetryStatus = new StatusMessage(AutoLoginStatusID, string.Empty);
			StatusMessageMgr.Global[AutoLoginStatusID] = _loginAutoRetryStatus;

			_loginAutoRetry.Start();
		}

		private static void RemoveFilesInFolder(string folder)
		{
			string[] files = Directory.GetFiles(folder);

			foreach (string file in files)
			{
				File.Delete(file);
			} // end foreach file


			string[] subFolders = Directory.GetDirectories(folder);

			foreach (string subFolder in subFolders)
			{
				RemoveFilesInFolder(subFolder);
			}
		}

		readonly static string AutoLoginStatusID = "{4236851E-6168-4dff-9C78-050D5FE5EAE6}";
		static void m_autoLoginStatus_Cancel(object sender, EventArgs e)
		{
			CancelLogin();
		}

		static void m_autoLoginStatus_RetryNow(object sender, EventArgs e)
		{
			_loginAutoRetry.RetryNow();
		}

		static int _nAutoRebootCount = 0;

		static int GetAutoRebootCount()
		{
			return _nAutoRebootCount;
		}

		static void ResetAutoRebootCount()
		{
			_nAutoRebootCount = 0;
			SaveLoginInfo(false, false);
		}

		static void IncreaseAutoRebootCount()
		{
			_nAutoRebootCount++;
			// Saves with the auto-reboot flag set, so the higher count survives the reboot that
			// follows.
			SaveLoginInfo(false, _nAutoRebootCount > 0);
		}

		static void Speak(string text) 
		{
		}

		public static void Dispose() 
		{
		}

		static void m_autoLoginStatus_Reboot(object sender, EventArgs e)
		{
			AutoTimeoutMessageBox amsgbox = new AutoTimeoutMessageBox();
			if (tabMain != null) amsgbox.Font = tabMain.Font;
			amsgbox.Text = "Confirm";
			amsgbox.Message = "Are you sure to reboot the device?";
			amsgbox.Image = SystemIcons.Exclamation.ToBitmap();
			amsgbox.Timeout = 15;

			Speak(String.Format("Device will be reboot automatically in {0} seconds.", amsgbox.Timeout));
			
			if (amsgbox.ShowDialog(uiMain.fMain) == DialogResult.OK)
			{
				_isRebooting = true;

				GenLib.Events.ApplicationClosing = true;
				GenLib.Device.Reboot();
			}
			amsgbox.Dispose();
		}

		static void _loginAutoRetry_Finished(object sender, AutoRetryOperation.StatusArgs args)
		{
			RestoreButtonStatus();
            // Set to null, so at next attempt new object of _loginAutoRetry will be created
            _loginAutoRetry = null;
		}

		static void DisableButtons() 
		{
			bnResume.Enabled = false;
			if (tabMain != null) tabMain.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;
		}

		static void RestoreButtonStatus() 
		{
			bnResume.Enabled = aSession.CanRestore && aSession.CanResume;
			if (!Events.ApplicationClosing && tabMain != null) tabMain.Enabled = true;
			Application.DoEvents();
		}

		static void _loginAutoRetry_MaxAttemptExceeded(object sender, AutoRetryOperation.StatusArgs args)
		{
			AutoRetryOperation oper = (sender as AutoRetryOperation);
			string message = string.Format("##MaxAttemptExceeded: attempt={0}/{1}", oper.Attempt, oper.MaxAttempt);
			Console.WriteLine(message);
			Log.Add(message, "LoginAutoRetry");

			// Update status
			_loginAutoRetryStatus.Text = string.Format("Login failed. Max attempt exceeded ({0}), given up. Recommend reboot.", oper.MaxAttempt);
			_loginAutoRetryStatus.Type = StatusMessageType.Warning;
			_loginAutoRetryStatus.Flicker = true;
			_loginAutoRetryStatus.ActionButtonVisible = true;
			_loginAutoRetryStatus.ActionButtonText = "Reboot";	
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_RetryNow);
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_Reboot);
			_loginAutoRetryStatus.Action += new EventHandler(m_autoLoginStatus_Reboot);
			_loginAutoRetryStatus.Update();

			TryRebootDevice();
		}

		static void _loginAutoRetry_MaxDurationExceeded(object sender, AutoRetryOperation.StatusArgs args)
		{
			AutoRetryOperation oper = (sender as AutoRetryOperation);
			string message = string.Format("##MaxDurationExceeded: Elapsed={0}/{1}", oper.Elapsed, oper.MaxDuration);
			Console.WriteLine(message);
			Log.Add(message, "LoginAutoRetry");

			// Update status
			_loginAutoRetryStatus.Text = string.Format("Login failed. Max duration exceeded ({0} seconds), given up. Recommend reboot.", oper.MaxDuration.TotalSeconds);
			_loginAutoRetryStatus.Type = StatusMessageType.Warning;
			_loginAutoRetryStatus.Flicker = true;
			_loginAutoRetryStatus.ActionButtonVisible = true;
			_loginAutoRetryStatus.ActionButtonText = "Reboot";
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_RetryNow);
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_Reboot);
			_loginAutoRetryStatus.Action += new EventHandler(m_autoLoginStatus_Reboot);
			_loginAutoRetryStatus.Update();

			TryRebootDevice();
		}

		static void _loginAutoRetry_Cancelled(object sender, AutoRetryOperation.StatusArgs args)
		{
			AutoRetryOperation oper = (sender as AutoRetryOperation);
			Console.WriteLine("##_loginAutoRetry_Cancelled: attempt={0}/{1}", oper.Attempt, oper.MaxAttempt);

			StatusMessageMgr.Global.Remove(AutoLoginStatusID);
		}

		static void _loginAutoRetry_BeforeNextRetry(object sender, AutoRetryOperation.StatusArgs args)
		{
			AutoRetryOperation oper = (sender as AutoRetryOperation);
			
			string message = string.Format("_loginAutoRetry_BeforeNextRetry: error={3}, attempt={0}/{1}, next retry in {2} seconds",
				oper.Attempt, oper.MaxAttempt, args.Interval, 
				(args.ResultTag == null ? "NULL" : args.ResultTag.ToString()));

			Console.WriteLine(message);
			Log.Add(message, "LoginAutoRetry");

			string attemptText;
			if (oper.MaxAttempt != AutoRetryOperation.InfinitAttempt)
			{
				attemptText = string.Format("(attempt {0}/{1})", oper.Attempt, oper.MaxAttempt);
			}
			else
			{
				attemptText = string.Format("(attempt {0})", oper.Attempt);
			}

			// Update status
			_loginAutoRetryStatus.Text = string.Format("Couldn't connect {0}, will try again in {1} seconds.", attemptText, args.Interval);
			_loginAutoRetryStatus.DetailText = (args.ResultTag == null ? string.Empty : args.ResultTag.ToString());
			_loginAutoRetryStatus.Type = StatusMessageType.Alert;
			_loginAutoRetryStatus.Flicker = false;
			_loginAutoRetryStatus.ActionButtonVisible = true;
			_loginAutoRetryStatus.ActionButtonText = "Retry now";	
			// This runs every time before a retry, and with RaiseBeforeRetryEverySecond set that
			// is once a second, so the handler it adds first replaces the one of the last call.
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_RetryNow);
			_loginAutoRetryStatus.Action -= new EventHandler(m_autoLoginStatus_Reboot);
			_loginAutoRetryStatus.Action += new EventHandler(m_autoLoginStatus_RetryNow);
			_loginAutoRetryStatus.Update();
			
			// Restore button status
			RestoreButtonStatus();
		}

		static void _loginAutoRetry_Succ(object sender, AutoRetryOperation.StatusArgs args)
		{			
			ResetAutoRebootCount();

			//+++ Refresh caption
			uiMain.RefreshAllData();
			FireLoginSuccess();

			Cursor.Current = Cursors.Default;					

			// Remove status message
			StatusMessageMgr.Global.Remove(_loginAutoRetryStatus.Id);
		}

		static void DoLogin(object sender, AutoRetryOperation.OperationArgs args)
		{
			//+++ Probably good idea to disable button while waiting for response
			DisableButtons();

			// Let the user know we are trying
			_loginAutoRetryStatus.Text = "Contacting server...";
			_loginAutoRetryStatus.Type = StatusMessageType.Info;
			_loginAutoRetryStatus.ActionButtonVisible = false;
			_loginAutoRetryStatus.Flicker = false;
			_loginAutoRetryStatus.Update();

			//+++ Do server pings and login here
			string errorMessage = "";
			bool noRetry = false;

			Log.Add(string.Format("Trying to login (attempt:{0})...", args.Attempt), "LoginAutoRetry");
			if (rqLogin.BProcess(tbDriverId.Text,
							   tbTruckNo.Text,
							   tbOdometer.Text,
							   tbPinNumber.Text,
							   cbMaintPerformed.Checked,
							   ref noRetry, ref errorMessage))
			{
				args.Result = AutoRetryOperation.OperationResult.Succ;
				Log.Add("Login successfully.", "LoginAutoRetry");
			}
			else
			{
				Log.Add(string.Format("Login failed. Error: {0}", errorMessage), "LoginAutoRetry");
				args.Result = AutoRetryOperation.OperationResult.Failed;
				// Update login status, only cancel when we got a special value from server (account disabled)
				if (!noRetry && errorMessage != "__NONE")
				{
					args.ResultTag = errorMessage;

					//+++ this will let us continue going through the loop
					if (errorMessage.StartsWith(rqLogin.ShouldAutoRetry))
					{

						Log.Add(errorMessage, "LoginAutoRetry");
					}
					else
					{
						//+++ if we got here then we dont want to retry
						if (_loginAutoRetry != null) 
						{
							// if we are still trying (i.e., it was not cancelled by user) stop all further attempts
							aError.Show(errorMessage, "Unable to login");
							args.StopTrying = true;
						}
						
						Log.Add("Stop retrying.", "LoginAutoRetry");
					}
				}
			}
		}

		static void CancelLogin()
		{
			if (_loginAutoRetry != null) 
			{
				_loginAutoRetry.Stop();
				_loginAutoRetry = null;
			}
		}

		static void TryRebootDevice()
		{
			if (!Config.Vars.LoginAutoRetryAutoReboot)
			{
				Log.Add("LoginAutoRetryAutoReboot is set to false. Not rebooting.", "LoginAutoRetry");
				// When auto reboot is off the count is cleared, so an old count cannot cause a
				// surprise reboot later.
				ResetAutoRebootCount();
				return;
			}
			
			int maxRebootCount = Config.Vars.LoginAutoRetryMaxRebootCount;
			// A max of zero or less turns off auto reboot, and the stored count is left unchanged.
			if (maxRebootCount <= 0) return;
			
			// With a max of 3 the device reboots while the count is 0 to 2. It gives up once the
			// count reaches 3, then resets the count and warns the driver.
			if (GetAutoRebootCount() >= maxRebootCount) 
			{
				ResetAutoRebootCount();

				string message = string.Format("Cannot connect to server after {0} restarts, please contact dispatch", maxRebootCount);
				MessageBox.Show(null, message, "Warning", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
			else
			{
				IncreaseAutoRebootCount();
				m_autoLoginStatus_Reboot(null, null);
			}
		}

		static void bnReboot_Click(object sender, EventArgs e)
		{
			// If restart code is configured
			if (Config.Vars.RestartCode)
			{
				//Get restart code from input mechanism
				string sRestartCode = "";
				string sConfirmCode= "";
				AppVars.GetExitCode(ref sRestartCode, ref sConfirmCode);
				string pCommandResult = "";
				bool bCommandResult = piNumberPad.Prompt(
                    "CALL DISPATCH WITH RESTART CODE: "+sRestartCode, 
					ref pCommandResult, 
					4, 
					"text");

				//Check if the entered code is matching with the confirmation code that we have generated
				if(bCommandResult==false || pCommandResult != sConfirmCode)
				{   //It means confirmation code does not match
					
					piMessage.Show("Confirmation code does not match the given restart code.\r\n\r\nPlease try again", "UNABLE TO RESTART DEVICE");
					return;
				}
				// at this part of code restart code is entered and 
				//code does matched
			}
			//Code for normal restart without restart code
			else if(piMessage.Prompt("Please confirm you wish to restart the device","CONFIRM DEVICE RESTART","RESTART","CANCEL")!="RESTART")
				return;
			
			General.DeviceReset();
		}

		static void OnLoggedOff()
		{
			if (LoggedOff != null) LoggedOff.Invoke(null, null);
			CloseDiags();
		}
			
		public static event EventHandler LoggedOff;
		public static void FireLoginSuccess()
		{
			if (LoginSuccess != null) LoginSuccess();
		}

		/// perform end of run checks and then the actual log off
		/// @param shutdown true if shutting down the device as well after logoff
		public static void DoLogout(bool shutdown)
		{
			DoLogout(shutdown, false);
		}

		public static void DoLogout(bool shutdown, bool isAutoLogout)
		{
			DoLogout(shutdown, isAutoLogout, !isAutoLogout);
		}

		public static void DoLogout(bool shutdown, bool isAutoLogout, bool checkOdometer)
		{
			string sErr = "";
			string odomLogout = string.Empty;

			//
			// No matter auto logout or normal logout, check odometer value.
			//
			if (tbLogoutOdometer != null) 
			{
				int iOdomLogout = 0;
                odomLogout = tbLogoutOdometer.Text;
				// An empty, non-numeric or negative finish odometer is rejected on a manual
				// logout. On other logouts the start odometer is used in its place.
				if (!int.TryParse(odomLogout, out iOdomLogout) || iOdomLogout < 0)
				{
					// The single & does no short-circuit. With bools it gives the same result as
					// &&.
					if (!isAutoLogout & checkOdometer)
					{
						piMessage.Show("Odometer must be a positive number.", "Invalid Input");
						return;
					}

                    //reusing the start odometer as the logout odometer
                    odomLogout = tbOdometer.Text;
                    tbLogoutOdometer.Text = odomLogout;
				}
			}

			// Display the end of run checklist
			if (!isAutoLogout & checkOdometer)
			{
				uiMain.ShowEndRunChecklist();

				//check if the End of Run Checklist has been handled or not (cancelled)
				if (!aSession.EndRunChecklistDone) return;
			}

			//+++ Disable buttons while logging off
			if (tabMain != null) tabMain.Enabled = false;
			Cursor.Current = Cursors.WaitCursor;

			//+++ Display message for auto logout
			if (isAutoLogout) 
			{
				// LogOffInterval is in seconds and integer division drops the rest. For example,
				// 900 shows 15 minutes and 90 shows 1.
				string logoutMessage = string.Format("Logging-out automatically after {0} minutes of inactivity.", Config.Vars.LogOffInterval / 60);
				if (shutdown) logoutMessage += " And shutting down device.";
				rqNote.AddDeviceStatusNote(logoutMessage);
			}

			// Do the actual log off
			if (rqLogoff.Process(odomLogout, isAutoLogout, ref sErr))
			{
				OnLoggedOff();

				Cursor.Current = Cursors.Default;

				if (shutdown) 
				{
					uiMain.ShutdownWithCountdown();
				} 
				else if (isAutoLogout)
				{
					piMessage.Show(
						string.Format("Application has logged-out automatically after {0} minute of inactivity.", Config.Vars.LogOffInterval / 60), 
						"Auto Log-out");
				}
			}
			else
			{
				Cursor.Current = Cursors.Default;
				aError.Show(sErr, "Unable to log off");
			}

			// Enable the main tab again
			if (tabMain != null) tabMain.Enabled = true;
		}


		/// Handling logout button (do logout process)
		private static void bnLogout_Click(object sender, EventArgs e)
		{
			DoLogout(false);
		}

		/// Handling shutdown button (do logout process and shut down)
		private static void bnLogoutShutdown_Click(object sender, EventArgs e)
		{
			DoLogout(true);
		}
		
		private static void bnWrench_Click(object sender, EventArgs e)
		{
			DiagnoPanel fDiagno = new DiagnoPanel();

			fDiagno.ShowDialog();
			fDiagno.Dispose();
		}

		private static void bnDiagnostics_Click(object sender, EventArgs e)
		{
            DiagnoPanel.ShowSendDiagnoForm();
		}


		static Process pdiag;
		static void InitDiags()
		{
		    try 
			{
			    CloseDiags();
				// The upload script is started from the current working directory, with the device
				// id as its argument.
				pdiag = Process.Start(
					new ProcessStartInfo(".\\UploadDiagData.bat") { CreateNoWindow = true, Arguments = Device.DeviceId });
			}
			catch (Exception ex) 
			{
				Log.Add(string.Format("Error in InitDiags:{0}", ex.Message), "fMain");
			}
		}

		static void CloseDiags() 
		{
			// Kill can still throw if the process exits between the HasExited check and the kill.
			if (pdiag != null && !pdiag.HasExited) 
			{
				pdiag.Kill();
			}
		}
	}
}
