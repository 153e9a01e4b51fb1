/*
 * Builds an airway from raw waypoint segments, joining consecutive segments that share limits,
 * type and direction into polyline sections. Each section gets a back-reference to its owning
 * airway when the airway is constructed.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>
	/// Represents an airway made up of one or more sections.
	/// </summary>
	[Serializable]
	public class Airway
	{
		public const int LABELTHRESHOLD = 1000000;

		string identifier, creatorNote;

		AirwaySection[] sections;

		public Airway(string identifier, string creatorNote,
			AirwaySection[] sections)
		{
			this.identifier = identifier;
			this.creatorNote = creatorNote;
			this.sections = sections;

			// Every section is given this airway as its Parent, so a section belongs to one
			// airway.
			foreach (AirwaySection section in sections)
				section.Parent = this;
		}

		public IReadOnlyList<AirwaySection> Sections
		{
			get { return sections; }
		}

		/// <summary>
		/// The caller's list is changed in place: each entry takes the next entry's start as its
		/// finish, and the last entry, which only supplies that endpoint, is removed. Four raw
		/// entries give three segments, so at least two are needed.
		/// </summary>
		public static Airway FromRawSegments(string identifier, string creatorNote,
			List<AirwayRawSegment> segments)
		{
			// set finish positions of all but the last segment
			for (int i = 0; i < segments.Count - 1; i++)
				segments[i].FinishPosition = segments[i + 1].StartPosition;
			segments.RemoveAt(segments.Count - 1);

			// Only route types are supported; the class types and any other type throw
			// NotSupportedException.
			switch (segments[0].Type)
			{
				case AirwayType.ClassA:
				case AirwayType.ClassB:
				case AirwayType.ClassC:
				case AirwayType.ClassD:
				case AirwayType.ClassE:
				case AirwayType.ClassETmz:
					throw new NotSupportedException();

				case AirwayType.HeliRoute:
				case AirwayType.VfrRoute:
				case AirwayType.AtsRoute:
				case AirwayType.MilitaryRoute:
				case AirwayType.GaforRoute:
				case AirwayType.PassRoute:
					return FromRawSegmentsDivided(identifier, creatorNote, segments);

				default:
					throw new NotSupportedException();
			}
		}

		/// <summary>
		/// Groups consecutive segments with equal minimum and maximum altitude, type and direction.
		/// For example A-B and B-C with equal values, then C-D with different ones, give the
		/// sections A-B-C and C-D.
		/// </summary>
		public static Airway FromRawSegmentsDivided(string identifier, string creatorNote,
			List<AirwayRawSegment> segments)
		{
			List<AirwaySection> groupedSegments = new List<AirwaySection>();

			// These starting values make the first segment open a new group unless it happens to
			// match them.
			VerticalPosition minimumAltitude = VerticalPosition.Invalid;
			VerticalPosition maximumAltitude = VerticalPosition.Invalid;
			AirwayType type = AirwayType.Unknown;
			AirwayDirection direction = AirwayDirection.Unidirectional;

			List<EarthPosition> startPositions = new List<EarthPosition>();

			for (int i = 0; i < segments.Count; i++)
			{
				if (segments[i].MinimumAltitude != minimumAltitude ||
					segments[i].MaximumAltitude != maximumAltitude ||
					segments[i].Type != type ||
					segments[i].Direction != direction)
				{
					if (startPositions.Count > 0)
					{
						// The changing segment's start closes the previous polyline, so adjoining
						// sections share that point.
						startPositions.Add(segments[i].StartPosition);

						groupedSegments.Add(new AirwaySection(
							new PolylineGeometry(startPositions.ToArray()),
							minimumAltitude, maximumAltitude,
							AirwayRawSegment.PackData(1.0f, 1.0f, type, direction)));

						startPositions.Clear();
					}

					minimumAltitude = segments[i].MinimumAltitude;
					maximumAltitude = segments[i].MaximumAltitude;
					type = segments[i].Type;
					direction = segments[i].Direction;
				}

				startPositions.Add(segments[i].StartPosition);
			}

			// The last segment's finish closes the final section, which is always added.
			startPositions.Add(segments[segments.Count - 1].FinishPosition);

			groupedSegments.Add(new AirwaySection(
				new PolylineGeometry(startPositions.ToArray()),
				minimumAltitude, maximumAltitude,
				AirwayRawSegment.PackData(1.0f, 1.0f, type, direction)));

			return new Airway(identifier, creatorNote,
				groupedSegments.ToArray());
		}

		public override string ToString()
		{
			return this.Identifier;
		}

		public string Identifier
		{
			get { return identifier; }
		}

		public string CreatorNote
		{
			get { return creatorNote; }
		}
	}
}
