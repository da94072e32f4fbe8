// Stand-in for the truck computer that the maker's general library (GenLib) drives: no device here,
// the tenant ids come from config.xml and the power and battery from device-input.txt.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using GenLib.Periphery;

namespace GenLib
{
	public class Device : IMessageFilter
	{
		static string _deviceId = string.Empty;
		static readonly Dictionary<MovementTypes, DateTime> _lastMovement = new Dictionary<MovementTypes, DateTime>();
		static readonly DateTime _started = DateTime.Now;
		public static readonly PeripheryManager Peripheries = new PeripheryManager();
		public static readonly bool IsVTC1010 = false;
		public static PowerLineStatus PowerLineStatus = PowerLineStatus.Offline;
		public static int BatteryPercent = 100;
		public static event EventHandler DeviceIdChanged;

		static Device()
		{
			Application.AddMessageFilter(new Device());
		}

		public bool PreFilterMessage(ref Message m)
		{
			if ((m.Msg >= 0x100 && m.Msg <= 0x109) || (m.Msg >= 0x200 && m.Msg <= 0x20E)) UpdateMovement(MovementTypes.User);
			return false;
		}

		public static string DeviceId
		{
			get { return _deviceId; }
			set
			{
				if (_deviceId == (value ?? string.Empty)) return;
				_deviceId = value ?? string.Empty;
				if (DeviceIdChanged != null) DeviceIdChanged(null, EventArgs.Empty);
			}
		}

		public static List<string> DeviceItems
		{
			get { return Config.Vars.DeviceIds; }
		}

		public static TimeSpan GetSystemUpTime()
		{
			return TimeSpan.FromMilliseconds(System.Environment.TickCount & int.MaxValue);
		}

		public static TimeSpan GetProgramUpTime()
		{
			return DateTime.Now - Process.GetCurrentProcess().StartTime;
		}

		public static void UpdateMovement(MovementTypes type)
		{
			lock (_lastMovement) _lastMovement[type] = DateTime.Now;
		}

		/// Time since the last movement of that type; negative when there has been none.
		public static TimeSpan ElapseSinceLastMovement(MovementTypes type)
		{
			DateTime last;
			lock (_lastMovement)
			{
				if (!_lastMovement.TryGetValue(type, out last)) return TimeSpan.FromMilliseconds(-1);
			}
			return DateTime.Now - last;
		}

		/// True when no movement of any type came for that many seconds since the program started.
		public static bool IsIdleForTooLong(int seconds)
		{
			DateTime last = _started;
			lock (_lastMovement)
			{
				foreach (DateTime t in _lastMovement.Values) if (t > last) last = t;
			}
			return (DateTime.Now - last).TotalSeconds > seconds;
		}

		public static bool IsBatteryLifeTooLow()
		{
			return BatteryPercent < 10;
		}

		public static PowerLineStatus GetPowerLineStatus()
		{
			return PowerLineStatus;
		}

		/// Stand-in: there is no device to restart, so the program ends.
		public static void Reboot()
		{
			Log.Add("Device reboot requested; the stand-in ends the program.", "Device");
			EndProgram();
		}

		public static void Shutdown()
		{
			Log.Add("Device shutdown requested; the stand-in ends the program.", "Device");
			EndProgram();
		}

		static void EndProgram()
		{
			Events.OnApplicationClose();
			System.Environment.Exit(0);
		}
	}
}
