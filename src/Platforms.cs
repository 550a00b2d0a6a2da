namespace BRANELOR.Setup.LicenceManager {
	/// <summary>
	/// Supported OS Platforms
	/// </summary>
	public enum Platforms {
		/// <summary>
		/// Unknown is never returned by WindowsPlatform, which yields only X86 or X64.
		/// </summary>
		Unknown = -1,
		X86,
		X64
	}
}
