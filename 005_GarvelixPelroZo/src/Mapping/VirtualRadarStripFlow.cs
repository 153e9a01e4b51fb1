/*
 * Prints the route's vertical-profile radar as a series of horizontal strips stacked down the
 * page, carrying on across pages. The constructor turns the chart scales into pixels per mile and
 * feet per pixel. DrawPage keeps the covered distance in a field, so each call picks up where the
 * previous page stopped. For each strip it works out the altitude range with
 * GetAltitudeRangeForStrip and hands a VirtualRadarPrintedStrip to DrawVirtualRadarStrip, which
 * points the shared radar at that slice and draws it.
 */
using System;
using System.Drawing;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.Mapping
{
	class VirtualRadarStripFlow : FlowParentElement
	{
		private const float INCHESINANAUTICALMILE = 72913.38f;

		PenetrationCalculationResults results;
		EnrouteChartPrintingOptions options;
		VirtualRadarBase virtualRadar;

		double coveredDistance;
		double overlapMiles;
		bool saveInk;

		float pixelsPerMile;
		float feetPerPixel;
		int bottomMargin;

		public VirtualRadarStripFlow(PenetrationCalculationResults results, EnrouteChartPrintingOptions options, VirtualRadarBase virtualRadar, bool saveInk)
		{
			this.results = results;
			this.options = options;
			this.virtualRadar = virtualRadar;
			this.saveInk = saveInk;

			// Along-track scale: the named constant turns miles into inches at the chart's scale
			// ratio, and the dots-per-inch figure turns those inches into pixels.
			pixelsPerMile = ScaledRendering.DotsPerInch * INCHESINANAUTICALMILE / options.VirtualRadarScale;

			// The vertical scale uses the same formula; dividing by 6076.12 turns the per-mile
			// figure into a per-foot one, and feetPerPixel is its inverse.
			float pixelsPerHorizontalMile = ScaledRendering.DotsPerInch * INCHESINANAUTICALMILE / options.VirtualRadarVerticalScale;
			float pixelsPerFoot = pixelsPerHorizontalMile / 6076.12f;
			feetPerPixel = 1 / pixelsPerFoot;

			this.bottomMargin = (int)ScaledRendering.MM(5);
			int overlap = (int)ScaledRendering.MM(20);
			// Each strip after the first begins 20 mm of route earlier than where the previous one
			// ended, so neighbouring strips share this many miles.
			overlapMiles = overlap / pixelsPerMile;
		}

		/// <summary>
		/// The strips are laid out from the space left on each page, so they cannot be measured
		/// ahead; the flow is only drawn page by page, as FlowAirfieldMap is.
		/// </summary>
		public override Size[] Measure(DrawingContext context, Font baseFont, int availableWidth)
		{
			throw new NotSupportedException();
		}

		public override DrawResult DrawPage(DrawingContext context, Font baseFont, ref Rectangle bounds, Rectangle originalBounds, bool skipDrawing)
		{
			int leftMarginWidth = VirtualRadarBase.GetLeftMarginWidth(bounds.Width);

			// The loop resumes from coveredDistance, which is kept across calls, and fills the
			// page until the whole route is covered or the space runs out.
			while (coveredDistance < results.Parameters.TotalDistance)
			{
				double startDistance = Math.Max(coveredDistance - overlapMiles, 0);

				// Width is whatever fits beside the left margin, cut short for the last strip so
				// it stops at the route's end.
				double miles = Math.Min((bounds.Width - leftMarginWidth) / pixelsPerMile, results.Parameters.TotalDistance - startDistance);
				int width = leftMarginWidth + (int)Math.Ceiling(miles * pixelsPerMile);

				GetAltitudeRangeForStrip(results, options, (float)startDistance, (float)(startDistance + miles), out float startAltitude, out float finishAltitude);

				float actualFeetPerPixel = feetPerPixel;
				int height = (int)Math.Ceiling((finishAltitude - startAltitude) / feetPerPixel) + bottomMargin;
				// If the strip is too tall and the page already holds something, it moves to a
				// fresh page. On a full page it can never fit, so the vertical scale is squeezed
				// to fill the page height instead.
				if (bounds.Y + height > bounds.Bottom)
				{
					if (bounds.Height < originalBounds.Height)
					{
						return DrawResult.MorePages;
					}

					height = bounds.Height;
					actualFeetPerPixel = (finishAltitude - startAltitude) / (bounds.Height - bottomMargin);
				}

				// When skipDrawing is set the layout still advances bounds and coveredDistance, so
				// pagination is the same as when drawing.
				if (!skipDrawing)
				{
					VirtualRadarPrintedStrip strip = new VirtualRadarPrintedStrip
					{
						PixelsPerMile = pixelsPerMile,
						FeetPerPixel = actualFeetPerPixel,
						StartDistance = (float)startDistance,
						StartAltitude = startAltitude,
					};

					DrawVirtualRadarStrip(context, virtualRadar, strip, new Rectangle(bounds.X, bounds.Y, width, height), saveInk);
				}

				bounds.Y += height;
				bounds.Height -= height;

				coveredDistance = startDistance + miles;

				if (coveredDistance < results.Parameters.TotalDistance)
				{
					bounds.Y += Printing.ItemSpacingPixels;
					bounds.Height -= Printing.ItemSpacingPixels;
				}
			}

			return DrawResult.Complete;
		}

		/// <summary>
		/// Samples the planned altitude at 1-mile steps, widens the range by the display margins
		/// and rounds it to 500 ft. For example, with altitudes from 2300 to 3100 and 1000 ft
		/// margins, the start becomes 1300 and then 1000, and the finish 4100, which is raised to
		/// 5000 because of the 4000 ft minimum span.
		/// </summary>
		public static void GetAltitudeRangeForStrip(PenetrationCalculationResults results, EnrouteChartPrintingOptions options, float startAtDistance, float finishAtDistance, out float startAltitude, out float finishAltitude)
		{
			startAltitude = float.MaxValue;
			finishAltitude = float.MinValue;
			for (float distance = startAtDistance ; distance <= finishAtDistance ; distance += 1)
			{
				results.Parameters.GetPosition(distance);
				float altitude = results.Parameters.GetAltitude(distance);

				startAltitude = Math.Min(startAltitude, altitude);
				finishAltitude = Math.Max(finishAltitude, altitude);
			}

			startAltitude -= options.ShowBelow;
			startAltitude = (float)Math.Floor(startAltitude / 500) * 500;
			// The bottom of a strip is never below zero feet.
			startAltitude = Math.Max(startAltitude, 0);

			finishAltitude += options.ShowAbove;
			finishAltitude = Math.Max(finishAltitude, startAltitude + 4000);
			finishAltitude = (float)Math.Ceiling(finishAltitude / 500) * 500;
		}

		public static void DrawVirtualRadarStrip(DrawingContext context, VirtualRadarBase virtualRadar, VirtualRadarPrintedStrip strip, Rectangle bounds, bool saveInk)
		{
			if (Single.IsNaN(strip.StartDistance)) throw new ArgumentException("strip.StartDistance");
			if (Single.IsNaN(strip.PixelsPerMile)) throw new ArgumentException("strip.PixelsPerMile");
			
			// The radar draws in its own coordinates from the origin. The translation below places
			// it on the page, and XOffset scrolls it to the strip's start distance.
			virtualRadar.Bounds = new Rectangle(0, 0, bounds.Width, bounds.Height);
			virtualRadar.MilesPerPixel = 1 / strip.PixelsPerMile;
			virtualRadar.FeetPerPixel = strip.FeetPerPixel;
			virtualRadar.BottomAltitude = strip.StartAltitude;

			try
			{
				virtualRadar.XOffset = (int)(strip.StartDistance * strip.PixelsPerMile);
			}
			catch (Exception ex)
			{
				// The wrapped error carries both values used in the offset so the failing strip
				// can be identified.
				throw new InvalidOperationException(strip.StartDistance.ToString() + ", " + strip.PixelsPerMile.ToString(), ex);
			}

			// Save and Restore bracket the translation so later strips and page content keep the
			// caller's coordinates.
			context.Save();
			context.Translate(bounds.X, bounds.Y);
			virtualRadar.Draw(context, true, saveInk);
			context.Restore();
		}
	}

	/// <summary>
	/// Carries one strip's scales and origin from DrawPage to DrawVirtualRadarStrip.
	/// </summary>
	internal class VirtualRadarPrintedStrip
	{
		public float PixelsPerMile;
		public float FeetPerPixel;
		public float StartDistance;
		public float StartAltitude;
	}
}
