/*
 * Builds the main window in code as one tab control whose pages have fixed names, and points the
 * shared static fields of uiMain, uiBLogin, uiFuel, uiTip, uiMsgDispatch and AppVars at its
 * controls. The screen classes then steer the window only through the handlers wired here: a form
 * name selects the tab of that name, and title and status text are written to labels. Main calls
 * CreateMainForm before uiMain.Initialise, so every field and handler is in place by then.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GenLib;
using GenLib.UI;

namespace RMSLib.AppUI
{
	/// The start: builds the main form in code, hands its controls to uiMain and uiBLogin and runs it.
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			// Order matters: the form and its wiring must exist before Initialise and the resume
			// prompt run, and Application.Run comes last because it blocks until the window
			// closes.
			Form form = CreateMainForm();
			uiMain.Initialise(form, GenLib.Environment.PlatformEnum.PC, AppConfig.AppTypeEnum.Bulk);
			uiMain.ShowWarningAndResume();
			Application.Run(form);
		}

		public static Form CreateMainForm()
		{
			// Manual start position at Point.Empty puts the window at the top-left corner of the
			// screen.
			Form form = new Form { Text = "RMS", ClientSize = new Size(800, 600), StartPosition = FormStartPosition.Manual, Location = Point.Empty };
			TabControl tabs = new TabControl { Dock = DockStyle.Fill };
			// The page names ("login", "menu", "queue" and so on) are the keys that the
			// OnDisplayForm handler below looks up, so renaming a page breaks DisplayForm for it.
			TabPage login = Page(tabs, "login", "Login");
			TabPage menu = Page(tabs, "menu", "Menu");
			Label queueText = new Label { Dock = DockStyle.Fill };
			Page(tabs, "queue", "Queue").Controls.Add(queueText);
			Page(tabs, "config", "Config").Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = Config.Vars });
			uiFuel.List = List(Page(tabs, "fuel", "Fuel"));
			uiTip.List = List(Page(tabs, "tip", "Tip"));
			uiMsgDispatch.List = List(Page(tabs, "messages", "Messages"));
			// Both classes get the same TabControl.
			uiMain.tabMain = uiBLogin.tabMain = tabs;

			// Box lays rows 44 pixels apart from y 20: row 0 sits at y 20, row 3 at y 152.
			uiBLogin.tbDriverId = Box(login, "Driver no", 0);
			uiBLogin.tbPinNumber = Box(login, "PIN", 1);
			uiBLogin.tbPinNumber.PasswordChar = '*';
			uiBLogin.tbTruckNo = Box(login, "Truck no", 2);
			uiBLogin.tbOdometer = Box(login, "Odometer", 3);
			// The check boxes sit just below row 3, whose box ends at y 176.
			uiBLogin.cbRememberPin = new CheckBox { Text = "Remember PIN", Bounds = new Rectangle(150, 190, 250, 30) };
			uiBLogin.cbMaintPerformed = new CheckBox { Text = "Maintenance performed", Bounds = new Rectangle(150, 225, 250, 30) };
			login.Controls.Add(uiBLogin.cbRememberPin);
			login.Controls.Add(uiBLogin.cbMaintPerformed);
			uiBLogin.bnLogin = Button(login, "Login", 150, 270);
			uiBLogin.bnResume = Button(login, "Resume", 290, 270);
			uiBLogin.bnTenants = Button(login, "Tenants", 520, 20);
			uiBLogin.bnReboot = Button(login, "Reboot", 520, 70);
			uiBLogin.bnDiagnostics = Button(login, "Diagnostics", 520, 120);
			uiBLogin.bnWrench = Button(login, "Wrench", 520, 170);

			// Dock None together with Bounds overrides the Fill set in the DataListView
			// constructor, so the list takes 760 by 300 pixels and leaves room below for the
			// finish odometer and logout buttons.
			AppVars.RStopsList = new DataListView { Dock = DockStyle.None, Bounds = new Rectangle(10, 10, 760, 300) };
			menu.Controls.Add(AppVars.RStopsList);
			// Row 7 puts this box at y 328, just below the list, which ends at y 310.
			uiBLogin.tbLogoutOdometer = Box(menu, "Finish odometer", 7);
			uiBLogin.bnLogout = Button(menu, "Logout", 150, 370);
			// The doubled ampersand shows as one "&", since a single one would mark a mnemonic
			// key.
			uiBLogin.bnLogoutShutdown = Button(menu, "Logout && Shutdown", 290, 370);

			Panel header = new Panel { Dock = DockStyle.Top, Height = 50 };
			uiMain.LabelConfigVersion = new Label { AutoSize = true, Top = 4 };
			// Shows the executing assembly's version number.
			uiMain.LabelProgramVersion = new Label { Text = "Version " + typeof(Program).Assembly.GetName().Version, AutoSize = true, Location = new Point(600, 28) };
			uiMain.lkQueue = new LinkLabel { Text = "Queue", AutoSize = true, Location = new Point(600, 4) };
			uiMain.lkConfig = new LinkLabel { Text = "Config", AutoSize = true, Location = new Point(660, 4) };
			uiMain.lkExit = new LinkLabel { Text = "Exit", AutoSize = true, Location = new Point(730, 4) };
			header.Controls.AddRange(new[] { uiMain.LabelConfigVersion, uiMain.LabelProgramVersion, uiMain.lkQueue, uiMain.lkConfig, uiMain.lkExit });
			Label status = new Label { Dock = DockStyle.Bottom, Height = 24 };
			uiMain.MessageBar = new MessageBar { Dock = DockStyle.Top };
			// The control added last docks first: the status bar takes the bottom, the header the
			// top, the message bar goes under the header, and the tabs fill what remains.
			form.Controls.AddRange(new Control[] { tabs, uiMain.MessageBar, header, status });

			// After the login screen is set up and the last login read, the device id falls back
			// to the first of DeviceItems when the saved one is no longer in that list.
			uiMain.LoadForms += () =>
			{
				uiBLogin.Initialise();
				uiBLogin.LoadLastLoginInfo();
				string last = uiBLogin.LastLoginInfo.DeviceId;
				Device.DeviceId = Device.DeviceItems.Contains(last) ? last : Device.DeviceItems[0];
			};
			uiMain.OnDisplayForm += name => tabs.SelectedTab = tabs.TabPages[name];
			// The same title text goes to the window caption and to the queue page's label.
			uiMain.RefreshTitle += () => form.Text = queueText.Text = uiMain.GetTitleText();
			uiMain.ChangeStatus += text => status.Text = text;
			// A resumed session redraws all its data.
			uiMain.OnResumed += (s, e) => uiMain.RefreshAllData();
			// Login moves to the menu page and logoff back to the login page, by their tab names.
			uiBLogin.LoginSuccess += () => uiMain.DisplayForm("menu");
			uiBLogin.LoggedOff += (s, e) => uiMain.DisplayForm("login");
			return form;
		}

		static TabPage Page(TabControl tabs, string name, string text)
		{
			TabPage page = new TabPage(text) { Name = name };
			tabs.TabPages.Add(page);
			return page;
		}

		static DataListView List(TabPage page)
		{
			DataListView list = new DataListView();
			page.Controls.Add(list);
			return list;
		}

		static TextBox Box(TabPage page, string caption, int row)
		{
			// The label is 3 pixels lower than its box so that the two texts line up.
			page.Controls.Add(new Label { Text = caption, Bounds = new Rectangle(10, 23 + row * 44, 135, 24) });
			TextBox box = new TextBox { Bounds = new Rectangle(150, 20 + row * 44, 250, 24) };
			page.Controls.Add(box);
			return box;
		}

		static Button Button(TabPage page, string text, int x, int y)
		{
			Button button = new Button { Text = text, Bounds = new Rectangle(x, y, 130, 40) };
			page.Controls.Add(button);
			return button;
		}
	}
}
