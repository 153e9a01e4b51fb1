/*
 * Represents one drawn section of an airway as a polyline entity with a level range. It also keeps
 * the same kind of packed int that AirwayRawSegment carries, and reads the type, direction, a
 * width byte and flags from it. The owning Airway is attached through Parent after construction,
 * and Name, GetNextSection and GetPreviousSection need it. GetInformation fills display pairs with
 * the levels, the allowed direction and, for ATS routes, the magnetic tracks, while ShouldCull
 * decides from map scale and airway type whether the section is drawn.
 */
using System;
using System.Collections.Generic;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	public class AirwaySection : LinearEntity
	{
		// fields
		private Airway parent;
		private VerticalPosition minimumLevel;
		private VerticalPosition maximumLevel;
		private int cleverData;

		//
		// constructors
		//

		public AirwaySection(PolylineGeometry geometry, VerticalPosition minimumLevel, VerticalPosition maximumLevel, int cleverData)
			: base(geometry)
		{
			this.minimumLevel = minimumLevel;
			this.maximumLevel = maximumLevel;
			this.cleverData = cleverData;
		}

		//
		// properties
		//

		public Airway Parent
		{
			get { return parent; }
			internal set { parent = value; }
		}

		public VerticalGeometry CreateVerticalGeometry()
		{
			return new VerticalGeometry(MinimumLevel, MaximumLevel);
		}

		/// <summary>
		/// The section's levels as text, "minimum - maximum" (or "minimum+" without a maximum), with
		/// units on altitudes if units is set; null when neither level is known.
		/// </summary>
		public string GetFriendlyLevels(bool units)
		{
			if (MinimumLevel == VerticalPosition.Invalid && MaximumLevel == VerticalPosition.Invalid)
				return null;
			if (MaximumLevel == VerticalPosition.Invalid)
				return FormattingOptions.Default.FormatLevel(MinimumLevel, units) + "+";
			return FormattingOptions.Default.FormatLevel(MinimumLevel, units) + " - " + FormattingOptions.Default.FormatLevel(MaximumLevel, units);
		}

		public VerticalPosition MinimumLevel
		{
			get { return minimumLevel; }
		}

		public VerticalPosition MaximumLevel
		{
			get { return maximumLevel; }
		}

		public AirwayType Type
		{
			get { return (AirwayType)(byte)(cleverData >> 16); }
		}

		public AirwayDirection Direction
		{
			get { return (AirwayDirection)(byte)(cleverData >> 24); }
		}

		public byte LeftWidthByte
		{
			// Bits 0-7 hold the width, as AirwayRawSegment.PackData lays them out.
			get { return (byte)cleverData; }
		}

		public AirwaySectionFlags Flags
		{
			// Bits 8-15 hold the flags.
			get { return (AirwaySectionFlags)(byte)(cleverData >> 8); }
		}

		public override int MapLayer => 123;

		public override string GetNameForDisplay()
		{
			string description = Name;

			// The type name is prefixed only when the byte decodes to a defined AirwayType, so an
			// unknown value shows the bare identifier.
			if (Enum.IsDefined(typeof(AirwayType), Type))
				description = Obstruction.GetFriendlyEnum(typeof(AirwayType), Type) + " " + description;

			return description;
		}

		public override string Name
		{
			// Throws NullReferenceException until Parent has been assigned.
			get { return Parent.Identifier; }
		}

		public double FinishingTrack
		{
			get
			{
				// Both tracks need at least two geometry points and use only the last or first
				// pair. On a bent polyline they can therefore differ from the overall
				// start-to-finish heading.
				return GreatCircle.CalculateHeading(Geometry.Points[Geometry.Points.Length - 2], Geometry.Points[Geometry.Points.Length - 1]);
			}
		}

		public double StartingTrack
		{
			get
			{
				return GreatCircle.CalculateHeading(Geometry.Points[0], Geometry.Points[1]);
			}
		}

		public EarthPosition StartPosition => Geometry.Points[0];

		public EarthPosition FinishPosition => Geometry.Points[Geometry.Points.Length - 1];

		public int CleverData => this.cleverData;

		protected override void GetInformation(List<KeyValuePair<string, string>> information, object serviceProvider)
		{
			base.GetInformation(information, serviceProvider);

			VerticalGeometry verticalGeometry = new VerticalGeometry(MinimumLevel, MaximumLevel);

			// GAFOR and pass routes show only the bottom level, and only when its value is not
			// zero; every other type shows the full vertical geometry.
			if (this.Type == AirwayType.GaforRoute)
			{
				if (verticalGeometry.Bottom.Value != 0)
					information.Add(new KeyValuePair<string, string>(
						"Reference Level", FormattingOptions.Default.FormatVerticalDistance(verticalGeometry.Bottom.GetAltitude(0))));
			}
			else if (this.Type == AirwayType.PassRoute)
			{
				if (verticalGeometry.Bottom.Value != 0)
					information.Add(new KeyValuePair<string, string>(
						"Minimum Altitude", FormattingOptions.Default.FormatVerticalDistance(verticalGeometry.Bottom.GetAltitude(0))));
			}
			else
				information.Add(new KeyValuePair<string, string>(
					"Vertical", AirspaceEntity.FormatVerticalGeometry(verticalGeometry)));


			if (this.Direction == AirwayDirection.Forwards)
			{
				// One-way sections report the overall first-to-last great-circle heading as a
				// compass point, followed by " Only".
				double finishingTrue = GreatCircle.CalculateHeading(Geometry.Points[0], Geometry.Points[Geometry.Points.Length - 1]);
				information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(finishingTrue) + " Only"));
			}
			else if (this.Direction == AirwayDirection.Backwards)
			{
				double finishingTrue = GreatCircle.CalculateHeading(Geometry.Points[0], Geometry.Points[Geometry.Points.Length - 1]);
				// Subtracting 180 turns the forward heading into the reverse one, so a heading of
				// 270 gives 90.
				double startingTrue = finishingTrue - 180d;
				information.Add(new KeyValuePair<string, string>("Direction", BearingUtilities.GetCompassPoint(startingTrue) + " Only"));
			}

			DataManager dataManager = serviceProvider as DataManager;

			// add magnetic track
			if (dataManager != null && this.Type == AirwayType.AtsRoute)
			{
				MagneticDeclinationWarning warning;
				float declination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.UtcNow, (float)this.Geometry.Points[0].LatitudeInDegrees, (int)this.Geometry.Points[0].LongitudeInDegrees, 0, out warning); 
				string value = string.Empty;

				// A direction byte of 0 lists both tracks, forward then reverse, joined by " / ";
				// Forwards or Backwards lists only its own track.
				if ((byte)this.Direction == 0 || this.Direction == AirwayDirection.Forwards)
					value += FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(Geometry.Points[0], Geometry.Points[Geometry.Points.Length - 1]) - declination);

				if ((byte)this.Direction == 0 || this.Direction == AirwayDirection.Backwards)
					value += (value.Length != 0 ? " / " : string.Empty) + FormattingOptions.Default.FormatAngle(GreatCircle.CalculateHeading(Geometry.Points[Geometry.Points.Length - 1], Geometry.Points[0]) - declination);

				information.Add(new KeyValuePair<string, string>("Mag Track", value));
			}
		}

		public AirwaySection GetNextSection()
		{
			if (this.Parent == null)
				throw new InvalidOperationException();

			// Casts Parent.Sections to an AirwaySection array, which throws if it is another
			// collection type. Returns null after the last section.
			AirwaySection[] sections = (AirwaySection[])Parent.Sections;

			int i = Array.IndexOf(sections, this);

			return i < sections.Length - 1 ? sections[i + 1] : null;
		}

		public AirwaySection GetPreviousSection()
		{
			if (this.Parent == null)
				throw new InvalidOperationException();

			AirwaySection[] sections = (AirwaySection[])Parent.Sections;

			int i = Array.IndexOf(sections, this);

			// Returns null for the first section.
			return i > 0 ? sections[i - 1] : null;
		}

		public override bool ShouldCull(SphereRegion clippingRegion, double scale, float smallestDetailSize, float smallestDetailSizeNm)
		{
			// The per-type limits hide heli, VFR and military routes from scale 2,000,000 up, and
			// pass routes above 500,000. After that every type is hidden above 2,000,000, and
			// GAFOR routes also below 50,000, so a GAFOR route at scale 20,000 is hidden. All
			// remaining cases go to the base class.
			switch (Type)
			{
				case AirwayType.HeliRoute:
				case AirwayType.VfrRoute:
				case AirwayType.MilitaryRoute:
					if (scale >= 2000000)
						return true;
					break;

				case AirwayType.PassRoute:
					if (scale > 500000)
						return true;
					break;
			}

			if (scale > 2000000)
				return true;
			else if (Type == AirwayType.GaforRoute && scale < 50000)
				return true;
			else
				return base.ShouldCull(clippingRegion, scale, smallestDetailSize, smallestDetailSizeNm);
		}
	}
}
