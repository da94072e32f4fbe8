// Replacement of the maker's general library (GenLib, not to be had): a position handed with a GPS event.
using System;
using Wastedge.Mapping;

namespace GenLib.Location
{
	public class LocationEventArgs : EventArgs
	{
		public GpsPoint Location;
	}
}
