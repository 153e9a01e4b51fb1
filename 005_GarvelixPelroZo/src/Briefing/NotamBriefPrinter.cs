/*
 * Prints a NOTAM brief as paged, multi-column output. CreateFlowDocument builds a brief, either
 * for an area around the local flight centre or along the selected journey. It turns the warnings,
 * category headings and NOTAM texts into flow elements and wraps them in 80mm columns.
 * CalculateNumberOfPages builds and measures this document, and DrawPage rebuilds it at page 0 and
 * draws each page beneath a title. Hidden NOTAMs print in gray.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	class NotamBriefPrinter : SkyDemonPrintDocument
	{
		PlanningServices planningServices;
		NotamDownloadManager notamDownloadManager;
		NotamBriefingOptions notamOptions;
		/// <summary>
		/// Built in CalculateNumberOfPages and rebuilt at page 0 of DrawPage; later pages draw from
		/// the same instance.
		/// </summary>
		FlowParentElement document;

		public NotamBriefPrinter(PlanningServices planningServices, NotamDownloadManager notamDownloadManager, NotamBriefingOptions notamOptions, DeviceLogin license, BriefingPackOptions printingOptions)
			: base(license, printingOptions)
		{
			this.planningServices = planningServices;
			this.notamDownloadManager = notamDownloadManager;
			this.notamOptions = notamOptions;
		}

		public override int CalculateNumberOfPages(DrawingContext context, Size availableSize)
		{
			// Reserves the spacing that DrawPage takes away after the title, so the page count
			// agrees with what is drawn.
			availableSize.Height -= Printing.ItemSpacingPixels * 2;

			Rectangle bounds = new Rectangle(0, 0, availableSize.Width, availableSize.Height);

			// Takes the title's height out of the bounds, so the measured area matches the space
			// left under the title when drawing.
			Printing.AdjustRectangleForTitle(context, planningServices.DataManager, ref bounds);

			document = CreateFlowDocument();

			return CalculateNumberOfPagesFromFlowDocument(context, document, bounds);
		}

		protected override void DrawPage(DrawingContext context, int pageNumber, Rectangle bounds)
		{
			if (pageNumber == 0)
			{
				// Rebuilding at the first page gives each print run a freshly built brief, even
				// after earlier measuring.
				document = CreateFlowDocument();
			}

			Printing.DrawTitle(context, planningServices.DataManager, ref bounds, Printing.GetPrintedJourneyTitle(planningServices), LanguageStrings.WindowNOTAMBrief, SaveInk, EarthPosition.Unknown);

			bounds.Y += Printing.ItemSpacingPixels;
			bounds.Height -= Printing.ItemSpacingPixels * 2;

			DrawPageFromFlowDocument(context, document, ref bounds);
		}

		private FlowParentElement CreateFlowDocument()
		{
			NotamBriefing briefing;

			// A known local flight centre selects an area brief of its radius; otherwise the brief
			// follows the selected journey, using the options and the penetration calculation.
			if (planningServices.LocalFlightCentre != EarthPosition.Unknown)
			{
				briefing = NotamBriefing.CreateAreaBrief(planningServices.LocalFlightCentre, planningServices.LocalFlightRadius, planningServices.DataManager, notamDownloadManager);
			}
			else
			{
				briefing = NotamBriefing.CreateNarrowRouteBrief(notamOptions, planningServices.DataManager, notamDownloadManager, planningServices.Trip.SelectedJourney, planningServices.PenetrationCalculation);
			}

			StackFlow flow = new StackFlow();

			foreach (PlanningWarning warning in briefing.Warnings)
			{
				System.Drawing.Image image = PelroZoGraphicResources.WarningImage;

				// Each warning becomes a paragraph with the warning image beside it.
				flow.Children.Add(new FlowImageParagraph(image, Printing.ImageAnnotationSize, (int)ScaledRendering.MM(1.0f), warning.Text));
			}

			foreach (NotamBriefingCategory category in briefing.Categories)
			{
				flow.Children.Add(new FlowHeading(category.Heading));

				foreach (Notam notam in category.Notams)
				{
					// Hidden NOTAMs are gray in both their text lines and their header.
					var notamColor = planningServices.DataManager.NotamManager.IsNotamHidden(notam) ? ColorUtility.Gray : ColorUtility.Black;

					flow.Children.Add(new FlowNotamHeader(notam, planningServices.DataManager.NotamManager.IsNotamHidden(notam)));

					// Line breaks are normalised to \n, passed through Notam.FixNewlines, then
					// split so each line becomes a paragraph with 1mm below it. Split always
					// yields at least one line, so the last child afterwards is a FlowParagraph,
					// and it gets 2mm to separate it from the next header.
					foreach (string line in Notam.FixNewlines(notam.ItemE.Replace("\r\n", "\n")).Split('\n'))
					{
						flow.Children.Add(new FlowParagraph(line)
						{
							PaddingTop = 0,
							PaddingBottom = (int)ScaledRendering.MM(1.0f),
							ForeColor = notamColor,
						});
					}

					((FlowParagraph)flow.Children[flow.Children.Count - 1]).PaddingBottom = (int)ScaledRendering.MM(2.0f);
				}
			}

			// Wraps the stack in columns 80mm wide, separated by the item spacing.
			return new ColumnFlow(flow, (int)ScaledRendering.MM(80.0f), Printing.ItemSpacingPixels);
		}

		/// <summary>
		/// Header block for one NOTAM: a colored bar down the left, then the subject, effective
		/// period and area lines. Measure and Draw must stack the same three texts with the same
		/// fonts and widths, or the drawn block will not fit its measured height.
		/// </summary>
		class FlowNotamHeader : FlowContentElement
		{
			/// <summary>
			/// Static, so these sizes are scaled once, when the class is first used.
			/// </summary>
			private static int barSize = (int)ScaledRendering.MM(0.75f);
			private static int barSpacing = (int)ScaledRendering.MM(1.0f);
			private static int bottomPadding = (int)ScaledRendering.MM(1.0f);

			private Notam notam;
			private bool hidden;
			private Color foreColor;
			private string subject;
			private string effectivePeriod;
			private string areaDescription;

			public FlowNotamHeader(Notam notam, bool hidden)
			{
				this.notam = notam;
				this.hidden = hidden;

				foreColor = hidden ? ColorUtility.Gray : ColorUtility.Black;

				this.subject = NotamInterpretation.GetNotamSubject(notam);
				this.effectivePeriod = notam.GetFriendlyEffective(Environment.NewLine);
				// Built once: the radius in nautical miles with no decimals, the position, and
				// vertical limits from the flight levels and items F and G.
				this.areaDescription = "Area: " + notam.Radius.ToString("n0") + "nm from " + FormattingOptions.Default.FormatPosition(notam.Position) + ", " + AirspaceEntity.FormatFriendlyVerticalGeometry(Notam.CreateNotamVerticalGeometry((int)notam.LowerFlightLevel, (int)notam.UpperFlightLevel, notam.ItemF, notam.ItemG), false, false);
			}

			private Font CreateHeadingFont(Font baseFont)
			{
				return CreateFont(baseFont, true, 1.1f);
			}

			public override Size Measure(DrawingContext context, Font baseFont, int availableWidth)
			{
				// The bar and gap are excluded here as in Draw, so the wrapped heights match.
				availableWidth -= barSize + barSpacing;

				using (Font headingFont = CreateHeadingFont(baseFont))
				{
					Size heading = context.MeasureText(subject, headingFont, new Size(availableWidth, int.MaxValue));
					Size text = context.MeasureText(effectivePeriod, baseFont, new Size(availableWidth, int.MaxValue));
					Size area = context.MeasureText(areaDescription, baseFont, new Size(availableWidth, int.MaxValue));

					// Height is the sum of the three wrapped texts plus the bottom padding.
					return new Size(availableWidth, heading.Height + text.Height + area.Height + bottomPadding);
				}
			}

			public override void Draw(DrawingContext context, Font baseFont, Rectangle bounds)
			{
				// The padding is removed first, so the bar spans only the text.
				bounds.Height -= bottomPadding;

				using (Font headingFont = CreateHeadingFont(baseFont))
				{
					// Visible NOTAMs take the bar color from the pen the chart renderer creates
					// for this NOTAM; hidden ones use gray.
					Color color = hidden ? foreColor : Mapping.ChartRenderer.CreateNotamPen(notam, 6).Color;

					context.DrawRectangle(new Rectangle(bounds.X, bounds.Y, barSize, bounds.Height), new SkyDemonSolidBrush(color), null);

					bounds.X += barSize + barSpacing;
					bounds.Width -= barSize + barSpacing;

					Size heading = context.MeasureText(subject, headingFont, new Size(bounds.Width, int.MaxValue));

					context.DrawText(subject, headingFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, heading.Height), TextHAlign.Left, TextVAlign.Middle, true, foreColor, ColorUtility.Transparent);

					bounds.Y += heading.Height;
					bounds.Height -= heading.Height;

					Size text = context.MeasureText(effectivePeriod, baseFont, new Size(bounds.Width, int.MaxValue));

					// The effective period is dark blue unless the NOTAM is hidden.
					context.DrawText(effectivePeriod, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, text.Height), TextHAlign.Left, TextVAlign.Middle, true, hidden ? foreColor : ColorUtility.DarkBlue, ColorUtility.Transparent);

					bounds.Y += text.Height;
					bounds.Height -= text.Height;

					Size area = context.MeasureText(areaDescription, baseFont, new Size(bounds.Width, int.MaxValue));

					context.DrawText(areaDescription, baseFont, new Rectangle(bounds.X, bounds.Y, bounds.Width, area.Height), TextHAlign.Left, TextVAlign.Middle, true, foreColor, ColorUtility.Transparent);
				}
			}
		}
	}
}
