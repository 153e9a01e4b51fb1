using System;
using System.Linq;
using Garvelix.Mapping;

namespace Garvelix.Aviation
{
	/// <summary>Represents a position in a flight route.</summary>
	public class Turningpoint
	{
		RhumbLineLeg routeStartingFrom;
		RhumbLineLeg routeFinishingAt;
		EarthPosition position;
		Journey ownerJourney;
		string userName;
		ResolvedWaypointType waypointType;
		
		/// <summary>Occurs when the position has been changed.</summary>
		public event EventHandler PositionChanged;

		/// <summary>Initializes a new instance of the RouteTurningpoint class.</summary>
		public Turningpoint(EarthPosition position)
		{
			// Unknown is allowed only through the private constructor, for a journey's start
			// point.
			if(position == EarthPosition.Unknown)
				throw new ArgumentException(); // Not allowed
			if(!EarthPosition.IsValid(position))
				throw new ArgumentException();
			this.position = position;
		}

		/// <summary>Initializes a new instance of the Turningpoint class at a position that stands for the given kind of waypoint.</summary>
		public Turningpoint(EarthPosition position, ResolvedWaypointType waypointType)
			: this(position)
		{
			this.waypointType = waypointType;
		}

		/// <summary>Initializes a new instance of the Turningpoint class at a waypoint.</summary>
		public Turningpoint(Waypoint waypoint)
			: this(waypoint.Position, GetResolvedWaypointType(waypoint))
		{
		}
		
		private Turningpoint()
		{
			position = EarthPosition.Unknown;
		}
		
		internal static Turningpoint CreateStartingTurningpoint(Journey ownerJourney)
		{
			return new Turningpoint() { ownerJourney = ownerJourney };
		}

		/// <summary>Gets or sets a user specific name for the turning point. The name must not contain line breaks, tabs or null characters. Nulls or empty strings are allowed.</summary>
		public string UserName
		{
			get { return userName; }
			set
			{
				// Control characters are rejected, because names must not contain line breaks,
				// tabs or nulls.
				if(value != null && value.IndexOfAny(new char[] { '\r', '\n', '\t', '\0'}) != -1)
					throw new NotSupportedException();
				
				if(value != userName)
				{
					userName = value;
					// The owning journey is found through either attached leg, preferring the one
					// starting here.
					Journey journey = (routeStartingFrom != null ? routeStartingFrom.Journey : (routeFinishingAt != null ? routeFinishingAt.Journey : null));
					if(journey != null)
						journey.OnConditionsChanged();
				}
			}
		}
		
		/// <summary>Gets or sets a reminder the user wants given at this turning point, or null for none.</summary>
		public string UserReminder { get; set; }

		/// <summary>Gets or sets how many minutes before reaching the turning point the reminder is given (0: on reaching it).</summary>
		public int UserReminderMinutes { get; set; }

		/// <summary>Gets or sets the position of the turning point.</summary>
		public EarthPosition Position
		{
			get { return position; }
			set 
			{
				if(value != EarthPosition.Unknown)
				{
					if(value.LatitudeInDegrees > 90 || value.LatitudeInDegrees < -90 || value.LongitudeInDegrees > 180 || value.LongitudeInDegrees < -180)
						throw new ArgumentException("Invalid position: " + value.ToPlainString());
				}
				else
				{
					// Only a journey's start may become Unknown.
					if(Journey != null && Journey.Start != this)
						throw new ArgumentException();
				}
				
				// A start position cannot be unset while its journey still has legs, since they
				// need it as an end point.
				if(ownerJourney != null && value == EarthPosition.Unknown && ownerJourney.Legs.Count > 0)
				{
					throw new InvalidOperationException();
				}
				
				if(value != position)
				{
					position = value;
					// A position set on its own no longer says which waypoint it stands for.
					waypointType = ResolvedWaypointType.UnknownOrAmbiguous;
					Journey journey = (routeStartingFrom != null ? routeStartingFrom.Journey : (routeFinishingAt != null ? routeFinishingAt.Journey : null));
					// Bulk mode merges the change events of both legs that share this point into
					// one journey notification.
					if (journey != null) journey.BeginBulkChanges();
					OnPositionChanged(EventArgs.Empty);
					if (journey != null) journey.EndBulkChanges();
				}
			}
		}
		
		/// <summary>Gets what the position stands for (a kind of waypoint or a plain position).</summary>
		public ResolvedWaypointType WaypointType
		{
			get { return waypointType; }
		}

		/// <summary>Sets the position and what it stands for.</summary>
		public void SetPosition(EarthPosition position, ResolvedWaypointType waypointType)
		{
			Position = position;
			this.waypointType = waypointType;
		}

		/// <summary>Moves the turning point onto a waypoint.</summary>
		public void SetPosition(Waypoint waypoint)
		{
			SetPosition(waypoint.Position, GetResolvedWaypointType(waypoint));
		}

		/// <summary>Unsets the position; only a journey's start without legs may be cleared.</summary>
		public void ClearPosition()
		{
			Position = EarthPosition.Unknown;
		}

		/// <summary>Gets the kind of a waypoint; Empty when there is none.</summary>
		public static ResolvedWaypointType GetResolvedWaypointType(Waypoint waypoint)
		{
			if (waypoint == null) return ResolvedWaypointType.Empty;
			if (waypoint is Aerodrome) return ResolvedWaypointType.Aerodrome;
			if (waypoint is RadioAid) return ResolvedWaypointType.RadioAid;
			if (waypoint is ReportingPoint) return ResolvedWaypointType.ReportingPoint;
			if (waypoint is UserWaypoint) return ResolvedWaypointType.UserWaypoint;
			if (waypoint is Town) return ResolvedWaypointType.Town;
			return ResolvedWaypointType.OtherWaypoint;
		}

		/// <summary>Raises the PositionChanged event.</summary>
		/// <param name="e">The event args passed to the event</param>
		protected virtual void OnPositionChanged(EventArgs e)
		{
			if (PositionChanged != null)
				PositionChanged(this, e);
		}

		internal void SetRouteStartingFrom(RhumbLineLeg route)
		{
			routeStartingFrom = route;
		}

		internal void SetRouteFinishingAt(RhumbLineLeg route)
		{
			routeFinishingAt = route;
		}

		/// <summary>Gets the route leg starting from this turningpoint.</summary>
		public RhumbLineLeg RouteStartingFrom
		{
			get { return routeStartingFrom; }
		}

		/// <summary>Gets the route leg finishing at this turningpoint.</summary>
		public RhumbLineLeg RouteFinishingAt
		{
			get { return routeFinishingAt; }
		}
		
		public Journey Journey
		{
			get
			{
				if(RouteStartingFrom != null)
					return RouteStartingFrom.Journey;
				else if(RouteFinishingAt != null)
					return RouteFinishingAt.Journey;
				else
					return null; // Possible, as in "empty turningpoints", but not recommended as they are never used these days
			}
		}
		
		/// <summary>Creates a string that represents the current object.</summary>
		public override string ToString()
		{
			return string.Empty;
		}
	}
}
