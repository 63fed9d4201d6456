namespace GLib {
	using System.Collections.Generic;

	/// <summary>
	/// Layout description of a native type: the fields it lays out.
	/// </summary>
	public class AbiStruct {
		public AbiStruct(List<AbiField> fields) {
			Fields = fields;
		}

		public List<AbiField> Fields { get; }
	}
}
