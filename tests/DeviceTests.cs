/*
 * Feeds device events in through the harness's text inputs and checks what the program makes of
 * them: the exact list of notes, what reaches the server log once the queue is sent, and the
 * movement and fatigue state. The exact-list assertions assume that Reset or Login leaves no
 * earlier notes behind.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using GenLib;
using RMSLib.App;
using RMSLib.AppUI;
using Xunit;
using static RMS.Tests.Harness;

namespace RMS.Tests
{
	public class DeviceTests
	{
		[Fact]
		public void GpsPositionsAreSentAndLossAndErrorsNotedOnce()
		{
			Reset();
			Input("gps -33.5 151.25 6");
			Input("gpserror Port closed");
			// The same GPS error given twice must still give only one note.
			Input("gpserror Port closed");
			Input("gpslost");
			// Waiting for the last note means order and duplicates are checked only after all four
			// inputs are handled.
			WaitFor(() => Notes().Contains("GPS signal lost."));
			Assert.Equal(new[] { "Got first GPS data (-33.5, 151.25), Sat:6.", "GPS device error: Port closed", "GPS signal lost." }, Notes());
			SendQueue();
			// The server writes each form field of a gps request as key=value, so a sent position
			// shows up as lat=-33.5.
			Assert.Contains("lat=-33.5", ServerLog());
		}

		[Fact]
		public void ArmLiftIsMovementAndSensorErrorsAreNotedOncePerSensor()
		{
			Reset();
			Input("armlift 7 General");
			Input("armlifterror 7 General Jammed");
			// A second error on sensor 7 with other text adds no note, while sensor 8 gets its
			// own.
			Input("armlifterror 7 General Jammed again");
			Input("armlifterror 8 Recycling Jammed");
			WaitFor(() => Notes().Count == 2);
			// This pause gives any late duplicate note time to appear before the exact comparison.
			Thread.Sleep(1000);
			Assert.Equal(new[] { "Error occured on arm-lift sensor:'Sensor 7', Waste:General, Error: Jammed",
				"Error occured on arm-lift sensor:'Sensor 8', Waste:Recycling, Error: Jammed" }, Notes());
			Assert.InRange(Device.ElapseSinceLastMovement(MovementTypes.ArmLifted).TotalSeconds, 0, 10);
		}

		[Fact]
		public void FatigueAlertOfTheTimeSinceLoginPopsUpAndIsListed()
		{
			Login("101", "1234", "T1", "5000");
			// Moving the login time back 151 minutes makes the 150-minute alert due at once.
			Ui(() => aSession.LoginTime = DateTime.Now.AddMinutes(-151));
			Assert.Equal("Fatigue Alert|\nAfter 2h 30 min\nRest time of 15 min\n\nTake a short break away from the wheel.", Answer("OK"));
			Assert.Contains("Fatigue alert, rest time 15 min.", Notes());
			ListBox alerts = Ui(() => All(Main).OfType<DriverFatigueView>().Single().Controls.OfType<ListBox>().Single());
			Assert.Equal("NOW  After 150 min: rest 15 min. Take a short break away from the wheel.", Ui(() => (string)alerts.Items[1]));
		}
	}
}
