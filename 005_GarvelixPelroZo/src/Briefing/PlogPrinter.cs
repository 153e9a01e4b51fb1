using System;
using System.Collections.Generic;

using Garvelix.Aviation;
using Garvelix.Aviation.Managers;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;

using Lang = Garvelix.PelroZo.Properties.LanguageStrings;

using Color = System.Drawing.Color;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using PointF = System.Drawing.PointF;
using Font = System.Drawing.Font;
using Double = System.Double;

namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Describes a single communication or navigation frequency;
	/// </summary>
	internal class PlogFrequencyDetail
	{
		/// <summary>
		/// Instantiates a new PlogFrequencyDetail.
		/// </summary>
		public PlogFrequencyDetail ()
		{
		}

		/// <summary>
		/// Gets or sets the category under which this frequency belongs.
		/// </summary>
		public String Category { get; set; }
		/// <summary>
		/// Gets or sets the entity that owns the frequency.
		/// </summary>
		public Entity Entity { get; set; }
		/// <summary>
		/// Gets or sets the distance to this frequency's owner from the leg start or finish (whichever is closer), in nautical miles.
		/// </summary>
		public Double Distance { get; set; }
		/// <summary>
		/// Gets or sets the designation of the frequency's owner.
		/// </summary>
		public string Designation { get; set; }
		/// <summary>
		/// Gets or sets the callsign of the frequency.
		/// </summary>
		public String Callsign { get; set; }
		/// <summary>
		/// Gets or sets the formatted value of the frequency.
		/// </summary>
		public String FormattedFrequency { get; set; }
		/// <summary>
		/// Gets or sets the color to use when rendering the owner of this frequency. 
		/// </summary>
		public Color Color { get; set; }
		/// <summary>
		/// Gets or sets the formatted squawk for the frequency. (Gliding transponder codes only).
		/// </summary>
		public String FormattedSquawk { get; set; }
		/// <summary>
		/// Gets or sets the radio service from which this frequency detail came.
		/// </summary>
		public RadioService OriginalRadioService { get; set; }
	}

	/// <summary>
	/// Manages printing of PLOGs.
	/// </summary>
	internal class PlogPrinter : PelroZoPrintDocument
	{
		/// <summary>
		/// The planning services for a specific trip.
		/// </summary>
		private PlanningServices planningServices;

		/// <summary>
		/// The original PLOG generation options.
		/// </summary>
		private PlogGenerationOptions options;

		/// <summary>
		/// Built from scratch by CalculateNumberOfPages and again by DrawPage for page 0, so the
		/// drawn pages use the same layout that was counted.
		/// </summary>
		private FlowParentElement document;
		/// <summary>
		/// Set only in CalculateNumberOfPages; the row builders read its gathered frequencies, so
		/// pages must be counted before any page is drawn.
		/// </summary>
		private PlogPreparation pp;

		/// <summary>
		/// Instantiates a new PlogPrinter.
		/// </summary>
		public PlogPrinter (PlanningServices planningServices, PlogGenerationOptions plogOptions, DeviceLogin license, BriefingPackOptions printingOptions)
			: base (license, printingOptions)
		{
			this.planningServices = planningServices;
			this.options = plogOptions;
		}

		/// <summary>
		/// Calculates the number of pages required to print this document.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		/// <param name="availableSize">The available size for graphics.</param>
		/// <returns>The number of pages which would be required to print this document, at the current paper size.</returns>
		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			// A fresh preparation on every count picks up the current trip and the current SaveInk
			// setting.
			pp = new PlogPreparation(planningServices, null, options);
			pp.SaveInk = SaveInk;

			// Frequencies must be gathered before CreateFlowDocument, whose frequency tables read
			// them.
			pp.GatherFrequencies();

			Rectangle firstPageMarginBounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);
			// The title takes space only on the first page; later pages start from the same
			// rectangle but lose 3 mm at top and bottom instead of 1 mm at the bottom.
			Printing.AdjustRectangleForTitle(context, planningServices.DataManager, ref firstPageMarginBounds);
			Rectangle otherPagesMarginBounds = firstPageMarginBounds;

			firstPageMarginBounds.Height -= (int)ScaledRendering.MM(1);
			// Inflate with a negative value trims both edges, so these pages lose 6 mm of height
			// in all.
			otherPagesMarginBounds.Inflate(0, -(int)ScaledRendering.MM(3));

			document = CreateFlowDocument();
			// The layout callback must match the trimming in DrawPage, or the page count and the
			// drawn pages will break at different rows.
			return CalculateNumberOfPagesFromFlowDocument(context, document, delegate(int pageIndex) { return pageIndex == 0 ? firstPageMarginBounds : otherPagesMarginBounds; });
		}

		/// <summary>
		/// Draws the specified page to the specified drawing context.
		/// </summary>
		/// <param name="context">The drawing context.</param>
		/// <param name="pageNumber">The page number to draw.</param>
		/// <param name="bounds">The page bounds.</param>
		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// A new document for page 0 restarts the flow, so a second print pass begins again
			// from the first row.
			if (pageNumber == 0)
			{
				document = CreateFlowDocument();
			}

			// The title is placed at the local flight centre when one is known, otherwise at the
			// start of the selected journey.
			var printingMode = planningServices.LocalFlightCentre != EarthPosition.Unknown ? planningServices.LocalFlightCentre : planningServices.Trip.SelectedJourney.Start.Position;
			Printing.DrawTitle(context, planningServices.DataManager, ref bounds, Printing.GetPrintedJourneyTitle(planningServices), "PLOG", SaveInk, printingMode);
			// These trims must stay the same as the margin bounds used in CalculateNumberOfPages.
			if (pageNumber == 0)
			{
				bounds.Height -= (int)ScaledRendering.MM(1);
			}
			else
			{
				bounds.Inflate(0, -(int)ScaledRendering.MM(3));
			}

			DrawPageFromFlowDocument(context, document, ref bounds);

			// Ruled note lines every 8 mm fill the space below the flowed content;
			// DrawPageFromFlowDocument takes bounds by ref, and the lines start one gap below its
			// top.
			int gap = (int)ScaledRendering.MM(8);
			PelroZoPen pen = new PelroZoPen(ColorUtility.FromArgb(160, 160, 160), 1);
			for (int y = bounds.Y + gap; y < bounds.Bottom - gap; y += gap)
			{
				context.DrawLine(pen, new PointF(bounds.X, y), new PointF(bounds.Right, y));
			}
		}

		/// <summary>
		/// Creates a flow document which can be drawn.
		/// </summary>
		/// <returns>The flow document.</returns>
		private FlowParentElement CreateFlowDocument()
		{
			StackFlow result = new StackFlow();

			AddHeader(result);

			result.Children.Add(new FlowSpacer((int)ScaledRendering.MM(2)));

			// A journey with no legs has no waypoint table at all.
			if (planningServices.Trip.SelectedJourney.Legs.Count > 0)
			{
				AddWaypoints(result);
			}

			if (options.ShowFrequencies)
			{
				AddCommunicationFrequencies(result);

				// The rule separates the two column flows of communication and navigation
				// frequencies.
				result.Children.Add(new FlowRule());

				AddNavigationFrequencies(result);
			}

			return result;
		}

		/// <summary>
		/// Adds navigation frequency information.
		/// </summary>
		/// <param name="result">The flow document to which to add this information.</param>
		private void AddNavigationFrequencies(StackFlow result)
		{
			StackFlow navigationStack = new StackFlow();
			TableRow[] rows = CreateNavigationFrequencyRows(pp);

			TableColumn[] columns = new TableColumn[]
							{
								new TableColumn(),
								new TableColumn(){AllowShrink = true},
								new TableColumn(){AllowShrink = true},
								new TableColumn(),
							};

			navigationStack.Children.Add(new FlowPaginatedTable(new List<TableRow>(rows), columns, false));
			// Each frequency table is flowed into columns 60 mm wide.
			result.Children.Add(new ColumnFlow(navigationStack, (int)ScaledRendering.MM(60), Printing.ItemSpacingPixels));
		}

		/// <summary>
		/// Creates the rows of a table containing the radio aid details (icon, designation, audible identifier, frequency).
		/// </summary>
		/// <param name="pp">A PlogPreparation object.</param>
		/// <returns>The rows of the table.</returns>
		private static TableRow[] CreateNavigationFrequencyRows(PlogPreparation pp)
		{
			List<TableRow> rows = new List<TableRow>();

			for (int i = 0; i < pp.RadioAidFrequencies.Count; i++)
			{
				PlogFrequencyDetail freq = pp.RadioAidFrequencies[i];
				// The icon cell's custom draw casts this tag to Waypoint, and the Identifier below
				// is read from ra, so every radio aid frequency is expected to belong to a
				// RadioAid.
				RadioAid ra = freq.Entity as RadioAid;

				TableCell icon = new TableCell(string.Empty)
				{
					Tag = ra,
					MinWidth = (int)ScaledRendering.MM(7f),
					CustomDraw = CustomDrawWaypoint
				};

				// Parts split by '/' go on separate lines to keep the column narrow; the Morse
				// identifier below is split the same way.
				TableCell name = new TableCell(freq.Designation.Replace("/", Environment.NewLine));
				TableCell audible = new TableCell(MorseCode.GetMorseForRadioAidIdentifier(ra.Identifier).Replace("/", Environment.NewLine));
				TableCell frequency = new TableCell(freq.FormattedFrequency)
				{
					HorizontalAlignment = TextHAlign.Right,
				};

				rows.Add(new TableRow(new TableCell[] { icon, name, audible, frequency }));
			}

			return rows.ToArray();
		}

		/// <summary>
		/// Draws the waypoint icon for a cell within the navigation frequency table.
		/// </summary>
		/// <param name="sender">The cell to draw.</param>
		/// <param name="context">The drawing context to which to draw.</param>
		/// <param name="bounds">The bounds within which to draw.</param>
		/// <param name="font">The font with which to draw.</param>
		/// <param name="horizontalPadding">The current horizontal padding being applied.</param>
		/// <param name="verticalPadding">The current vertical padding being applied.</param>
		private static void CustomDrawWaypoint(TableCell sender, DrawingContext context, Rectangle bounds, Font font, int horizontalPadding, int verticalPadding)
		{
			Waypoint item = (Waypoint)sender.Tag;
			bounds.Inflate(-horizontalPadding, -verticalPadding);

			// The icon is drawn as a square of the smaller side, centred in the padded cell.
			int size = Math.Min(bounds.Width, bounds.Height);
			SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, item, new Rectangle(bounds.X + (bounds.Width / 2) - (size / 2), bounds.Y + (bounds.Height / 2) - (size / 2), size, size), ChartRenderer.Current);
		}

		/// <summary>
		/// Adds communication frequency information.
		/// </summary>
		/// <param name="result">The flow document to which to add this information.</param>
		private void AddCommunicationFrequencies(StackFlow result)
		{
			StackFlow communicationStack = new StackFlow();
			TableRow[] rows = CreateCommunicationFrequencyRows(pp);
			TableColumn[] columns = new TableColumn[]
										{
											new TableColumn(){AllowShrink = true},
											new TableColumn(),
										};

			communicationStack.Children.Add(new FlowPaginatedTable(new List<TableRow>(rows), columns, false));
			result.Children.Add(new ColumnFlow(communicationStack, (int)ScaledRendering.MM(60), Printing.ItemSpacingPixels));
		}

		/// <summary>
		/// Creates the rows of a table containing the planned communication frequencies, grouped by category.
		/// </summary>
		/// <param name="pp">A PlogPreparation object.</param>
		/// <returns>The rows of the table.</returns>
		private static TableRow[] CreateCommunicationFrequencyRows(PlogPreparation pp)
		{
			List<TableRow> rows = new List<TableRow>();

			// Rows arrive in category order; a heading row spanning both columns is added whenever
			// the category changes from the previous row.
			String lastCategory = String.Empty;
			foreach (PlogFrequencyDetail freq in pp.AllPlannedFrequencies)
			{
				if (freq.Category != lastCategory)
				{
					rows.Add(new TableRow(new TableCell[] { new TableCell(freq.Category) { Bold = true, BackColor = PlogPreparation.GetFrequencyCategoryColor(freq.Entity), ColumnSpan = 2 } }));
					lastCategory = freq.Category;
				}

				TableCell callsign = new TableCell(freq.Callsign);
				TableCell frequency = new TableCell(freq.FormattedFrequency)
				{
					HorizontalAlignment = TextHAlign.Right,
				};

				rows.Add(new TableRow(new TableCell[] { callsign, frequency }));

				// A squawk row is added only for frequencies that carry a formatted squawk.
				if (freq.FormattedSquawk != null)
				{
					rows.Add(new TableRow(new TableCell[] { new TableCell("Squawk"), new TableCell(freq.FormattedSquawk) { HorizontalAlignment = TextHAlign.Right } }));
				}
			}

			return rows.ToArray();
		}

		/// <summary>
		/// Adds waypoint information.
		/// </summary>
		/// <param name="result">The flow document to which to add this information.</param>
		private void AddWaypoints(StackFlow result)
		{
			FlowPaginatedTable ft = new FlowPaginatedTable(new List<TableRow>(CreateWaypointRows(pp)), null, false);
			ft.RowDividerColor = ColorUtility.FromArgb(230, 230, 230);

			result.Children.Add(ft);
		}

		/// <summary>
		/// Creates the rows of a table containing the route legs, with custom drawing for the waypoint and ETA/ATA cells.
		/// </summary>
		/// <param name="pp">A PlogPreparation object.</param>
		/// <returns>The rows of the table.</returns>
		private TableRow[] CreateWaypointRows(PlogPreparation pp)
		{
			TableRow[] rows = pp.CreateWaypointCells(true, true);

			// ETA/ATA columns are detected by the header text of the second-last column of the
			// first row.
			bool hasEtaAta = rows.Length > 0 && rows[0].Cells[rows[0].Cells.Length - 2].Text == "ETA";

			// The first and last rows are skipped; they are handled as header and footer rows
			// here.
			for (int i = 1; i < rows.Length - 1; i++)
			{
				TableCell[] cells = rows[i].Cells;
				// Two-cell rows whose second cell spans columns are treated as spanning rows and
				// keep default drawing; all other rows are leg rows.
				if (cells.Length != 2 || cells[1].ColumnSpan == 1)
				{
					Object tag = cells[0].Tag;
					// The tag is repacked as [text, leg, DataManager], the layout DrawWaypointCell
					// unpacks by index; the leg tag must be a RhumbLineLeg.
					cells[0].Tag = new object[] { cells[0].Text, tag, planningServices.DataManager };
					RhumbLineLeg leg = (RhumbLineLeg)tag;
					cells[0].CustomDraw = DrawWaypointCell;
					cells[0].CustomDrawDefaults = false;

					if (hasEtaAta)
					{
						// Only the edges are drawn, so the ETA and ATA boxes stand out as write-in
						// columns.
						cells[cells.Length - 2].CustomDraw = DrawEtaAtaCellBorders;
						cells[cells.Length - 1].CustomDraw = DrawEtaAtaCellBorders;
					}
				}
			}

			return rows;
		}

		/// <summary>
		/// Draws the left and right edges of an ETA or ATA cell.
		/// </summary>
		/// <param name="sender">The cell being drawn.</param>
		/// <param name="context">The drawing context.</param>
		/// <param name="cellBounds">The cell bounds.</param>
		/// <param name="font">The font.</param>
		/// <param name="horizontalPadding">The horizontal padding.</param>
		/// <param name="verticalPadding">The vertical padding.</param>
		private void DrawEtaAtaCellBorders(TableCell sender, DrawingContext context, Rectangle cellBounds, Font font, int horizontalPadding, int verticalPadding)
		{
			PelroZoPen pen = new PelroZoPen(ColorUtility.Black, ScaledRendering.MM(0.5f));
			context.DrawLine(pen, new PointF(cellBounds.X, cellBounds.Y), new PointF(cellBounds.X, cellBounds.Bottom));
			context.DrawLine(pen, new PointF(cellBounds.Right, cellBounds.Y), new PointF(cellBounds.Right, cellBounds.Bottom));
		}

		/// <summary>
		/// Creates a label to represent the turningpoint.
		/// </summary>
		/// <param name="waypointManager">Waypoint Manager to use.</param>
		/// <param name="turningpoint">The turningpoint for which to create the label.</param>
		/// <param name="waypoint">The waypoint (if any) the turningpoint is resolved to.</param>
		/// <returns>A label for the turningpoint.</returns>
		private static PelroZoLabel CreateLabelForTurningpoint(WaypointManager waypointManager, Turningpoint turningpoint, out Waypoint waypoint)
		{
			// Null means no waypoint at or near the position, and the label falls back to a plain
			// turningpoint label.
			waypoint = waypointManager.ResolveOrFindCloseWaypoint(turningpoint.Position);
			return (waypoint == null)
				? PlogPreparation.CreateLabelForTurningpointNotOnWaypoint(turningpoint)
				: PlogPreparation.CreateWaypointLabel(waypoint);
		}

		/// <summary>
		/// Draws the waypoint cell's contents.
		/// </summary>
		/// <param name="sender">The cell being drawn.</param>
		/// <param name="context">The drawing context.</param>
		/// <param name="cellBounds">The cell bounds.</param>
		/// <param name="font">The font.</param>
		/// <param name="horizontalPadding">The horizontal padding.</param>
		/// <param name="verticalPadding">The vertical padding.</param>
		public static void DrawWaypointCell(TableCell sender, DrawingContext context, Rectangle cellBounds, Font font, int horizontalPadding, int verticalPadding)
		{
			cellBounds.Inflate(-horizontalPadding, 0);
			Object[] tag = (Object[])sender.Tag;
			DataManager dataManager = (DataManager)tag[2];

			using (Font smallFont = FontSizing.CreateFontVariant(font, false, false, 0.8f))
			{
				RhumbLineLeg leg = (RhumbLineLeg)tag[1];
				int radius = (int)ScaledRendering.MM(5f);

				Waypoint startWaypoint;
				PelroZoLabel startLabel = CreateLabelForTurningpoint(dataManager.WaypointManager, leg.Start, out startWaypoint);

				// The start label uses the smaller font and sits above the finish label; the pair
				// is centred vertically in the cell.
				Size startSize = context.MeasureText(startLabel.Text, smallFont);
				Waypoint finishWaypoint;
				PelroZoLabel finishLabel = CreateLabelForTurningpoint(dataManager.WaypointManager, leg.Finish, out finishWaypoint);
				Size finishSize = context.MeasureText(finishLabel.Text, font);
				// The finish row is at least as tall as the icon, 5 mm.
				finishSize.Height = Math.Max(finishSize.Height, radius);

				Rectangle startBounds = new Rectangle(cellBounds.X, cellBounds.Y + (cellBounds.Height / 2) - ((startSize.Height + finishSize.Height) / 2), cellBounds.Width, startSize.Height);
				Rectangle finishBounds = new Rectangle(cellBounds.X, startBounds.Bottom, cellBounds.Width, finishSize.Height);

				context.DrawText(startLabel.Text, smallFont, startBounds, TextHAlign.Left, TextVAlign.Middle, false, ColorUtility.Black, ColorUtility.Transparent);

				SpotEntityRendering.DrawScaledWaypointIconInsideBounds(context, finishWaypoint, new Rectangle(finishBounds.X + (int)ScaledRendering.MM(1), finishBounds.Y + (finishBounds.Height / 2) - (radius / 2), radius, radius), ChartRenderer.Current);
				// Text is moved right by the icon width plus 1 mm on each side, 7 mm in all.
				finishBounds.X += radius + (int)ScaledRendering.MM(1) * 2;
				finishBounds.Width -= radius + (int)ScaledRendering.MM(1) * 2;

				context.DrawText(finishLabel.Text, font, finishBounds, TextHAlign.Left, TextVAlign.Middle, false, finishLabel.ForeColor, ColorUtility.Transparent);
			}
		}

		/// <summary>
		/// Adds briefing header information.
		/// </summary>
		/// <param name="result">The flow document to which to add the header information.</param>
		private void AddHeader(StackFlow result)
		{
			List<FlowContentElement> headerInlines = new List<FlowContentElement>();

			Journey selectedFlight = planningServices.Trip.SelectedJourney;
			GraphicsTable graphicsTable = CreateFuelBoxes();

			if (selectedFlight.Trip.Aircraft.Registration.Length > 0)
			{
				string registration = selectedFlight.Trip.Aircraft.Registration;
				if (selectedFlight.Trip.Aircraft.Type.Length > 0)
				{
					registration += " (" + selectedFlight.Trip.Aircraft.Type + ")";
				}

				headerInlines.Add(FlowWrap.CreateInlineHeading(Lang.LabelAircraft, registration));
			}

			string pilotName = planningServices.GetPilotName();
			if (pilotName != null && pilotName.Length > 0)
			{
				headerInlines.Add(FlowWrap.CreateInlineHeading(Lang.LabelPilot, pilotName));
			}

			// Fuel lines need the fuel plan option, computed fuel results and an aircraft with
			// fuel tanks.
			if (options.ShowFuelPlan && selectedFlight.WeightBalanceFuel.FuelResults != null && selectedFlight.Trip.Aircraft.HasFuelTanks)
			{
				FlowWrap fuelInlines = new FlowWrap();

				// The required-fuel figure is shown only when the flight has legs.
				if (selectedFlight.Legs.Count > 0)
				{
					fuelInlines.AddHeadingValue(Lang.LabelFuelRequired, selectedFlight.Trip.Aircraft.FormatFuel(selectedFlight.WeightBalanceFuel.FuelResults.MinimumFuel));
				}

				fuelInlines.AddHeading(Lang.LabelFuelPlanned);
				double plannedFuel, incompleteTankFuel;
				plannedFuel = selectedFlight.WeightBalanceFuel.GetTotalPlannedFuel(out incompleteTankFuel);
				fuelInlines.AddText(selectedFlight.Trip.Aircraft.FormatFuel(plannedFuel));

				// The planned figure is shown in bold red when its usable part (the out value) is
				// below the minimum required.
				if (incompleteTankFuel < selectedFlight.WeightBalanceFuel.FuelResults.MinimumFuel)
				{
					((FlowInline)fuelInlines.Inlines[fuelInlines.Inlines.Count - 1]).ForeColor = ColorUtility.Red;
					((FlowInline)fuelInlines.Inlines[fuelInlines.Inlines.Count - 1]).Bold = true;
				}

				fuelInlines.AddHeading(Lang.LabelEndurance);
				TimeSpan endurance = WeightBalanceFuel.CalculateEndurance(selectedFlight.CruiseProfile, plannedFuel, selectedFlight.Level, selectedFlight.WeightBalanceFuel.FuelResults);
				fuelInlines.AddText(FormattingOptions.Default.FormatTimeSpan(endurance));

				headerInlines.Add(fuelInlines);
			}

			// MinValue means no takeoff time is set; then neither the takeoff nor the landing time
			// is shown.
			if (selectedFlight.TakeoffTime != DateTime.MinValue)
			{
				headerInlines.Add(FlowWrap.CreateInlineHeading(Lang.LabelTime, FormattingOptions.Default.FormatDateTime(selectedFlight.TakeoffTime, false)));
				// Landing time is the takeoff time plus the total time of the flight.
				headerInlines.Add(FlowWrap.CreateInlineHeading(Lang.LabelLandingAt, FormattingOptions.Default.FormatDateTime(selectedFlight.TakeoffTime + selectedFlight.TotalTime, false)));
			}

			result.Children.Add(new FlowImageJustify(new FlowTable(graphicsTable, false), headerInlines));
		}

		/// <summary>
		/// Creates the graphics table which renders the fuel boxes on the briefing.
		/// </summary>
		/// <returns>A complete GraphicsTable containing the controls.</returns>
		private GraphicsTable CreateFuelBoxes()
		{
			List<TableRow> rows = new List<TableRow>();

			// The blank cells hold eight spaces so that the pilot has room to write in the times.
			String spaces = new string(' ', 8);

			TableCell startup1, startup2;
			TableCell takeoff1, takeoff2;
			TableCell brakesOn1, brakesOn2;

			startup1 = new TableCell("Startup");
			// The 12 mm minimum width is set on the first column of write-in boxes and copied to
			// the second.
			startup2 = new TableCell(spaces) { MinWidth = ((int)ScaledRendering.MM(12)) };
			rows.Add(new TableRow(new TableCell[] { startup1, startup2, new TableCell("Brakes Off"), new TableCell(spaces) { MinWidth = startup2.MinWidth } }));

			takeoff1 = new TableCell("Takeoff");
			takeoff2 = new TableCell(spaces);
			rows.Add(new TableRow(new TableCell[] { takeoff1, takeoff2, new TableCell("Landing"), new TableCell(spaces) }));

			brakesOn1 = new TableCell("Brakes On");
			brakesOn2 = new TableCell(spaces);
			rows.Add(new TableRow(new TableCell[] { brakesOn1, brakesOn2, new TableCell("Shutdown"), new TableCell(spaces) }));

			GraphicsTable graphicsTable = new GraphicsTable(rows.ToArray(), (int)ScaledRendering.MM(1), (int)ScaledRendering.MM(1));
			graphicsTable.BorderColor = ColorUtility.Gray;
			graphicsTable.RowDividerColor = ColorUtility.FromArgb(190, 190, 190);
			graphicsTable.ColumnDividerColor = graphicsTable.RowDividerColor;

			return graphicsTable;
		}
	}
}
