/*
 * Checks how PathCombine joins its parts and that WindowsPlatform and Is64BitWindows agree with
 * the operating system's bitness.
 */
using System;
using Xunit;

namespace BRANELOR.Setup.LicenceManager.Tests {
	public class UtilTests {
		[Fact]
		public void PathCombineJoinsPartsInOrderAndARootedPartReplacesTheEarlierOnes() {
			Assert.Equal("/opt/app/bin/tool.exe", Util.PathCombine("/opt", "app", "bin", "tool.exe"));
			// The rooted "/etc" drops "/opt" and "app" before it, so the result starts from there.
			Assert.Equal("/etc/app.conf", Util.PathCombine("/opt", "app", "/etc", "app.conf"));
		}

		[Fact]
		public void WindowsPlatformIsX64ExactlyWhenTheOperatingSystemIs64Bit() {
			Assert.Equal(Environment.Is64BitOperatingSystem ? Platforms.X64 : Platforms.X86, Util.WindowsPlatform);
			Assert.Equal(Util.Is64BitWindows, Util.WindowsPlatform == Platforms.X64);
		}
	}
}
