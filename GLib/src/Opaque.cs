namespace GLib {
	using System;
	using System.Collections.Generic;

	/// <summary>
	/// Base of the opaque wrappers: holds the raw native pointer as given.
	/// </summary>
	public class Opaque {
		public Opaque(IntPtr raw) {
			Handle = raw;
		}

		public IntPtr Handle { get; }

		public static AbiStruct abi_info { get; } = new AbiStruct(new List<AbiField>{});
	}
}
