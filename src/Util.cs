using System.IO;
using System.Management;

namespace BRANELOR.Setup.LicenceManager {
	/// <summary>
	/// Install Utilities
	/// </summary>
	public class Util {
		/// <summary>
		/// Gets a value indicating whether 64bit Windows installed.
		/// </summary>
		/// <value>
		/// <c>true</c> if [64 bit windows]; otherwise, <c>false</c>.
		/// </value>
		public static bool Is64BitWindows { get; private set; }

		/// <summary>
		/// Gets the windows bitness.
		/// </summary>
		/// <returns>X64 or X86</returns>
		public static Platforms WindowsPlatform {
			get { return Is64BitWindows ? Platforms.X64 : Platforms.X86; }
		}

		/// <summary>
		/// Initializes the <see cref="Util"/> class.
		/// </summary>
		static Util() {
			// Queried once per process; later reads of Is64BitWindows reuse this cached result.
			Is64BitWindows = GetWindowsBitness();
		}

		/// <summary>
		/// Combines the given path parts in order.
		/// No check of folder/file names for invalid chars is done.
		/// </summary>
		/// <param name="part1">The part1.</param>
		/// <param name="otherParts">The other parts.</param>
		/// <returns></returns>
		public static string PathCombine(string part1, params string[] otherParts) {
			var result = part1;

			foreach (var part in otherParts) {
				// Path.Combine discards everything before a part that is rooted, so an absolute
				// later part replaces the earlier ones.
				result = Path.Combine(result, part);
			}

			return result;
		}

		/// <summary>
		/// Removes the file type associations.
		/// </summary>
		/// <param name="platform">The platform (X86, X64) - the registry is deleted for the selected platform.</param>
		/// <param name="fileTypes">The file types (without dot).</param>
		public static void RemoveFileAssociations(Platforms platform, params string[] fileTypes) {
			try {
				// The try wraps the whole loop, so one failing delete skips the remaining keys and
				// file types.
				foreach (var fileType in fileTypes) {
					// Each extension clears three places: Explorer's per-user choice, the class
					// registration, and the recent-documents list.
					RegistryUtil.DeleteRegKey(platform, string.Format(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.{0}", fileType));
					RegistryUtil.DeleteRegKey(platform, string.Format(@"Software\Classes\.{0}", fileType));
					RegistryUtil.DeleteRegKey(platform, string.Format(@"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs\.{0}", fileType));
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Gets the windows bitness.
		/// </summary>
		/// <returns>True if the bitness is x64 otherwise false (x86)</returns>
		private static bool GetWindowsBitness() {
			try {
				using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_Processor"))
				using (var info = searcher.Get()) {
					foreach (var mObject in info) {
						using (mObject) {
							if (mObject != null) {
								foreach (var data in mObject.Properties) {
									// AddressWidth is the operating system's address width, not the CPU's,
									// so a 64-bit processor running 32-bit Windows still reports 32 here.
									if (data.Name == "AddressWidth" && 64 == (ushort)data.Value) {
										return true;
									}
								}
							}
						}
					}
				}
			}
			catch {
			}

			// Any WMI failure or a missing property falls back to 32-bit.
			return false;
		}
	}
}
