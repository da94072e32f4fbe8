/*
 * Checks screen behaviour apart from the login itself: last-login fields kept per tenant, the
 * reboot and exit codes, diagnostics, the test and queue screens, and the colour scheme used when
 * drawing tabs. Actions that open a dialog go through Click or Post, and the dialog is then
 * handled by Answer or Type.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GenLib;
using GenLib.UI;
using RMSLib;
using RMSLib.AppUI;
using Xunit;
using static RMS.Tests.Harness;

namespace RMS.Tests
{
	public class ScreenTests
	{
		static string[] Fields()
		{
			// Reads the four login boxes on the UI thread, in the order driver, PIN, truck,
			// odometer.
			return Ui(() => new[] { uiBLogin.tbDriverId.Text, uiBLogin.tbPinNumber.Text, uiBLogin.tbTruckNo.Text, uiBLogin.tbOdometer.Text });
		}

		[Fact]
		public void LastLoginIsKeptPerTenantWithThePinOnlyWhenRemembered()
		{
			Reset();
			Ui(() => Device.DeviceId = "DEV-NORTH");
			Fill("102", "4321", "T2", "800");
			Ui(() => uiBLogin.cbRememberPin.Checked = false);
			SwitchTenant("DEV-SOUTH");
			// "[DEV-SOUTH] - " is 1 + 9 + 1 + 3 = 14 characters, so only the device part of the
			// title is compared.
			Assert.Equal("[DEV-SOUTH] - ", Ui(() => Main.Text.Substring(0, 14)));
			Fill("103", "5555", "T1", "42");
			Ui(() => uiBLogin.cbRememberPin.Checked = true);
			SwitchTenant("DEV-NORTH");
			// North's values come back on switching back, but its PIN is empty and absent from the
			// file because Remember PIN was off.
			Assert.Equal(new[] { "102", "", "T2", "800" }, Fields());
			Assert.DoesNotContain("4321", File.ReadAllText(Path.Combine(Bin, "lastLogin.xml.txt")));
			Ui(() =>
			{
				uiBLogin.LoadLastLoginInfo();
				Device.DeviceId = "DEV-SOUTH";
			});
			// Setting DEV-SOUTH after loading fills in South's values, PIN included, since that
			// PIN was remembered.
			Assert.Equal(new[] { "103", "5555", "T1", "42" }, Fields());
			string saved = File.ReadAllText(Path.Combine(Bin, "lastLogin.xml.txt"));
			Ui(() =>
			{
				uiBLogin.LastLoginInfo.DeviceId = "DEV-NONE";
				uiBLogin.SaveLoginInfo(false);
			});
			// Saving with DEV-NONE in the last-login record leaves the file exactly as it was.
			Assert.Equal(saved, File.ReadAllText(Path.Combine(Bin, "lastLogin.xml.txt")));
			// Restores the device id that the other tests expect.
			Ui(() => Device.DeviceId = "DEV-NORTH");
		}

		[Fact]
		public void RebootNeedsTheRestartCodeOrAConfirmation()
		{
			Reset();
			Click(uiBLogin.bnReboot);
			Assert.StartsWith("CALL DISPATCH WITH RESTART CODE: ", Type("0"));
			// Typing "0" does not match the shown restart code, so the reboot is refused.
			Assert.Contains("Confirmation code does not match the given restart code.", Answer("OK"));
			Ui(() => Config.Vars.RestartCode = false);
			Click(uiBLogin.bnReboot);
			Assert.Contains("Please confirm you wish to restart the device", Answer("CANCEL"));
			// With the restart code off a plain confirmation is asked, and CANCEL leaves the main
			// window open.
			Assert.True(Ui(() => Main.Visible));
		}

		[Fact]
		public void ExitAsksFirstAndTheExitCodeMustMatch()
		{
			Reset();
			Click(uiMain.lkExit);
			Assert.Contains("Are you sure you want to exit?", Answer("CANCEL"));
			Ui(() => Config.Vars.ExitCode = true);
			// Close goes through Post so the test can answer the unlock prompt it raises.
			Post(() => Main.Close());
			Assert.StartsWith("CALL DISPATCH WITH: ", Type("0"));
			Assert.Contains("Unlock code does not match the given exit code.", Answer("OK"));
			Assert.True(Ui(() => Main.Visible));
		}

		[Fact]
		public void DiagnosticsAreSentAsANoteAndShownOnThePanel()
		{
			Reset();
			Click(uiBLogin.bnDiagnostics);
			Assert.Contains("Device: " + Device.DeviceId, Answer("SEND"));
			// Sending the diagnostics adds exactly one note carrying the same device text.
			Assert.StartsWith("Diagnostics: Device: " + Device.DeviceId + "; System up time: ", Notes().Single());
			Click(uiBLogin.bnWrench);
			Assert.StartsWith("Diagnostics", Answer("Close"));
		}

		[Fact]
		public void TwoQuickDoubleClicksOnTheVersionOpenTheTestPanel()
		{
			Reset();
			Ui(() => Raise(uiMain.LabelProgramVersion, "OnDoubleClick"));
			// The second double-click opens the panel, so it is posted for Answer to close the
			// dialog.
			Post(() => Raise(uiMain.LabelProgramVersion, "OnDoubleClick"));
			Assert.StartsWith("Test panel|[" + Device.DeviceId + "] - ", Answer("Close"));
		}

		[Fact]
		public void DebugLinkOpensTheQueueScreen()
		{
			Reset();
			Click(uiMain.lkQueue);
			WaitFor(() => Page == "queue");
		}

		[Fact]
		public void ColourSchemeIsAnnouncedAndTheTabsAreDrawnOnIt()
		{
			ColorScheme night = new ColorScheme { Name = "Night", Button = Color.Black, ButtonText = Color.White, ButtonCheckedBackground = Color.DarkRed };
			int raised = 0;
			EventHandler count = (s, e) => raised++;
			uiMain.ColorSchemeChanged += count;
			try
			{
				// Setting the scheme must make it current and raise ColorSchemeChanged exactly
				// once.
				Ui(() => uiMain.ColorScheme = night);
				Assert.Same(night, ColorScheme.Current);
				Assert.Equal(1, raised);
				using (Bitmap bitmap = new Bitmap(100, 30))
				using (Graphics g = Graphics.FromImage(bitmap))
				{
					DrawItemEventArgs args = new DrawItemEventArgs(g, SystemFonts.DefaultFont, new Rectangle(10, 5, 80, 20), Ui(() => uiMain.tabMain.SelectedIndex), DrawItemState.Selected);
					// OnDrawItem is protected, so it is called by reflection to draw the selected
					// tab into the bitmap.
					Ui(() => typeof(TabControl).GetMethod("OnDrawItem", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(uiMain.tabMain, new object[] { args }));
					// Pixel (12, 7) lies 2 px inside the rectangle at (10, 5), so it must carry
					// the scheme's checked-button background.
					Assert.Equal(Color.DarkRed.ToArgb(), bitmap.GetPixel(12, 7).ToArgb());
				}
			}
			finally
			{
				// Unsubscribing and going back to Day keeps this scheme out of the other tests.
				uiMain.ColorSchemeChanged -= count;
				Ui(() => uiMain.ColorScheme = ColorScheme.Day);
			}
		}
	}
}
