/*
 * Runs each registry helper once against one test key and prints every result, so the console
 * shows what the library returns on this machine. The platform is read once and passed to every
 * call. Keys are created before their values are written and read, and the test key is deleted
 * last. A throwaway extension key is also created and then cleared through RemoveFileAssociations.
 */
using System;
using BRANELOR.Setup.LicenceManager;

namespace BRANELOR.Setup.LicenceManager.Example {
	/// <summary>
	/// Uses the library as a setup program would. Arguments (optional): the key under
	/// HKEY_LOCAL_MACHINE, and a file extension without its dot.
	/// </summary>
	class Program {
		static void Main(string[] args) {
			// With no arguments the example uses its own key and the extension lmx; the extension
			// can't be given without also giving the key.
			string key = args.Length > 0 ? args[0] : @"Software\BRANELOR\Example";
			string extension = args.Length > 1 ? args[1] : "lmx";
			Platforms platform = Util.WindowsPlatform;
			Console.WriteLine("WindowsPlatform: {0}", platform);
			Console.WriteLine("Install folder: {0}", Util.PathCombine("Program Files", "BRANELOR", "Setup"));

			Console.WriteLine("CreateRegKey {0}: {1}", key, RegistryUtil.CreateRegKey(platform, key));
			Console.WriteLine("CreateRegKey {0}\\Licence: {1}", key, RegistryUtil.CreateRegKey(platform, key + @"\Licence"));
			Console.WriteLine("SetRegValue InstallDir: {0}", RegistryUtil.SetRegValue(platform, key, "InstallDir", @"C:\Program Files\BRANELOR"));
			// 25 is an int and DateTime ticks are a long, so these two calls pick different
			// SetRegValue overloads, and each is read back below with the matching getter.
			Console.WriteLine("SetRegValue Seats: {0}", RegistryUtil.SetRegValue(platform, key, "Seats", 25));
			Console.WriteLine("SetRegValue InstalledAt: {0}", RegistryUtil.SetRegValue(platform, key, "InstalledAt", DateTime.UtcNow.Ticks));
			Console.WriteLine("GetRegValueString InstallDir: {0}", RegistryUtil.GetRegValueString(platform, key, "InstallDir"));
			Console.WriteLine("GetRegValueInt Seats: {0}", RegistryUtil.GetRegValueInt(platform, key, "Seats"));
			Console.WriteLine("GetRegValueLong InstalledAt: {0}", RegistryUtil.GetRegValueLong(platform, key, "InstalledAt"));
			Console.WriteLine("GetRegValueNames: {0}", string.Join(", ", RegistryUtil.GetRegValueNames(platform, key)));
			Console.WriteLine("GetRegSubKeyNames: {0}", string.Join(", ", RegistryUtil.GetRegSubKeyNames(platform, key)));
			// Seats is deleted before it is checked, so the next line prints False when the delete
			// worked.
			Console.WriteLine("DeleteRegValue Seats: {0}", RegistryUtil.DeleteRegValue(platform, key, "Seats"));
			Console.WriteLine("RegValueExists Seats: {0}", RegistryUtil.RegValueExists(platform, key, "Seats"));

			string classKey = @"Software\Classes\." + extension;
			Console.WriteLine("CreateRegKey {0}: {1}", classKey, RegistryUtil.CreateRegKey(platform, classKey));
			Util.RemoveFileAssociations(platform, extension);
			Console.WriteLine("RemoveFileAssociations {0}, then RegKeyExists {1}: {2}", extension, classKey, RegistryUtil.RegKeyExists(platform, classKey));

			// Deleting the top key also takes the Licence subkey created above with it, so the
			// last line should print False.
			Console.WriteLine("DeleteRegKey {0}: {1}", key, RegistryUtil.DeleteRegKey(platform, key));
			Console.WriteLine("RegKeyExists {0}: {1}", key, RegistryUtil.RegKeyExists(platform, key));
		}
	}
}
