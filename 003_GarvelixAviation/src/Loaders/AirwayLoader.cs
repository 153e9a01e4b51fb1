/*
 * Reads and writes airways in a line-based text format and in a binary format. The text reader
 * groups segment lines under bracketed headers and turns each group into an airway through
 * Airway.FromRawSegments. SaveAirways writes an airway's sections back in that text layout, so
 * LoadAirways can read the result. The binary writer and reader store each section's levels and
 * polyline points and build Airway objects directly. ParseType/FormatType and
 * ParseDirection/FormatDirection map the short codes in the text format to enum values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using Garvelix.Mapping;

namespace Garvelix.Aviation.Loaders
{
	public static class AirwayLoader
	{
		/// <summary>
		/// Each header line flushes the segments gathered so far into an airway, which is dropped
		/// when FromRawSegments returns null, and then starts a new block. The end of the stream
		/// flushes the last block the same way. A line that is not a header, a 5- or 6-field
		/// segment line or a single-field end position throws NotSupportedException.
		/// </summary>
		public static ExtraDataPackage<Airway> LoadAirways(Stream stream)
		{
			var airways = new List<Airway>();
			// The identifier and note from the latest header apply to every segment line below it.
			// Lines that come before any header get empty strings.
			var identifier = string.Empty;
			var creatorNote = string.Empty;
			var loadedSegments = new List<Aviation.AirwayRawSegment>();
			using (var reader = new StreamReader(stream, Encoding.UTF8))
			{
				// Within each block, a single-field end position must follow at least one full
				// segment line, and only one such line is allowed. Both flags reset at every
				// header.
				var wrotePosition = false;
				var wroteStubPosition = false;
				while (reader.Peek() != -1)
				{
					string line = reader.ReadLine();

					if (line.StartsWith("["))
					{
						if (loadedSegments.Count > 0)
						{
							var airway = Airway.FromRawSegments(identifier, creatorNote, loadedSegments);
							if (airway != null)
								airways.Add(airway);
							loadedSegments.Clear();
						}

						// Drops the first and last character, which are taken to be the brackets.
						// For example, "[L984|note]" gives identifier "L984" and note "note", and
						// "[L984]" leaves the note empty. Everything after the first '|' goes into
						// the note.
						line = line.Substring(1, line.Length - 2);
						if (line.IndexOf('|') == -1)
						{
							identifier = line;
							creatorNote = string.Empty;
						}
						else
						{
							identifier = line.Substring(0, line.IndexOf('|'));
							creatorNote = line.Substring(line.IndexOf('|') + 1);
						}

						wrotePosition = false;
						wroteStubPosition = false;
						continue;
					}

					// The fields are: start position, minimum level, maximum level, width, type
					// code and an optional direction code. No field may contain a comma.
					string[] split = line.Split(',');
					if (split.Length == 5 || split.Length == 6)
					{
						var startPosition = EarthPosition.ParseForgiving(split[0]);
						VerticalPosition minimumLevel = VerticalPosition.Parse(split[1]);
						VerticalPosition maximumLevel = VerticalPosition.Parse(split[2]);
						var lowerNmAndHigherNm = split[3];
						float lowerNm;
						float higherNm;
						// A single width is split evenly, so "10" gives 5 and 5. "4/6" gives 4 for
						// lowerNm and 6 for higherNm. Parsing uses the invariant culture, so "2.5"
						// reads the same in any locale.
						if (lowerNmAndHigherNm.IndexOf('/') == -1)
						{
							lowerNm = float.Parse(lowerNmAndHigherNm, CultureInfo.InvariantCulture) / 2;
							higherNm = float.Parse(lowerNmAndHigherNm, CultureInfo.InvariantCulture) / 2;
						}
						else
						{
							lowerNm = float.Parse(lowerNmAndHigherNm.Substring(0, lowerNmAndHigherNm.IndexOf('/')), CultureInfo.InvariantCulture);
							higherNm = float.Parse(lowerNmAndHigherNm.Substring(lowerNmAndHigherNm.IndexOf('/') + 1), CultureInfo.InvariantCulture);
						}
						var typeString = split[4];
						// When the sixth field is absent, the direction stays Unidirectional.
						var direction = AirwayDirection.Unidirectional;
						if(split.Length >= 6)
							direction = ParseDirection(split[5]);
						loadedSegments.Add(new Aviation.AirwayRawSegment(identifier, startPosition, minimumLevel, maximumLevel, lowerNm, higherNm, ParseType(typeString), direction));
						wrotePosition = true;
					}
					else if (split.Length == 1)
					{
						if (!wrotePosition)
							throw new InvalidOperationException();
						if (wroteStubPosition)
							throw new InvalidOperationException();

						// This line carries only the block's final position.
						loadedSegments.Add(new Aviation.AirwayRawSegment(EarthPosition.ParseForgiving(split[0])));
						wroteStubPosition = true;
					}
					else
						throw new NotSupportedException();
				}
			}

			if (loadedSegments.Count > 0)
			{
				var airway = Airway.FromRawSegments(identifier, creatorNote, loadedSegments);
				if (airway != null)
					airways.Add(airway);
			}

			return new ExtraDataPackage<Airway>(airways.ToArray());
		}

		/// <summary>
		/// Each airway gets a header, with "|note" added only when CreatorNote is non-empty. Each
		/// section writes one line for every point except its last. The width is always written as
		/// "1", which LoadAirways reads back as 0.5 on each side.
		/// </summary>
		public static void SaveAirways(Stream stream, IEnumerable<Airway> airways)
		{
			using (var writer = new StreamWriter(stream, Encoding.UTF8))
			{
				foreach(var airway in airways)
				{
					if (airway.CreatorNote.Length == 0)
						writer.WriteLine("[" + airway.Identifier + "]");
					else
						writer.WriteLine("[" + airway.Identifier + "|" + airway.CreatorNote + "]");

					for (var sectionIndex = 0; sectionIndex < airway.Sections.Count; sectionIndex++)
					{
						AirwaySection section = airway.Sections[sectionIndex];
						PolylineGeometry geometry = section.Geometry;
						for (var pointIndex = 0; pointIndex < geometry.Points.Length - 1; pointIndex++)
						{
							writer.Write(geometry.Points[pointIndex].ToPlainString() + ",");
							writer.Write(section.MinimumLevel.ToPlainString() + ",");
							writer.Write(section.MaximumLevel.ToPlainString() + ",");
							writer.Write("1,");
							writer.Write(FormatType(section.Type) + ",");
							writer.WriteLine(FormatDirection(section.Direction));

							// Only the very last point of the last section is written as a
							// single-field line, which matches the loader's limit of one such line
							// per block.
							if (sectionIndex == airway.Sections.Count - 1 && pointIndex == geometry.Points.Length - 2)
								writer.WriteLine(geometry.Points[pointIndex + 1].ToPlainString());
						}
					}
				}
			}
		}

		/// <summary>
		/// Codes are case-sensitive, so any other string, including a lowercase letter, throws.
		/// </summary>
		private static AirwayDirection ParseDirection(string p)
		{
			switch (p)
			{
				case "U": return AirwayDirection.Unidirectional;
				case "F": return AirwayDirection.Forwards;
				case "B": return AirwayDirection.Backwards;
				default: throw new NotSupportedException();
			}
		}

		private static string FormatDirection(AirwayDirection direction)
		{
			switch (direction)
			{
				case AirwayDirection.Unidirectional: return "U";
				case AirwayDirection.Forwards: return "F";
				case AirwayDirection.Backwards: return "B";
				default: throw new NotSupportedException();
			}
		}

		public static string FormatType(AirwayType type)
		{
            return type switch
            {
                AirwayType.ClassA => "A",
                AirwayType.ClassB => "B",
                AirwayType.ClassC => "C",
                AirwayType.ClassD => "D",
                AirwayType.ClassE => "E",
                AirwayType.HeliRoute => "HEL",
                AirwayType.VfrRoute => "VFR",
                AirwayType.AtsRoute => "ATS",
                AirwayType.MilitaryRoute => "MIL",
                AirwayType.GaforRoute => "GAFOR",
                AirwayType.PassRoute => "PASS",
                AirwayType.ClassETmz => "ETMZ",
                _ => throw new NotSupportedException(),
            };
        }

		/// <summary>
		/// Both "F" and "HEL" map to HeliRoute, but FormatType writes "HEL", so an "F" read in is
		/// saved back as "HEL". Unknown codes throw.
		/// </summary>
		public static AirwayType ParseType(string typeString)
		{
            return typeString switch
            {
                "A" => AirwayType.ClassA,
                "B" => AirwayType.ClassB,
                "C" => AirwayType.ClassC,
                "D" => AirwayType.ClassD,
                "E" => AirwayType.ClassE,
                "F" or "HEL" => AirwayType.HeliRoute,
                "VFR" => AirwayType.VfrRoute,
                "ATS" => AirwayType.AtsRoute,
                "MIL" => AirwayType.MilitaryRoute,
                "GAFOR" => AirwayType.GaforRoute,
                "ETMZ" => AirwayType.ClassETmz,
                "PASS" => AirwayType.PassRoute,
                _ => throw new NotSupportedException(),
            };
        }

		/// <summary>
		/// Only an extension equal to .binaryroutes, compared ignoring case, selects the writer.
		/// FileMode.Create truncates any existing file before that check.
		/// </summary>
		public static void SaveBinaryAirways(string filename, List<Airway> airways)
		{
			using (Stream stream = new FileStream(filename, FileMode.Create, FileAccess.Write))
			{
				if (StringComparer.InvariantCultureIgnoreCase.Compare(Path.GetExtension(filename), ".binaryroutes") == 0)
					SaveBinaryAirwaysNew(stream, airways);
			}
		}

		/// <summary>
		/// The layout is an Int32 airway count, then per airway a length-prefixed identifier and an
		/// Int16 section count. Each section holds CleverData, two levels, an Int32 zero, the point
		/// count minus one as Int16, and latitude/longitude pairs as floats, so coordinates lose
		/// precision. Creator notes are not stored.
		/// </summary>
		private static void SaveBinaryAirwaysNew(Stream stream, List<Airway> airways)
		{
			using (var writer = new BinaryWriter(stream, Encoding.UTF8))
			{
				writer.Write(airways.Count);
				foreach (Airway airway in airways)
				{
					writer.Write(airway.Identifier);

					if (airway.Sections.Count == 0)
						throw new InvalidOperationException();

					writer.Write((short)airway.Sections.Count);

					foreach (AirwaySection section in airway.Sections)
					{
						if (section.Type == AirwayType.ClassETmz)
							throw new NotSupportedException();

						writer.Write(section.CleverData);

						SkgLoader.WriteVerticalPositionLegacy(writer, section.MinimumLevel);
						SkgLoader.WriteVerticalPositionLegacy(writer, section.MaximumLevel);

						// The zero keeps the field in place so the reader can skip one Int32 here.
						writer.Write(0); // was PositionToLocationDistance
						writer.Write((short)(section.Geometry.Points.Length - 1));
						foreach (var position in section.Geometry.Points)
						{
							writer.Write((float)position.LatitudeInDegrees);
							writer.Write((float)position.LongitudeInDegrees);
						}
					}
				}
			}
		}

		/// <summary>
		/// Reads the fields in the order SaveBinaryAirwaysNew writes them. Every airway gets an
		/// empty creator note.
		/// </summary>
		public static ExtraDataPackage<Airway> LoadBinaryAirwaysNew(Stream stream)
		{
			using (var reader = new BinaryReader(stream, Encoding.UTF8))
			{
				var airways = new Airway[reader.ReadInt32()];
				for (var airwayIndex = 0; airwayIndex < airways.Length; airwayIndex++)
				{
					string identifier = reader.ReadString();
					var numSections = reader.ReadInt16();
					AirwaySection[] sections = new AirwaySection[numSections];

					for (var sectionIndex = 0; sectionIndex < sections.Length; sectionIndex++)
					{
						int cleverData = reader.ReadInt32();
						VerticalPosition minimumLevel = SkgLoader.ReadVerticalPositionLegacy(reader);
						VerticalPosition maximumLevel = SkgLoader.ReadVerticalPositionLegacy(reader);

						reader.ReadInt32(); // was PositionToLocationDistance

						// The file stores the point count minus one, so a stored 3 means 4 points.
						var numPoints = reader.ReadInt16() + 1;
						var positions = new EarthPosition[numPoints];
						for (var pointIndex = 0; pointIndex < numPoints; pointIndex++)
						{
							var latitudeInDecimalDegrees = reader.ReadSingle();
							var longitudeInDecimalDegrees = reader.ReadSingle();
							// Latitude comes first in the file, but the EarthPosition constructor
							// takes longitude first.
							positions[pointIndex] = new EarthPosition(longitudeInDecimalDegrees, latitudeInDecimalDegrees);
						}

						PolylineGeometry geometry = new PolylineGeometry(positions);
						sections[sectionIndex] = new AirwaySection(geometry, minimumLevel, maximumLevel, cleverData);

						var numSegments = numPoints - 1;
						var rawSegments = new Aviation.AirwayRawSegment[numSegments];
						var currentLatitude = positions[0].LatitudeInDegrees;
						var currentLongitude = positions[0].LongitudeInDegrees;
						var currentLocation = new EarthPosition(currentLongitude, currentLatitude);
						for (var segmentIndex = 0; segmentIndex < numSegments; segmentIndex++)
						{
							rawSegments[segmentIndex] = new Aviation.AirwayRawSegment(currentLocation, minimumLevel, maximumLevel, cleverData);
							currentLatitude = positions[segmentIndex + 1].LatitudeInDegrees;
							currentLongitude = positions[segmentIndex + 1].LongitudeInDegrees;
							currentLocation = new EarthPosition(currentLongitude, currentLatitude);
							rawSegments[segmentIndex].FinishPosition = currentLocation;
						}
					}

					airways[airwayIndex] = new Airway(identifier, string.Empty, sections);
				}

				return new ExtraDataPackage<Airway>(airways);
			}
		}
	}
}
