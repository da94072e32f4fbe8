// Stand-in for an arm-lift sensor of the maker's general library (GenLib): named in device-input.txt.
namespace GenLib.Periphery
{
	public class ArmLiftSensor
	{
		readonly string _id;
		public readonly string WasteType;

		public ArmLiftSensor(string id, string wasteType)
		{
			_id = id;
			WasteType = wasteType;
		}

		public string GetDescString()
		{
			return "Sensor " + _id;
		}
	}
}
