/*
 * Exports a journey, never imports, as one ASCII text line: "FPN/RI:" then a colon-separated "F:"
 * entry for the start and for each leg's finish point. Each entry is an optional uppercase
 * identifier and a comma, followed by the position in degrees and decimal minutes with dots and
 * spaces removed.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using DI = Garvelix.Aviation;

namespace Garvelix.PelroZo.IO
{
	class GfpFileExport : FileImportExportBase
	{
		public override string[] Extensions
		{
			get
			{
				return new string[] { "gfp" };
			}
		}

		public override string Name
		{
			get
			{
				return "Garmin GTN Flight Plan";
			}
		}

		public override bool CanExport
		{
			get
			{
				return true;
			}
		}

		public override bool CanImport
		{
			get
			{
				return false;
			}
		}

		public override void ExportTo(string filename, Stream stream, DI.Journey journey, DI.DataManager dataManager, string creator)
		{
			StringBuilder sb = new StringBuilder();

			sb.Append("FPN/RI:");
			AppendWaypoint(sb, journey.Start.Position, dataManager);
			sb.Append(":");

			foreach (DI.RhumbLineLeg leg in journey.Legs)
			{
				AppendWaypoint(sb, leg.Finish.Position, dataManager);
				// Compares leg references, so no colon follows the final leg; with zero legs the
				// text ends with the colon after the start.
				if (leg != journey.Legs[journey.Legs.Count - 1])
				{
					sb.Append(":");
				}
			}

			// Encoding.ASCII replaces any non-ASCII character with '?'.
			Byte[] bytes = Encoding.ASCII.GetBytes(sb.ToString());
			stream.Write(bytes, 0, bytes.Length);
		}

		private void AppendWaypoint(StringBuilder s, Garvelix.Mapping.EarthPosition position, DI.DataManager dataManager)
		{
			DI.Waypoint wp = dataManager.WaypointManager.ResolveOrFindCloseWaypoint(position);
			string identifier = null;

			// Later checks overwrite earlier ones, so a visual significant point wins over any
			// other match; if nothing matches, only the position is written.
			DI.Aerodrome aerodrome = wp as DI.Aerodrome;
			if (aerodrome != null)
				if (aerodrome.IcaoEntity != null)
					identifier = aerodrome.IcaoEntity.Identifier;

			DI.RadioAid r = wp as DI.RadioAid;
			if (r != null)
				identifier = r.Identifier;

			DI.InstrumentReportingPoint instrumentFix = wp as DI.InstrumentReportingPoint;
			if (instrumentFix != null)
				identifier = instrumentFix.Identifier;

			DI.VisualReportingPoint visualFix = wp as DI.VisualReportingPoint;
			if (visualFix != null)
				if (visualFix.Type == DI.ReportingPointType.VisualSignificantPoint)
					identifier = visualFix.Identifier;

			s.Append("F:");
			if (identifier != null)
			{
				s.Append(identifier.ToUpper() + ",");
			}

			s.Append(ConvertPositionToString(position));
		}

		private string ConvertPositionToString(Garvelix.Mapping.EarthPosition position)
		{
			// One decimal place of minutes is requested and the dot then removed, leaving digits
			// only.
			return position.ToStringDm(CultureInfo.InvariantCulture, 1).Replace(".", string.Empty).Replace(" ", string.Empty);
		}
	}
}
