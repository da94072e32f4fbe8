// Stand-in for the truck's devices of the maker's general library (GenLib): after ConnectAll it reads the
// lines a person appends to device-input.txt in the data folder, one event a line (the README lists them).
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Wastedge.Mapping;

namespace GenLib.Periphery
{
	public class PeripheryManager
	{
		public class ArmLiftedEventArgs : EventArgs { }

		public class ArmLiftSensorErrorEventArgs : EventArgs
		{
			public string ErrorMessage;
		}

		public readonly GpsReceiver GPS = new GpsReceiver();
		public event EventHandler<ArmLiftedEventArgs> ArmLifted;
		public event EventHandler<ArmLiftSensorErrorEventArgs> ArmLiftSensorError;
		Thread _reader;
		volatile bool _connected;

		public static string InputFile
		{
			get { return Utils.General.DataPath + "device-input.txt"; }
		}

		public void InitAll()
		{
			Log.Add("Peripheries initialised (stand-in reading " + InputFile + ").", "Periphery");
		}

		public void ConnectAll()
		{
			_connected = true;
			_reader = new Thread(ReadInput) { IsBackground = true, Name = "device-input" };
			_reader.Start();
		}

		public void DisposeAll()
		{
			_connected = false;
		}

		void ReadInput()
		{
			long position = File.Exists(InputFile) ? new FileInfo(InputFile).Length : 0;
			while (_connected)
			{
				Thread.Sleep(500);
				if (!File.Exists(InputFile) || new FileInfo(InputFile).Length <= position) continue;
				using (FileStream fs = new FileStream(InputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					fs.Position = position;
					StreamReader sr = new StreamReader(fs);
					string line;
					while ((line = sr.ReadLine()) != null)
					{
						try { Process(line.Trim().Split(new[] { ' ' }, 4)); }
						catch (Exception ex) { Log.Add("Bad device input '" + line + "': " + ex.Message, "Periphery"); }
					}
					position = fs.Length;
				}
			}
		}

		void Process(string[] w)
		{
			switch (w[0])
			{
				case "gps":
					GPS.OnPosition(new GpsPoint { Latitude = double.Parse(w[1], CultureInfo.InvariantCulture),
						Longitude = double.Parse(w[2], CultureInfo.InvariantCulture), Satelites = int.Parse(w[3]) });
					break;
				case "gpslost":
					GPS.OnSignalLost();
					break;
				case "gpserror":
					GPS.OnError(string.Join(" ", w, 1, w.Length - 1));
					break;
				case "armlift":
					if (ArmLifted != null) ArmLifted(new ArmLiftSensor(w[1], w[2]), new ArmLiftedEventArgs());
					break;
				case "armlifterror":
					if (ArmLiftSensorError != null) ArmLiftSensorError(new ArmLiftSensor(w[1], w[2]), new ArmLiftSensorErrorEventArgs { ErrorMessage = w[3] });
					break;
				case "power":
					Device.PowerLineStatus = w[1] == "online" ? PowerLineStatus.Online : PowerLineStatus.Offline;
					break;
				case "battery":
					Device.BatteryPercent = int.Parse(w[1]);
					break;
			}
		}
	}
}
