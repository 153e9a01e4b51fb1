using System;
using System.Windows.Forms;

namespace Garvelix.PelroZo {
	/// <summary>
	/// The product's name and version, which the crash log and the server queries read before any
	/// environment exists.
	/// </summary>
	internal partial class ApplicationEnvironment {
		public static string NewLine {
			get { return Environment.NewLine; }
		}

		public static string FriendlyDeviceType {
			get { return "PC"; }
		}

		public static string ProductName {
			get {
				return "PelroZo Plan";
			}
		}

		public static Version ProductVersion {
			// Parsed from the assembly's product version. A string that is not a valid version
			// makes this throw.
			get { return new Version(Application.ProductVersion); }
		}
	}
}
