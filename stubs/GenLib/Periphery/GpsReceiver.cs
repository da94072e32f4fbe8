// Stand-in for the truck's GPS receiver of the maker's general library (GenLib): fed by device-input.txt.
using System;
using System.IO;
using GenLib.Location;
using Wastedge.Mapping;

namespace GenLib.Periphery
{
	public class GpsReceiver
	{
		public event EventHandler<LocationEventArgs> ShouldCapture;
		public event EventHandler SignalLost;
		public event EventHandler<ErrorEventArgs> ErrorOccured;
		/// The latest position, null until the first one or after the signal was lost.
		public GpsPoint LastPosition;

		internal void OnPosition(GpsPoint point)
		{
			LastPosition = point;
			if (ShouldCapture != null) ShouldCapture(this, new LocationEventArgs { Location = point });
		}

		internal void OnSignalLost()
		{
			LastPosition = null;
			if (SignalLost != null) SignalLost(this, EventArgs.Empty);
		}

		internal void OnError(string text)
		{
			if (ErrorOccured != null) ErrorOccured(this, new ErrorEventArgs(new Exception(text)));
		}
	}
}
