// Stand-in for WMI (System.Management) off Windows, where no WMI service runs. It holds only what
// Util.GetWindowsBitness calls, and answers a Win32_Processor query from this machine's real
// operating system width.
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace System.Management {
	/// <summary>
	/// Runs a WQL query of the form "SELECT ... FROM class".
	/// </summary>
	public class ManagementObjectSearcher : Component {
		private readonly string queryString;

		public ManagementObjectSearcher(string queryString) {
			this.queryString = queryString;
		}

		/// <summary>
		/// One object for Win32_Processor, whose AddressWidth is the operating system's width;
		/// an empty collection for any other class.
		/// </summary>
		public ManagementObjectCollection Get() {
			var result = new ManagementObjectCollection();
			var from = Regex.Match(queryString, @"\bFROM\s+(\w+)", RegexOptions.IgnoreCase);

			if (from.Success && string.Equals(from.Groups[1].Value, "Win32_Processor", StringComparison.OrdinalIgnoreCase)) {
				var processor = new ManagementBaseObject();
				processor.Properties.Add(new PropertyData("AddressWidth", (ushort)(Environment.Is64BitOperatingSystem ? 64 : 32)));
				result.Add(processor);
			}

			return result;
		}
	}

	public class ManagementObjectCollection : List<ManagementBaseObject>, IDisposable {
		// Nothing unmanaged is held here; Dispose exists for callers that release WMI results.
		public void Dispose() {
		}
	}

	public class ManagementBaseObject : Component {
		public PropertyDataCollection Properties { get; } = new PropertyDataCollection();
	}

	public class PropertyDataCollection : List<PropertyData> {
	}

	public class PropertyData {
		public PropertyData(string name, object value) {
			Name = name;
			Value = value;
		}

		public string Name { get; }

		public object Value { get; }
	}
}
