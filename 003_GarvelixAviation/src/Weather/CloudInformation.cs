/*
 * Parses one cloud-layer group of a weather report, such as "BKN025CB", into coverage, cloud type
 * and a base height in feet. Parse strips a known type suffix from the end, reads a three-letter
 * coverage code, then reads a three-digit height in hundreds. ToString renders a layer for
 * display, and GetCloudBase chooses a single base across several layers.
 */
using System;
using System.Collections.Generic;

namespace Garvelix.Aviation.Weather {
	public class CloudInformation {

		/// <summary>The regular expression for two letter cloud types.</summary>
		public static readonly string Regex = @"(FEW|SCT|BKN|OVC|///)([0-9]{3}|///)(CB|TCU|AC|CU|CI|SC|///)?";

		private CloudCoverage coverage;
		private CloudType type;
		private int bottom, top;

		/// <summary>
		/// Type is not set here; it keeps the enum's default unless Parse assigns it through the
		/// private setter.
		/// </summary>
		public CloudInformation(CloudCoverage coverage, int bottom, int top) {
			this.coverage = coverage;
			this.bottom = bottom;
			this.top = top;
		}

		/// <summary>
		/// BKN or OVC layers take priority: FEW010, SCT020 and BKN030 give 3000, while FEW010 and
		/// SCT020 alone give 1000. An empty list, or layers that all lack a base, return
		/// int.MaxValue.
		/// </summary>
		public static int GetCloudBase(IEnumerable<CloudInformation> cloud) {
			int cloudBase = int.MaxValue;
			int firstBase = int.MaxValue;
			foreach (CloudInformation ci in cloud) {

				// NSC, NAM, ////, or just broken altitude reporting: ignore
				if (!ci.HasBottom)
					continue;

				if(ci.Coverage == CloudCoverage.Overcast || ci.Coverage == CloudCoverage.Broken)
					cloudBase = Math.Min(cloudBase, ci.Bottom);

				// just in case
				firstBase = Math.Min(firstBase, ci.Bottom);
			}

			// don't be stupid about it, must be X/8 or better. If not, just return the first cloud layer
			if (cloudBase == int.MaxValue)
				return firstBase;

			return cloudBase;
		}

		/// <summary>
		/// BKN025CB gives "Broken Cumulonimbus at " followed by 2500 in the default vertical
		/// format.
		/// </summary>
		public override string ToString() {
			string result = FriendlyCoverage;
			if (Type != CloudType.Unknown)
				result = result + " " + FriendlyType;
			if (HasBottom)
				result = result + " at " + FormattingOptions.Default.FormatVerticalDistance(Bottom);
			return result;
		}

		private string FriendlyType {
			get {
				switch (Type) {
					case CloudType.Altocumulus: return "Altocumulus";
					case CloudType.Cirrus: return "Cirrus";
					case CloudType.Cumulonimbus: return "Cumulonimbus";
					case CloudType.Cumulus: return "Cumulus";
					case CloudType.Stratocumulus: return "Stratocumulus";
					case CloudType.ToweringCumulus: return "Towering Cumulus";
					case CloudType.Unknown: return "Unknown";
					default:
						throw new NotSupportedException();
				}
			}
		}

		private string FriendlyCoverage {
			get {
				switch (Coverage) {
					case CloudCoverage.Scattered: return "Scattered";
					case CloudCoverage.Broken: return "Broken";
					case CloudCoverage.Few: return "Few";
					case CloudCoverage.Overcast: return "Overcast";
					default:
						throw new NotSupportedException();
				}
			}
		}

		public static CloudInformation Parse(string cloudData) {
			if (cloudData == null)
				throw new ArgumentNullException("cloudData");

			CloudType type = CloudType.Unknown;
			// TCU is tested before CU because "TCU" also ends with "CU" and would otherwise be
			// read as Cumulus.
			if (cloudData.EndsWith("CB", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.Cumulonimbus;
				cloudData = cloudData.Substring(0, cloudData.Length - 2);
			} else if (cloudData.EndsWith("TCU", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.ToweringCumulus;
				cloudData = cloudData.Substring(0, cloudData.Length - 3);
			} else if (cloudData.EndsWith("AC", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.Altocumulus;
				cloudData = cloudData.Substring(0, cloudData.Length - 2);
			} else if (cloudData.EndsWith("CU", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.Cumulus;
				cloudData = cloudData.Substring(0, cloudData.Length - 2);
			} else if (cloudData.EndsWith("CI", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.Cirrus;
				cloudData = cloudData.Substring(0, cloudData.Length - 2);
			} else if (cloudData.EndsWith("SC", StringComparison.OrdinalIgnoreCase)) {
				type = CloudType.Stratocumulus;
				cloudData = cloudData.Substring(0, cloudData.Length - 2);
			}

			CloudCoverage coverage;
			// Input shorter than three characters after stripping makes Substring throw, as does
			// one shorter than six at the height step.
			switch (cloudData.Substring(0, 3).ToUpper(System.Globalization.CultureInfo.InvariantCulture)) {
				case "FEW": coverage = CloudCoverage.Few; break;
				case "SCT": coverage = CloudCoverage.Scattered; break;
				case "BKN": coverage = CloudCoverage.Broken; break;
				case "OVC": coverage = CloudCoverage.Overcast; break;
				// A "///" coverage yields null rather than a layer, so callers must expect null.
				case "///": return null;
				default: throw new ArgumentException("cloudData");
			}

			int bottom;
			string heightData = cloudData.Substring(3, 3);
			// A height of "///" stores -1, which makes HasBottom false; digits such as "025"
			// become 2500, and non-digits make int.Parse throw.
			if (heightData == "///") {
				bottom = -1;
			} else
				bottom = int.Parse(heightData) * 100;

			// Top is always 0 from Parse.
			int top = 0;

			CloudInformation result = new CloudInformation(coverage, bottom, top);
			result.Type = type;
			return result;
		}

		public CloudType Type { get { return type; } private set { type = value; } }
		public CloudCoverage Coverage { get { return coverage; } }
		public int Bottom { get { return bottom; } }
		public bool HasBottom { get { return bottom >= 0; } }
		public int Top { get { return top; } }
	}
}
