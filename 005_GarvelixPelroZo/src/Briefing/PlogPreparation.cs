/*
 * Builds the contents of a flight log for the selected journey: a table with one row per leg (plus
 * optional header and footer rows), lists of radio frequencies and radio aids relevant to the
 * route, and a CSV export of both. The constructor captures the planning and navigation services
 * and picks the column set once: navigation columns when a GPS device is open, planning columns
 * otherwise. CreateWaypointCells walks the legs carrying running time, distance and fuel totals,
 * and records radio aids it meets into the shared usedRadioAids, radioAidFrequencies and
 * plannedRadioAids lists. GatherFrequencies resets every list except plannedRadioAids and then
 * rebuilds them in a fixed order of passes, each sorted by distance along the route. Because of
 * that reset, the order in which callers run the table build and the gather decides what the
 * frequency lists finally hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// This holds the details of the contents of a PelroZoPlog, ie. the rows, the frequencies etc.
	/// </summary>
	class PlogPreparation 
	{
		/// <summary>
		/// 	<para>The colors used for specific columns.</para>
		/// </summary>
		public static Color ImportantBackground = ColorUtility.InterpolateColors(ColorUtility.Yellow, ColorUtility.White, 0.8f);

		/// <summary>
		/// 	<para>The colors used for specific columns.</para>
		/// </summary>
		public static Color ControlColumnBackground = Printing.AlternateRowColor;

		/// <summary>
		/// 	<para>The colors used for specific columns.</para>
		/// </summary>
		public static Color RadioBackground = ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.8f);

		/// <summary>
		/// 	<para>The colors used for specific columns.</para>
		/// </summary>
		public static Color SquawkBackground = ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);

		/// <summary>
		/// The colors used for specific columns.
		/// </summary>
		public static Color LiveBackground = ColorUtility.InterpolateColors(ColorUtility.Blue, ColorUtility.White, 0.85f);

		#region Surrounding fields

		/// <summary>
		/// Shared by every instance and created on first use through the PlogChartRenderer
		/// property.
		/// </summary>
		static ChartRenderer plogChartRenderer;

		/// <summary>
		/// Null when the selected journey has no legs. The table builders dereference it without
		/// checking, so callers must test for a journey first, as ExportToCsv does.
		/// </summary>
		Journey journey;
		PlanningServices planningServices;
		DataManager dataManager;
		PenetrationCalculationResults penetrationResults;
		/// <summary>
		/// Null unless a GPS device is open. A non-null value selects the navigation column set and
		/// turns the ETA/ATA columns into a single live column.
		/// </summary>
		NavigationServices navigationServices;
		PlogGenerationOptions options;
		/// <summary>
		/// The header, leg and footer builders add cells under the same column flags and in the
		/// same order, so that the three kinds of row line up column for column.
		/// </summary>
		PlogColumnOptions columns;
		/// <summary>
		/// Decides whether cell text is HTML markup or plain text. Set it before building tables,
		/// because the cells are built from its value at that moment.
		/// </summary>
		bool emitHtml;
		bool saveInk;

		/// <summary>
		/// Aerodromes already handled during the current gather. The interested-airfield and
		/// local-flight passes skip any airfield listed here, so one airfield is not processed
		/// twice.
		/// </summary>
		List<Aerodrome> plannedAirfields;
		/// <summary>
		/// Filled from airfields on the route, interested and local-flight airfields, and from
		/// penetrated and transponder-zone airspace. These entries are treated as frequencies the
		/// flight will use.
		/// </summary>
		List<PlogFrequencyDetail> plannedDefiniteFrequencies;
		/// <summary>
		/// Filled only from airfields passed near the route, whose services depend on track
		/// distance and altitude.
		/// </summary>
		List<PlogFrequencyDetail> plannedLikelyFrequencies;
		/// <summary>
		/// The union of the definite and likely lists, rebuilt and re-sorted at the end of every
		/// GatherFrequencies call.
		/// </summary>
		List<PlogFrequencyDetail> allPlannedFrequencies;
		/// <summary>
		/// Acts as the duplicate check for AddRadioAid. A radio aid appears once in
		/// radioAidFrequencies, carrying the distance from the first time it was added.
		/// </summary>
		List<RadioAid> usedRadioAids;
		/// <summary>
		/// GatherFrequencies does not clear this list, so it accumulates radio aids across table
		/// builds and gathers for the lifetime of the instance.
		/// </summary>
		List<RadioAid> plannedRadioAids;
		List<PlogFrequencyDetail> radioAidFrequencies;

		#endregion

		#region Constructors

		/// <summary>
		/// Default constructor.
		/// </summary>
		public PlogPreparation(PlanningServices planningServices, NavigationServices navigationServices, PlogGenerationOptions options)
		{
			// A trip whose selected journey has no legs is stored as no journey. This keeps later
			// code from indexing Legs[0] or Legs[Count - 1] on an empty list.
			this.journey = planningServices.Trip.SelectedJourney.Legs.Count > 0 ? planningServices.Trip.SelectedJourney : null;
			this.planningServices = planningServices;
			this.dataManager = planningServices.DataManager;
			this.penetrationResults = planningServices.PenetrationCalculation.Results;
			// A navigation service whose GPS device is not open counts as no live navigation at
			// all.
			this.navigationServices = navigationServices != null && navigationServices.GpsServices.IsDeviceOpen ? navigationServices : null;
			this.options = options;
			// This must run after navigationServices is assigned, because it tests the already
			// filtered field and not the parameter.
			this.columns = this.navigationServices != null ? options.NavigationColumns : options.PlanningColumns;

			this.plannedAirfields = new List<Aerodrome>();
			this.plannedDefiniteFrequencies = new List<PlogFrequencyDetail>();
			this.plannedLikelyFrequencies = new List<PlogFrequencyDetail>();
			this.allPlannedFrequencies = new List<PlogFrequencyDetail>();
			this.usedRadioAids = new List<RadioAid>();
			this.plannedRadioAids = new List<RadioAid>();
			this.radioAidFrequencies = new List<PlogFrequencyDetail>();
		}

		#endregion

		#region Properties

		/// <summary>
		/// 	<para>The chart renderer, used to correctly calculate the colors.</para>
		/// </summary>
		public static ChartRenderer PlogChartRenderer
		{
			get
			{
				// Lazy creation; a single renderer then serves colour lookups for all plogs.
				if (plogChartRenderer == null)
				{
					plogChartRenderer = new PelroZoGroundCoverChartRenderer();
				}
				return plogChartRenderer;
			}
		}

		/// <summary>
		/// 	<para>Get the color for which to the category of the entity.</para>
		/// </summary>
		/// <param name="entity">Any entity from which a class is to be derived.</param>
		/// <returns>System.Drawing.Color.</returns>
		public static Color GetFrequencyCategoryColor(Entity entity)
		{
			// Picks a pale background for a frequency entry. Transponder mandatory zones get the
			// squawk colour when they carry a UK or German listening squawk, and the radio colour
			// otherwise. Other airspace uses its chart outline colour blended toward white.
			// Non-airspace entities, and airspace for which the renderer returns no pen, fall back
			// to ImportantBackground.
			AirspaceEntity airspaceEntity = entity as AirspaceEntity;
			if (airspaceEntity != null)
			{
				if (airspaceEntity.Type == AirspaceType.TransponderMandatoryZone)
				{
					if (airspaceEntity.IsUKListeningSquawk() || airspaceEntity.IsGermanListeningSquawk())
					{
						return PlogPreparation.SquawkBackground;
					}
					else
					{
						return PlogPreparation.RadioBackground;
					}
				}
				else
				{
					PelroZoPen pen = PlogChartRenderer.CreateAirspaceOutlinePen(airspaceEntity, 1.0f, AirspaceRenderFlags.None);
					if (pen != null)
					{
						// Uses the same 0.8 blend toward white as the static column colours, so
						// airspace-coloured cells stay as light as the other backgrounds.
						return ColorUtility.InterpolateColors(pen.Color, ColorUtility.White, 0.8f);
					}
				}
			}

			return PlogPreparation.ImportantBackground;
		}

		/// <summary>
		/// 	<para>The radio aids that will be shown on the active legs.</para>
		/// </summary>
		/// <value>A list of RadioAid that holds the active radio aids.</value>
		public List<RadioAid> PlannedRadioAids
		{
			get { return this.plannedRadioAids; }
		}
		
		/// <summary>
		/// 	<para>Whether to emit the plog as HTML.</para>
		/// </summary>
		/// <value>True if the output will be HTML; false if it will be plain text.</value>
		public bool EmitHtml
		{
			get
			{
				return this.emitHtml;
			}
			set
			{
				this.emitHtml = value;
			}
		}

		/// <summary>
		/// Whether to save ink with the plog (during live flight.
		/// </summary>
		public bool SaveInk
		{
			get
			{
				return this.saveInk;
			}
			set
			{
				this.saveInk = value;
			}
		}

		string LineBreak
		{
			get
			{
				if (this.EmitHtml)
				{
					// Break sequence that matches the current output mode: an HTML line break tag,
					// or CRLF for plain text.
					return "<br />";
				}
				else
				{
					return "\r\n";
				}
			}
		}

		#endregion

		#region Methods that Create Tables

		/// <summary>
		/// 	<para>Create the list of table row cells</para>
		/// </summary>
		/// <param name="header">
		/// 	<para>true if header cells to be included.</para>
		/// </param>
		/// <param name="footer">
		/// 	<para>true if footer cells to be included.</para>
		/// </param>
		/// <returns>Generic list of cell wrappers representing the row.</returns>
		public TableRow[] CreateWaypointCells(bool header, bool footer)
		{
			// Requires a non-null journey. Rows come out in order: optional header, then one row
			// per leg with an optional reminder row after it, then optional footer.
			List<TableRow> allCells = new List<TableRow>();
			if (header)
			{
				allCells.Add(CreateWaypointHeaderCells());
			}

			double cumulativeDistance = 0d;
			// Fuel starts with taxi fuel already used and removed from the planned total. For
			// example, 100 planned and 5 taxi gives used 5 and remaining 95; a first leg burning
			// 20 then shows used 25 and remaining 75. The reserve output is not used here.
			double fuelUsed = journey.WeightBalanceFuel.FuelResults.TaxiFuel;
			double reserveFuel;
			double fuelRemaining = journey.WeightBalanceFuel.GetTotalPlannedFuel(out reserveFuel) - journey.WeightBalanceFuel.FuelResults.TaxiFuel;
			TimeSpan cumulativeTime = TimeSpan.Zero;
			
			// Counts leg rows only, not reminder rows. Alternate row shading and the HTML click
			// index therefore follow legs.
			int legIndex = 0;
			foreach (RhumbLineLeg leg in journey.AllLegs)
			{
				allCells.Add(this.CreateWaypointLegCells(leg, legIndex, ref cumulativeTime, ref cumulativeDistance, ref fuelUsed, ref fuelRemaining));
				if (!string.IsNullOrEmpty(leg.Finish.UserReminder))
				{
					// The reminder row is sized from the cell count of the leg row just added, so
					// its spanning cell covers the same width as that row.
					allCells.Add(this.CreateTurningpointReminderCells(leg.Finish.UserReminder, allCells[allCells.Count - 1].Cells.Length));
				}
				legIndex++;
			}

			if (footer)
			{
				allCells.Add(CreateWaypointFooterCells());
			}

			return allCells.ToArray();
		}

		/// <summary>
		/// Produces an empty first cell under the waypoint column and one cell spanning the rest.
		/// Leg rows always hold at least the waypoint, heading, distance and time cells, so the
		/// span is always at least 3.
		/// </summary>
		TableRow CreateTurningpointReminderCells(string reminder, int cellCount)
		{
			return new TableRow(new TableCell[] { new TableCell(string.Empty),
				new TableCell(reminder) { ColumnSpan = cellCount - 1 } });
		}

		/// <summary>
		/// Builds one leg row and updates the caller's running totals through the ref parameters.
		/// The cells must be added in the same order and under the same flags as
		/// CreateWaypointHeaderCells and CreateWaypointFooterCells.
		/// </summary>
		TableRow CreateWaypointLegCells(RhumbLineLeg leg, int legIndex, ref TimeSpan cumulativeTime, ref double cumulativeDistance, ref double fuelUsed, ref double fuelRemaining)
		{
			List<TableCell> allCells = new List<TableCell>();

			// Extra time at the start of the leg goes into the running time before the leg's own
			// time. The planned ETA therefore includes it.
			cumulativeTime += leg.ExtraTimeAtStart;
			allCells.Add(CreateWaypointCell(leg, legIndex));

			if (this.columns.ShowRNav)
			{
				RadioAid nearest;
				dataManager.WaypointManager.ResolveOrFindCloseWaypoint(leg.Finish.Position);
				// The RNav cell gives the nearest DME or TACAN with radial and distance. That
				// station is also registered as a radio aid, using the cumulative distance before
				// this leg's distance is added at the later step.
				allCells.Add(new TableCell(GetRNavString(dataManager, leg.Finish.Position, 0, 0, out nearest)));
				if (nearest != null)
				{
					this.AddRadioAid(nearest, cumulativeDistance);
					if (!(this.plannedRadioAids.Contains(nearest)))
					{
						this.plannedRadioAids.Add(nearest);
					}
				}
			}

			if (this.columns.ShowPosition)
			{
				allCells.Add(new TableCell(FormattingOptions.Default.FormatPosition(leg.Finish.Position)));
			}

			LegModelBase leginfo = this.journey.GetLegModel(leg);
			if (this.columns.ShowMsa)
			{
				// An unknown MSA (NaN) shows as an empty cell rather than a number.
				if (double.IsNaN(leg.Msa))
				{
					allCells.Add(new TableCell(string.Empty));
				}
				else
				{
					// Convert.ToInt32 rounds to the nearest whole number, with halves going to the
					// even neighbour. For example, 2450.5 becomes 2450.
					allCells.Add(new TableCell(Convert.ToInt32(leg.Msa).ToString(CultureInfo.InvariantCulture)));
				}
			}

			if (this.columns.ShowPlannedCruiseLevel)
			{
				Color background = ControlColumnBackground;
				Color text = ColorUtility.Black;
				if (this.planningServices.Options.PlanningWarningOptions.WarnAboutMsa)
				{
					// The cell turns red when the level's altitude is below MSA. With an unknown
					// MSA (NaN) the comparison is false, so no warning is shown.
					if (leg.EffectiveLevel.GetAltitude(0) < leg.Msa)
					{
						background = ColorUtility.Red;
						text = ColorUtility.White;
					}
				}
				allCells.Add(new TableCell(FormattingOptions.Default.FormatLevel(leg.EffectiveLevel, false)) {BackColor = background, ForeColor = text, Bold = true });
			}

			if (this.columns.ShowPlannedCruisePower)
			{
				double cruisePower;
				// The first leg's airspeed type decides IAS or TAS for every row, matching the
				// header. Each leg's own cruise profile still supplies the speed value.
				if (leg.Journey.Legs[0].EffectiveCruiseProfile.AirspeedType == AirspeedType.Indicated)
				{
					cruisePower = leg.EffectiveCruiseProfile.GetIndicatedAirspeed(leg.EffectiveLevel.GetAltitude(0));
				}
				else
				{
					cruisePower = leg.EffectiveCruiseProfile.GetTrueAirspeed(leg.EffectiveLevel.GetAltitude(0));
				}
				allCells.Add(new TableCell(FormattingOptions.Default.FormatSpeed(cruisePower, false)) { BackColor = ControlColumnBackground });
			}

			if (this.columns.ShowTrueTrack)
			{
				allCells.Add(new TableCell(FormattingOptions.Default.FormatAngle(leginfo.TrueTrack, false)));
			}

			if (this.columns.ShowMagTrack)
			{
				allCells.Add(new TableCell(FormattingOptions.Default.FormatAngle(leginfo.MagneticTrack, false)));
			}

			if (this.columns.ShowWind)
			{
				allCells.Add(new TableCell(this.options.ShowWindCalculations ? FormattingOptions.Default.FormatWindVector(leginfo.Wind) : string.Empty) { MinWidth = (int)ScaledRendering.MM(10) });
			}

			// The magnetic heading column has no flag, so it is always present; the header's HdgM
			// and the footer's unconditional empty cell match it.
			Color backColor = PlogPreparation.ControlColumnBackground;
			string magneticHeading = FormattingOptions.Default.FormatAngle(leginfo.MagneticHeading, false);
			// A NaN heading shows as ERR, but with wind calculations turned off the cell is
			// blanked afterwards, so blanking wins over ERR.
			if (double.IsNaN(leginfo.MagneticHeading))
			{
				magneticHeading = "ERR";
			}
			if (!this.options.ShowWindCalculations)
			{
				magneticHeading = string.Empty;
			}
			allCells.Add(new TableCell(magneticHeading) {BackColor = backColor, Bold = true, MinWidth = (int)ScaledRendering.MM(10)});

			if (this.columns.ShowGroundSpeed)
			{
				string groundSpeed = FormattingOptions.Default.FormatSpeed(leginfo.GroundSpeed, false);
				if (double.IsNaN(leginfo.GroundSpeed))
				{
					groundSpeed = "ERR";
				}
				if (!this.options.ShowWindCalculations)
				{
					groundSpeed = string.Empty;
				}
				allCells.Add(new TableCell(groundSpeed) { MinWidth = (int)ScaledRendering.MM(10)});
			}

			// The running distance is updated before formatting. For example, legs of 12 and 8
			// show 12 (12) and then 8 (20) when cumulative distance is enabled.
			cumulativeDistance += leg.Distance;
			string distance = FormattingOptions.Default.FormatDistance(leg.Distance, false);
			if (this.columns.ShowCumulativeDistance)
			{
				distance += " (" + FormattingOptions.Default.FormatDistance(cumulativeDistance, false) + ")";
			}
			allCells.Add(new TableCell(distance));

			cumulativeTime += leginfo.Time;
			// Minutes are formatted with n0, so 14.6 minutes shows as 15. The cumulative figure is
			// added only when wind calculations are shown, because times depend on them.
			string time = this.options.ShowWindCalculations ? leginfo.Time.TotalMinutes.ToString("n0") : string.Empty;
			if (this.columns.ShowCumulativeTime && this.options.ShowWindCalculations)
			{
				time += " (" + cumulativeTime.TotalMinutes.ToString("n0") + ")";
			}
			allCells.Add(new TableCell(time) { MinWidth = (int)ScaledRendering.MM(10) });

			fuelUsed += leginfo.FuelBurn;
			fuelRemaining -= leginfo.FuelBurn;
			if (this.columns.ShowFuelUsed)
			{
				allCells.Add(new TableCell(this.journey.Trip.Aircraft.FormatFuel(fuelUsed, false)));
			}
			if (this.columns.ShowFuelRemaining)
			{
				// Aircraft without fuel tanks get an empty remaining-fuel cell, while the running
				// total is still kept.
				string remaining = this.journey.Trip.Aircraft.HasFuelTanks ? this.journey.Trip.Aircraft.FormatFuel(fuelRemaining, false) : string.Empty;
				allCells.Add(new TableCell(remaining));
			}

			if (this.columns.ShowEtaAta)
			{
				// In live mode there is one ETA/ATA cell from the navigation services, with null
				// shown as empty. In planning mode there are two cells: an ETA and an empty ATA
				// cell.
				if (this.navigationServices != null)
				{
					string etaOrAta = LivePlogPreparation.GetEtaOrAta(leg.Finish, this.navigationServices);
					if (etaOrAta == null)
					{
						etaOrAta = string.Empty;
					}
					allCells.Add(new TableCell(etaOrAta) { BackColor = LiveBackground });
				}
				else
				{
					// The ETA is takeoff time plus running time, so takeoff 10:00 with 35 minutes
					// cumulative gives 10:35. It stays blank unless PopulateEta is set and a
					// takeoff time is known (not DateTime.MinValue).
					allCells.Add(new TableCell(options.PopulateEta && journey.TakeoffTime != DateTime.MinValue ? FormattingOptions.Default.FormatTime(journey.TakeoffTime + cumulativeTime) : string.Empty) {BackColor = backColor, MinWidth = (int)ScaledRendering.MM(10)});
					allCells.Add(new TableCell(string.Empty) { BackColor = backColor, MinWidth = (int)ScaledRendering.MM(10) });
				}
			}

			// A radio aid sitting exactly at the leg's finish is registered at the cumulative
			// distance including this leg.
			RadioAid radioAid = this.dataManager.WaypointManager.RadioAidManager.FindAt(leg.Finish.Position);
			if (radioAid != null)
			{
				this.AddRadioAid(radioAid, cumulativeDistance);
				if (!(this.plannedRadioAids.Contains(radioAid)))
				{
					this.plannedRadioAids.Add(radioAid);
				}
			}

			if (journey.HasAlternate && (leg == journey.Alternate))
			{
				foreach (TableCell cell in allCells)
				{
					// Only cells with a fully transparent background get the orange alternate
					// tint, so the coloured control and live columns keep their own colours.
					if (cell.BackColor.A == 0)
					{
						cell.BackColor = ColorUtility.InterpolateColors(ColorUtility.White, ColorUtility.Orange, 0.2f);
					}
				}
			}

			// Every cell except the waypoint name is centred.
			for (int i = 1; i < allCells.Count; i++)
			{
				allCells[i].HorizontalAlignment = TextHAlign.Center;
			}

			TableRow row = new TableRow(allCells.ToArray()) { MinHeight = (int)ScaledRendering.MM(10) };
			// Odd-numbered legs get a faint blue-grey row background, giving alternating shading.
			if (legIndex % 2 == 1)
			{
				row.BackColor = ColorUtility.FromArgb(245, 245, 255);
			}

			return row;
		}

		/// <summary>
		/// Create a label for a waypoint, prefixing with aerodrome identifier or including VRP associated entity.
		/// </summary>
		/// <param name="waypoint"></param>
		/// <returns>PelroZoLabel.</returns>
		public static PelroZoLabel CreateWaypointLabel(Waypoint waypoint)
		{
			// Builds a single-line label. CRLF in the renderer's text becomes a space. A radio aid
			// gets its location appended when it differs from its identifier. Otherwise an
			// aerodrome with an identifier gets that identifier as a prefix. A VRP with an
			// associated entity gets that entity appended in parentheses.
			PelroZoLabel label = PlogChartRenderer.CreateEntityLabel(waypoint);
			label.Text = label.Text.Replace("\r\n", " ");

			RadioAid radioAid = waypoint as RadioAid;
			VisualReportingPoint vrp = waypoint as VisualReportingPoint;
			if (radioAid != null && radioAid.Location != radioAid.Identifier)
			{
				label.Text = label.Text + " " + radioAid.Location;
			}
			else if (waypoint is Aerodrome && waypoint.Identifier.Length > 0)
			{
				label.Text = waypoint.Identifier + " " + label.Text;
			}
			if (vrp != null && (vrp.AssociatedEntityRaw.Length > 0))
			{
				label.Text = label.Text + " (" + vrp.AssociatedEntityRaw + ")";
			}
			return label;
		}

		string GetAerodromeInformation(Waypoint waypoint, bool landing)
		{
			// Terrain elevation is the fallback. A known aerodrome elevation replaces it on the
			// next lines.
			float elevation = this.dataManager.TerrainElevation.GetPreciseElevationFeet(waypoint.Position);
			Aerodrome aerodrome = waypoint as Aerodrome;
			if (aerodrome != null && !Single.IsNaN(aerodrome.Elevation))
			{
				elevation = aerodrome.Elevation;
			}
			// With no elevation from either source the method returns null, and the calling cell
			// stays empty.
			if (float.IsNaN(elevation) == false)
			{
				// The hPa figure is 1013.25 minus the value Altimetry gives for the elevation,
				// truncated to whole units by the n0 format.
				float qfe = 1013.25f - (float)Altimetry.ConvertAltitudeToPressure(elevation);
				string information = LanguageStrings.HeadingElevation + " " + FormattingOptions.Default.FormatVerticalDistance(elevation) + " (" + qfe.ToString("n0") + " hPa)";
				// Sun times are for the takeoff date, or for today's UTC date when no takeoff time
				// is set.
				DateTime takeoffDate = journey.TakeoffTime != DateTime.MinValue ? journey.TakeoffTime.Date : DateTime.UtcNow.Date;

				SunCalculations localTimeSun = SunCalculations.ForDate(waypoint.Position.LatitudeInDegrees, waypoint.Position.LongitudeInDegrees, takeoffDate, false);
				// Calculated with the flag set to true; this second result supplies the ECT and
				// MCT figures, while the first supplies SS and SR.
				SunCalculations targetTimeSun = SunCalculations.ForDate(waypoint.Position.LatitudeInDegrees, waypoint.Position.LongitudeInDegrees, takeoffDate, true);
				try
				{
					if (landing)
					{
						information += ApplicationEnvironment.NewLine;
						information += "SS ";
						// A time on the takeoff date is shown without a date; one falling on
						// another day shows the full date and time.
						if (localTimeSun.Sunset.Date == takeoffDate.Date)
						{
							information += FormattingOptions.Default.FormatTime(localTimeSun.Sunset);
						}
						else
						{
							information += FormattingOptions.Default.FormatDateTime(localTimeSun.Sunset);
						}
						// DateTime.MinValue means the calculation gave no time, so the ECT part is
						// left out entirely.
						if (targetTimeSun.Sunset != DateTime.MinValue)
						{
							information += ", ECT ";
							if (targetTimeSun.Sunset.Date == takeoffDate.Date)
							{
								information += FormattingOptions.Default.FormatTime(targetTimeSun.Sunset);
							}
							else
							{
								information += FormattingOptions.Default.FormatDateTime(targetTimeSun.Sunset);
							}
						}
					}
					else
					{
						information += ApplicationEnvironment.NewLine;
						information += "SR ";
						if (localTimeSun.Sunrise.Date == takeoffDate.Date)
						{
							information += FormattingOptions.Default.FormatTime(localTimeSun.Sunrise);
						}
						else
						{
							information += FormattingOptions.Default.FormatDateTime(localTimeSun.Sunrise);
						}
						if (targetTimeSun.Sunrise != DateTime.MinValue)
						{
							information += ", MCT ";
							if (targetTimeSun.Sunrise.Date == takeoffDate.Date)
							{
								information += FormattingOptions.Default.FormatTime(targetTimeSun.Sunrise);
							}
							else
							{
								information += FormattingOptions.Default.FormatDateTime(targetTimeSun.Sunrise);
							}
						}
					}
				}
				catch(Exception ex)
				{
					// Rethrows with the waypoint's name, position and type added, keeping the
					// original as the inner exception, so a failing sun calculation can be traced
					// to its waypoint.
					throw new Exception(waypoint.Name + ", " + waypoint.Position.ToString() + ", " + waypoint.GetType().Name, ex);
				}
				return information;
			}

			return null;
		}

		TableCell CreateLandingCell()
		{
			// The destination is resolved from the journey's finish position; when nothing
			// resolves there, the landing cell is empty.
			Waypoint destination = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(this.journey.FinishPosition);
			string information = destination != null ? this.GetAerodromeInformation(destination, true) : null;
			string html = string.Empty;
			if (information != null)
			{
				if (this.EmitHtml)
				{
					// The information is HTML-encoded before line breaks are swapped for tags, so
					// the inserted tags are not themselves encoded.
					html = html + "<div style='padding-left: 1mm'>" + HtmlOutput.HtmlEncode(information).Replace(Environment.NewLine, "<br />") + "</div>";
				}
				else
				{
					html = information;
				}
			}

			// The footer's first cell is tagged with the last leg's finish turning point, and uses
			// small grey text.
			return new TableCell(html)
			{
				Tag = this.journey.Legs[this.journey.Legs.Count - 1].Finish,
				ForeColor = ColorUtility.Gray,
				FontSizeMultiplier = 0.75f
			};
		}

		TableCell CreateTakeoffCell(Journey journey)
		{
			// Takeoff information uses the waypoint found at the journey start. When none is
			// found, information stays null and the cell is empty.
			Waypoint waypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(journey.Start.Position);
			if (waypoint == null)
			{
				new PelroZoLabel(FormattingOptions.Default.FormatPosition(journey.Start.Position), ColorUtility.Black, 0);
			}
			else
			{
				CreateWaypointLabel(waypoint);
			}
			string information = waypoint != null ? this.GetAerodromeInformation(waypoint, false) : null;
			string html = string.Empty;
			if (information != null)
			{
				if (this.EmitHtml)
				{
					html = html + "<div style='padding-left: 1mm'>" + HtmlOutput.HtmlEncode(information).Replace(Environment.NewLine, "<br />") + "</div>";
				}
				else
				{
					html = information;
				}
			}

			// The header's first cell is tagged with the journey itself.
			return new TableCell(html)
			{
				Tag = journey,
				ForeColor = ColorUtility.Gray,
				FontSizeMultiplier = 0.75f
			};
		}

		/// <summary>
		/// Labels come from a resolved waypoint when one lies at the position, or else from the
		/// turning point's user name or coordinates.
		/// </summary>
		TableCell CreateWaypointCell(RhumbLineLeg leg, int legIndex)
		{
			Waypoint startWaypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(leg.Start.Position);
			PelroZoLabel startLabel;
			if (startWaypoint != null)
			{
				startLabel = CreateWaypointLabel(startWaypoint);
			}
			else
			{
				startLabel = CreateLabelForTurningpointNotOnWaypoint(leg.Start);
			}

			Waypoint endWaypoint = this.dataManager.WaypointManager.ResolveOrFindCloseWaypoint(leg.Finish.Position);
			PelroZoLabel endLabel;
			if (endWaypoint != null)
			{
				endLabel = CreateWaypointLabel(endWaypoint);
			}
			else
			{
				endLabel = CreateLabelForTurningpointNotOnWaypoint(leg.Finish);
			}

			string html = string.Empty;
			if (this.EmitHtml)
			{
				// In HTML mode, clicking sets window.location to an ios:plogClick URL carrying the
				// leg index. The plogWaypoint id with the same index identifies the row's element.
				html = html + "<div onclick=\"window.location='ios:plogClick(" + legIndex.ToString(CultureInfo.InvariantCulture) + ")';\" id='plogWaypoint" + legIndex.ToString(CultureInfo.InvariantCulture) + "'>";

				// The start label appears small above the bold finish label; the finish label gets
				// a 5 mm icon when a finish waypoint was resolved.
				html = html + "<div style='font-size: 80%'>" + HtmlOutput.HtmlEncode(startLabel.Text) + "</div><div style='padding-left: 1mm; font-weight: bold'>" + this.GenerateWaypointImage(endWaypoint, "5mm") + this.CreateWrappedHtmlLabel(endLabel) + "</div>";
				html = html + "</div>";
			}	
			else
			{
				// Plain text mode shows only the finish label. The cell is made bold instead,
				// since the HTML styling is not available.
				html = endLabel.Text;
			}

			return new TableCell(html) { Tag = leg, Bold = !this.EmitHtml, ExtraWidth = (int)ScaledRendering.MM(7) };
		}

		/// <summary>
		/// Creates label for a turningpoint when it is not on a turningpoint by using either the UserName or the actual positions.
		/// </summary>
		/// <param name="turningpoint"></param>
		/// <returns></returns>
		public static PelroZoLabel CreateLabelForTurningpointNotOnWaypoint(Turningpoint turningpoint)
		{
			// A non-empty user name takes precedence; otherwise the formatted position is used, in
			// black.
			if (turningpoint.UserName != null && turningpoint.UserName.Length > 0)
			{
				return new PelroZoLabel(turningpoint.UserName, ColorUtility.Black, 0);
			}
			else
			{
				return new PelroZoLabel(FormattingOptions.Default.FormatPosition(turningpoint.Position), ColorUtility.Black, 0);
			}
		}

		string GenerateWaypointImage(Waypoint waypoint, string htmlWidth)
		{
			if (waypoint == null)
			{
				return string.Empty;
			}
			else
			{
				// Uses a 32-pixel entity image, embedded into the img source so the HTML needs no
				// separate file.
				System.Drawing.Bitmap image = ExampleMapImages.GetOrCreateEntityImage(waypoint, 32);
				return "<img src=\"" + HtmlOutput.GenerateEmbeddedImageSource(image) + "\" style='width: " + htmlWidth + "; padding-right: 1mm; vertical-align: middle; margin-bottom: .25em' />";
			}
		}

		string CreateWrappedHtmlLabel(PelroZoLabel label)
		{
			string html = "<span style='";
			// A label colour with zero alpha adds no colour style, so the text keeps the default
			// colour.
			if (label.ForeColor.A != 0)
			{
				Color color = label.ForeColor;
				// Colours brighter than 160 would be hard to read on a white page, so they are
				// replaced by black.
				if (ColorUtility.GetColorBrightness(color) > 160)
				{
					color = ColorUtility.Black;
				}
				html = html + "color: " + ColorUtility.GetHtmlColor(color) + "; ";
			}

			html = html + "'>" + HtmlOutput.HtmlEncode(label.Text) + "</span>";

			return html;
		}

		/// <summary>
		/// Mirrors the header's cell order. Totals go under Dist and Time, fuel units go under the
		/// fuel columns, and every other column gets an empty cell.
		/// </summary>
		TableRow CreateWaypointFooterCells()
		{
			List<TableCell> list = new List<TableCell>();
			list.Add(this.CreateLandingCell());
			if (columns.ShowRNav)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowPosition)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowMsa)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowPlannedCruiseLevel)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowPlannedCruisePower)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowTrueTrack)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowMagTrack)
				list.Add(new TableCell(string.Empty));
			if (columns.ShowWind)
				list.Add(new TableCell(string.Empty));
			list.Add(new TableCell(string.Empty));
			if (columns.ShowGroundSpeed)
				list.Add(new TableCell(string.Empty));
			list.Add(new TableCell(FormattingOptions.Default.FormatDistance(journey.TotalDistance, false), true));
			TimeSpan time = journey.TotalTime;
			// The minutes part is padded to two digits, and hours are prefixed only from one hour
			// up. For example, 95 minutes gives 1:35, while 45 minutes gives 45.
			string timeString = time.Minutes.ToString("00", CultureInfo.CurrentCulture);
			if (time.TotalHours >= 1)
			{
				timeString = ((int)time.TotalHours).ToString(CultureInfo.CurrentCulture) + ":" + timeString;
			}
			if (!this.options.ShowWindCalculations)
			{
				timeString = string.Empty;
			}
			list.Add(new TableCell(timeString, true)); 
			if (columns.ShowFuelUsed)
				list.Add(new TableCell("(" + journey.Trip.Aircraft.GetFuelUnits() + ")"));
			if (columns.ShowFuelRemaining)
			{
				string remainingUnits = journey.Trip.Aircraft.HasFuelTanks ? "(" + journey.Trip.Aircraft.GetFuelUnits() + ")" : string.Empty;
				list.Add(new TableCell(remainingUnits));

			}
			if (columns.ShowEtaAta)
			{
				// Live mode has one ETA/ATA column and planning mode has two, so the footer adds
				// cells to match.
				if (this.navigationServices != null)
				{
					list.Add(new TableCell(string.Empty));
				}
				else
				{
					list.Add(new TableCell(string.Empty));
					list.Add(new TableCell(string.Empty));
				}
			}
			
			for (int i = 1; i < list.Count; i++)
			{
				list[i].HorizontalAlignment = TextHAlign.Center;
			}

			return new TableRow(list.ToArray()) { MinHeight = (int)ScaledRendering.MM(10) };
		}

		/// <summary>
		/// The first cell holds takeoff information rather than a title. The remaining titles
		/// follow the same flag order as the leg rows.
		/// </summary>
		TableRow CreateWaypointHeaderCells()
		{
			List<TableCell> list = new List<TableCell>();
			list.Add(CreateTakeoffCell(journey));
			if (columns.ShowRNav)
				list.Add(new TableCell("RNav"));
			if (columns.ShowPosition)
				list.Add(new TableCell("Position"));
			if (columns.ShowMsa)
				list.Add(new TableCell("MSA"));
			if (columns.ShowPlannedCruiseLevel)
				list.Add(new TableCell("Level"));
			if (columns.ShowPlannedCruisePower)
			{
				// Shows IAS or TAS from the first leg's airspeed type, matching the value chosen
				// per row in CreateWaypointLegCells.
				if (journey.Legs[0].EffectiveCruiseProfile.AirspeedType == AirspeedType.Indicated)
				{
					list.Add(new TableCell("IAS"));
				}
				else
				{
					list.Add(new TableCell("TAS"));
				}
			}
			if (columns.ShowTrueTrack)
				list.Add(new TableCell("TrkT"));
			if (columns.ShowMagTrack)
				list.Add(new TableCell("TrkM"));
			if (columns.ShowWind)
				list.Add(new TableCell("Wind"));
			list.Add(new TableCell("HdgM"));
			if (columns.ShowGroundSpeed)
				list.Add(new TableCell("GS"));
			list.Add(new TableCell("Dist"));
			list.Add(new TableCell("Time"));
			if (columns.ShowFuelUsed)
				list.Add(new TableCell("FuelU"));
			if (columns.ShowFuelRemaining)
				list.Add(new TableCell("FuelR"));
			if (columns.ShowEtaAta)
			{
				if (this.navigationServices != null)
				{
					list.Add(new TableCell("ETA/ATA"));
				}
				else
				{
					list.Add(new TableCell("ETA") { MinWidth = (int)ScaledRendering.MM(10) });
					list.Add(new TableCell("ATA") { MinWidth = (int)ScaledRendering.MM(10) });
				}
			}
			// The takeoff cell keeps its own styling; every title cell is centred and bold.
			for (int i = 1; i < list.Count; i++)
			{
				list[i].HorizontalAlignment = TextHAlign.Center;
				list[i].Bold = true;
			}

			return new TableRow(list.ToArray()) { MinHeight = (int)ScaledRendering.MM(10) };
		}
		#endregion

		/// <summary>
		/// 	<para>Writes out the waypoints and frequency details into a CSV file (first demarked by blank line).</para>
		/// </summary>
		/// <param name="stream">The stream into which the CSV is written.</param>
		public void ExportToCsv(Stream stream)
		{
			// The CSV holds up to three sections separated by CRLF: the waypoint table (present
			// only when there is a journey), the planned frequencies, then the radio aid
			// frequencies.
			string csv = string.Empty;
			List<string[]> records;

			// Waypoints
			if (this.journey != null)
			{
				TableRow[] cells = this.CreateWaypointCells(true, true);
				csv = Garvelix.Aviation.Loaders.Csv.CreateCsv(ConvertCellsToText(cells));
				csv += "\r\n";
			}

			// Frequencies;
			GatherFrequencies();
			records = new List<string[]>();
			foreach (PlogFrequencyDetail s in this.AllPlannedFrequencies)
			{
				// Each frequency record has three columns: designation, callsign and formatted
				// frequency.
				records.Add(new string[] { s.Designation, s.Callsign, s.FormattedFrequency });
			}
			csv += Garvelix.Aviation.Loaders.Csv.CreateCsv(records);
			csv += "\r\n";

			records = new List<string[]>();
			foreach (PlogFrequencyDetail s in this.RadioAidFrequencies)
			{
				records.Add(new string[] { s.Designation, s.Callsign, s.FormattedFrequency });
			}
			csv += Garvelix.Aviation.Loaders.Csv.CreateCsv(records);

			// The writer is flushed but not disposed, so the caller's stream stays open and
			// remains the caller's to close.
			StreamWriter writer = new StreamWriter(stream, Encoding.UTF8); 
			writer.Write(csv);
			writer.Flush();
		}

		/// <summary>
		/// Converts rows to a jagged array of cell text. Row lengths vary; reminder rows, for
		/// example, have two cells. In HTML mode the text includes the markup.
		/// </summary>
		string[][] ConvertCellsToText(TableRow[] rows)
		{
			string[][] data = new string[rows.Length][];
			for (int by1 = 0; by1 < rows.Length; by1++)
			{
				data[by1] = new string[rows[by1].Cells.Length];
				for (int by2 = 0; by2 < data[by1].Length; by2++)
				{
					data[by1][by2] = rows[by1].Cells[by2].Text;
				}
			}

			return data;
		}

		/// <summary>
		/// 	<para>Get the RNav string for entities close to this position.</para>
		/// </summary>
		/// <param name="dataManager">
		/// 	<para>The DataManager.</para>
		/// </param>
		/// <param name="position">
		/// 	<para>Earth coordinates of the turningpoint.</para>
		/// </param>
		/// <returns>String.</returns>
		public static string GetRNavString(DataManager dataManager, EarthPosition position, int headingDecimalPlaces, int distanceDecimalPlaces, out RadioAid nearest)
		{
			// Gives the station identifier, then the radial as at least three digits and the
			// distance in display units. For example, radial 45.3 and distance 12 give 045/12, or
			// 045.3/12 with one heading decimal. A zero distance leaves only the identifier. With
			// no DME or TACAN at all, the result is LanguageStrings.DataNone.
			nearest = null;
			double heading;
			double distance;
			GetRNavRadioAid(position, dataManager.WaypointManager, out nearest, out heading, out distance);

			if (nearest != null)
			{
				double convertedDistance = FormattingOptions.Default.ConvertDistance(distance);
				string format = "000";
				if (headingDecimalPlaces > 0)
				{
					format = format + "." + new string('0', headingDecimalPlaces);
				}

				string posstring = distance == 0 ? string.Empty : heading.ToString(format) + "/" + convertedDistance.ToString("n" + distanceDecimalPlaces.ToString(CultureInfo.InvariantCulture));
				return nearest.Identifier + " " + posstring;
			}
			else
			{
				return LanguageStrings.DataNone;
			}
		}

		/// <summary>
		/// 	<para>Get the RNav radio aid closest to the specified position, and the relative bearing/distance of that position from that station.</para>
		/// </summary>
		/// <param name="position"></param>
		/// <param name="waypointManager"></param>
		/// <param name="radioAid"></param>
		public static void GetRNavRadioAid(EarthPosition position, WaypointManager waypointManager, out RadioAid radioAid, out double heading, out double distance)
		{
			// A linear scan over every radio aid that considers only DME and TACAN stations. The
			// strict comparison keeps the first station found when two are equally close.
			double closest = double.MaxValue;
			radioAid = null;
			foreach (RadioAid ra in waypointManager.RadioAidManager)
			{
				// Identify an RNav station.
				if (ra.Type == RadioAidType.Dme || ra.Type == RadioAidType.Tacan)
				{
					double distanceToStation = GreatCircle.CalculateDistance(position, ra.Position);
					if (distanceToStation < closest)
					{
						closest = distanceToStation;
						radioAid = ra;
					}
				}
			}

			// Calc heading/distance
			if (radioAid != null)
			{
				// The bearing is measured from the station to the position. Subtracting the
				// station's magnetic declination and normalising gives a magnetic radial.
				heading = GreatCircle.CalculateHeading(radioAid.Position, position) - radioAid.MagneticDeclination;
				distance = GreatCircle.CalculateDistance(radioAid.Position, position);
				heading = BearingUtilities.Normalize(heading);
			}
			else
			{
				// With no qualifying station, both outputs are NaN.
				heading = double.NaN;
				distance = double.NaN;
			}
		}

		#region Frequencies

		/// <summary>
		/// <para>Get the list of ATS frequencies planned to be used on this journey</para>
		/// </summary>
		/// <value>List of PlogFrequencyDetail.</value>
		public IList<PlogFrequencyDetail> PlannedDefiniteFrequencies {
			get { return this.plannedDefiniteFrequencies; }
		}

		/// <summary>
		/// 	<para>Get the list of frequencies planned to be used on this journey.</para>
		/// </summary>
		/// <value>List of PlogFrequencyDetail.</value>
		public IList<PlogFrequencyDetail> AllPlannedFrequencies {
			get { return this.allPlannedFrequencies; }
		}

		/// <summary>
		/// 	<para>Get the list of radio aid frequencies array.</para>
		/// </summary>
		/// <value>List of PlogFrequencyDetail.</value>
		public IList<PlogFrequencyDetail> RadioAidFrequencies {
			get { return this.radioAidFrequencies; }
		}

		/// <summary>
		/// 	<para>Gather together the frequencies associated with the journey, including VRPs, RNaviads and Airfields.</para>
		/// </summary>
		public void GatherFrequencies()
		{
			// Every frequency list and the airfield bookkeeping are reset, but plannedRadioAids is
			// kept. When ShowFrequencies is off, the method returns with all of these lists empty.
			this.usedRadioAids.Clear();
			this.radioAidFrequencies.Clear();

			this.plannedAirfields.Clear();

			// Defaults
			this.plannedDefiniteFrequencies.Clear();
			this.plannedLikelyFrequencies.Clear();

			this.allPlannedFrequencies.Clear();

			if (!this.options.ShowFrequencies)
				return;

			// Shared across the airfield passes. A station already taken by an earlier pass is not
			// added again, so a station listed as definite from the route is not repeated as
			// likely.
			List<RadioStation> usedAirfieldStations = new List<RadioStation>();

			if (this.journey != null)
				GatherIntegralAirfieldFrequencies(usedAirfieldStations);
			if (this.planningServices.LocalFlightCentre != EarthPosition.Unknown)
				GatherLocalFlightAirfieldFrequencies(usedAirfieldStations);

			// Interested airfields run after the route and local-flight passes, so airfields
			// already in plannedAirfields are skipped.
			GatherInterestedAirfieldFrequencies(usedAirfieldStations);

			if (this.options.ShowEnrouteAirfieldFrequencies && penetrationResults != null)
				GatherNearbyAirfieldFrequencies(usedAirfieldStations);

			if (this.options.ShowPenetratedAirspaceFrequencies && penetrationResults != null)
				GatherPenetratedAirspaceFrequencies();

			if (penetrationResults != null)
				GatherRadioAirspaceFrequencies();

			if (this.columns.ShowRNav && this.journey != null)
				GatherRNavFrequencies();

			if (this.options.ShowEnrouteRadioAidFrequencies)
				GatherEnrouteRadioAidFrequencies();

			// Sort and Finalise the resulting
			this.plannedDefiniteFrequencies.Sort(AtsFrequencyComparer);
			this.plannedLikelyFrequencies.Sort(AtsFrequencyComparer);

			this.allPlannedFrequencies.AddRange(this.plannedDefiniteFrequencies);
			this.allPlannedFrequencies.AddRange(this.plannedLikelyFrequencies);
			this.allPlannedFrequencies.Sort(AtsFrequencyComparer);
			this.radioAidFrequencies.Sort(delegate(PlogFrequencyDetail s1, PlogFrequencyDetail s2) { return s1.Distance.CompareTo(s2.Distance); });
		}

		/// <summary>
		/// With a journey, radio aids passed near the route are filtered by track distance, and
		/// aids at leg finish points are added with no distance test. Without a journey but with a
		/// local flight, aids within the local radius are listed by their distance from the centre.
		/// </summary>
		void GatherEnrouteRadioAidFrequencies()
		{
			if (this.journey != null)
			{
				if (penetrationResults != null)
				{
					foreach (PassedPositionedEntity result in this.penetrationResults.SpotEntityResults)
					{
						RadioAid radioAid = result.Entity as RadioAid;
						if (radioAid != null)
						{
							GetRadioAidFrequencies(radioAid, this.radioAidFrequencies, this.usedRadioAids, result.DistanceAlongRoute, result.DistanceFromTrack);
						}
					}
				}

				double cumuDistance = 0d;
				foreach (RhumbLineLeg rleg in this.journey.Legs)
				{
					// The leg's distance is added before the lookup, so an aid at a leg's finish
					// is placed at the distance where that leg ends.
					cumuDistance += rleg.Distance;
					RadioAid radioaid = this.dataManager.WaypointManager.RadioAidManager.FindAt(rleg.Finish.Position);
					if (radioaid != null)
					{
						this.AddRadioAid(radioaid, cumuDistance);
						if (!this.plannedRadioAids.Contains(radioaid))
						{
							this.plannedRadioAids.Add(radioaid);
						}
					}
				}
			}
			else if (this.planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				foreach (RadioAid radioaid in this.dataManager.WaypointManager.RadioAidManager.FindWithin(this.planningServices.LocalFlightCentre, this.planningServices.LocalFlightRadius))
				{
					// A track distance of 0 makes every aid inside the local radius pass the
					// filter in GetRadioAidFrequencies.
					GetRadioAidFrequencies(radioaid, this.radioAidFrequencies, this.usedRadioAids, GreatCircle.CalculateDistance(this.planningServices.LocalFlightCentre, radioaid.Position), 0d);
				}
			}
		}

		void GatherRNavFrequencies()
		{
			// Process it
			double cumuDistance = 0d;
			// For each turning point except the start, adds the nearest DME or TACAN at the route
			// distance where the leg ending at that point finishes. Aids already used are skipped
			// by AddRadioAid.
			foreach (Turningpoint tp in this.journey.AllTurningpoints)
			{
				if (tp != this.journey.Start)
				{
					cumuDistance += tp.RouteFinishingAt.Distance;
					RadioAid ra;
					double heading;
					double distance;
					GetRNavRadioAid(tp.Position, this.dataManager.WaypointManager, out ra, out heading, out distance);

					if (ra != null)
					{
						this.AddRadioAid(ra, cumuDistance);
					}
				}
			}
		}

		/// <summary>
		/// Handles only transponder mandatory zones. They are trimmed to those penetrated and
		/// ordered by subtype and proximity before their frequencies are added as definite.
		/// </summary>
		void GatherRadioAirspaceFrequencies()
		{
			List<PassedGeometryEntity<AirspaceEntity>> passedServices = new List<PassedGeometryEntity<AirspaceEntity>>();
			foreach (PassedGeometryEntity<AirspaceEntity> result in penetrationResults.GeometryEntityResults)
			{
				if (result.Airspace.Type == AirspaceType.TransponderMandatoryZone)
				{
					passedServices.Add(result);
				}
			}
			passedServices = TrimRadioServices(passedServices);
			foreach (PassedGeometryEntity<AirspaceEntity> passedAirspace in passedServices)
			{
				// First attempt to determine if it is a squawk code service
				string squawk;
				RadioService originalRadioService;
				bool hasUkSquawk = passedAirspace.Airspace.IsUKListeningSquawk(out squawk, out originalRadioService);
				// A UK listening squawk gives an entry with its own category text and squawk code.
				// Duplicates are checked on callsign, frequency and that category together.
				if (hasUkSquawk)
				{
					string category = passedAirspace.Airspace.Name + " Frequency Monitoring Code";
					if (!DoesFrequencyExist(this.PlannedDefiniteFrequencies, originalRadioService.Callsign, RadioService.FormatFrequency(originalRadioService.FrequencyMhz), category))
					{
						PlogFrequencyDetail detail = new PlogFrequencyDetail 
						{
							Entity = passedAirspace.Airspace, 
							Callsign = originalRadioService.Callsign, 
							Category = category, 
							Color = ColorUtility.Transparent, 
							FormattedFrequency = RadioService.FormatFrequency(originalRadioService.FrequencyMhz), 
							Distance = passedAirspace.BeginsDistance, 
							FormattedSquawk = squawk, 
							Designation = passedAirspace.Airspace.ToString(EntityInformationFormattingType.Default),
							OriginalRadioService = originalRadioService
						};
						plannedDefiniteFrequencies.Add(detail);
					}
				}

				// Now attempt to determine if it is a safety services service
				else if (passedAirspace.Airspace.RadioStations.Length == 1 && passedAirspace.Airspace.RadioStations[0].Designation == "SAFETYCOM")
				{
					originalRadioService = passedAirspace.Airspace.RadioStations[0];
					PlogFrequencyDetail detail = new PlogFrequencyDetail
					{
						Entity = passedAirspace.Airspace,
						Callsign = originalRadioService.Callsign,
						Category = passedAirspace.Airspace.Notes,
						Color = ColorUtility.Transparent,
						FormattedFrequency = RadioService.FormatFrequency(originalRadioService.FrequencyMhz),
						Distance = passedAirspace.BeginsDistance,
						Designation = string.Empty,
						OriginalRadioService = originalRadioService
					};
					plannedDefiniteFrequencies.Add(detail);
				}

				else if (passedAirspace.Airspace.HasRadioStations)
					AddFrequencyIfNotAlreadyThere(this.plannedDefiniteFrequencies, passedAirspace.Airspace, passedAirspace.Airspace.RadioStations[0], passedAirspace.BeginsDistance, ColorUtility.Transparent);
			}
		}

		void GatherPenetratedAirspaceFrequencies()
		{
			foreach (PassedGeometryEntity<AirspaceEntity> passedAirspace in this.penetrationResults.GeometryEntityResults)
			{
				// Only penetrated airspace that is not a transponder zone and has radio stations
				// is considered.
				if (passedAirspace.Penetrated && passedAirspace.Airspace.Type != AirspaceType.TransponderMandatoryZone && passedAirspace.Airspace.HasRadioStations)
				{
					string squawk;
					RadioService originalRadioService;
					// A German listening squawk gives one entry carrying the squawk. The continue
					// then skips the airspace's station list, so its other stations are not added.
					if (passedAirspace.Airspace.IsGermanListeningSquawk(out squawk, out originalRadioService))
					{
						if (!DoesFrequencyExist(PlannedDefiniteFrequencies, originalRadioService.Callsign, RadioService.FormatFrequency(originalRadioService.FrequencyMhz), passedAirspace.Airspace.ToString(EntityInformationFormattingType.Default)))
						{
							PlogFrequencyDetail detail = new PlogFrequencyDetail
							{
								Entity = passedAirspace.Airspace,
								Callsign = originalRadioService.Callsign,
								Category = passedAirspace.Airspace.ToString(EntityInformationFormattingType.Default),
								Color = ColorUtility.Transparent,
								FormattedFrequency = RadioService.FormatFrequency(originalRadioService.FrequencyMhz),
								Distance = passedAirspace.BeginsDistance,
								FormattedSquawk = squawk,
								Designation = passedAirspace.Airspace.ToString(EntityInformationFormattingType.Default),
								OriginalRadioService = originalRadioService
							};
							plannedDefiniteFrequencies.Add(detail);

						}
						continue;
					}
					// Without a listening squawk, every station of the airspace is added, each
					// deduplicated on callsign and frequency.
					foreach (RadioStation entry in passedAirspace.Airspace.RadioStations)
					{
						AddFrequencyIfNotAlreadyThere(this.plannedDefiniteFrequencies, passedAirspace.Airspace, entry, passedAirspace.BeginsDistance, ColorUtility.Transparent);
					}
				}
			}
		}

		void GatherNearbyAirfieldFrequencies(List<RadioStation> usedAirfieldStations)
		{
			foreach (PassedPositionedEntity passedEntity in penetrationResults.SpotEntityResults)
			{
				// Scan for airfields
				Aerodrome airfield = passedEntity.Entity as Aerodrome;
				// Military aerodromes are excluded. The others go into the likely list, since
				// whether they are used depends on distance from track and height.
				if (airfield != null && airfield.TrafficType != AirfieldPrimaryTrafficType.Military)
				{
					// Get the altitude at this point on the route
					float altitude = this.penetrationResults.Parameters.GetAltitude(passedEntity.DistanceAlongRoute);
					GetAirfieldFrequencies(airfield, this.dataManager, this.plannedLikelyFrequencies, usedAirfieldStations, this.usedRadioAids, passedEntity.DistanceAlongRoute, passedEntity.DistanceFromTrack, altitude, false);
				}
			}
		}

		void GatherInterestedAirfieldFrequencies(List<RadioStation> usedAirfieldStations)
		{
			// Now look through interested airfields
			List<Aerodrome> airfields = this.planningServices.GetInterestedAirfields(false);

			foreach (Aerodrome airfield in airfields)
			{
				if (!this.plannedAirfields.Contains(airfield))
				{
					this.plannedAirfields.Add(airfield);
					// Distance 999 sorts these after route entries shorter than that. Zero track
					// distance and zero altitude let height-limited services through. Because the
					// airfield is not treated as a destination, stations with other designations
					// are left out.
					GetAirfieldFrequencies(airfield, this.dataManager, this.plannedDefiniteFrequencies, usedAirfieldStations, this.usedRadioAids, 999d, 0d, 0.0f, false);
				}
			}
		}

		void GatherLocalFlightAirfieldFrequencies(List<RadioStation> usedAirfieldStations)
		{
			IEnumerable<Aerodrome> airfields = this.dataManager.WaypointManager.AerodromeManager.FindWithin(this.planningServices.LocalFlightCentre, this.planningServices.LocalFlightRadius);

			foreach (Aerodrome airfield in airfields)
			{
				if (!this.plannedAirfields.Contains(airfield))
				{
					this.plannedAirfields.Add(airfield);
					// Local-flight airfields use their distance from the local centre as the sort
					// key, with zero track distance and zero altitude.
					GetAirfieldFrequencies(airfield, this.dataManager, this.plannedDefiniteFrequencies, usedAirfieldStations, this.usedRadioAids, GreatCircle.CalculateDistance(planningServices.LocalFlightCentre, airfield.Position), 0d, 0.0f, false);
				}
			}
		}

		void GatherIntegralAirfieldFrequencies(List<RadioStation> usedAirfieldStations)
		{
			// First go through all turningpoints and airfields
			double cumuDistance = 0d;
			foreach (Turningpoint turningpoint in this.journey.AllTurningpoints)
			{
				if (turningpoint != this.journey.Start)
				{
					// The start contributes no distance. Each later turning point adds the length
					// of the leg that ends at it.
					cumuDistance += turningpoint.RouteFinishingAt.Distance;
				}
				Aerodrome airfield = this.dataManager.WaypointManager.AerodromeManager.FindAt(turningpoint.Position);
				if (airfield != null)
				{
					if (!this.plannedAirfields.Contains(airfield))
					{
						this.plannedAirfields.Add(airfield);
					}
					// The start, the final finish and the alternate's finish count as
					// destinations. Destinations include every station, whatever its designation.
					bool destination = turningpoint == this.journey.Start || turningpoint == this.journey.Legs[this.journey.Legs.Count - 1].Finish || (this.journey.HasAlternate && turningpoint == this.journey.Alternate.Finish);
					// The start is given distance -1, so it sorts ahead of everything else.
					// GetAirfieldFrequencies also treats -1 as a signal to include all stations.
					GetAirfieldFrequencies(airfield, this.dataManager, this.plannedDefiniteFrequencies, usedAirfieldStations, this.usedRadioAids, turningpoint == this.journey.Start ? -1d : cumuDistance, 0d, 0.0f, destination);

					// Radio Aids
					foreach (RadioAid radioAid in this.dataManager.WaypointManager.RadioAidManager.FindWithin(airfield.Position, 1d))
					{
						GetRadioAidFrequencies(radioAid, this.radioAidFrequencies, this.usedRadioAids, cumuDistance, 0d);
					}
				}
			}
		}

		static int AtsFrequencyComparer(PlogFrequencyDetail f1, PlogFrequencyDetail f2)
		{
			// Ascending distance along the route, so start entries at -1 come first and entries at
			// 999 come last.
			return (f1.Distance.CompareTo(f2.Distance));
		}

		List<PassedGeometryEntity<AirspaceEntity>> TrimRadioServices(List<PassedGeometryEntity<AirspaceEntity>> passedServices)
		{
			List<PassedGeometryEntity<AirspaceEntity>> result = new List<PassedGeometryEntity<AirspaceEntity>>();

			// Remove all not penetrated airspaces...
			for (int i = passedServices.Count - 1; i >= 0; i--)
			{
				if (!passedServices[i].Penetrated)
				{
					passedServices.RemoveAt(i);
				}
			}

			// find all of the sub types...
			List<string> subTypes = new List<string>();
			foreach (PassedGeometryEntity<AirspaceEntity> passed in passedServices)
			{
				if (!subTypes.Contains(passed.Airspace.SubType))
				{
					subTypes.Add(passed.Airspace.SubType);
				}
			}

			// Groups the entries by airspace subtype, in the order each subtype first appears.
			// Each group is sorted on its own, so subtypes are not mixed by the sort.
			foreach (string subType in subTypes)
			{
				List<PassedGeometryEntity<AirspaceEntity>> subResult = new List<PassedGeometryEntity<AirspaceEntity>>();
				foreach (PassedGeometryEntity<AirspaceEntity> passed in passedServices)
				{
					if (passed.Airspace.SubType == subType)
					{
						subResult.Add(passed);
					}
				}

				subResult.Sort(SortRadarService);
				result.AddRange(subResult);
			}

			return result;
		}

		int SortRadarService(PassedGeometryEntity<AirspaceEntity> a1, PassedGeometryEntity<AirspaceEntity> a2)
		{
			// Entries are ordered by how close the airspace's position lies to the midpoint of the
			// route segment inside it, nearest first.
			double distanceToStation1 = CalculateDistanceToStation(a1.Airspace, this.journey.GetPosition(a1.BeginsDistance), this.journey.GetPosition(a1.EndsDistance));
			double distanceToStation2 = CalculateDistanceToStation(a2.Airspace, this.journey.GetPosition(a2.BeginsDistance), this.journey.GetPosition(a2.EndsDistance));

			int order = distanceToStation1.CompareTo(distanceToStation2);
			if (order != 0)
			{
				return order;
			}
			else
			{
				distanceToStation1 = (a1.EndsDistance - a1.BeginsDistance);
				distanceToStation2 = (a2.EndsDistance - a2.BeginsDistance);
				// When those distances tie, the longer segment comes first. For example, equal
				// distances with segments of 10 and 4 put the 10 first.
				return distanceToStation2.CompareTo(distanceToStation1);
			}
		}

		/// <summary>
		/// 	<para>Calculates the distance to the station by mid point path.</para>
		/// </summary>
		/// <param name="service">The service.</param>
		/// <param name="enterPosition">The enter position.</param>
		/// <param name="leavePosition">The leave position.</param>
		/// <returns>System.Double.</returns>
		public static double CalculateDistanceToStation(AirspaceEntity service, EarthPosition enterPosition, EarthPosition leavePosition)
		{
			// The midpoint lies half the enter-to-leave distance along the great circle from the
			// entry point. The result is measured from the position returned by the airspace
			// geometry.
			double heading = GreatCircle.CalculateHeading(enterPosition, leavePosition);
			EarthPosition midPoint = GreatCircle.CalculatePosition(enterPosition, heading, GreatCircle.CalculateDistance(enterPosition, leavePosition) / 2d);
			return GreatCircle.CalculateDistance(service.Geometry.GetPosition(), midPoint);
		}

		void GetRadioAidFrequencies(RadioAid radioAid, List<PlogFrequencyDetail> radioAidDetails, List<RadioAid> usedRadioAids, double distanceAlongRoute, double distanceFromTrack)
		{
			// Add these into a separate category
			bool inside = false;
			// NDB, VOR, fan markers and VOR/DME must lie within 3 of the track. All other types,
			// such as DME, TACAN and ILS, are accepted out to 15. For example, a DME 10 off track
			// is kept, while an NDB at 10 is dropped.
			switch (radioAid.Type)
			{
				case RadioAidType.Ndb:
				case RadioAidType.Vor:
				case RadioAidType.InstrumentApproachFan:
				case RadioAidType.VorDme:
					inside = distanceFromTrack <= 3;
					break;

				default:
					inside = distanceFromTrack <= 15;
					break;
			}
			if (inside)
			{
				AddRadioAid(radioAid, distanceAlongRoute, usedRadioAids, radioAidDetails);
			}
		}

		/// <summary>
		/// 	<para>Add the radio aid to the list if it doesn't already exist there.</para>
		/// </summary>
		/// <param name="radioAid">
		/// 	<para>The radio aid being added.</para>
		/// </param>
		/// <param name="distanceAlongRoute">
		/// 	<para>The distance along route.</para>
		/// </param>
		public void AddRadioAid(RadioAid radioAid, double distanceAlongRoute)
		{
			// Uses the instance's shared lists, so aids registered by the table build and by the
			// gather are deduplicated against each other.
			AddRadioAid(radioAid, distanceAlongRoute, this.usedRadioAids, this.radioAidFrequencies);
		}

		/// <summary>
		/// Add the radio aid to the list if it doesn't already exist there.
		/// </summary>
		/// <param name="radioAid"></param>
		/// <param name="distanceAlongRoute"></param>
		/// <param name="usedRadioAids"></param>
		/// <param name="radioAidDetails"></param>
		public static void AddRadioAid(RadioAid radioAid, double distanceAlongRoute, List<RadioAid> usedRadioAids, List<PlogFrequencyDetail> radioAidDetails)
		{
			// The first addition wins. A later call for the same aid, even at a different
			// distance, changes nothing.
			if (!usedRadioAids.Contains(radioAid))
			{
				usedRadioAids.Add(radioAid);

				string designation = radioAid.Identifier + " (" + radioAid.Location + ")";
				string frequency;
				switch (radioAid.Type)
				{
					case RadioAidType.Ndb:
					case RadioAidType.InstrumentApproachFan:
						// NDB and fan frequencies get one decimal and at least three integer
						// digits, so 345 shows as 345.0 and 95.5 as 095.5. Other types get three
						// decimals, so 112.5 shows as 112.500.
						frequency = radioAid.Frequency.ToString("000.0");
						break;
					default:
						frequency = radioAid.Frequency.ToString("000.000");
						break;
				}
				radioAidDetails.Add(new PlogFrequencyDetail { Entity = radioAid, Distance = distanceAlongRoute, Designation = designation, Callsign = string.Empty, FormattedFrequency = frequency, Color = GetRadioAidColor(radioAid) });
			}
		}

		static Color GetRadioAidColor(RadioAid radioAid)
		{
			switch (radioAid.Type)
			{
				case RadioAidType.Dme:
				case RadioAidType.Ils:
				case RadioAidType.Tacan:
					return ColorUtility.InterpolateColors(ColorUtility.Blue, ColorUtility.White, 0.8f);

				case RadioAidType.Vor:
				case RadioAidType.VorDme:
					return ColorUtility.InterpolateColors(ColorUtility.Green, ColorUtility.White, 0.8f);

				case RadioAidType.Ndb:
				case RadioAidType.InstrumentApproachFan:
					return ColorUtility.InterpolateColors(ColorUtility.Red, ColorUtility.White, 0.8f);
			}

			// Any radio aid type not listed above gets a transparent colour.
			return ColorUtility.Transparent;
		}

		/// <summary>
		/// Add waypoint to entry if not already exists
		/// </summary>
		public static void AddFrequencyIfNotAlreadyThere(List<PlogFrequencyDetail> airfieldDetails, Entity entity, RadioService service, double distanceAlongRoute, Color color)
		{
			// The displayed callsign gets the station's qualifier in parentheses when it has one.
			string callsign = RadioService.GetCallsign(service);
			RadioStation station = service as RadioStation;
			if (station != null && station.Qualifier.Length > 0)
			{
				callsign = callsign + " (" + station.Qualifier + ")";
			}

			// A null category means a match on callsign and frequency under any category counts as
			// a duplicate.
			if (DoesFrequencyExist(airfieldDetails, service.Callsign, RadioService.FormatFrequency(service.FrequencyMhz), null))
			{
				return;
			}

			string category = string.Empty;
			Aerodrome aerodrome = entity as Aerodrome;
			if (aerodrome != null)
			{
				category = aerodrome.FriendlyNameAndIdentifier;
			}
			AirspaceEntity airspace = entity as AirspaceEntity;
			if (airspace != null)
			{
				// Transponder zones are categorised by subtype, with FIS spelled out. Other
				// airspace uses its default text form, and aerodromes use their friendly name with
				// identifier.
				if (airspace.Type == AirspaceType.TransponderMandatoryZone)
				{
					category = airspace.SubType;
					if (category == "FIS")
						category = "Flight Information Service";
				}
				else
					category = airspace.ToString(EntityInformationFormattingType.Default);
			}
			airfieldDetails.Add(new PlogFrequencyDetail { 
				Entity = entity,
				Category = category, 
				Designation = service.Designation, 
				Callsign = callsign, 
				FormattedFrequency = RadioService.FormatFrequency(service.FrequencyMhz), 
				Distance = distanceAlongRoute, 
				Color = color,
				OriginalRadioService = service
			});
		}

		/// <summary>
		///     <para>Given the list of frequencies, determines whether the callsign/frequency already exists.</para>
		/// </summary>
		/// <param name="frequencies">
		/// 	<para>The frequencies for this plog.</para>
		/// </param>
		/// <param name="callsign">
		/// 	<para>The callsign of the radio service to compare - case insensitive.</para>
		/// </param>
		/// <param name="formattedFrequency">
		/// 	<para>The formatted frequency of the radio service to compare.</para>
		/// </param>
		/// <returns>
		/// 	<para>True if the callsign/frequency combination is in the list of frequencies.</para>
		/// </returns>
		public static bool DoesFrequencyExist(IEnumerable<PlogFrequencyDetail> frequencies, string callsign, string formattedFrequency, string category)
		{
			foreach (PlogFrequencyDetail detail in frequencies)
			{
				// Callsigns are compared ignoring case under the invariant culture, while
				// frequencies must match as exact formatted strings.
				if (StringComparer.InvariantCultureIgnoreCase.Compare(detail.Callsign, callsign) == 0 && detail.FormattedFrequency == formattedFrequency)
				{
					if (category == null || detail.Category == category)
						return true;
				}
			}

			return false;
		}

		static void GetAirfieldFrequencies(Aerodrome airfield, DataManager dataManager, List<PlogFrequencyDetail> airfieldDetails, List<RadioStation> usedRadioStations, List<RadioAid> usedRadioAids, double distanceAlongRoute, double distanceFromTrack, float altitude, bool isDestination)
		{
			// Each designation has its own inclusion rule. For example, with an airfield elevation
			// of 500 and a passing altitude of 3000, TWR (limit 5500) and A/A (limit 3500) are
			// included, while A/G (limit 2500) is not.
			foreach (RadioStation station in airfield.RadioServices)
			{
				bool extract = false;
				switch (station.Designation)
				{
					case "TWR":
						extract = distanceFromTrack <= 3 && altitude <= airfield.GetElevation(dataManager.TerrainElevation) + 5000;
						break;

					case "A/G":
						extract = distanceFromTrack <= 3 && altitude <= airfield.GetElevation(dataManager.TerrainElevation) + 2000;
						break;

					case "A/A":
						extract = distanceFromTrack <= 3 && altitude <= airfield.GetElevation(dataManager.TerrainElevation) + 3000;
						break;

					case "RAD":
					case "APP":
					case "AFIS":
					case "ATIS":
						extract = distanceFromTrack <= 10;	// Handles both the zone route finishing at so use 10nm
						break;

					default:
						// Stations with other designations are included only for destinations or
						// for the start, which is marked by distance -1.
						extract = isDestination || distanceAlongRoute == -1;
						break;
				}

				// A station already taken earlier in the same gather is skipped, even if this pass
				// would otherwise include it.
				if (extract && !usedRadioStations.Contains(station))
				{
					usedRadioStations.Add(station);

					AddFrequencyIfNotAlreadyThere(airfieldDetails, airfield, station, distanceAlongRoute, ColorUtility.InterpolateColors(ColorUtility.Blue, ColorUtility.White, 0.8f));
				}
			}
		}
		#endregion
	}
}
