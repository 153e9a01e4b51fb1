/*
 * Builds a printable briefing for one aerodrome as a flow document and splits it into pages. The
 * document stacks these sections in order: position with the nearest VOR/DMEs, a map, contacts and
 * opening hours, frequencies and radio aids, runways and circuits, visual reporting points, fuel,
 * and sun times. Sections that find no data are left out. CalculateNumberOfPages builds the
 * document and paginates it; DrawPage rebuilds it on page 0 and draws each page from it. Both
 * methods shrink the page bounds in the same way, so the page breaks that are measured match the
 * pages that are drawn.
 */
namespace Garvelix.PelroZo.Briefing
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using Garvelix.Aviation;
	using Garvelix.Mapping;
	using Garvelix.PelroZo.Drawing;
	using Garvelix.PelroZo.Mapping;
	using Garvelix.PelroZo.Properties;
	using Garvelix.Aviation.Managers;

	internal class AirfieldPrinter : SkyDemonPrintDocument
	{
		private readonly Aerodrome      airfield;
		private readonly DataManager    dataManager;
		private readonly AirfieldLiveDataManager fuelPriceManager;
		private readonly Options        options;
		private readonly TerrainTileDiskCache terrainTileDiskCache;
		/// <summary>
		/// Built in CalculateNumberOfPages and rebuilt when page 0 is drawn. Pages after 0 draw
		/// from whatever instance is already held here.
		/// </summary>
		private FlowParentElement document;

		public AirfieldPrinter(Aerodrome airfield, DataManager dataManager, AirfieldLiveDataManager fuelPriceManager, Options options,
			DeviceLogin license, TerrainTileDiskCache terrainTileDiskCache)
			: base(license, options.BriefingPackOptions)
		{
			this.airfield = airfield;
			this.dataManager = dataManager;
			this.fuelPriceManager = fuelPriceManager;
			this.options = options;
			this.terrainTileDiskCache = terrainTileDiskCache;
		}

		/// <summary>
		/// Gets the page count by laying the freshly built document out over a first-page rectangle
		/// and a rectangle for the other pages.
		/// </summary>
		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			Rectangle firstPageMarginBounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
			// Takes the title area out of the rectangle so measuring matches DrawPage, which draws
			// the title into the bounds by ref.
			Printing.AdjustRectangleForTitle(context, this.dataManager, ref firstPageMarginBounds);

			Rectangle otherPagesMarginBounds = firstPageMarginBounds;
			// These adjustments must match the ones in DrawPage. The first page loses 1 mm of
			// height; the negative Inflate on other pages takes 3 mm off both top and bottom, 6 mm
			// in all.
			firstPageMarginBounds.Height -= (int) ScaledRendering.MM(1);
			otherPagesMarginBounds.Inflate(0, -(int) ScaledRendering.MM(3));

			this.document = this.CreateFlowDocument();

			return this.CalculateNumberOfPagesFromFlowDocument(context, document,
				delegate(int pageIndex) { return (pageIndex == 0 ? firstPageMarginBounds : otherPagesMarginBounds); });
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// Page 0 gets a fresh document so each print pass starts from a clean layout; later
			// pages continue on that same instance.
			if(pageNumber == 0)
				this.document = this.CreateFlowDocument();

			// The title is drawn on every page and shrinks bounds by ref. When there is no ICAO
			// entity, the local identifier is shown instead.
			Printing.DrawTitle(context, this.dataManager, ref bounds,
				this.airfield.GetNameForDisplay(), this.airfield.IcaoEntity != null ? this.airfield.IcaoEntity.Identifier : this.airfield.LocalIdentifier, SaveInk, this.airfield.Position);

			if(pageNumber == 0)
			{
				bounds.Height -= (int) ScaledRendering.MM(1);
			}
			else
			{
				bounds.Inflate(0, -(int) ScaledRendering.MM(3));
			}

			this.DrawPageFromFlowDocument(context, this.document, ref bounds);
		}

		/// <summary>
		/// The order of the Add calls fixes the order on the page. A rule follows a section only
		/// when its method reports that it added something. The visual reporting points section
		/// adds its own rule; fuel and sun get none.
		/// </summary>
		private FlowParentElement CreateFlowDocument()
		{
			StackFlow result = new StackFlow();

			this.AddPositionInformation(result);
			result.Children.Add(new FlowAirfieldMap(this.airfield, this.dataManager,
				this.options, SaveInk, this.terrainTileDiskCache));

			if(this.AddContactInformation(result))
				result.Children.Add(new FlowRule());

			if(this.AddFrequencies(result))
				result.Children.Add(new FlowRule());

			if(this.AddRunways(result))
				result.Children.Add(new FlowRule());

			this.AddVisualReportingPoints(result, airfield, dataManager.WaypointManager);

			AddFuel(result, airfield, fuelPriceManager);

			AddSun(result, airfield);

			return result;
		}

		private static void AddSun(StackFlow stack, Aerodrome airfield)
		{
			// Both calculations use the same UTC instant, the second with the flag set to true, so
			// they share one base date for FormatSunTime.
			DateTime now = DateTime.UtcNow;
			SunCalculations today = SunCalculations.ForDate((double) airfield.Position.LatitudeInDegrees, (double) airfield.Position.LongitudeInDegrees, now, false);
			SunCalculations tomorrow = SunCalculations.ForDate((double) airfield.Position.LatitudeInDegrees, (double) airfield.Position.LongitudeInDegrees, now, true);
			
			// When all four times equal MinValue, there is nothing to show and the sun section is
			// omitted entirely.
			if(today.Sunrise == DateTime.MinValue && today.Sunset == DateTime.MinValue && tomorrow.Sunrise == DateTime.MinValue && tomorrow.Sunset == DateTime.MinValue)
				return;

			FlowWrap wrap = new FlowWrap();

			// Both sunrise values must exist, so the two morning entries always appear together or
			// not at all.
			if(today.Sunrise != DateTime.MinValue && tomorrow.Sunrise != DateTime.MinValue)
			{
				wrap.AddHeading(LanguageStrings.LabelMorningCivilTwilight);
				wrap.AddText(FormatSunTime(now, tomorrow.Sunrise));
				wrap.AddHeading(LanguageStrings.LabelSunrise);
				wrap.AddText(FormatSunTime(now, today.Sunrise));
			}

			// The two evening entries appear only when all four times exist.
			if(today.Sunrise != DateTime.MinValue && today.Sunset != DateTime.MinValue && tomorrow.Sunrise != DateTime.MinValue && tomorrow.Sunset != DateTime.MinValue)
			{
				wrap.AddHeading(LanguageStrings.LabelSunset);
				wrap.AddText(FormatSunTime(now, today.Sunset));
				wrap.AddHeading(LanguageStrings.LabelEveningCivilTwilight);
				wrap.AddText(FormatSunTime(now, tomorrow.Sunset));
			}

			stack.Children.Add(wrap);
		}

		/// <summary>
		/// Adds the date only when the event falls on a different calendar date from baseDate. With
		/// a base of 23:00, an event at 06:00 the next day is printed with its date; an event later
		/// that same day is printed as a time only.
		/// </summary>
		private static string FormatSunTime(DateTime baseDate, DateTime result)
		{
			if(result.Date != baseDate.Date)
				return FormattingOptions.Default.FormatDateTime(result, false);
			else
				return FormattingOptions.Default.FormatTime(result);
		}

		/// <summary>
		/// Builds a titled table of the airfield's visual reporting points sorted by name. Each row
		/// holds the name with an icon, the radial and distance from the nearest VOR/DME ("-" when
		/// none is found within 50), and the position. Nothing is added when the airfield has no
		/// points.
		/// </summary>
		private void AddVisualReportingPoints(StackFlow parentStack, Aerodrome airfield, WaypointManager waypointManager)
		{
			List<VisualReportingPoint> vrps = new List<VisualReportingPoint>(airfield.GetVisualReportingPoints(waypointManager.VisualReportingPointManager));
			vrps.Sort(delegate(VisualReportingPoint s1, VisualReportingPoint s2) { return s1.Name.CompareTo(s2.Name); });
			if(vrps.Count == 0)
				return;

			StackFlow stack = new StackFlow();

			List<TableRow> rows = new List<TableRow>();
			rows.Add(new TableRow(new TableCell[] { new TableCell("Visual Reporting Points", true) { ColumnSpan = 3 } }));

			foreach(VisualReportingPoint vrp in vrps)
			{
				string position = FormattingOptions.Default.FormatPosition(vrp.Position);
				List<RadioAid> vors = GetVorDmesNearestTo(vrp.Position);
				string vorInfo = "-";

				if(vors.Count > 0)
				{
					RadioAid nearestVor = vors[0];
					// Subtracts the VOR's magnetic declination from the great-circle bearing. For
					// example, a bearing of 100 with a declination of 3 prints 97.
					double track = GreatCircle.CalculateHeading(nearestVor.Position, vrp.Position) - nearestVor.MagneticDeclination;
					vorInfo =
						nearestVor.Identifier + " " +
						FormattingOptions.Default.FormatAngle(track) + " / " +
						FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(nearestVor.Position, vrp.Position));
				}

				rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(vrp.FriendlyNameAndIdentifier) { CustomDraw = CustomDrawWaypoint,  Tag = vrp, ExtraWidth = (int) ScaledRendering.MM(6), CustomDrawDefaults = false },
						new TableCell(vorInfo),
						new TableCell(position) { HorizontalAlignment = TextHAlign.Right },
					}));
			}

			// The name and VOR columns may shrink; the position column keeps its width.
			TableColumn[] columns =
				new TableColumn[] 
				{ 
					new TableColumn{ AllowShrink = true },
					new TableColumn{ AllowShrink = true },
					new TableColumn(),
				};

			stack.Children.Add(new FlowPaginatedTable(rows, columns));

			// The table goes into a ColumnFlow given 90 mm, followed by its own separating rule.
			parentStack.Children.Add(new ColumnFlow(stack, (int) ScaledRendering.MM(90), Printing.ItemSpacingPixels));
			parentStack.Children.Add(new FlowRule());
		}

		private bool AddRunways(StackFlow parentStack)
		{
			StackFlow stack = new StackFlow();

			bool summariseCircuitHeights;
			// Also sets summariseCircuitHeights, which AppendRunways uses to choose between a
			// one-line circuit summary per runway and detail for each runway end.
			string enroute = ApproachInformationHtmlOutput.GetCircuitsDescription(this.airfield, out summariseCircuitHeights);

			if(enroute.Length != 0)
				stack.Children.Add(new FlowInfoBubble(enroute));

			AppendRunways(stack, this.airfield, summariseCircuitHeights);

			// Returns false when there is neither circuit text nor any runway, so
			// CreateFlowDocument adds no rule.
			if(stack.Children.Count == 0)
				return false;

			parentStack.Children.Add(new ColumnFlow(stack, (int) ScaledRendering.MM(60), Printing.ItemSpacingPixels));
			return true;
		}

		private bool AddFrequencies(StackFlow parentStack)
		{
			StackFlow stack = new StackFlow();

			this.AddFrequenciesTable(stack);
			// Radio aids are looked up within 2 of the airfield position, using FindWithin's
			// units.
			AppendRadioAids(stack, this.airfield, this.dataManager.WaypointManager.RadioAidManager);

			if(stack.Children.Count == 0)
				return false;

			parentStack.Children.Add(new ColumnFlow(stack, (int) ScaledRendering.MM(60), Printing.ItemSpacingPixels));
			return true;
		}

		private static void AddFuel(StackFlow stack, Aerodrome airfield, AirfieldLiveDataManager fuelPriceManager)
		{
			// The live data is matched by position and may be null, in which case no prices are
			// shown.
			AirfieldLiveData liveData = fuelPriceManager.FindLiveData(airfield.Position);

			List<FuelPriceEntry> fuelPrices = new List<FuelPriceEntry>();
			if(liveData != null && liveData.HasFuelPrices)
			{
				foreach(AirfieldFuelPrice row in liveData.FuelPrices)
					fuelPrices.Add(new FuelPriceEntry
						{
							FuelType = row.FuelType,
							Price = row.Price,
							Recorded = row.Recorded,
							Currency = liveData.Currency,
						});
			}

			// Skips the fuel section when the airfield lists no fuels and there are no prices.
			if(airfield.Fuel.Length == 0 && fuelPrices.Count == 0)
				return;

			FlowWrap fuelWrap = new FlowWrap();

			fuelWrap.AddHeading(LanguageStrings.HeadingFuel);

			// Build a list of the fuels already printed so we can
			// add the less common ones from the pricing info.
			Dictionary<FuelType, bool> fuelsPrinted = new Dictionary<FuelType, bool>();

			// Listed fuels come first, in the airfield's order and with prices where one matches.
			// Priced fuel types that are not listed follow.
			foreach(AirfieldFuel fuel in airfield.Fuel)
			{
				AppendFuelEntry(fuelWrap, fuel.Type, fuel.Comments, fuelPrices);
				fuelsPrinted[fuel.Type] = true;
			}

			foreach(FuelPriceEntry fuelRow in fuelPrices)
			{
				if(!fuelsPrinted.ContainsKey(fuelRow.FuelType))
					AppendFuelEntry(fuelWrap, fuelRow.FuelType, string.Empty, fuelPrices);
			}

			// Remove the final comma
			string fuelText = ((FlowInline) fuelWrap.Inlines[fuelWrap.Inlines.Count - 1]).Text;
			// Every entry ends in ", ", so the last inline loses its final two characters. The
			// guard above ensures at least one entry was appended before this runs.
			fuelText = fuelText.Substring(0, fuelText.Length - 2);
			((FlowInline) fuelWrap.Inlines[fuelWrap.Inlines.Count - 1]).Text = fuelText;

			stack.Children.Add(fuelWrap);
		}

		/// <summary>
		/// Appends one fuel entry that ends in ", ". When comments exist, the name and the comments
		/// are written as two separate inlines.
		/// </summary>
		private static void AppendFuelEntry(FlowWrap wrap, FuelType fuelType, string comments, List<FuelPriceEntry> fuelPrices)
		{
			string fuelText = WeightBalanceFuel.GetFriendlyFuelType(fuelType);

			FuelPriceEntry fuelPriceInfo = FindFuelPrice(fuelPrices, fuelType);
			if(fuelPriceInfo != null)
			{
				// The price is passed through ConvertLiquidVolumeBack so it agrees with the volume
				// unit appended after it. The recorded date uses the invariant culture: day,
				// abbreviated month, two-digit year.
				string price = CurrencyInformation.FormatCurrency(fuelPriceInfo.Currency, (decimal) FormattingOptions.Default.ConvertLiquidVolumeBack((double) fuelPriceInfo.Price));
				price += "/" + FormattingOptions.Default.GetLiquidVolumeUnits();
				fuelText += " (" + price + ", " + fuelPriceInfo.Recorded.ToString("d MMM yy", System.Globalization.CultureInfo.InvariantCulture) + ")";
			}

			if(comments.Length != 0)
			{
				wrap.AddText(fuelText);
				wrap.AddText("(" + comments + "), ");
			}
			else
			{
				wrap.AddText(fuelText + ", ");
			}
		}

		/// <summary>
		/// Returns the first entry with a matching type, or null. Any later duplicates of that type
		/// are never used.
		/// </summary>
		private static FuelPriceEntry FindFuelPrice(List<FuelPriceEntry> fuelPrices, FuelType fuelType)
		{
			foreach(FuelPriceEntry entry in fuelPrices)
			{
				if(entry.FuelType == fuelType)
					return entry;
			}

			return null;
		}

		private static void AppendRadioAids(StackFlow stack, Aerodrome airfield, RadioAidManager radioAidManager)
		{
			// Finds radio aids within 2 of the airfield and lists name, Morse and frequency;
			// nothing is added when none are found.
			List<RadioAid> radios = new List<RadioAid>(radioAidManager.FindWithin(airfield.Position, 2));
			if(radios.Count == 0)
				return;

			List<TableRow> rows = new List<TableRow>();
			rows.Add(new TableRow(new TableCell[] { new TableCell(LanguageStrings.OptionRadioNavigationAids, true) { ColumnSpan = 3 } }));
			foreach(RadioAid radio in radios)
			{
				string name;
				string morse;
				// A combined identifier is split at its first '/'. For example, "ABC / XYZ" prints
				// "ABC" and "XYZ" on two lines, each with its own Morse.
				if(radio.Identifier.IndexOf('/') == -1)
				{
					name = radio.Identifier;
					morse = MorseCode.GetMorseForRadioAidIdentifier(radio.Identifier);
				}
				else
				{
					string first = radio.Identifier.Substring(0, radio.Identifier.IndexOf('/')).Trim();
					string second = radio.Identifier.Substring(radio.Identifier.IndexOf('/') + 1).Trim();
					name = first + Environment.NewLine + second;
					morse = MorseCode.GetMorseForRadioAidIdentifier(first) + Environment.NewLine + MorseCode.GetMorseForRadioAidIdentifier(second);
				}

				rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(name) { CustomDraw = CustomDrawWaypoint, Tag = radio, ExtraWidth = (int) ScaledRendering.MM(6), CustomDrawDefaults = false },
						new TableCell(morse) { FontSizeMultiplier = 1.25f },
						new TableCell(radio.Frequency.ToString("000.000")) { HorizontalAlignment = TextHAlign.Right },
					}));
			}

			stack.Children.Add(new FlowPaginatedTable(rows));
		}

		/// <summary>
		/// Draws a table cell whose Tag must be a Waypoint, since it is cast directly. The visual
		/// reporting point and radio aid rows set it.
		/// </summary>
		private static void CustomDrawWaypoint(TableCell sender, DrawingContext context, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding)
		{
			Waypoint waypoint = (Waypoint) sender.Tag;

			bounds.Inflate(-horizontalPadding, -verticalPadding);

			Size textSize = context.MeasureText(sender.Text, font);
			// The square icon, one cell-height wide, plus a 1 mm gap is drawn only if it fits
			// beside the measured text. Otherwise only the text is drawn, using the full width.
			if(bounds.Width >= textSize.Width + bounds.Height + (int) ScaledRendering.MM(1))
			{
				SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, waypoint, new Rectangle(bounds.X, bounds.Y, bounds.Height, bounds.Height), ChartRenderer.Current);
				bounds.X += bounds.Height + (int) ScaledRendering.MM(1);
				bounds.Width -= bounds.Height + (int) ScaledRendering.MM(1);
			}

			context.DrawText(sender.Text, font, bounds, TextHAlign.Left, TextVAlign.Middle, true, ColorUtility.Black, ColorUtility.Transparent);
		}

		private static void AppendRunways(StackFlow stack, Aerodrome airfield, bool circuitHeightsSummarised)
		{
			if(airfield.Runways.Length == 0)
				return;

			List<TableRow> rows = new List<TableRow>();
			foreach(Runway runway in airfield.Runways)
			{
				string title = string.Format(LanguageStrings.LabelRunwayX, runway.Identifier);
				// Concrete runways without notes get no parenthesis. Any other surface, or any
				// notes, add "(surface, notes)" with the notes part only when present.
				if(runway.SurfaceType != RunwaySurfaceType.Concrete || runway.Notes.Length != 0)
				{
					title += " (" + runway.SurfaceType.ToString();
					if(runway.Notes.Length != 0)
						title += ", " + runway.Notes;
					title += ")";
				}

				string size = FormattingOptions.Default.FormatLength((double) runway.Length);
				// A runway without a width shows its length alone; otherwise the size reads
				// "length x width".
				if(!runway.HasWidth)
				{
					size += string.Empty;
				}
				else
				{
					size = size + " x " + FormattingOptions.Default.FormatLength((double) runway.Width);
				}

				rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(title, true),
						new TableCell(size) { HorizontalAlignment = TextHAlign.Right },
					}));

				#region Circuits

				string circuitSummary;
				// Uses the one-line summary only when heights are summarised and
				// SummariseRunwayCircuitDirections succeeds. Otherwise circuits are listed per
				// end; the far end is included only when it has an identifier.
				if(circuitHeightsSummarised && ApproachInformationHtmlOutput.SummariseRunwayCircuitDirections(airfield, runway, out circuitSummary))
				{
					rows.Add(new TableRow(new TableCell[]
						{
							new TableCell(LanguageStrings.LabelCircuits),
							new TableCell(circuitSummary) { HorizontalAlignment = TextHAlign.Right },
						}));
				}
				else
				{
					AppendRunwayCircuits(rows, airfield, runway.BaseEnd, circuitHeightsSummarised);
					if(runway.FarEnd.Identifier.Length != 0)
						AppendRunwayCircuits(rows, airfield, runway.FarEnd, circuitHeightsSummarised);
				}

				#endregion
			}

			TableColumn[] columns =
				new TableColumn[] 
				{ 
					new TableColumn{ AllowShrink = true },
					new TableColumn{ AllowShrink = true },
				};

			stack.Children.Add(new FlowPaginatedTable(rows, columns));
		}

		/// <summary>
		/// Adds one row per lateral circuit found for this runway end, plus a spanning notes row
		/// when the circuit has notes.
		/// </summary>
		private static void AppendRunwayCircuits(List<TableRow> rows, Aerodrome airfield, RunwayEnd runway, bool circuitHeightsSummarised)
		{
			List<AirfieldTrafficGuidance> circuits = new List<AirfieldTrafficGuidance>(AirfieldTrafficGuidance.GetLateralCircuitsForRunway(airfield, runway, true));
			if(circuits.Count == 0)
				return;

			foreach(AirfieldTrafficGuidance circuit in circuits)
			{
				string title = "Circuits " + runway.Identifier;

				string direction =
					AirfieldTrafficGuidance.GetCircuitDirection(circuit, runway) == CircuitDirection.LeftHand ? "LH" : "RH";

				// Level details are added unless heights are summarised and this is the end's only
				// circuit. Heights themselves appear only when not summarised. So a summarised end
				// with two circuits shows direction, traffic and qualifiers, but no heights.
				if(!circuitHeightsSummarised || circuits.Count > 1)
				{
					foreach(AirfieldTrafficGuidanceLevel level in circuit.TrafficLevels)
					{
						if(!circuitHeightsSummarised && level.Level != VerticalPosition.Invalid)
							direction += ", " + AirfieldTrafficGuidanceLevel.FormatCircuitLevel(level.Level);

						if(level.Traffic != AirfieldTrafficGuidanceTrafficType.Unspecified)
							direction += " (" + level.GetFriendlyApplicableTraffic(", ") + ")";
						if(level.Qualifier != null)
							direction += " (" + level.Qualifier + ")";
					}
				}

				rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(title),
						new TableCell(direction) { HorizontalAlignment = TextHAlign.Right },
					}));

				if(circuit.Notes != null && circuit.Notes.Length != 0)
				{
					rows.Add(new TableRow(new TableCell[]
						{
							new TableCell(circuit.Notes) { ColumnSpan = 2 },
						}));
				}
			}
		}

		/// <summary>
		/// Builds one row per radio service in CompareFrequencies order. Shading goes on stations
		/// with an even index; the index counts stations, not rows, so a qualifier row never shifts
		/// the alternation.
		/// </summary>
		public static List<TableRow> CreateFrequencyRows(Aerodrome airfield)
		{
			List<RadioStation> radioServices = new List<RadioStation>(airfield.RadioServices);
			radioServices.Sort(CompareFrequencies);

			List<TableRow> rows = new List<TableRow>();

			int index = 0;
			foreach(RadioStation radioService in radioServices)
			{
				string name = RadioService.GetCallsign(radioService);
				string frequency = RadioService.FormatFrequency(radioService.FrequencyMhz, false);

				rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(name),
						new TableCell(frequency) { HorizontalAlignment = TextHAlign.Right, Bold = true, FontSizeMultiplier = 1.1f },
					}) { Tag = radioService });

				if(index % 2 == 0)
					rows[rows.Count - 1].BackColor = Printing.AlternateRowColor;

				if(radioService.Qualifier.Length != 0)
				{
					rows.Add(new TableRow(new TableCell[]
					{
						new TableCell(radioService.Qualifier) { ColumnSpan = 2, FontSizeMultiplier = 0.9f },
					}));
					// The qualifier row copies the shading of the row just added so the two read
					// as one station.
					rows[rows.Count - 1].BackColor = rows[rows.Count - 2].BackColor;
				}

				index++;
			}

			return rows;
		}

		/// <summary>
		/// Orders by designator rank, then callsign, then qualifier, then frequency.
		/// </summary>
		public static int CompareFrequencies(RadioStation x, RadioStation y)
		{
			int compare = GetSortKeyFromFrequencyDesignator(x.Designation).CompareTo(GetSortKeyFromFrequencyDesignator(y.Designation));
			if(compare != 0)
				return compare;

			compare = x.Callsign.CompareTo(y.Callsign);
			if(compare != 0)
				return compare;

			compare = x.Qualifier.CompareTo(y.Qualifier);
			if(compare != 0)
				return compare;

			return x.FrequencyMhz.CompareTo(y.FrequencyMhz);
		}

		/// <summary>
		/// Ranks ATIS-type services first and radar last. For example, TWR ranks 3 and sorts before
		/// APP at 4. Any designator not listed gets 99 and sorts after all of them.
		/// </summary>
		private static int GetSortKeyFromFrequencyDesignator(string designator)
		{
			switch(designator)
			{
				case("ATIS"):
				case ("D-ATIS"):
					return -1;
				case ("GND"):
					return 0;
				case ("UNICOM"):
				case ("A/G"):
					return 1;
				case ("CTAF"):
				case ("A/A"):
					return 2;
				case ("TWR"):
					return 3;
				case ("APP"):
				case ("ARR"):
				case ("DEP"):
					return 4;
				case ("RAD"):
					return 5;
				default:
					return 99;
			}
		}

		private void AddFrequenciesTable(StackFlow stack)
		{
			List<TableRow> rows = CreateFrequencyRows(airfield);

			// The heading is inserted only when rows exist, so an airfield without radio services
			// adds no table.
			if(rows.Count != 0)
				rows.Insert(0, new TableRow(new TableCell[] { new TableCell("Frequencies", true) { ColumnSpan = 2 } }));

			if(rows.Count != 0)
				stack.Children.Add(new FlowPaginatedTable(rows, null, false));
		}

		/// <summary>
		/// Each parsed contact ends in ", ". AddContactInformation removes the trailing separator
		/// after all three lists have been added.
		/// </summary>
		private void AddContactMethodsToWrap(FlowWrap wrap, string contactMethods, string heading)
		{
			List<AirfieldContact> telephones = new List<AirfieldContact>(AirfieldContact.ParseContactList(contactMethods));
			if(telephones.Count == 0)
				return;

			wrap.AddHeading(heading);

			foreach(AirfieldContact telephone in telephones)
			{
				string tel = telephone.Contact;
				if(telephone.Description.Length != 0)
					tel += " (" + telephone.Description + ")";
				wrap.AddText(tel + ", ");
			}
		}

		private bool AddContactInformation(StackFlow parentStack)
		{
			FlowWrap wrap = new FlowWrap();
			AddContactMethodsToWrap(wrap, airfield.Telephone, LanguageStrings.LabelTelephone);
			AddContactMethodsToWrap(wrap, airfield.Email, "Email");
			AddContactMethodsToWrap(wrap, airfield.Url, "Website");

			// Trims the trailing ", " from the last contact. If nothing was added at all, wrap is
			// nulled so it is skipped below.
			if(wrap.Inlines.Count != 0)
			{
				string fuelText = ((FlowInline) wrap.Inlines[wrap.Inlines.Count - 1]).Text;
				fuelText = fuelText.Substring(0, fuelText.Length - 2);
				((FlowInline) wrap.Inlines[wrap.Inlines.Count - 1]).Text = fuelText;
			}
			else
			{
				wrap = null;
			}

			FlowWrap openingHours = null;
			string o = airfield.OpeningHours;
			if(o.Length != 0)
			{
				openingHours = FlowWrap.CreateInlineHeading("Opening Hours");
				// Splits the hours on CRLF and drops empty lines. A line wrapped in parentheses is
				// shown bold without them, so "(Summer)" becomes a bold "Summer".
				foreach(string date in o.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries))
				{
					if(date.StartsWith("(") && date.EndsWith(")"))
						openingHours.Inlines.Add(new FlowInline(date.Substring(1, date.Length - 2)) { Bold = true });
					else
						openingHours.AddText(date);
				}
			}

			if(wrap != null)
				parentStack.Children.Add(wrap);
			if(openingHours != null)
				parentStack.Children.Add(openingHours);

			// True when either block was added, which makes CreateFlowDocument follow them with a
			// rule.
			return wrap != null || openingHours != null;
		}

		private void AddPositionInformation(StackFlow result)
		{
			List<RadioAid> radioAids = this.GetVorDmesNearestTo(airfield.Position);

			// Populate table
			List<TableRow> rows = new List<TableRow>();
			// The table holds at most the three nearest VOR/DMEs; it is empty when none are found.
			for(int index = 0; index < Math.Min(radioAids.Count, 3); index++)
				rows.Add(this.CreateVorTableCells(airfield, radioAids[index]));

			GraphicsTable table = new GraphicsTable(rows.ToArray(), (int) ScaledRendering.MM(1), (int) ScaledRendering.MM(1));

			string positionAndMagvar = GetFriendlyAirfieldPositionOrNull(airfield, this.dataManager);
			string latitude = FormattingOptions.Default.FormatPosition(airfield.Position);

			// Add VAR
			MagneticDeclinationWarning declinationWarning;
			// Declination is computed for the current time at the airfield's position and
			// elevation. A negative value prints as west: -1.26 gives "(W1.3°)".
			float declination = this.dataManager.MagneticDeclination.CalculateDeclination(DateTime.Now, (float) airfield.Position.LatitudeInDegrees, (float) airfield.Position.LongitudeInDegrees, (float) airfield.GetElevation(this.dataManager.TerrainElevation), out declinationWarning);
			latitude += " (" + (declination < 0 ? "W" : "E") + Math.Abs(declination).ToString("f1") + "°)";

			string elevation = airfield.GetFriendlyElevation();

			List<FlowContentElement> descriptions = new List<FlowContentElement>();
			if(positionAndMagvar != null)
				descriptions.Add(new FlowParagraph(positionAndMagvar) { PaddingTop = (int) ScaledRendering.MM(1) });
			descriptions.Add(new FlowParagraph(latitude));
			descriptions.Add(new FlowParagraph(elevation));

			result.Children.Add(new FlowImageJustify(new FlowTable(table, true), descriptions));
		}

		/// <summary>
		/// Describes the airfield relative to the nearest qualifying town within 20, as distance,
		/// compass point and town name. Returns null when no town qualifies.
		/// </summary>
		public static string GetFriendlyAirfieldPositionOrNull(Aerodrome airfield, DataManager dataManager)
		{
			Town             nearest    = null;
			double           distLatLon = double.MaxValue;
			// Only towns that pass the importance filter are considered; the loop keeps the one
			// with the smallest great-circle distance.
			foreach (Town candidate in dataManager.WaypointManager.TownManager.FindWithin(airfield.Position, 20, delegate (Town t) { return t.Importance <= TownImportance.ShowBelow1Mil; }))
			{
				double dist = GreatCircle.CalculateDistance(candidate.Position, airfield.Position);
				if (dist < distLatLon)
				{
					nearest    = candidate;
					distLatLon = dist;
				}
			}

			if (nearest == null)
			{
				return null;
			}

			double bearing = GreatCircle.CalculateHeading(nearest.Position, airfield.Position);

			return FormattingOptions.Default.FormatDistance(distLatLon) + " " + BearingUtilities.GetCompassPoint(bearing) + " " + nearest.Name;
		}

		private TableRow CreateVorTableCells(Aerodrome airfield, RadioAid vor)
		{
			// Uses the same radial computation as the visual reporting point rows: the bearing
			// from the VOR minus its declination.
			double track = GreatCircle.CalculateHeading(vor.Position, airfield.Position) - vor.MagneticDeclination;

			return new TableRow(new TableCell[]{
				new TableCell(vor.Identifier),
				new TableCell(vor.Frequency.ToString("000.000")),
				new TableCell(FormattingOptions.Default.FormatAngle(track) + " / " + FormattingOptions.Default.FormatDistance(GreatCircle.CalculateDistance(vor.Position, airfield.Position), true)),
				new TableCell(MorseCode.GetMorseForRadioAidIdentifier(vor.Identifier).Replace("&nbsp;", " ")) { FontSizeMultiplier = 1.25f },
			});
		}

		/// <summary>
		/// Returns radio aids within 50 of the position, nearest first.
		/// </summary>
		private List<RadioAid> GetVorDmesNearestTo(EarthPosition position)
		{
			List<RadioAid> radios = new List<RadioAid>(dataManager.WaypointManager.RadioAidManager.FindWithin(position, 50));

			// Strip out the terminal radar, VORs and such
			for(int index = radios.Count - 1; index >= 0; index--)
			{
				// An aid is kept only if it is both a VOR and a DME; any aid missing either flag
				// is dropped.
				if(!radios[index].IsVor || !radios[index].IsDme)
					radios.RemoveAt(index);
			}
			// Distances are recomputed in every comparison; the sort places the nearest aid at
			// index 0, which callers use.
			radios.Sort(delegate(RadioAid s1, RadioAid s2) { return GreatCircle.CalculateDistance(s1.Position, position).CompareTo(GreatCircle.CalculateDistance(s2.Position, position)); });

			return radios;
		}
	}
}
