/*
 * Implements the individual pilot log columns, each turning one journey leg into a formatted table
 * cell through the shared base class. Most columns read a per-leg model from the journey and
 * format it with the default formatting options. Wind-dependent columns leave cells blank unless
 * wind calculations are enabled, and show an "ERR" warning cell when the computed value is NaN.
 * Cumulative totals and remaining fuel are read from the context, not computed here. The MSA
 * column caches matching route parameters while building its header cell, so the header must be
 * created before any leg cell.
 */
using System;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;
using PlannedRouteParameters = Garvelix.PelroZo.Planning.PlannedRouteParameters;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Shows the fuel left as held in the context; every row is blank for aircraft without fuel
	/// tanks.
	/// </summary>
	class PilotLogFuelRemainingColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "FuelR"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			// Uses whatever running fuel value the context holds when this row is built, not a
			// value worked out from the leg.
			string text =	leg.Journey.Trip.Aircraft.HasFuelTanks
										? leg.Journey.Trip.Aircraft.FormatFuel(context.FuelRemaining, false)
										: string.Empty;
			return new TableCell(text);
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			// The takeoff row carries the aircraft's fuel unit label rather than a quantity.
			string units = context.Journey.Trip.Aircraft.HasFuelTanks ? context.Journey.Trip.Aircraft.GetFuelUnits() :
																		string.Empty;
			return CreateUnitsCell(units);
		}

		public override TableCell CreateFooterCell(PilotLogWaypointsContext context)
		{
			string text =	context.Journey.Trip.Aircraft.HasFuelTanks
										? context.Journey.Trip.Aircraft.FormatFuel(context.FuelRemaining, false)
										: string.Empty;
			return new TableCell(text);
		}
	}

	/// <summary>
	/// Shows leg time in minutes and, when enabled, the running total in brackets; the footer shows
	/// the journey total.
	/// </summary>
	class PilotLogTimeColumn : PilotLogColumnBase
	{
		bool showCumulative;

		public PilotLogTimeColumn(bool showCumulative)
		{
			this.showCumulative = showCumulative;
		}

		public override string ColumnHeader
		{
			get { return "Time"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			// Minutes are rounded to whole numbers, so a 47.4-minute leg shows "47". With
			// cumulative display on and a running total of 95.2 minutes, the cell reads "47 (95)".
			string text = context.Options.ShowWindCalculations ? legModel.Time.TotalMinutes.ToString("n0") : string.Empty;
			if (showCumulative && context.Options.ShowWindCalculations)
				text += " (" + context.CumulativeTime.TotalMinutes.ToString("n0") + ")";
			var cell = new TableCell(text);
			// The minimum width is applied even when the text is blank, so the column keeps its
			// size with wind calculations off.
			cell.MinWidth = (int) ScaledRendering.MM(10);
			return cell;
		}

		public override TableCell CreateFooterCell(PilotLogWaypointsContext context)
		{
			// The footer uses the journey's own total time rather than the context's running
			// total.
			var text = context.Options.ShowWindCalculations ? FormatTimeSpanConcisely(context.Journey.TotalTime) : string.Empty;
			return new TableCell(text);
		}

		public string FormatTimeSpanConcisely(TimeSpan elapsed)
		{
			// An hour or more gives whole hours and two-digit minutes, so 1 h 5 min 40 s gives
			// "1:05". Shorter spans give rounded minutes, so 42.4 minutes gives "42".
			if (elapsed.TotalHours >= 1)
				return ((int) elapsed.TotalHours).ToString() + ":" + elapsed.Minutes.ToString("00");
			return elapsed.TotalMinutes.ToString("n0");
		}
	}

	/// <summary>
	/// Shows leg distance and, when enabled, the running distance from the context in brackets.
	/// </summary>
	class PilotLogDistanceColumn : PilotLogColumnBase
	{
		bool showCumulative;

		public PilotLogDistanceColumn(bool showCumulative)
		{
			this.showCumulative = showCumulative;
		}

		public override string ColumnHeader
		{
			get { return "Dist"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var text = FormattingOptions.Default.FormatDistance(leg.Distance, false);
			if (showCumulative)
				text += " (" + FormattingOptions.Default.FormatDistance(context.CumulativeDistance, false) + ")";
			return new TableCell(text);
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			// Distance units appear once, in the takeoff row.
			return CreateUnitsCell(FormattingOptions.Default.GetDistanceUnits());
		}

		public override TableCell CreateFooterCell(PilotLogWaypointsContext context)
		{
			// The footer uses the journey's total distance, not the context's running value.
			var text = FormattingOptions.Default.FormatDistance(context.Journey.TotalDistance, false);
			return new TableCell(text);
		}
	}

	class PilotLogGroundspeedColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "GS"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			TableCell cell;
			// Three cases: blank when wind calculations are off, an "ERR" warning when ground
			// speed is NaN, otherwise the speed with no decimals.
			if (!context.Options.ShowWindCalculations)
				cell = new TableCell(string.Empty);
			else if (double.IsNaN(legModel.GroundSpeed))
				cell = CreateWarningCell("ERR");
			else
				cell = new TableCell(FormattingOptions.Default.FormatSpeed(legModel.GroundSpeed, false, UnitFormatDecimals.None));
			// The minimum width is set after the branch, so it applies to all three kinds of cell.
			cell.MinWidth = (int) ScaledRendering.MM(10);
			return cell;
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			return CreateUnitsCell(FormattingOptions.Default.GetSpeedUnits());
		}
	}

	class PilotLogMagHeadingColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "Hdg"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			TableCell cell;
			// Same three-way choice as ground speed; a valid heading is also drawn bold on the
			// control-column background.
			if (!context.Options.ShowWindCalculations)
				cell = new TableCell(string.Empty);
			else if (double.IsNaN(legModel.MagneticHeading))
				cell = CreateWarningCell("ERR");
			else
				cell = new TableCell(FormattingOptions.Default.FormatAngle(legModel.MagneticHeading, false)) { BackColor = PilotLogWaypoints.ControlColumnBackground, Bold = true };
			cell.MinWidth = (int) ScaledRendering.MM(10);
			return cell;
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			return CreateUnitsCell("°m");
		}
	}

	class PilotLogWindColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "Wind"; }
		}

		/// <summary>
		/// Unlike heading and ground speed, there is no NaN check; the cell is only blanked when
		/// wind calculations are off.
		/// </summary>
		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			return new TableCell(context.Options.ShowWindCalculations ? FormattingOptions.Default.FormatWindVector(legModel.Wind) : string.Empty) { MinWidth = (int) ScaledRendering.MM(10) };
		}
	}

	class PilotLogMagTrackColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "Trk"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			// Magnetic track does not depend on wind, so it is shown whether or not wind
			// calculations are enabled.
			return new TableCell(FormattingOptions.Default.FormatAngle(legModel.MagneticTrack, false));
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			return CreateUnitsCell("°m");
		}
	}

	class PilotLogTrueTrackColumn : PilotLogColumnBase
	{
		/// <summary>
		/// When true, the heading column carries the highlighted control style, so true track is
		/// shown plainly.
		/// </summary>
		bool showingMagHeading;

		public PilotLogTrueTrackColumn(bool showingMagHeading)
		{
			this.showingMagHeading = showingMagHeading;
		}

		public override string ColumnHeader
		{
			get { return "Trk"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			var legModel = leg.Journey.GetLegModel(leg);
			var cell = new TableCell(FormattingOptions.Default.FormatAngle(legModel.TrueTrack, false));
			// Without a heading column, true track becomes the highlighted value the pilot flies.
			if (!showingMagHeading)
			{
				cell.BackColor = PilotLogWaypoints.ControlColumnBackground;
				cell.Bold = true;
			}
			return cell;
		}

		public override TableCell CreateTakeoffCell(PilotLogWaypointsContext context, Turningpoint takeoff)
		{
			return CreateUnitsCell("°t");
		}
	}

	class PilotLogSpeedColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "Speed"; }
		}

		public override TableCell CreateHeaderCell(PilotLogWaypointsContext context)
		{
			// Indexes the first leg, so the journey must have at least one leg. A placeholder
			// aircraft always gets "IAS".
			if (context.Journey.Trip.Aircraft.IsPlaceholder || context.Journey.Legs[0].EffectiveCruiseProfile.AirspeedType == AirspeedType.Indicated)
				return new TableCell("IAS") { Bold = true, HorizontalAlignment = TextHAlign.Center };
			else
				return new TableCell("TAS") { Bold = true, HorizontalAlignment = TextHAlign.Center };
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			double airspeed;
			// The speed type comes from the first leg for every row so the column matches its
			// header, while the value uses each leg's own cruise profile and level.
			if (leg.Journey.Legs[0].EffectiveCruiseProfile.AirspeedType == AirspeedType.Indicated)
				airspeed = leg.EffectiveCruiseProfile.GetIndicatedAirspeed(leg.EffectiveLevel.GetAltitude(0));
			else
				airspeed = leg.EffectiveCruiseProfile.GetTrueAirspeed(leg.EffectiveLevel.GetAltitude(0));
			return new TableCell(FormattingOptions.Default.FormatSpeed(airspeed, false, UnitFormatDecimals.None)) { BackColor = PilotLogWaypoints.ControlColumnBackground, Bold = true };
		}
	}

	class PilotLogLevelColumn : PilotLogColumnBase
	{
		public override string ColumnHeader
		{
			get { return "Level"; }
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{
			return new TableCell(FormattingOptions.Default.FormatLevel(leg.EffectiveLevel, false, true, false)) { BackColor = PilotLogWaypoints.ControlColumnBackground, Bold = true };
		}
	}

	class PilotLogMsaColumn : PilotLogColumnBase
	{
		/// <summary>
		/// Set by CreateHeaderCell and read by every later CreateLegCell; null means no calculation
		/// results match this journey.
		/// </summary>
		PlannedRouteParameters parameters;

		public override string ColumnHeader
		{
			get { return "MSA"; }
		}

		public override TableCell CreateHeaderCell(PilotLogWaypointsContext context)
		{
			// Cleared on each header so results kept from an earlier journey are never reused.
			parameters = null;
			if (context.PenetrationResults != null)
			{
				var someParameters = (PlannedRouteParameters) context.PenetrationResults.Parameters;
				// Results are only used if their parameters match the current journey; otherwise
				// every leg shows "ERR".
				if (someParameters.MatchesJourney(context.Journey))
					parameters = someParameters;
			}
			return base.CreateHeaderCell(context);
		}

		public override TableCell CreateLegCell(PilotLogWaypointsContext context, RhumbLineLeg leg)
		{				
			if (parameters == null)
				return CreateWarningCell("ERR");

			// -1 means the leg is not among the calculated parameters, and a NaN at its index
			// means no MSA was found. Either case gives an "ERR" cell.
			int legIndex = PlannedRouteParameters.GetLegIndexInParameters(parameters, leg);
			if (legIndex == -1 || Double.IsNaN(context.PenetrationResults.Msa[legIndex]))
				return CreateWarningCell("ERR");

			// The text comes from the leg's own Msa value; the results array is only used for the
			// validity check above.
			var text = FormattingOptions.Default.FormatVerticalDistance(leg.Msa, false);
			// With MSA warnings on, a leg planned below its MSA, for example altitude 2000 with
			// MSA 2500, shows the value in warning colours.
			if (context.Parameters.PlanningWarningOptions.WarnAboutMsa)
				if (leg.EffectiveLevel.GetAltitude(0) < leg.Msa)
					return CreateWarningCell(text);
			return new TableCell(text);
		}
	}
}
