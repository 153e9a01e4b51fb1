/*
 * Renders a journey's fuel, weight and balance figures as an HTML page. GenerateHtmlOutput builds
 * the body in order: a route and aircraft summary, a fuel requirements table, envelope warnings, a
 * startup loading table, and an embedded envelope graph image. The columns of the loading table
 * depend on the aircraft's weight and balance type. AddCalculationRow writes one row of that table
 * and must add the same columns as the header. GenerateHtmlDocument wraps the parts into a full
 * document and decides whether a watermark is embedded.
 */
using System;
using System.Text;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Properties;

namespace Garvelix.PelroZo.Briefing
{
	internal static class WeightBalanceHtmlOutput
	{
		public static string GenerateHtmlDocument(DataManager dataManager, Journey journey, LicensingService licensing, SizeF pageSizeMM)
		{
			var parts = GenerateHtmlOutput(dataManager, journey, pageSizeMM);
			// A watermark is added when there is no device login at all, or when the login's
			// license type is the evaluation type.
			bool embedWatermark = licensing.DeviceLogin == null || licensing.DeviceLogin.LicenseType == SkyDemonLicenseType.Evaluation;
			return HtmlOutput.CreateHtmlDocument(parts, embedWatermark);
		}

		public static HtmlParts GenerateHtmlOutput(DataManager dataManager, Journey journey, SizeF pageSizeMM)
		{
			// Every table below reads the aircraft and the results through Trip, so a journey
			// without a trip is rejected before any output is built.
			if (journey.Trip == null)
				throw new ArgumentNullException("journey.Trip");

			var htmlParts = new HtmlParts("PelroZo Weight and Balance", string.Empty, string.Empty);
			StringBuilder html = new StringBuilder();
			html.AppendLine("<h1>Fuel, Weight and Balance Calculations</h1>");

			// Journey information.
			html.AppendLine("<p><table cellspacing='2' cellpadding='2' border='0'>");
			html.AppendLine("<tr><th style='text-align: left'>Route:</th><td>" + journey.ToString(dataManager.WaypointManager) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>Aircraft:</th><td>" + journey.Trip.Aircraft.ToString() + "</td></tr>");
			// The generation time is the current UTC time.
			html.AppendLine("<tr><th style='text-align: left'>Generated:</th><td>" + FormattingOptions.Default.FormatDateTime(DateTime.UtcNow, false) + "</td></tr>");
			html.AppendLine("</table></p>");

			// Fuel requirements.
			html.AppendLine("<h3>Fuel Requirements</h3>");
			html.AppendLine("<p><table cellspacing='2' cellpadding='2' border='0'>");
			// These are eight rows in a fixed order, and each value is formatted by the aircraft's
			// FormatFuel. The last row is labelled total and shows MinimumFuel.
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelTaxiTakeoff + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.TaxiFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelCruise + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.CruiseFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelDiversion + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.DiversionFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelHoldingTime + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.HoldingFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelLanding + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.LandingFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelContingency + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.ContingencyFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelFinalReserve + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.FinalReserveFuel) + "</td></tr>");
			html.AppendLine("<tr><th style='text-align: left'>" + LanguageStrings.LabelTotal + "</th><td>" + journey.Trip.Aircraft.FormatFuel(journey.WeightBalanceFuel.FuelResults.MinimumFuel) + "</td></tr>");
			html.AppendLine("</table></p>");

			// Weight and balance.
			html.AppendLine("<h3>Weight and Balance (Startup)</h3>");
			// Each failed envelope check adds its own warning block above the table, so both
			// warnings can appear together.
			if (!journey.WeightBalanceFuel.Results.AllLongitudinalWithinLimits)
			{
				html.AppendLine("<div class='severewarning'>" + LanguageStrings.NoticeWeightBalanceEnvelope + "</div>");
			}
			if (!journey.WeightBalanceFuel.Results.AllLateralWithinLimits)
			{
				html.AppendLine("<div class='severewarning'>" + LanguageStrings.NoticeWeightBalanceEnvelopeLateral + "</div>");
			}

			html.AppendLine("<p><table cellspacing='0' cellpadding='4' border='1'>");
			html.Append("<tr><th></th><th>Weight</th>");
			// Standard and Helicopter types get longitudinal arm and moment columns, and
			// Helicopter also gets lateral ones. Any other type shows only the name and weight
			// columns.
			if (journey.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Standard || journey.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
			{
				html.Append("<th>Arm (lon)</th><th>Moment (lon)</th>");
			}
			if (journey.Trip.Aircraft.WeightBalanceType == WeightBalanceType.Helicopter)
			{
				html.Append("<th>Arm (lat)</th><th>Moment (lat)</th>");
			}
			html.AppendLine("</tr>");
			foreach (WeightBalanceCalculationEntry entry in journey.WeightBalanceFuel.Results.Startup.Entries)
			{
				AddCalculationRow(html, entry, journey.Trip.Aircraft.WeightBalanceType, false);
			}
			// The startup total comes last and is bolded through the lastRow flag.
			AddCalculationRow(html, journey.WeightBalanceFuel.Results.Startup.Total, journey.Trip.Aircraft.WeightBalanceType, true);
			html.AppendLine("</table>");
			// When no page size is given, A4 portrait (210 by 297 mm) is assumed.
			if (pageSizeMM.IsEmpty)
			{
				pageSizeMM = new SizeF(210, 297);
			}
			// The width is the page width capped at 140 mm, converted to points at 72 per inch.
			// For A4 this gives 140 / 25.4 * 72 = 396.85, truncated to 396, and the height is 396
			// / 1.5 = 264.
			int imageWidth = (int)(Math.Min(pageSizeMM.Width, 140) / 25.4f * 72);
			int imageHeight = (int)(imageWidth / 1.5);
			using (var bitmap = ExampleMapImages.CreateExampleImage(imageWidth, imageHeight, delegate(DrawingContext context, Rectangle bounds) {
				// Graph labels are sized to 5 mm, about 14.2 points, by fitting a font to the
				// sample text.
				float labelHeightMM = 5;
				using (var font = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, Android.Graphics.TypefaceStyle.Normal, labelHeightMM / 25.4f * 72, "AaBbCc"))
				{
					EnvelopeDrawing.DrawEnvelopeGraph(context, journey.Trip.Aircraft.WeightCogEnvelope, new Rectangle(0, 0, imageWidth, imageHeight), journey.WeightBalanceFuel.Results, font, true, journey.Trip.Aircraft.EnvelopeType == CGEnvelopeType.Moment, 72);
				}
			}))
			{
				string graphIntro = "The graph below illustrates the acceptable loading envelope of the aircraft.";
				if (journey.WeightBalanceFuel.Results.Landing != null)
				{
					graphIntro += " The takeoff and landing computations are both shown, on a line representing the change in weight and centre of gravity from full fuel to empty fuel.";
				}
				html.Append("<p>" + graphIntro + "</p>");

				// The image source is generated inside the using block, so it is produced before
				// the bitmap is disposed. The CSS max-width matches the 140 mm cap used to size
				// the bitmap.
				html.Append("<p><img src='" + HtmlOutput.GenerateEmbeddedImageSource(bitmap) + "' style='max-width: 140mm' border='0' />");
				html.AppendLine("</p>");
			}

			htmlParts.BodyPart = html.ToString();
			return htmlParts;
		}

		private static void AddCalculationRow(StringBuilder html, WeightBalanceCalculationEntry entry, WeightBalanceType model, bool lastRow)
		{
			// The total row is the only one given bold text.
			if (lastRow)
				html.Append("<tr style='font-weight: bold'>");
			else
				html.Append("<tr>");
			html.Append("<td>" + entry.Name + "</td>");
			html.Append("<td>" + FormattingOptions.Default.FormatMass(entry.Weight) + "</td>");
			// The column conditions match the header built in GenerateHtmlOutput, which keeps the
			// cells aligned under their headings. Arms use two decimals, so 1.5 prints as 1.50.
			if (model == WeightBalanceType.Standard || model == WeightBalanceType.Helicopter)
			{
				html.Append("<td>" + entry.ArmLon.ToString("f2") + "</td>");
				html.Append("<td>" + FormattingOptions.Default.FormatMass(entry.MomentLon, false) + "</td>");
			}
			if (model == WeightBalanceType.Helicopter)
			{
				html.Append("<td>" + entry.ArmLat.ToString("f2") + "</td>");
				html.Append("<td>" + FormattingOptions.Default.FormatMass(entry.MomentLat, false) + "</td>");
			}
			html.AppendLine("</tr>");
		}
	}
}
