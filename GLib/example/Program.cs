/*
 * Wraps the pointer from GIO's default network monitor in a GLib.NetworkMonitor, then prints that
 * handle and the field count of abi_info.
 */
namespace Example {
	using System;
	using System.Runtime.InteropServices;

	class Program {
		/// <summary>
		/// Resolved by this shared-library file name at first call.
		/// </summary>
		[DllImport("libgio-2.0.so.0")]
		static extern IntPtr g_network_monitor_get_default();

		static void Main() {
			var monitor = new GLib.NetworkMonitor(g_network_monitor_get_default());
			Console.WriteLine("Handle: " + monitor.Handle);
			Console.WriteLine("Fields: " + GLib.NetworkMonitor.abi_info.Fields.Count);
		}
	}
}
