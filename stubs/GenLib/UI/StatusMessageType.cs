// Replacement of the maker's general library (GenLib, not to be had): kinds of status message.
namespace GenLib.UI
{
	public enum StatusMessageType { Info, Alert, Warning }
}
