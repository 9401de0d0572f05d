/*
 * Returns the entry assembly's version as text, or a fixed fallback if that lookup throws.
 */
using System.Reflection;

namespace AGATHA_Library {
	public static class VersionUtils {
		public static string GetVersionString() {
			try {
				return Assembly.GetEntryAssembly().GetName().Version.ToString();
			} catch {
				return "5.2";
			}
		}

	}
}
