namespace GLib {
	/// <summary>
	/// One field of an AbiStruct layout.
	/// </summary>
	public class AbiField {
	}
}
