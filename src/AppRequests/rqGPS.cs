/*
 * Turns a GPS point into a "gps" request on tQueue with its latitude, longitude and satellite
 * count, stamped with the local time of queuing rather than any time the fix carries.
 */
using System;
using System.Collections;
using GenLib;
using GenLib.Threads;
using Wastedge.Mapping;

namespace RMSLib.AppRequests
{
	public static class rqGPS
	{
		public static void ShouldCapture(GpsPoint point)
		{
			tQueue.AddRequest("gps", new Hashtable { { "lat", point.Latitude }, { "lon", point.Longitude }, { "sats", point.Satelites }, { "time", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") } });
		}

		/// Queues the GPS's latest position, if there is one.
		public static void Capture()
		{
			GpsPoint point = Device.Peripheries.GPS.LastPosition;
			if (point != null) ShouldCapture(point);
		}
	}
}
