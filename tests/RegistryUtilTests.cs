/*
 * Checks RegistryUtil against the live registry: each test creates what it needs under a fresh
 * key, calls the helpers, and asserts on their return values and on what reads back. Several tests
 * pin down rules that callers rely on. Creating a key also makes its parents. Getters return
 * int.MinValue, long.MinValue or null instead of converting or throwing. Missing keys and values
 * make the helpers return false. RemoveFileAssociations touches only the extensions it is given.
 */
using System;
using Xunit;

namespace BRANELOR.Setup.LicenceManager.Tests {
	public class RegistryUtilTests {
		// xunit makes a new instance for each test, so each test has its own key.
		private readonly Platforms platform = Util.WindowsPlatform;
		private readonly string key = @"Software\LicenceManagerTests\" + Guid.NewGuid().ToString("N");

		[Fact]
		public void CreateRegKeyMakesTheKeyAndItsParents() {
			// The GUID in the key makes it new, so it must be absent before the test starts.
			Assert.False(RegistryUtil.RegKeyExists(platform, key));

			Assert.True(RegistryUtil.CreateRegKey(platform, key + @"\Setup\Options"));

			Assert.True(RegistryUtil.RegKeyExists(platform, key));
			Assert.True(RegistryUtil.RegKeyExists(platform, key + @"\Setup\Options"));
			// Creating a key that already exists is expected to succeed as well.
			Assert.True(RegistryUtil.CreateRegKey(platform, key + @"\Setup\Options"));
		}

		[Fact]
		public void ValuesReadBackAsWrittenForEachKind() {
			RegistryUtil.CreateRegKey(platform, key);

			Assert.True(RegistryUtil.SetRegValue(platform, key, "Path", @"C:\Program Files\App"));
			Assert.True(RegistryUtil.SetRegValue(platform, key, "Greeting", "Grüße"));
			Assert.True(RegistryUtil.SetRegValue(platform, key, "Count", -7));
			// 5000000000 is above int.MaxValue, 2147483647, so it needs the long overload, and the
			// read-back checks that the full 64 bits survive.
			Assert.True(RegistryUtil.SetRegValue(platform, key, "Size", 5000000000L));

			Assert.True(RegistryUtil.RegValueExists(platform, key, "Count"));
			Assert.Equal(@"C:\Program Files\App", RegistryUtil.GetRegValueString(platform, key, "Path"));
			Assert.Equal("Grüße", RegistryUtil.GetRegValueString(platform, key, "Greeting"));
			Assert.Equal(-7, RegistryUtil.GetRegValueInt(platform, key, "Count"));
			Assert.Equal(5000000000L, RegistryUtil.GetRegValueLong(platform, key, "Size"));
		}

		[Fact]
		public void AValueReadAsAnotherKindGivesTheSentinel() {
			RegistryUtil.CreateRegKey(platform, key);
			RegistryUtil.SetRegValue(platform, key, "Text", "12");
			RegistryUtil.SetRegValue(platform, key, "Number", 12);
			RegistryUtil.SetRegValue(platform, key, "Big", 12L);

			// Each value is read through the wrong getter: the string "12" is not parsed to 12,
			// and the int is not widened to a long.
			Assert.Equal(int.MinValue, RegistryUtil.GetRegValueInt(platform, key, "Text"));
			Assert.Equal(long.MinValue, RegistryUtil.GetRegValueLong(platform, key, "Number"));
			Assert.Null(RegistryUtil.GetRegValueString(platform, key, "Big"));
		}

		[Fact]
		public void ListsTheValueNamesAndSubKeyNamesOfAKey() {
			RegistryUtil.CreateRegKey(platform, key + @"\Plugins\Deep");
			RegistryUtil.CreateRegKey(platform, key + @"\Licence");
			RegistryUtil.SetRegValue(platform, key, "Version", "2.1");
			RegistryUtil.SetRegValue(platform, key, "Licence", 1);

			// Version is written before Licence, yet the expected order puts Licence first, and a
			// value and a subkey may share the name Licence.
			Assert.Equal(new[] { "Licence", "Version" }, RegistryUtil.GetRegValueNames(platform, key).ToArray());
			// Deep sits under Plugins, so only direct subkeys are listed.
			Assert.Equal(new[] { "Licence", "Plugins" }, RegistryUtil.GetRegSubKeyNames(platform, key).ToArray());
		}

		[Fact]
		public void DeleteRegKeyRemovesTheKeyWithAllItsSubKeysAndValues() {
			RegistryUtil.CreateRegKey(platform, key + @"\A\B\C");
			RegistryUtil.CreateRegKey(platform, key + @"\D");
			RegistryUtil.SetRegValue(platform, key + @"\A\B", "Name", "value");
			RegistryUtil.SetRegValue(platform, key, "Top", 1);

			Assert.True(RegistryUtil.DeleteRegKey(platform, key));

			Assert.False(RegistryUtil.RegKeyExists(platform, key));
			// Only the named key goes; its shared parent must stay for the other tests.
			Assert.True(RegistryUtil.RegKeyExists(platform, @"Software\LicenceManagerTests"));
		}

		[Fact]
		public void DeleteRegValueRemovesOnlyThatValue() {
			RegistryUtil.CreateRegKey(platform, key);
			RegistryUtil.SetRegValue(platform, key, "Keep", "yes");
			RegistryUtil.SetRegValue(platform, key, "Drop", "no");

			Assert.True(RegistryUtil.DeleteRegValue(platform, key, "Drop"));

			Assert.False(RegistryUtil.RegValueExists(platform, key, "Drop"));
			Assert.Equal("yes", RegistryUtil.GetRegValueString(platform, key, "Keep"));
		}

		[Fact]
		public void RemoveFileAssociationsDeletesTheThreeKeysOfEachExtensionOnly() {
			// Eight hex characters from a GUID keep the made-up extensions distinct between runs.
			string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
			string[] extensions = { "lic" + tag, "lm" + tag, "keep" + tag };
			string[] places = {
				@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\.",
				@"Software\Classes\.",
				@"Software\Microsoft\Windows\CurrentVersion\Explorer\RecentDocs\."
			};
			foreach (var extension in extensions) {
				foreach (var place in places) {
					RegistryUtil.CreateRegKey(platform, place + extension + @"\OpenWithList");
					// The value with the empty name is written under each extension key so the one
					// that survives can be checked below.
					RegistryUtil.SetRegValue(platform, place + extension, "", "App.Document");
				}
			}

			// Only the first two extensions are passed; the third is the control that must be left
			// intact.
			Util.RemoveFileAssociations(platform, extensions[0], extensions[1]);

			foreach (var place in places) {
				Assert.False(RegistryUtil.RegKeyExists(platform, place + extensions[0]));
				Assert.False(RegistryUtil.RegKeyExists(platform, place + extensions[1]));
				Assert.True(RegistryUtil.RegKeyExists(platform, place + extensions[2] + @"\OpenWithList"));
				Assert.Equal("App.Document", RegistryUtil.GetRegValueString(platform, place + extensions[2], ""));
			}
		}

		[Fact]
		public void MissingKeysAndValuesFailWithoutThrowing() {
			// The key has not been created yet, so writing a value fails rather than creating the
			// key.
			Assert.False(RegistryUtil.SetRegValue(platform, key, "Name", "value"));
			Assert.False(RegistryUtil.DeleteRegKey(platform, key));

			RegistryUtil.CreateRegKey(platform, key);
			Assert.Equal(int.MinValue, RegistryUtil.GetRegValueInt(platform, key, "Missing"));
			Assert.Equal(long.MinValue, RegistryUtil.GetRegValueLong(platform, key, "Missing"));
			Assert.Null(RegistryUtil.GetRegValueString(platform, key, "Missing"));
			Assert.False(RegistryUtil.RegValueExists(platform, key, "Missing"));
			Assert.False(RegistryUtil.DeleteRegValue(platform, key, "Missing"));
		}
	}
}
