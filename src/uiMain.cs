/*
 * Static coordinator for the main form: Initialise wires queue, UI-message, GPS, correction and
 * peripheral events, checks configuration, loads forms, static lists, session and queue, then
 * starts the worker threads. Background events become string actions ("qchanged", "qsend",
 * "qsent", "exit", "autologoff", "status"). AddUIMsg runs an action directly when called on the
 * recorded main thread; otherwise it queues it in tUIMessage, and BeginInvoke on the form later
 * drains it through MessageEvent into ProcessMessage. Shared static flags coordinate this:
 * _bQChanging blocks re-entrant response processing, and _bExitApplication plus ApplicationClosing
 * stop further UI work during shutdown. A close request is deferred as an "exit" message while the
 * UI message thread runs, so the real teardown happens in ProcessMessage. A 30-second UI timer
 * handles periodic reboot, idle auto-logoff and shutdown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

using GenLib;
using GenLib.Threads;
using GenLib.PIForms;
using GenLib.Utils;
using GenLib.Location;
using Wastedge.Mapping;
using GenLib.Responses;
using GenLib.UI;
using RMSLib.AppData;
using RMSLib.AppUI.Checklist;
using GenLib.VTC;

namespace RMSLib.AppUI
{
    public class uiMain
	{
        private static readonly string LogSource = "uiMain";

        /// <summary>
        /// Guards _tMain through the tMain property, because worker threads read it in AddUIMsg.
        /// </summary>
        private static readonly object _oLock = new object();
        private static Thread _tMain = null;
		/// <summary>
		/// True while ProcessResponses runs; during that time a "qchanged" message neither
		/// refreshes the title nor saves the session, and a nested ProcessResponses call returns
		/// immediately.
		/// </summary>
		private static bool _bQChanging = false;
		private static Form _fMain = null;
		/// <summary>
		/// Set when initialisation fails or the "exit" action runs; _fMain_Activated then closes
		/// the form, and UIMsgThread_TimerEvent stops invoking onto it.
		/// </summary>
		private static bool _bExitApplication = false;
		/// <summary>
		/// Read and written only through IgnoreMessages under _obIgMsgs; while true, AddUIMsg drops
		/// actions and tUIMessage_MessageAvailable does not marshal to the form.
		/// </summary>
		private static bool _bIgnoreMessages = false;
		/// <summary>
		/// When true, _fMain_Closing skips the exit-code prompt.
		/// </summary>
		private static bool _bDebugExit = false;
		public static readonly object _obIgMsgs = new object();

		/// <summary>
		/// The host assigns these controls before Initialise; the null-checked ones are optional,
		/// but LabelConfigVersion and tabMain are used without a check and must be set.
		/// </summary>
		public static Control bnResume = null;
		public static Control bnLogin = null;
		public static Control pnRasStatus = null;
		public static Control lkQueue = null;
		public static Control lkConfig = null;
		public static Control lkExit = null;
		public static Control LabelConfigVersion;
        public static Control prbLoading;
        public static Control lblLoading;
        public static Control pbLogo;
        public static Control LabelProgramVersion;

		public static TabControl tabMain = null;
		private static ColorScheme _colorScheme = ColorScheme.Day;
        /// <summary>
        /// Time of the last double click on the version label that did not open the test panel; a
        /// second double click less than one second later opens it.
        /// </summary>
        private static DateTime _versionDoubleClickTime = DateTime.MinValue;
        public static MessageBar MessageBar;
        /// <summary>
        /// The timestamp is only overwritten when a note is actually sent, so a sensor that keeps
        /// failing produces at most one note every 15 minutes.
        /// </summary>
        private static Dictionary<string, DateTime> s_armLiftSensorError = new Dictionary<string, DateTime>(); // key is ArmLiftSensor.GetDescString(), DateTime is last note time for the sensorId.
        /// <summary>
        /// Last GPS error text reported; a repeat of the same text is not noted again. FireLogOff
        /// resets it to null.
        /// </summary>
        private static string _lastGpsError = null;
        /// <summary>
        /// True until the first fix after start-up or after a logoff, so each session notes its
        /// first GPS position once.
        /// </summary>
        private static bool _firstGpsData = true;
        private static System.Windows.Forms.Timer _autoShutdownTimer;
        /// <summary>
        /// Set while the shutdown or reboot dialog is open; ShutdownWithCountdown checks it so a
        /// later timer tick cannot stack a second dialog.
        /// </summary>
        private static bool _isShowingShutdownDialog = false;
        /// <summary>
        /// Created in InitDriverFatigueTab whether or not the tab is shown, because login, resume
        /// and the UI-message timer all use it.
        /// </summary>
        private static DriverFatigueManager s_driverFatigueManager;
        /// <summary>
        /// Kept in a static field so the one-shot timer created at login stays referenced until it
        /// fires.
        /// </summary>
        private static System.Threading.Timer _firstTimeQueryTimer;

        /// <summary>
        /// Built from configuration values when the class is first initialised, not at each login;
        /// a 20 MB limit and the upload destination, Azure or the local server, are chosen here.
        /// </summary>
        private static FileManager _fileManager = new FileManager(
            GenLib.Utils.General.DataPath + "files",
            20000000, // 20 MB
            GenLib.Config.Vars.ImageUploadURL,
            GenLib.Config.Vars.ImageDownloadURL,
            GenLib.Config.Vars.ImageUploadToAzure ? GenLib.Configuration.ImageUploadDestination.Azure : GenLib.Configuration.ImageUploadDestination.LocalServer);

        public delegate void OnDisplayFormDelegate(string psForm);
		public static event OnDisplayFormDelegate OnDisplayForm;

		public delegate void ChangeStatusDelegate(string psStatus);
		public static event ChangeStatusDelegate ChangeStatus;

        public delegate void LoadFormsDelegate();
		public static event LoadFormsDelegate LoadForms;

		public delegate void OnLogoffDelegate(bool pbAutoLogoff);
		public static event OnLogoffDelegate OnLogoff;

		public static event EventHandler OnResumed;

		public delegate void RefreshTitleDelegate();
		public static event RefreshTitleDelegate RefreshTitle;

		public delegate void ShutdownScreenDelegate();
		public static event ShutdownScreenDelegate ShutdownScreen;

		/// <summary>
		/// Matches the signature of RefreshStopsInvoke, which takes the row to select.
		/// </summary>
		public delegate void RefreshStopsInvokeDelegate(int selectRow);

        /// <summary>
        /// The setter also sets the global ColorScheme.Current, raises ColorSchemeChanged with null
        /// sender and arguments, and records the change with CrashReporter.
        /// </summary>
        public static ColorScheme ColorScheme
        {
            get
            {
                return _colorScheme;
            }
            set
            {
                _colorScheme = value;
                ColorScheme.Current = value;
                if (ColorSchemeChanged != null)
                {
                    ColorSchemeChanged(null, null);
                }

                CrashReporter.TrackEvent(string.Format("Color Scheme changed to {0}", value.Name));
            }
        }

		public static event EventHandler ColorSchemeChanged;

		/// <summary>
		/// Builds the window title from the device id and the queued request count. For example, 0
		/// gives "[id] - Ready", 1 gives "[id] - 1 item to send" and 3 gives "[id] - 3 items to
		/// send".
		/// </summary>
		public static string GetTitleText()
		{
		    int requestCount = tQueue.RequestCount;

			return String.Format("[{0}] - ", Device.DeviceId)
                + (requestCount == 0 ? "Ready" : requestCount + " item" + (requestCount == 1 ? "" : "s") + " to send");
		}

		/// <summary>
		/// Unlike the direct RefreshTitle() calls in Initialise and ProcessMessage, this checks for
		/// a subscriber first.
		/// </summary>
		public static void RefreshTitleText()
		{
			if (RefreshTitle != null)
			{
                RefreshTitle();
            }
		}

		/// <summary>
		/// Must run on the UI thread before anything else in the class is used; the order matters
		/// because logging starts first, the platform is set before the PPC check, and handlers are
		/// hooked before the form is shown. Returns false after hiding the form if the
		/// configuration check or App initialisation fails, and true once threads and the watchdog
		/// are set up.
		/// </summary>
		public static bool Initialise(Form pfMain, GenLib.Environment.PlatformEnum ppCurrent, AppConfig.AppTypeEnum patCurrent)
		{
			Log.HookupUnhandleExceptionEvents();
			Log.LogFirstChanceException = GenLib.Config.Vars.LogFirstChanceExceptions;
            Log.Add("*** System up time: " + Device.GetSystemUpTime() 
                + "; Program up time: " + Device.GetProgramUpTime(), LogSource);
            CrashReporter.TrackEvent("Main inited");

            AutoRunScript.RunScripts();

			// Set before PlatformPPC is read below, since that check depends on it.
			GenLib.Environment.Platform = ppCurrent;
			AppConfig.AppType = patCurrent;

            if (GenLib.Environment.PlatformPPC)
			{
                piSystem.PPCSetup(pfMain);
			}

			piSystem.Initialise();

			// AddUIMsg compares the calling thread against this one to decide between running an
			// action directly and queuing it.
			_tMain = Thread.CurrentThread;

			_fMain = pfMain;
			_fMain.Activated += new System.EventHandler(_fMain_Activated);

			if (LabelProgramVersion != null)
			{
				LabelProgramVersion.DoubleClick += new System.EventHandler(LabelProgramVersion_DoubleClick);
				LabelProgramVersion.Enabled = true;
			}

			// Queue events fire on worker threads and reach the UI through AddUIMsg as the
			// "qchanged", "qsend" and "qsent" actions.
			tUIMessage.MessageAvailable += new tUIMessage.MessageAvailableDelegate(tUIMessage_MessageAvailable);
			tQueue.QueueChanged += new tQueue.QueueChangedDelegate(tQueue_QueueChanged);
			tQueue.PreSend += new tQueue.PreSendDelegate(tQueue_PreSend);
			tQueue.PostSend += new tQueue.PostSendDelegate(tQueue_PostSend);

			// These timer handlers run on their own threads; where they touch the form they
			// marshal with Invoke.
			tThreads.QueueThread.TimerEvent += new tTimerThread.TimerDelegate(QueueThread_TimerEvent);
			tThreads.UIMsgThread.TimerEvent += new tTimerThread.TimerDelegate(UIMsgThread_TimerEvent);
			tThreads.GPSThread.TimerEvent += new tTimerThread.TimerDelegate(GPSThread_TimerEvent);

            // Hook-up GPS Events
			Device.Peripheries.GPS.ShouldCapture += new EventHandler<LocationEventArgs>(GPS_ShouldCapture);
			Device.Peripheries.GPS.SignalLost += new EventHandler(GPS_SignalLost);
			Device.Peripheries.GPS.ErrorOccured += new EventHandler<ErrorEventArgs>(GPS_ErrorOccured);

			tThreads.CorrectionThread.TimerEvent += new tTimerThread.TimerDelegate(Correction_TimerEvent);

            App.aSession.OnClear += new App.aSession.OnClearDelegate(aSession_OnClear);

			_fMain.Closing += new System.ComponentModel.CancelEventHandler(_fMain_Closing);
            _fMain.FormClosed += new FormClosedEventHandler(_fMain_FormClosed);
            GenLib.Events.ApplicationClose += Events_ApplicationClose;

			if (bnLogin != null)
			{
				bnLogin.Click += new System.EventHandler(bnLogin_Click);
			}

            // Owner drawing lets tabMain_DrawItem paint the tabs in the current colour scheme.
            tabMain.DrawMode = TabDrawMode.OwnerDrawFixed;
            tabMain.DrawItem += new DrawItemEventHandler(tabMain_DrawItem);

            _fMain.SizeChanged += new EventHandler(_fMain_SizeChanged);
            // The form is shown before the configuration check so that a failure can hide it
            // again.
            _fMain.Show();
            _fMain.Refresh();

			// Short-circuits, so App.aInitialise.Process runs only when CheckConfig succeeds.
			if (!App.aDebug.CheckConfig() || !App.aInitialise.Process())
			{
				GenLib.Events.ApplicationClosing = true;
                _bExitApplication = true;
                _fMain.Visible = false;
                return false;
            }

            CrashReporter.Setup();

            // Peripherals are initialised here, have their arm-lift events hooked, and are
            // connected only later, after forms and the session are loaded.
            GenLib.Device.Peripheries.InitAll();

            GenLib.Device.Peripheries.ArmLifted += new EventHandler<GenLib.Periphery.PeripheryManager.ArmLiftedEventArgs>(Peripheries_ArmLifted);
            GenLib.Device.Peripheries.ArmLiftSensorError += new EventHandler<GenLib.Periphery.PeripheryManager.ArmLiftSensorErrorEventArgs>(Peripheries_ArmLiftSensorError);

			// Appends to the label's existing text rather than replacing it.
			LabelConfigVersion.Text += "Configuration: " + GenLib.Config.Vars.ConfigVersion
                + "\r\nSite: " + GenLib.Config.Vars.SiteName;
			LabelConfigVersion.Refresh();

            _fMain.Refresh();

			if (lkQueue != null) lkQueue.Click += new System.EventHandler(lkQueue_Click);
			if (lkExit != null) lkExit.Click += new System.EventHandler(lkExit_Click);
			if (lkConfig != null) lkConfig.Click += new System.EventHandler(lkConfig_Click);

            // The queue and configuration links are only visible in debug configurations.
            if (GenLib.Config.Vars.Debug)
            {
                if (lkConfig != null)
                    lkConfig.Visible = true;
                if (lkQueue != null)
                    lkQueue.Visible = true;
            }
            else
            {
                if (lkConfig != null)
                    lkConfig.Visible = false;
                if (lkQueue != null)
                    lkQueue.Visible = false;
            }
            
			// LoadForms and RefreshTitle are raised without a null check, so the host must
			// subscribe to both before calling Initialise.
			LoadForms();

		    // Static lists are loaded before the session is restored, and the queue is loaded
		    // after it.
		    dStaticList.Load();

		    App.aSession.Restore();

		    // The resume button appears only when resuming is configured, and it is enabled only
		    // if the saved session can be both restored and resumed; its click handler is hooked
		    // whenever the button exists.
		    if (GenLib.Config.Vars.Resume && bnResume != null)
		    {
			    if (bnLogin != null)
			    {
				    bnLogin.Visible = true;
			    }
			    bnResume.Visible = true;
			    bnResume.Enabled = App.aSession.CanRestore && App.aSession.CanResume;
            }

		    if (bnResume != null)
		    {
			    bnResume.Click += new System.EventHandler(bnResume_Click);
		    }

		    tQueue.LoadQueue();

		    RefreshTitle();

		    // Both login forms share one success handler, so bulk and regular logins follow the
		    // same post-login steps.
		    uiRLogin.LoginSuccess += OnLoginSuccess;
		    uiBLogin.LoginSuccess += OnLoginSuccess;

            InitAutoShutDown();

            InitDriverFatigueTab();

            GenLib.Device.Peripheries.ConnectAll();

            // FireNow asks the GPS thread to capture immediately instead of waiting for its first
            // interval.
            tThreads.StartThreads();
            tThreads.GPSThread.FireNow = true;

            // Init FileCleaner
            FileCleaner.Instance.SetFolder(Application.StartupPath, @"log-rolling*.*", 15);
            FileCleaner.Instance.SetFolder(Application.StartupPath, @"log-major-events*.*", 30);
            FileCleaner.Instance.SetFolder(Application.StartupPath, @"armlift*.*", 15);
            FileCleaner.Instance.SetFolder(Application.StartupPath, @"ConfigTools.log-*.*", 15);
            if (!string.IsNullOrEmpty(Network.LogFolder))
            {
                FileCleaner.Instance.SetFolder(Network.LogFolder, @"*.*", 7);
            }

            // Setup Watch Dog
            if (Device.IsVTC1010)
            {
                if (GenLib.Config.Vars.WatchDogEnabled)
                {
                    VTCDevice.WatchDog.TimeoutInSec = GenLib.Config.Vars.WatchDogTimeout;
                    VTCDevice.WatchDog.Enable();
                    VTCDevice.WatchDog.StartFeeding();
                }
                else
                {
                    VTCDevice.WatchDog.Disable();
                    RMSLib.AppRequests.rqNote.AddDeviceStatusNote("Watch Dog is disabled.");
                }
            }

            return true;
		}

        /// <summary>
        /// Stops file transfers and the auto-shutdown timer, and disables the watchdog on every
        /// device type, not only on VTC1010.
        /// </summary>
        static void _fMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger.Info(LogSource, "_fMain_FormClosed");

            if (_fileManager != null)
            {
                _fileManager.StopUploadDownload();
            }

            if (_autoShutdownTimer != null)
            {
                _autoShutdownTimer.Stop();
                _autoShutdownTimer.Dispose();
            }

            VTCDevice.WatchDog.Disable();
        }

		/// <summary>
		/// Paints the selected tab bold on the checked-button background and the others on the
		/// normal button colour. The bounds are inflated by 4 pixels on each side so that the fill
		/// also covers the tab edges.
		/// </summary>
		private static void tabMain_DrawItem(Object sender, DrawItemEventArgs e)
		{
			Font f;
            Brush fillBrush;
            Brush textBrush;
			if (e.Index == tabMain.SelectedIndex)
			{
				f = new Font(e.Font, FontStyle.Bold);
                fillBrush = new SolidBrush(_colorScheme.ButtonCheckedBackground);
                textBrush = new SolidBrush(_colorScheme.ButtonText);
			}
			else
			{
				f = e.Font;
                fillBrush = new SolidBrush(_colorScheme.Button);
                textBrush = new SolidBrush(_colorScheme.ButtonText);
			}

			string sPage = tabMain.TabPages[e.Index].Text;

			StringFormat sf = new StringFormat();
			sf.Alignment = StringAlignment.Center;

			Rectangle r = e.Bounds;
			r.Inflate(4, 4);

			e.Graphics.FillRectangle(fillBrush, r);
            e.Graphics.DrawString(sPage, f, textBrush, r, sf);
		}

		/// <summary>
		/// The test panel opens only on a second double click less than one second after the first;
		/// otherwise the time is recorded for the next one.
		/// </summary>
		private static void LabelProgramVersion_DoubleClick(object sender, EventArgs e)
		{
			// test entry point
		    if ((DateTime.Now - _versionDoubleClickTime).TotalSeconds < 1.0)
			{
				TestPanel f = new TestPanel();
                f.ShowDialog(_fMain);
		    }
		    else
		    {
		        _versionDoubleClickTime = DateTime.Now;
		    }
		}

		private static void GPS_SignalLost(object sender, EventArgs e)
		{
			RMSLib.AppRequests.rqNote.AddDeviceStatusNote("GPS signal lost.");
		}

        /// <summary>
        /// Records an arm lift as device movement, as CheckAutoLogoffAndShutdown does for mains
        /// power.
        /// </summary>
        private static void Peripheries_ArmLifted(object sender, GenLib.Periphery.PeripheryManager.ArmLiftedEventArgs e)
        {
            GenLib.Device.UpdateMovement(MovementTypes.ArmLifted);
        }

        /// <summary>
        /// The sender must be an ArmLiftSensor because it is dereferenced after the cast. Example:
        /// a note is sent at 10:00, a repeat at 10:10 is dropped, and one at 10:16 is noted and
        /// becomes the new reference time.
        /// </summary>
        private static void Peripheries_ArmLiftSensorError(object sender, GenLib.Periphery.PeripheryManager.ArmLiftSensorErrorEventArgs e)
        {
            GenLib.Periphery.ArmLiftSensor sensor = sender as GenLib.Periphery.ArmLiftSensor;
            string errorState = string.Format("Error occured on arm-lift sensor:'{0}', Waste:{1}, Error: {2}",
                sensor.GetDescString(), sensor.WasteType, e.ErrorMessage);
            DateTime lastReadingTime;
            if (s_armLiftSensorError.TryGetValue(sensor.GetDescString(), out lastReadingTime))
            {
                // same error, already has this error note within 15mins
                if ((DateTime.Now - lastReadingTime).TotalMinutes < 15)
                {
                    return;
                }
            }
            
            s_armLiftSensorError[sensor.GetDescString()] = DateTime.Now;

            string newLogID = string.Empty;
            RMSLib.AppRequests.rqNote.AddDeviceStatusNote(errorState, ref newLogID);
        }

        /// <summary>
        /// The manager and its alert handler are always set up; only the "Fatigue" tab itself
        /// depends on DriverFatigueTabEnabled.
        /// </summary>
        private static void InitDriverFatigueTab()
        {
            s_driverFatigueManager = new DriverFatigueManager();
            s_driverFatigueManager.CurrentAlertChanged += s_driverFatigueManager_CurrentAlertChanged;

            if (!GenLib.Config.Vars.DriverFatigueTabEnabled)
            {
                return;
            }

            DriverFatigueView driverFatigueView = new DriverFatigueView();
            driverFatigueView.Dock = DockStyle.Fill;
            driverFatigueView.DriverFatigueManager = s_driverFatigueManager;

            TabPage driverFatiguePage = new TabPage();
            driverFatiguePage.Text = "Fatigue";
            driverFatiguePage.Controls.Add(driverFatigueView);
            tabMain.Controls.Add(driverFatiguePage);
        } 

		/// <summary>
		/// Notes only a change of error text. For example, two identical "GPS device error: Unknown
		/// Error" events in a row produce one note, and a different message after them produces
		/// another.
		/// </summary>
		private static void GPS_ErrorOccured(object sender, ErrorEventArgs e)
		{
            Exception innerException = e.GetException();
            string errorMessage = string.Format("GPS device error: {0}",
                innerException == null ? "Unknown Error" : innerException.Message);
            if (_lastGpsError != errorMessage)
            {
                _lastGpsError = errorMessage;
                RMSLib.AppRequests.rqNote.AddDeviceStatusNote(errorMessage);
            }
		}

		/// <summary>
		/// Keeps the version label, loading bar, loading label and logo horizontally centred
		/// whenever the form is resized.
		/// </summary>
		private static void _fMain_SizeChanged(object sender, System.EventArgs e)
		{
            GenLib.Utils.UI.CenterControlHorizontal(_fMain, LabelConfigVersion);
            GenLib.Utils.UI.CenterControlHorizontal(_fMain, prbLoading);
            GenLib.Utils.UI.CenterControlHorizontal(_fMain, lblLoading);
            GenLib.Utils.UI.CenterControlHorizontal(_fMain, pbLogo);
		}

        /// <summary>
        /// Every fix is passed to rqGPS.ShouldCapture; only the first fix of a session also adds a
        /// note with its coordinates and satellite count.
        /// </summary>
        static void GPS_ShouldCapture(object sender, LocationEventArgs e)
        {
            GpsPoint gps = e.Location;

            // Add first GPS Note
            if (_firstGpsData)
            {
                _firstGpsData = false;
                RMSLib.AppRequests.rqNote.AddDeviceStatusNote(string.Format("Got first GPS data ({0}, {1}), Sat:{2}.",
                    gps.Latitude, gps.Longitude, gps.Satelites));
            }

            RMSLib.AppRequests.rqGPS.ShouldCapture(gps);
        }

        /// <summary>
        /// Runs after either login form succeeds: it saves the current configuration as the last
        /// working one, schedules the first job-list query, loads fatigue alerts, starts file
        /// transfers and shows the start-of-run checklist.
        /// </summary>
        static void OnLoginSuccess()
        {
            GenLib.Config.SaveConfigAsLastWorking();

            // A 10,000 ms due time with an infinite period makes this a one-shot timer;
            // FirstTimeQuery runs on a thread-pool thread.
            _firstTimeQueryTimer = new System.Threading.Timer(FirstTimeQuery, null, 10000, Timeout.Infinite);

            s_driverFatigueManager.LoadAlertsFromAppData();

            _fileManager.StartUploadDownload();
            
            ShowStartRunChecklist();
        }

        /// <summary>
        /// Reloads the checklists first. If there are start-run items and the checklist is not yet
        /// done, a modal form covering the main form is shown: OK sends the checklist and marks it
        /// done, while any other result logs out the bulk or regular user. An empty checklist is
        /// simply marked done.
        /// </summary>
        static void ShowStartRunChecklist()
        {
            dStaticList.Checklists.Load();
            if (dStaticList.Checklists.StartRunChecklist.Count > 0
                && !App.aSession.StartRunChecklistDone)
            {
                var checklistForm = new RunChecklistForm()
                {
                    Size = fMain.Size,
                    Location = fMain.Location,
                    ShowInTaskbar = false,
                    ColorScheme = ColorScheme,
                    StartPosition = FormStartPosition.Manual,
                };
                if (checklistForm.ShowDialog(fMain) == DialogResult.OK)
                {
                    RMSLib.AppRequests.rqRunChecklist.SendStartRunChecklist();
                    App.aSession.StartRunChecklistDone = true;
                }
                else
                {
                    if (AppConfig.AppType == AppConfig.AppTypeEnum.Bulk)
                    {
                        uiBLogin.DoLogout(false, false, false);
                    }
                    else
                    {
                        uiRLogin.DoLogout(false, false, false);
                    }
                }
            }
            else
            {
                App.aSession.StartRunChecklistDone = true;
            }
        }

        /// <summary>
        /// Unlike the start checklist, this does not reload the checklists, and a result other than
        /// OK leaves EndRunChecklistDone false without logging out.
        /// </summary>
        internal static void ShowEndRunChecklist()
        {
            if (dStaticList.Checklists.EndRunChecklist.Count > 0
                && !App.aSession.EndRunChecklistDone)
            {
                var checklistForm = new RunChecklistForm()
                {
                    IsEndRunChecklist = true,
                    Size = fMain.Size,
                    Location = fMain.Location,
                    ShowInTaskbar = false,
                    ColorScheme = ColorScheme,
                    StartPosition = FormStartPosition.Manual,
                };
                if (checklistForm.ShowDialog(fMain) == DialogResult.OK)
                {
                    RMSLib.AppRequests.rqRunChecklist.SendEndRunChecklist();
                    App.aSession.EndRunChecklistDone = true;
                }
            }
            else
            {
                App.aSession.EndRunChecklistDone = true;
            }
        }

        /// <summary>
        /// Only sets FireNow, so the queue thread sends on its next cycle instead of waiting for
        /// its interval.
        /// </summary>
        static void FirstTimeQuery(object state)
        {
            Log.Add("GOING TO ASK SERVER FOR JOB LIST...", LogSource);
            tThreads.QueueThread.FireNow = true;
        }

		/// <summary>
		/// Sets the current row first, so RefreshStops can use it when it redraws.
		/// </summary>
		private static void RefreshStopsInvoke(int selectRow)
		{
			AppVars.CurrentRow = selectRow;
			AppVars.RefreshStops();
		}

		/// <summary>
		/// Empties every cached data table when the session is cleared, so no stops, bins, fuel,
		/// tip, message or note rows carry over to the next login.
		/// </summary>
		private static void aSession_OnClear()
		{
			AppVars.dataBins.DataTable.Clear();
			AppVars.dataBinsOnBoard.DataTable.Clear();
			AppVars.dataFuel.DataTable.Clear();
			AppVars.dataMsgDispatch.DataTable.Clear();
			AppVars.dataMsgTruck.DataTable.Clear();
			AppVars.dataStops.DataTable.Clear();
			AppVars.dataTip.DataTable.Clear();
			AppVars.dataTipLocations.DataTable.Clear();
            AppVars.dataNotes.DataTable.Clear();
		}

		/// <summary>
		/// Invoked without a null check, so a form-display handler must be subscribed; this class
		/// passes "menu", "queue", "config" and "login".
		/// </summary>
		public static void DisplayForm(string psForm)
		{
			OnDisplayForm.Invoke(psForm);
		}

		/// <summary>
		/// Runs on the UI thread. Each action name is tested separately, but only one can match.
		/// For "qsend" on attempt 3 the status reads "Contacting server - attempt 3...", while
		/// attempt 1 shows just "Contacting server...".
		/// </summary>
		private static void ProcessMessage(string psAction, string psParameter)
		{
			if (psAction == "status")
			{
				ChangeStatus(psParameter);
			}

			if (psAction == "qsend")
			{
                ChangeStatus("Contacting server" + (tQueue.AttemptNumber > 1 ? " - attempt " + tQueue.AttemptNumber : "") + "...");
			}

			if (psAction == "qsent")
			{
				ChangeStatus("");
				// Responses are skipped while the queue's IgnoreChanged flag is set.
				if (!tQueue.IgnoreChanged)
				{
					ProcessResponses();
				}
			}

			// Teardown order: mark exit, raise the close event, stop threads, dispose peripherals,
			// poll once a second until the GPS thread is inactive, then close the form and release
			// text-to-speech.
			if (psAction == "exit")
			{
				_bExitApplication = true;
                GenLib.Events.OnApplicationClose();
                tThreads.StopThreads();
                Device.Peripheries.DisposeAll();
				while (tThreads.GPSThread.TimerActive)
				{
					Thread.Sleep(1000);
				}
				_fMain.Close();
				TextToSpeech.ClearUp();
			}

			// Drops pending UI messages before logging out; the background is reloaded only when
			// the device is not on mains power.
			if (psAction == "autologoff")
			{
                tUIMessage.DeleteAll();
                bool needReloadBackground = (GenLib.Device.GetPowerLineStatus() != PowerLineStatus.Online);
				if (AppConfig.Bulk)
				{
					uiBLogin.DoLogout(needReloadBackground, true);
				}
				else
				{
					uiRLogin.DoLogout(needReloadBackground, true);
				}
			}

			if ((psAction == "qchanged") && (!_bQChanging))
			{
				RefreshTitle();
                App.aSession.SaveSession();
			}

			if (GenLib.Config.Vars.Debug)
			{
			    Log.Add(psAction + ":" + psParameter, "Pr Done");
            }
		}

		/// <summary>
		/// Returns at once if processing is already under way, the queue thread is inactive or the
		/// queue was aborted. The session is saved only when aResponses.Process reports true.
		/// </summary>
		private static void ProcessResponses()
		{
			if (_bQChanging || !tThreads.QueueThread.TimerActive || tQueue.QueueAbort)
			{
				return;
			}

			_bQChanging = true;
            if (RMSLib.App.aResponses.Process())
            {
                RMSLib.App.aSession.SaveSession();
            }
			_bQChanging = false;
		}

		/// <summary>
		/// Drains every queued action in order on the UI thread, stopping early once the
		/// application is closing and leaving the rest in the queue.
		/// </summary>
		private static void MessageEvent (object sender, System.EventArgs e)
		{
			String sAction = "";
			String sParameter = "";

			while (tUIMessage.PopMessage(ref sAction, ref sParameter))
			{
				if (GenLib.Events.ApplicationClosing)
				{
					break;
                }

				ProcessMessage(sAction, sParameter);
			}
		}

		/// <summary>
		/// BeginInvoke returns without waiting; an InvalidOperationException, raised for example
		/// when the form's handle does not exist, is ignored and the message stays queued.
		/// </summary>
		private static void tUIMessage_MessageAvailable()
		{
			if (!GenLib.Events.ApplicationClosing && !IgnoreMessages)
			{
				try
				{
				    _fMain.BeginInvoke(new EventHandler(MessageEvent));
				}
				catch (InvalidOperationException)
				{ }
			}
		}

		/// <summary>
		/// On the main thread the action runs synchronously; from any other thread it is queued,
		/// the UI is signalled, and the caller sleeps 50 ms.
		/// </summary>
		private static void AddUIMsg(string psAction, string psParam)
		{
			if (IgnoreMessages)
			{
				return;
            }

			if (tMain == Thread.CurrentThread)
			{
				ProcessMessage(psAction, psParam);
			}
			else
			{
				tUIMessage.Add(psAction, psParam);
				tUIMessage_MessageAvailable();
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// Locked because worker threads read it in AddUIMsg and tUIMessage_MessageAvailable.
		/// </summary>
		private static bool IgnoreMessages
		{
			get
			{
				lock (_obIgMsgs)
				{
				    return _bIgnoreMessages;
				}
			}
			set
			{
                lock (_obIgMsgs)
                {
                    _bIgnoreMessages = value;
				}
			}
		}

		private static void tQueue_QueueChanged()
		{
			AddUIMsg("qchanged", "");
		}

		private static void tQueue_PreSend()
		{
			AddUIMsg("qsend", "");
		}

		private static void tQueue_PostSend()
		{
			AddUIMsg("qsent", "");
		}

		private static Thread tMain
		{
			get
			{
			    lock (_oLock)
				{
				    return _tMain;
                }
			}

			set
			{
			    lock (_oLock)
				{
				    _tMain = value;
                }
			}
		}

		private static void QueueThread_TimerEvent()
		{
			tQueue.SendQueue(false);
		}

		/// <summary>
		/// Runs on the UI message thread. Invoke blocks until UIMsgEvent finishes on the UI thread;
		/// an ObjectDisposedException from a form that is already gone is ignored.
		/// </summary>
		private static void UIMsgThread_TimerEvent()
		{
			tUIMessage.CheckMessages();

			if (!_bExitApplication && !GenLib.Events.ApplicationClosing)
			{
				try
				{
				    _fMain.Invoke(new EventHandler(UIMsgEvent));
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}

        /// <summary>
        /// Fatigue alerts advance only while a session is active.
        /// </summary>
        private static void UIMsgEvent(object sender, EventArgs e)
        {
            if (App.aSession.HasActiveSession)
            {
                s_driverFatigueManager.UpdateCurrentAndNextAlert();
            }
        }

        /// <summary>
        /// Shows a modal alert, then sends a note. For example, an offset of 150 minutes with 15
        /// minutes of rest reads "After 2h 30 min / Rest time of 15 min".
        /// </summary>
        private static void s_driverFatigueManager_CurrentAlertChanged(object sender, EventArgs e)
        {
            DriverFatigueAlert alert = s_driverFatigueManager.CurrentAlert;
            if (alert == null)
            {
                return;
            }

            TimeSpan ts = new TimeSpan(0, s_driverFatigueManager.CurrentAlert.TriggerTimeOffsetInMinutes, 0);

            GenLib.PIForms.piMessage.Show(string.Format("\nAfter {0}h {1} min\nRest time of {2} min\n\n{3}",
                ts.Hours, ts.Minutes, alert.RestTimeInMinutes, alert.Description),
                "Fatigue Alert");
            RMSLib.AppRequests.rqNote.AddDeviceStatusNote(string.Format("Fatigue alert, rest time {0} min.", alert.RestTimeInMinutes));
        }

		private static void GPSThread_TimerEvent()
		{
            RMSLib.AppRequests.rqGPS.Capture();
		}

		/// <summary>
		/// Without ApplicationClosing set, the exit code must be entered: the prompt takes up to 4
		/// characters, and a cancelled prompt or a mismatch cancels the close. If the UI message
		/// thread is active, the close is cancelled and replaced with an "exit" message, so the
		/// real teardown runs later in ProcessMessage.
		/// </summary>
		private static void _fMain_Closing(Object sender, CancelEventArgs e)
		{
			if (GenLib.Config.Vars.Debug)
			{
			    Log.Add("Close", "uiMain");
            }

			if (!GenLib.Events.ApplicationClosing)
            {
				if (!_bDebugExit && GenLib.Config.Vars.ExitCode)
				{
					String sShowCode = "";
					String sExitCode = "";
					AppVars.GetExitCode(ref sShowCode, ref sExitCode);
					String sInput = "";
					if (!piNumberPad.Prompt("CALL DISPATCH WITH: " + sShowCode, ref sInput, 4, "text") || (sInput != sExitCode))
					{
                        piMessage.Show("Unlock code does not match the given exit code.\r\n\r\nPlease try again", "Unable to exit");
						e.Cancel = true;
                        return;
                    }
                }

                piSystem.CloseForms = true;
                if (ShutdownScreen != null)
                {
                    ShutdownScreen();
                }

                if (tThreads.UIMsgThread.TimerActive)
                {
                    tUIMessage.Add("exit", "");
                    e.Cancel = true;
                    return;
                }
			}
        }

		/// <summary>
		/// Refreshes stops, fuel, tip and dispatch messages, then moves the stops list back to its
		/// first row.
		/// </summary>
		public static void RefreshAllData()
		{
			AppVars.RefreshStops();
			uiFuel.RefreshData(true);
			uiTip.RefreshData(true);
			uiMsgDispatch.RefreshData();
		    AppVars.RStopsList.FirstRow();
		}

		private static void bnResume_Click(object sender, System.EventArgs e)
		{
		    if (!DoResumeSession())
		    {
                GenLib.PIForms.piMessage.Show("Unable to restore last session, please login again");
		    }
		    else
		    {
                CrashReporter.TrackEvent("Session resumed manually");
		    }
		}

        /// <summary>
        /// Resumes automatically only when the resume button is enabled and the watchdog is
        /// configured. A timeout above 1 second first shows a cancellable countdown; a value of 0
        /// or 1 resumes without asking. Returns whether the session was resumed.
        /// </summary>
        public static bool ShowWarningAndResume()
        {
            if (bnResume != null &&
                bnResume.Enabled &&
                GenLib.Config.Vars.WatchDogEnabled)
            {
                // show auto resume tip when configured
                if (GenLib.Config.Vars.AutoResumeTimeoutInSec > 1)
                {
                    var autoTimeoutMsgbox = new AutoTimeoutMessageBox()
                    {
                        ColorScheme = ColorScheme,
                        Message = "Would you like to resume previous session?",
                        Timeout = GenLib.Config.Vars.AutoResumeTimeoutInSec,
                        AllowToCancel = true,
                    };
                    if (autoTimeoutMsgbox.ShowDialog() != DialogResult.OK)
                    {
                        // user has cancelled the resume
                        return false;
                    }
                }

                bool resumed = DoResumeSession();
                if (resumed)
                {
                    RMSLib.AppRequests.rqNote.AddDeviceStatusNote(string.Format("Resumed session ({0} on {1}) automatically.", App.aSession.RouteNumber, App.aSession.RouteDate));
                    CrashReporter.TrackEvent("Session resumed automatically");
                }

                return resumed;
            }

            return false;
        }

        /// <summary>
        /// Actual called function for session resuming
        /// </summary>
        /// <returns>Status of session resumed</returns>
	    static bool DoResumeSession()
	    {
	        // Requires both a completed login and a resumable session; otherwise nothing changes
	        // and false is returned.
	        if (!App.aSession.HasLoggedIn || !App.aSession.CanResume)
	        {
	            return false;
	        }

	        Cursor.Current = Cursors.WaitCursor;

	        App.aSession.SetQueue();

            // A synchronous "clock" request; the clock response is processed only if both the
            // request and the response lookup succeed.
            if (GenLib.Threads.tQueue.SyncRequest("clock", new Hashtable()))
            {
                QResponse qr = GenLib.Threads.tQueue.GetResponse("clock", true);
                if (qr != null)
                {
                    GenLib.Responses.rsClock.Process(qr);
                }
            }

            // After the menu is shown, the same steps as OnLoginSuccess follow, except saving the
            // configuration and scheduling the first job query.
            DisplayForm("menu");

            Cursor.Current = Cursors.Default;
            App.aSession.HasActiveSession = true;

            s_driverFatigueManager.LoadAlertsFromAppData();

            _fileManager.StartUploadDownload();

            ShowStartRunChecklist();

            if (OnResumed != null)
            {
                OnResumed(null, EventArgs.Empty);
            }

	        return true;
        }

		private static void lkQueue_Click(object sender, System.EventArgs e)
		{
			DisplayForm("queue");
        }

		/// <summary>
		/// The confirmation is asked only when no exit code is configured; otherwise _fMain_Closing
		/// prompts for the code.
		/// </summary>
		private static void lkExit_Click(object sender, System.EventArgs e)
		{
			if (!GenLib.Config.Vars.ExitCode)
			{
				if (piMessage.Prompt("Are you sure you want to exit?", "Confirm Exit", "EXIT", "CANCEL") != "EXIT")
				{
					return;
				}
			}

			_fMain.Close();
		}

		private static void lkConfig_Click(object sender, System.EventArgs e)
		{
			DisplayForm("config");
		}

		private static void bnLogin_Click(object sender, System.EventArgs e)
		{
			DisplayForm("login");
		}

		/// <summary>
		/// Closes the form again whenever it is activated after exit has been flagged, for example
		/// after a failed Initialise.
		/// </summary>
		private static void _fMain_Activated(object sender, System.EventArgs e)
		{
			if (_bExitApplication)
			{
				_fMain.Close();
			}
		}

		private static void Events_ApplicationClose()
		{
		    _fMain.Close();
		}

		/// <summary>
		/// Runs on the correction timer thread and waits for the UI thread to run CorrectionInvoke;
		/// an InvalidOperationException is ignored.
		/// </summary>
		private static void Correction_TimerEvent()
		{
		    try
		    {
		        _fMain.Invoke(new EventHandler(CorrectionInvoke));
		    }
		    catch (InvalidOperationException)
		    {
		    }
		}

		private static void CorrectionInvoke(Object sender, EventArgs e)
		{
			AppVars.dataStops.CheckCorrectionPeriod();
		}

        public static Form fMain
        {
			get
			{
                return _fMain;
			}
		}

		/// <summary>
		/// Stops transfers and resets the GPS note state, so the next session reports its first fix
		/// and any errors again; then clears the queue session key and raises OnLogoff.
		/// </summary>
		public static void FireLogOff(bool auto)
		{
			_fileManager.StopUploadDownload();

            _lastGpsError = null;
            _firstGpsData = true;
            tQueue.SessionKey = string.Empty;
            if (OnLogoff != null)
            {
                OnLogoff(auto);
            }
        }

        /// <summary>
        /// Creates the timer with its Tick hook on the first call, then enables it.
        /// </summary>
        static void InitAutoShutDown()
        {
            if (_autoShutdownTimer == null)
            {
                _autoShutdownTimer = new System.Windows.Forms.Timer();
                _autoShutdownTimer.Tick += (a, b) =>
                    {
                        CheckAutoLogoffAndShutdown();
                    };
                // 30,000 ms; a Windows Forms timer ticks on the UI thread, so the checks and
                // dialogs below run there.
                _autoShutdownTimer.Interval = 30 * 1000;    // every 30 seconds
            }

            _autoShutdownTimer.Enabled = true;
        }

        /// <summary>
        /// First checks the periodic reboot. For example, with an interval of 180 and 181 minutes
        /// of program uptime, it reboots. A value of 0 disables rebooting, except on non-VTC1010
        /// devices whose id starts with "SELWK". On mains power it records movement and stops
        /// there. Otherwise, being idle past the interval or having a low battery triggers
        /// auto-logoff during a session, and a shutdown countdown outside one.
        /// </summary>
        static void CheckAutoLogoffAndShutdown()
        {
            // reboot the machine periodically
            TimeSpan programUpTime = GenLib.Device.GetProgramUpTime();
            int automaticRebootIntervalInMinutes = GenLib.Config.Vars.RebootIntervalInMinute;
            if (!GenLib.Device.IsVTC1010 && GenLib.Device.DeviceId.StartsWith("SELWK")
                && automaticRebootIntervalInMinutes == 0)   // for compatable with old config which don't have RebootIntervalInMinute config
            {
                // force reboot every 3 hours
                automaticRebootIntervalInMinutes = 180;
            }
            if (automaticRebootIntervalInMinutes > 0
                && programUpTime.TotalMinutes > automaticRebootIntervalInMinutes)
            {
                Log.Add("*** Rebooting the device for resource clear-up. ***", LogSource);
                // Execution continues after this call, so the power and idle checks still run on
                // the same tick.
                RebootAndResume();
            }

            if (GenLib.Device.GetPowerLineStatus() == PowerLineStatus.Online)
            {
                GenLib.Device.UpdateMovement(MovementTypes.PowerLineStatus);
                return;
            }

            int effectiveLogOffInterval = GenLib.Config.Vars.LogOffInterval;
            if (!App.aSession.HasActiveSession)
            {
                // Outside an active session, a fixed 1200 replaces the configured logoff interval.
                effectiveLogOffInterval = 1200;
            }

            bool lowBatteryPrompt = GenLib.Device.IsBatteryLifeTooLow();

            if (GenLib.Device.IsIdleForTooLong(effectiveLogOffInterval) || lowBatteryPrompt)
            {
                if (App.aSession.HasActiveSession)
                {
                    piSystem.CloseForms = true;
                    // Queued rather than run directly, so the logout goes through MessageEvent and
                    // ProcessMessage like the other actions.
                    tUIMessage.Add("autologoff", "");
                }
                else
                    ShutdownWithCountdown();
            }
        }

        /// <summary>
        /// Returns at once if a shutdown or reboot dialog is already open. The dialog waits up to
        /// 30 seconds; only an OK result marks the application as closing and shuts the device
        /// down. The flag is cleared afterwards either way.
        /// </summary>
        public static void ShutdownWithCountdown()
        {
            if (_isShowingShutdownDialog)
            {
                return;
            }

            _isShowingShutdownDialog = true;
            var autoTimeoutMsgbox = new AutoTimeoutMessageBox()
            {
                Message = "Device will be shutdown soon. \n\nPress \"Ok\" to shutdown immediately, or press \"Cancel\" button to cancel.",
                Image = System.Drawing.SystemIcons.Exclamation.ToBitmap(),
                Timeout = 30,  // wait for user response for max 30 secs
            };
            if (autoTimeoutMsgbox.ShowDialog(fMain) == DialogResult.OK)
            {
                // shut down the device 
                GenLib.Events.ApplicationClosing = true;
                GenLib.Device.Shutdown();
            }

            _isShowingShutdownDialog = false;
        }

        /// <summary>
        /// Does not check _isShowingShutdownDialog before showing its dialog. On OK it sends a
        /// note, saves the login info and reboots; cancelling is not offered.
        /// </summary>
        static void RebootAndResume()
        {
            _isShowingShutdownDialog = true;
            var rebootMsgBox = new AutoTimeoutMessageBox()
            {
                Message = "Server synchronisation in progress, please wait...",
                Image = System.Drawing.SystemIcons.Exclamation.ToBitmap(),
                Timeout = 5,  // wait for user response for max 5 secs
                AllowToCancel = false,   // user can't cancel since it will cause problem when session restore logic check for resume
            };

            // Server sync may happen on off hours. 
            // This shows msgbox to user, forcing time stamp continuity between the one before reboot and after
            if (rebootMsgBox.ShowDialog(fMain) == DialogResult.OK)
            {
                // reboot the device
                string newId = string.Empty;
                RMSLib.AppRequests.rqNote.AddDeviceStatusNote("*** Rebooting device for server synchronisation *** ", ref newId);

                uiRLogin.SaveLoginInfo(false, true, true);

                GenLib.Events.ApplicationClosing = true;
                GenLib.Device.Reboot();
            }

            _isShowingShutdownDialog = false;
        }

        public static FileManager FileManager
        {
            get { return _fileManager; }
        }
    }
}
