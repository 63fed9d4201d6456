/*
 * Checks that each listed wrapper type, built from a pointer, keeps it as Handle and exposes a
 * static abi_info that is empty and returns the same object on every read.
 */
namespace Tests {
	using System;
	using GLib;
	using Xunit;

	public class GLibTests {
		[Theory]
		[InlineData(typeof(CocoaNotificationBackend))]
		[InlineData(typeof(DBusActionGroup))]
		[InlineData(typeof(DBusProxy))]
		[InlineData(typeof(DtlsServerConnection))]
		[InlineData(typeof(DummyTlsDatabase))]
		[InlineData(typeof(ExportedSubtree))]
		[InlineData(typeof(MenuExporterRemote))]
		[InlineData(typeof(NetworkMonitor))]
		[InlineData(typeof(PollableInputStream))]
		[InlineData(typeof(TlsFileDatabase))]
		public void WrapsPointerWithEmptyLayout(Type type) {
			var wrapper = (Opaque)Activator.CreateInstance(type, (IntPtr)0x1234);
			Assert.Equal((IntPtr)0x1234, wrapper.Handle);
			// Without FlattenHierarchy this finds only a static abi_info declared on the type
			// itself, not one inherited from Opaque.
			var abi_info = type.GetProperty("abi_info");
			var layout = (AbiStruct)abi_info.GetValue(null);
			Assert.Empty(layout.Fields);
			Assert.Same(layout, abi_info.GetValue(null));
		}
	}
}
