// Replacement of the maker's general library (GenLib, not to be had): kinds of movement the device notes.
namespace GenLib
{
	public enum MovementTypes { User, ArmLifted, PowerLineStatus }
}
