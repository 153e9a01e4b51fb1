/*
 * Prints the fuel and weight-and-balance pages for the trip's selected journey. A flow document
 * stacks a fuel table, a weight-and-balance heading, envelope warnings, and a weight-and-balance
 * table. For Standard and Helicopter types it adds an explanatory paragraph and the envelope
 * graph. CalculateNumberOfPages shrinks the page for the title and a 2 mm margin, builds the
 * document and counts pages. DrawPage rebuilds the document on page 0, draws the title, applies
 * the same margin and draws the page's share. The table builders are public static, so they can be
 * called without a print document.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using Garvelix.Aviation;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Briefing
{
	class WeightBalancePrintDocument : SkyDemonPrintDocument
	{
		PlanningServices planningServices;
		/// <summary>
		/// Set by CalculateNumberOfPages and rebuilt at page 0. Later pages draw from it, so
		/// DrawPage for a page above 0 needs one of those calls first.
		/// </summary>
		FlowParentElement document;

		public WeightBalancePrintDocument(PlanningServices planningServices, DeviceLogin license, BriefingPackOptions printingOptions) : base(license, printingOptions)
		{
			this.planningServices = planningServices;
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			Rectangle bounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);

			Printing.AdjustRectangleForTitle(context, planningServices.DataManager, ref bounds);
			// A negative Inflate takes 2 mm off both top and bottom. DrawPage applies the same
			// reduction, which keeps the page count in step with drawing.
			bounds.Inflate(0, -(int)ScaledRendering.MM(2));

			document = CreateFlowDocument();

			return CalculateNumberOfPagesFromFlowDocument(context, document, bounds);
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			// Each drawing pass starts from a new document rather than the one used for counting.
			if (pageNumber == 0)
			{
				document = CreateFlowDocument();
			}

			// DrawTitle takes bounds by ref, and the area left afterwards goes to the flow
			// document. The page count assumes this matches the space AdjustRectangleForTitle
			// reserved.
			Printing.DrawTitle(context, planningServices.DataManager, ref bounds, Printing.GetPrintedJourneyTitle(planningServices), LanguageStrings.HeadingFuelWeightBalance, this.SaveInk, global::Garvelix.Mapping.EarthPosition.Unknown);

			bounds.Inflate(0, -(int)ScaledRendering.MM(2));

			DrawPageFromFlowDocument(context, document, ref bounds);
		}

		/// <summary>
		/// Flow element that prints the weight and centre-of-gravity envelope graph as one block.
		/// </summary>
		private class WeightBalanceGraphFlow : FlowParentElement
		{
			Journey journey;

			public WeightBalanceGraphFlow(Journey journey)
			{
				this.journey = journey;
			}

			/// <summary>
			/// Static, so the 60 mm in pixels is computed once, when the type is initialised.
			/// </summary>
			private static int REQUIREDHEIGHT = (int)ScaledRendering.MM(60);

			// The graph is one item that is never split: the full width by the 60 mm it needs.
			public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
			{
				return new Size[] { new Size(availableWidth, REQUIREDHEIGHT) };
			}

			public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
			{
				// If even a whole page (originalBounds) is under 60 mm, the graph can never fit
				// and Aborted is returned. Otherwise MorePages moves it to the next page: for
				// example, 40 mm left on a 250 mm page.
				if (bounds.Height < REQUIREDHEIGHT)
				{
					if (originalBounds.Height < REQUIREDHEIGHT)
					{
						return Drawing.DrawResult.Aborted;
					}
					else
					{
						return Drawing.DrawResult.MorePages;
					}
				}

				// A skipDrawing pass still reports Complete, only without painting.
				if (!skipDrawing)
				{
					// The graph uses moment axes when the aircraft's envelope type is Moment.
					DrawEnvelopeGraph(context, baseFont, bounds, journey.Trip.Aircraft.WeightCogEnvelope, (journey.Trip.Aircraft.EnvelopeType == CGEnvelopeType.Moment), journey.WeightBalanceFuel.Results);
				}

				return DrawResult.Complete;
			}

			private void DrawEnvelopeGraph(DrawingContext context, Font baseFont, Rectangle graphBounds, List<System.Collections.Generic.KeyValuePair<double, double>> list, bool makeMoment, WeightAndBalanceResults results)
			{
				// Save and Restore bracket the clip, so the clip applies only to the graph.
				context.Save();

				context.ClipToRect(graphBounds);

				EnvelopeDrawing.DrawEnvelopeGraph(context, list, graphBounds, results, baseFont, true, makeMoment, 96);

				context.Restore();
			}
		}

		public static List<TableRow> CreateFuelTable(Journey journey)
		{
			List<TableRow> rows = new List<Drawing.TableRow>();
			// Taxi, landing, contingency and minimum rows pass TimeSpan.Zero, which leaves their
			// time cell blank.
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelTaxiTakeoff, TimeSpan.Zero, journey.WeightBalanceFuel.FuelResults.TaxiFuel));
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.HeadingEnroute, journey.TotalTime, journey.WeightBalanceFuel.FuelResults.CruiseFuel));
			if (journey.HasAlternate)
			{
				// A diversion row exists only with an alternate; its time comes from the alternate
				// route's data.
				rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelDiversion, journey.GetRouteSimpleData(journey.Alternate).Time, journey.WeightBalanceFuel.FuelResults.DiversionFuel));
			}
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelHoldingTime, TimeSpan.FromMinutes(journey.Trip.Aircraft.HoldingMinutes), journey.WeightBalanceFuel.FuelResults.HoldingFuel));
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelLanding, TimeSpan.Zero, journey.WeightBalanceFuel.FuelResults.LandingFuel));
			// The trailing colon is trimmed before the suffix is appended. "p0" formats the
			// multiplier as a whole percentage in the current culture: 0.1 gives 10 %.
			rows.Add(CreateFuelAmountRow(journey, TrimColon(LanguageStrings.LabelContingency) + " (" + journey.Trip.Aircraft.FuelContingencyMultiplier.ToString("p0") + ")", TimeSpan.Zero, journey.WeightBalanceFuel.FuelResults.ContingencyFuel));
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelFinalReserve, TimeSpan.FromMinutes(journey.Trip.Aircraft.FinalReserveMinutes), journey.WeightBalanceFuel.FuelResults.FinalReserveFuel));
			rows.Add(CreateFuelAmountRow(journey, "Minimum", TimeSpan.Zero, journey.WeightBalanceFuel.FuelResults.MinimumFuel));

			double fuel, extraFuel;
			// extraFuel receives the usable part of the planned fuel, which this table does not
			// show.
			fuel = journey.WeightBalanceFuel.GetTotalPlannedFuel(out extraFuel);
			// Endurance for the planned fuel comes from the cruise profile, the level and the fuel
			// results.
			var endurance = WeightBalanceFuel.CalculateEndurance(journey.CruiseProfile, fuel, journey.Level, journey.WeightBalanceFuel.FuelResults);
			rows.Add(CreateFuelAmountRow(journey, LanguageStrings.LabelPlanned, endurance, fuel));
			// Only the final planned-fuel row is set in bold.
			foreach (var cell in rows[rows.Count - 1].Cells)
			{
				cell.Bold = true;
			}

			return rows;
		}

		/// <summary>
		/// Removes at most one trailing colon.
		/// </summary>
		private static string TrimColon(string label) { if (label.EndsWith(":")) { return label.Substring(0, label.Length - 1); } else { return label; } }

		private static TableRow CreateFuelAmountRow(Journey journey, string label, TimeSpan time, double amount)
		{
			label = TrimColon(label);
			// Cells are label, time and fuel. The time is blank for zero, so a holding row with
			// zero HoldingMinutes also shows no time.
			return new TableRow(new List<TableCell>() {
				new TableCell(label),
				new TableCell(time == TimeSpan.Zero ? string.Empty : Garvelix.Aviation.FormattingOptions.Default.FormatTimeSpan(time, false)),
				new TableCell(journey.Trip.Aircraft.FormatFuel(amount, true))
			}.ToArray());
		}

		public static List<TableRow> CreateWeightBalanceTable(Journey journey)
		{
			List<TableRow> rows = new List<TableRow>();
			// The header and entry rows use the same type checks, so their column counts match.
			rows.Add(CreateWBHeaderRows(journey.Trip.Aircraft.WeightBalanceType));
			foreach (Garvelix.Aviation.WeightBalanceCalculationEntry entry in journey.WeightBalanceFuel.Results.Startup.Entries)
			{
				rows.Add(CreateWBEntryRow(entry, journey.Trip.Aircraft.WeightBalanceType));
			}
			// The startup total is appended last and is the row made bold below.
			rows.Add(CreateWBEntryRow(journey.WeightBalanceFuel.Results.Startup.Total, journey.Trip.Aircraft.WeightBalanceType));
			foreach (var cell in rows[rows.Count - 1].Cells)
			{
				cell.Bold = true;
			}
			return rows;
		}

		private static TableRow CreateWBHeaderRows(WeightBalanceType model)
		{
			List<TableCell> cells = new List<TableCell>();
			cells.Add(new TableCell(string.Empty, true));
			cells.Add(new TableCell("Weight", true));
			// Standard and Helicopter add longitudinal arm and moment, and Helicopter also adds
			// lateral columns. Other types get only name and weight: 2, 4 or 6 columns.
			if (model == Garvelix.Aviation.WeightBalanceType.Standard || model == Garvelix.Aviation.WeightBalanceType.Helicopter)
			{
				cells.Add(new TableCell("Arm (lon)", true));
				cells.Add(new TableCell("Mom (lon)", true));
			}
			if (model == Garvelix.Aviation.WeightBalanceType.Helicopter)
			{
				cells.Add(new TableCell("Arm (lat)", true));
				cells.Add(new TableCell("Mom (lat)", true));
			}

			return new TableRow(cells.ToArray());
		}

		private static TableRow CreateWBEntryRow(WeightBalanceCalculationEntry entry, WeightBalanceType model)
		{
			List<TableCell> cells = new List<TableCell>();
			cells.Add(new TableCell(entry.Name));
			cells.Add(new TableCell(Garvelix.Aviation.FormattingOptions.Default.FormatMass(entry.Weight)));
			if (model == Garvelix.Aviation.WeightBalanceType.Standard || model == Garvelix.Aviation.WeightBalanceType.Helicopter)
			{
				cells.Add(new TableCell(entry.ArmLon.ToString("f2")));
				// Moments go through ConvertMass and print with no decimals. Arms print with two
				// decimals, unconverted.
				cells.Add(new TableCell(Garvelix.Aviation.FormattingOptions.Default.ConvertMass(entry.MomentLon).ToString("f0")));
			}
			if (model == Garvelix.Aviation.WeightBalanceType.Helicopter)
			{
				cells.Add(new TableCell(entry.ArmLat.ToString("f2")));
				cells.Add(new TableCell(Garvelix.Aviation.FormattingOptions.Default.ConvertMass(entry.MomentLat).ToString("f0")));
			}
			return new TableRow(cells.ToArray());
		}

		private FlowParentElement CreateFlowDocument()
		{
			// Children stack top to bottom in the order they are added.
			StackFlow doc = new StackFlow();
			Journey journey = planningServices.Trip.SelectedJourney;

			doc.Children.Add(new FlowHeading(LanguageStrings.HeadingFuel) { PaddingTop = 0 });
			FlowPaginatedTable fuelTable = new FlowPaginatedTable(CreateFuelTable(journey));
			// The fuel table sits in a 60 mm column; the weight-and-balance table below gets 100
			// mm.
			doc.Children.Add(new ColumnFlow(new StackFlow(fuelTable), (int)ScaledRendering.MM(60), Printing.ItemSpacingPixels));

			doc.Children.Add(new FlowHeading(LanguageStrings.HeadingWeightAndBalance) { PaddingTop = (int)ScaledRendering.MM(3), PaddingBottom = (int)ScaledRendering.MM(2) });
			// Longitudinal and lateral limit breaches each get their own warning line, so both can
			// appear.
			if (!journey.WeightBalanceFuel.Results.AllLongitudinalWithinLimits)
			{
				doc.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1),
					LanguageStrings.NoticeWeightBalanceEnvelope));
			}
			if (!journey.WeightBalanceFuel.Results.AllLateralWithinLimits)
			{
				doc.Children.Add(new FlowImageParagraph(PelroZoGraphicResources.WarningImage, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1),
					LanguageStrings.NoticeWeightBalanceEnvelopeLateral));
			}
			FlowPaginatedTable weightBalanceTable = new FlowPaginatedTable(CreateWeightBalanceTable(journey));
			doc.Children.Add(new ColumnFlow(new StackFlow(weightBalanceTable), (int)ScaledRendering.MM(100), Printing.ItemSpacingPixels) { MarginBottom = (int)ScaledRendering.MM(2) });
			// The same type test as the table columns decides whether the paragraph and graph are
			// printed.
			if (journey.Trip.Aircraft.WeightBalanceType == Garvelix.Aviation.WeightBalanceType.Standard || journey.Trip.Aircraft.WeightBalanceType == Garvelix.Aviation.WeightBalanceType.Helicopter)
			{
				doc.Children.Add(new FlowParagraph(LanguageStrings.HelpWeightBalanceTakeoffFigures));
				doc.Children.Add(new WeightBalanceGraphFlow(journey));

			}

			return doc;
		}

	}
}
