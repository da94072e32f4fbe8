// Replacement of the maker's mapping library (not to be had): one GPS reading.
namespace Wastedge.Mapping
{
	public class GpsPoint
	{
		public double Latitude;
		public double Longitude;
		public int Satelites;
	}
}
