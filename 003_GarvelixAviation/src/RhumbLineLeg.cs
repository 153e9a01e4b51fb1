using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.Aviation.Managers;

namespace Garvelix.Aviation
{
	/// <summary>Represents a journey leg along a rhumb line.</summary>
	public class RhumbLineLeg
	{
		private Journey journey;
		private Turningpoint start;
		private Turningpoint finish;
		private VerticalPosition level;
		private double distance;
		private CruiseProfile cruiseProfile;
		/// <summary>
		/// NaN means no MSA is assigned. It is reset to NaN whenever either end point changes.
		/// </summary>
		private double msa = Double.NaN;
		private Velocity overrideWind = Velocity.Invalid;
		private TimeSpan extraTimeAtStart = TimeSpan.Zero;
		/// <summary>
		/// Backward is the default direction, and SetNewLevel also falls back to it.
		/// </summary>
		private AltitudeChangeDirection altitudeChangeDirection = AltitudeChangeDirection.Backward;


		/// <summary>Initializes a new instance of the RouteLeg class.</summary>
		public RhumbLineLeg(Turningpoint finish, VerticalPosition level)
		{
			Finish = finish;
			Level = level;
		}

		/// <summary>Initializes a new instance of the RouteLeg class.</summary>
		/// <remarks>Any course and winds aloft on the existing leg will be copied.</remarks>
		public RhumbLineLeg(Turningpoint finish, RhumbLineLeg existingLeg)
		{
			Finish = finish;
			// The leg copies the existing leg's level, cruise profile and override wind, but not
			// its start, MSA or extra time.
			Level = existingLeg.Level;
			CruiseProfile = existingLeg.CruiseProfile;
			OverrideWind = existingLeg.OverrideWind;
		}

		/// <summary>Initializes a new instance of the RouteLeg class.</summary>
		public RhumbLineLeg(Turningpoint finish)
			:this(finish, VerticalPosition.SeaLevel)
		{
		}

		/// <summary>Gets the course type used for the leg, taken from its journey if any.</summary>
		public CourseType CourseType
		{
			// Without a journey, the leg uses the static default course type.
			get { return Journey != null ? Journey.CourseType : Journey.DefaultCourseType; }
		}

		/// <summary>Gets whether this leg is the alternate leg of its journey.</summary>
		public bool IsAlternate
		{
			get
			{
				if(Journey != null)
					return Journey.Alternate == this;
				else
					return false;
			}
		}

		/// <summary>Gets the length of the leg, in nautical miles.</summary>
		public double Distance
		{
			get { return distance; }
		}

		/// <summary>Event handler, triggered when the finish position is changed.</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnFinishPositionChanged(object sender, EventArgs e)
		{
			EndPointsChanged(true);
		}

		/// <summary>Event handler, triggered when the start position is changed.</summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		void OnStartPositionChanged(object sender, EventArgs e)
		{
			EndPointsChanged(true);
		}

		/// <summary>Gets the Journey this rhumbline is part of, if any.</summary>
		public Journey Journey
		{
			get { return journey; }
		}


		/// <summary>Gets the Turningpoint this rhumbline leg starts at.</summary>
		public Turningpoint Start
		{
			get { return start; }
		}

		/// <summary>Sets the Turningpoint this rhumbline leg starts at without any checks.</summary>
		internal void SetStart(Turningpoint value)
		{
			// The start is set without checks. Unlike Finish, it does not reject a point already
			// used as another leg's start.
			if(value != start)
			{
				if(start != null)
				{
					// Only clear the old start's back-reference if it still points at this leg, so
					// a link it now holds to another leg is left intact.
					if(start.RouteStartingFrom == this)
						start.SetRouteStartingFrom(null);
					start.PositionChanged -= OnStartPositionChanged;
				}
				start = value;
				if(start != null)
				{
					start.SetRouteStartingFrom(this);
					start.PositionChanged += OnStartPositionChanged;
				}
				// No geography event is raised here, because setting the start is an internal step
				// done while the journey rebuilds its chain.
				EndPointsChanged(false);
			}
		}

		/// <summary>Gets or sets the Turningpoint this rhumbline leg finishes at.</summary>
		public Turningpoint Finish
		{
			get { return finish; }
			set
			{
				if(value != finish)
				{
					// A turningpoint can finish at most one leg. Reusing one that is already a
					// finish throws.
					if(value != null && value.RouteFinishingAt != null)
						throw new InvalidOperationException();
					
					if(finish != null)
					{
						finish.SetRouteFinishingAt(null);
						finish.PositionChanged -= OnFinishPositionChanged;
					}
					finish = value;
					if(finish != null)
					{
						finish.SetRouteFinishingAt(this);
						finish.PositionChanged += OnFinishPositionChanged;
					}

					// The distance is recomputed only once both ends are set.
					EndPointsChanged(true);
				}
			}
		}

		/// <summary>Gets or sets the cruise profile used for the leg.</summary>
		/// <remarks>Can be null in which case the default cruise profile of the leg's journey 
		/// should be used instead.</remarks>
		public CruiseProfile CruiseProfile
		{
			get { return cruiseProfile; }
			set
			{
				if(value != cruiseProfile)
				{
					cruiseProfile = value;
					ConditionsChanged();
				}
			}
		}

		/// <summary>Gets the effective cruise profile used for the leg.</summary>
		public CruiseProfile EffectiveCruiseProfile
		{
			get
			{
				if(journey != null && cruiseProfile == null)
					return journey.CruiseProfile;
				else 
					return cruiseProfile;
			}
		}

		/// <summary>Gets or sets the level used on the leg.</summary>
		public VerticalPosition Level
		{
			get { return level; }
			set
			{
				// A level of type None is rejected. A zero value is allowed and means "use the
				// journey level".
				if(value.Type == VerticalPositionType.Invalid)
					throw new ArgumentException("value");

				level = value;
				GeographyChanged();
			}
		}

		/// <summary>Gets the effective level planned for the leg.</summary>
		public VerticalPosition EffectiveLevel
		{
			get
			{
				// A level of zero stands for the journey's level. SetNewLevel relies on this by
				// writing SeaLevel to mean "follow the journey".
				if(Level.Value == 0)
				{
					if(journey != null)
						return journey.Level; 
					else 
						return VerticalPosition.SeaLevel;
				}
				else 
					return Level;
			}
		}
		
		/// <summary>Gets or sets the minimum sector altitude to use for position checking.</summary>
		/// <remarks>NaN indicates no assigned MSA</remarks>
		public double Msa
		{
			get { return msa; }
			set { msa = value; }
		}

		/// <summary>Gets whether the leg is planned below its minimum sector altitude (false when no MSA is assigned).</summary>
		public bool PlannedBelowMsa
		{
			get { return !double.IsNaN(msa) && EffectiveLevel.GetAltitude(0) < msa; }
		}

		/// <summary>Get or sets the wind speed set for this leg. This is an explicit wind speed entered by the user, as opposed to a wind speed imported into this leg.</summary>
		public Velocity OverrideWind
		{
			get { return overrideWind; }
			set
			{
				if (value != overrideWind)
				{
					overrideWind = value;
					ConditionsChanged();
				}
			}
		}

		/// <summary>Gets or sets the amount of extra time between the ETD and starting the leg.</summary>
		public TimeSpan ExtraTimeAtStart
		{
			get { return extraTimeAtStart; }
			set
			{
				if (value != extraTimeAtStart)
				{
					extraTimeAtStart = value;
					ConditionsChanged();
				}
			}
		}

		/// <summary>Returns a string that represents the current object.</summary>
		public override string ToString()
		{
			return "Distance: " + FormattingOptions.Default.FormatDistance(Distance) + ", Track: " + FormattingOptions.Default.FormatAngle(Track);
		}

		#region Positions and geometry

		/// <summary>Gets the array of positions that make up the rhumb line leg.</summary>
		public EarthPosition[] GetPositions(double pointsPerMile)
		{
			// At least two points are always returned, so both ends are included even on a
			// zero-length leg.
			int numberOfPoints = Math.Max((int)(Distance * pointsPerMile), 2);
			EarthPosition[] positions = new EarthPosition[numberOfPoints];
			for(int i = 0; i < numberOfPoints; i++)
			{
				// Dividing by numberOfPoints - 1 makes the last point exactly fraction 1. For
				// example, 3 points give fractions 0, 0.5 and 1.
				double fraction = ((double)i) / (numberOfPoints - 1);
				positions[i] = GetPositionAtFraction(fraction);
			}
			return positions;
		}
		
		/// <summary>Gets the position at the given distance along the line from the start.</summary>
		/// <param name="fraction">Relative amount along the rhumb line where the position should be calculated
		/// 0 is at the start position, 1 is at the finish position.</param>
		public EarthPosition GetPositionAtFraction(double fraction)
		{
			// Start and Finish must both be set, or the positions are dereferenced on null.
			if(CourseType == CourseType.RhumbLine)
				return RhumbLine.InterpolateCourse(Start.Position, Finish.Position, fraction);	
			else // GreatCircle
				return GreatCircle.InterpolateCourse(Start.Position, Finish.Position, fraction);	
		}

		/// <summary>Gets the normal rhumbline track between the start and finish turningpoints.</summary>
		public double Track
		{
			get 
			{ 
				if(CourseType == CourseType.RhumbLine)
					return RhumbLine.CalculateHeading(Start.Position, Finish.Position); 
				else // GreatCircle
					return GreatCircle.CalculateHeading(Start.Position, Finish.Position); 
			}
		}

		/// <summary>Gets the direction in which the route transitions between layers on the leg.</summary>
		public AltitudeChangeDirection AltitudeChangeDirection
		{
			get { return altitudeChangeDirection; }
			set 
			{ 
				// None is not a valid direction for a leg, so it throws instead of being stored.
				if(value == AltitudeChangeDirection.None)
					throw new ArgumentOutOfRangeException("value");
				if(value != altitudeChangeDirection)
				{
					altitudeChangeDirection = value;
					GeographyChanged();
				}
			}
		}
		#endregion

		#region Internals

		void EndPointsChanged(bool raiseGeographyChanged)
		{
			if(Start != null && Finish != null)
				CalculateDistance();				
			
			// A cached MSA belongs to the old geometry, so it is discarded.
			this.Msa = Double.NaN;
			
			if(raiseGeographyChanged)
				GeographyChanged();
		}

		/// <summary>Recalculates the distance from the start to the finish position.</summary>
		void CalculateDistance()
		{
			if(CourseType == CourseType.RhumbLine)
				distance = RhumbLine.CalculateDistance(Start.Position, Finish.Position);
			else // GreatCircle
				distance = GreatCircle.CalculateDistance(Start.Position, Finish.Position);
		}

		#endregion

		#region Package private

		/// <summary>Must only be called when called from Journey.NotifyDataSupplyChanged.</summary>
		internal void NotifyDataSupplyChanged()
		{
			// The course type may have changed via the data supply, so the distance is recomputed
			// with the current type.
			CalculateDistance();
		}

		/// <summary>Sets the Journey this route leg is part of.</summary>
		internal void SetJourney(Journey journey)
		{
			this.journey = journey;
		}

		#endregion

		/// <summary>Notifies of any changes that affect general geography, such as new waypoints etc.</summary>
		void GeographyChanged()
		{
			if(Journey != null)
				Journey.OnGeographyChanged();
		}

		/// <summary>Notifies of any changes that affect the journey conditions, for example new wind settings etc.</summary>
		void ConditionsChanged()
		{
			if (Journey != null)
				Journey.OnConditionsChanged();
		}

		/// <summary>Creates and returns a description of this route leg.</summary>
		public string ToString(EntityInformationFormattingType formatting, object serviceProvider)
		{
			var dataManager = serviceProvider as DataManager;
			if(dataManager != null)
			{
				var startName = dataManager.WaypointManager.GetPositionName(Start);
				var endName = dataManager.WaypointManager.GetPositionName(Finish);
				var caption = "Route Leg from " + startName + " to " + endName;
				var E1 = new List<KeyValuePair<string, string>>();
				E1.Add(new KeyValuePair<string, string>("Planned Level", EffectiveLevel.ToString()));
				E1.Add(new KeyValuePair<string, string>("Distance", FormattingOptions.Default.FormatDistance(Distance)));
				var track = FormattingOptions.Default.FormatAngle(Track) + "T";
				if(dataManager.MagneticDeclination != null)
				{
					 var midpoint = GetPositionAtFraction(0.5);
					 MagneticDeclinationWarning warning;  // Not interested for the moment
					 // Declination is taken at the leg midpoint and current time. The warning
					 // output is ignored.
					 var headingDeclination = dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float)midpoint.LatitudeInDegrees,
					                                                                  (float)midpoint.LongitudeInDegrees, Level.GetAltitude(0), out warning);
					track += ", " + FormattingOptions.Default.FormatAngle(Track - headingDeclination) + "M";
				}
				E1.Add(new KeyValuePair<string, string>("Track", track));
				return Entity.GetDescription(caption, E1, formatting);
			}
			return ToString();
		}
		
		/// <summary>Sets the new altitude for this leg and updates any journey setting appropriately.</summary>
		/// <remarks>
		/// A leg is initially tagged as sealevel.
		/// </remarks>
		public void SetNewLevel(VerticalPosition level)
		{
			// Important rule:
			//  * If a leg is tagged as Journey Level, it must be changed to sea level
			
			// Sea level is a special case
			if(journey != null && level == journey.Level)
			{
				Level = VerticalPosition.SeaLevel;
			}
			// Update Journey.Level
			else if(journey != null && journey.Legs.Count == 1 && journey.Legs[0] == this)
			{
				Level = VerticalPosition.SeaLevel;
				journey.Level = level;
			}
			// If we're not assigned to a journey
			else if(journey == null)
			{
				Level = level;
				AltitudeChangeDirection = AltitudeChangeDirection.Backward;
			}
			// Otherwise it's more tricky to set it
			else
			{
				// We might change underlying data, so tell
				// the journey to suppress regular change notifications
				journey.BeginBulkChanges();
				
				// Set the level for the given leg
				Level = level;
				AltitudeChangeDirection = AltitudeChangeDirection.Backward;
				
				// The following leg changes level at its start, so it is marked Forward.
				var thisLegIndex = journey.Legs.IndexOf(this);
				if(thisLegIndex < journey.Legs.Count-1)
					journey.Legs[thisLegIndex+1].AltitudeChangeDirection = AltitudeChangeDirection.Forward;

				bool containsSeaLevelLeg = false;
				RhumbLineLeg highestNonSeaLevelLeg = null;
				foreach(var leg in journey.Legs)
				{
					// SeaLevel here means "uses the journey level", not a literal altitude.
					if(leg.Level == VerticalPosition.SeaLevel)
						containsSeaLevelLeg = true;
					else if(highestNonSeaLevelLeg == null || leg.Level.GetAltitude(0) > highestNonSeaLevelLeg.Level.GetAltitude(0))
						highestNonSeaLevelLeg = leg;
				}
				
				// If there are no sealevel legs and the new level that we selected
				// was higher than the previous level, then let's increase the
				// journey level accrodingly.
				if(!containsSeaLevelLeg)
				{
					journey.Level = highestNonSeaLevelLeg.Level;
					foreach(RhumbLineLeg leg in journey.Legs)
					{
						if(leg.Level == journey.Level)
							leg.Level = VerticalPosition.SeaLevel;
					}
				}
				
				// Must pair with BeginBulkChanges above, or the journey's notifications stay
				// suppressed.
				journey.EndBulkChanges();
			}
		}

		public CourseBase CreateCourse()
		{
			if(CourseType == CourseType.RhumbLine)
				return new RhumbLine(Start.Position, Finish.Position); 
			else // GreatCircle
				return new GreatCircle(Start.Position, Finish.Position); 
		}
	}
}
