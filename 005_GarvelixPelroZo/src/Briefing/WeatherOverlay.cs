using System;
using System.Collections.Generic;
using System.Linq;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System.Drawing;
using Garvelix.Aviation;


namespace Garvelix.PelroZo.Briefing
{
	/// <summary>
	/// Renders wind barbs for the current inspection level, at a
	/// sufficiently high zoom-in level.
	/// </summary>
	internal class WeatherOverlay : MapOverlay
	{
        /// <summary>
		/// Provides wind conditions.
		/// </summary>
		AtmosphericModelManager atmosphericModel;

		/// <summary>
		/// Provides flags for rendering options.
		/// </summary>
		WeatherWarningOptions options;

		/// <summary>
		/// Provides easy lookup mechanism for testing taps.
		/// Wind barbs don't have the Intersects method, so the rectangles
		/// are needed for determining which one is tapped.
		/// </summary>
		List<KeyValuePair<PointF[], object>> artefacts;

		/// <summary>
		/// Creates an instance of the overlay.
		/// </summary>
		public WeatherOverlay(AtmosphericModelManager atmosphericModel, WeatherWarningOptions options)
		{
			this.atmosphericModel = atmosphericModel;
			this.options = options;

			atmosphericModel.ForecastDataChanged += OnDependentItemChanged;
			atmosphericModel.InspectionDetailsChanged += OnDependentItemChanged;
			atmosphericModel.TimeService.TimeUpdated += OnDependentItemChanged;
			options.OptionsChanged += OnDependentItemChanged;
			
			artefacts = new List<KeyValuePair<PointF[], object>>();

			Layer = 15;
		}

		/// <summary>
		/// Releases event registrations.
		/// </summary>
		public override void Dispose()
		{
			atmosphericModel.ForecastDataChanged -= OnDependentItemChanged;
			atmosphericModel.InspectionDetailsChanged -= OnDependentItemChanged;
			atmosphericModel.TimeService.TimeUpdated -= OnDependentItemChanged;
			options.OptionsChanged -= OnDependentItemChanged;

			base.Dispose();
		}

		/// <summary>
		/// Notified when a dependency triggers a rendering change.
		/// </summary>
		private void OnDependentItemChanged(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Draws the weather drawables for the current background level.
		/// </summary>
		protected internal override void Draw(DrawingContext context, MercatorProjection projection)
		{
			// Hit targets are rebuilt on every draw, so taps only match barbs from the most recent
			// frame. With wind display off, nothing can be tapped.
			artefacts.Clear();
			
			if (options.ShowWind)
			{
				DrawWind(context, projection, atmosphericModel.InspectionLevel);
			}
		}

		/// <summary>
		/// Draws winds on a separate layer above weather rectangles on the Weather Preview Map.
		/// </summary>
		private void DrawWind(DrawingContext context, MercatorProjection projection, VerticalPosition level)
		{
			int minSize;
			int maxSize;
			if (ScaledRendering.IsPhone)
			{
				minSize = (int)ScaledRendering.MM(12f);
				maxSize = (int)ScaledRendering.MM(5f);
			}
			else
			{
				minSize = (int)ScaledRendering.MM(15f);
				maxSize = (int)ScaledRendering.MM(8f);
			}

			// Interpolate the barb size across the map scale range.
			float fraction = ((float)projection.Scale - 500000F) / (4500000F);
			fraction = Math.Min(Math.Max(fraction, 0F), 1F);
			// A fraction of 0 gives minSize and 1 gives maxSize. Because minSize is the larger
			// value, barbs shrink as the scale number grows. For example, on a phone at fraction
			// 0.5 the size is MM(12) + (MM(5) - MM(12)) * 0.5, about MM(8.5).
			int barbSize = (int)(minSize + (maxSize - minSize) * fraction);

			// Grid points must lie at least 1.5 barb widths apart on screen, which leaves a gap
			// between neighbouring barbs.
			foreach (EarthPosition position in GetPositions((int)(barbSize * 1.5)))
			{
				Velocity cell = atmosphericModel.GetWind(atmosphericModel.TimeService.EffectiveInspectionTime, position, level);
				if (cell == Velocity.Invalid)
				{
					continue;
				}

				// Only the drawn direction is offset by the map rotation. The colour and the
				// stored hit-test value keep the true wind.
				Velocity rotatedCell = new Velocity(cell.Direction - projection.Rotation, cell.Speed);
				PointF location = projection.WorldToLocalPlatform(position);

				// Draw
				WeatherDrawing.DrawWind(context, location, barbSize / 2, rotatedCell, WeatherDrawing.GetWindColor(cell), ColorUtility.Black);

				// Fill in the test rectanges.
				artefacts.Add(new KeyValuePair<PointF[], object>(new PointF[]
					{
						new PointF(location.X - barbSize / 2, location.Y - barbSize / 2),
						new PointF(location.X + barbSize / 2, location.Y - barbSize / 2),
						new PointF(location.X + barbSize / 2, location.Y + barbSize / 2),
						new PointF(location.X - barbSize / 2, location.Y + barbSize / 2),
					}, cell));
			}
		}

		/// <summary>
		/// Override, since we're really lacking control Intersects methods.
		/// </summary>
		public override IEnumerable<object> HitTest(PointF point, bool enlargeRectangles)
		{
			List<object> results = new List<object>();
			foreach (KeyValuePair<PointF[], object> artefact in artefacts)
			{
				// Only Velocity artefacts produce results. Each result pairs a heading, such as
				// the formatted inspection altitude, with the direction and speed.
				if (PolygonUtilities.PointInPolygon(artefact.Key, point) && artefact.Value is Velocity)
				{
					Velocity details = (Velocity)artefact.Value;
					string title = FormattingOptions.Default.FormatAngle(details.Direction) + " @ " + FormattingOptions.Default.FormatSpeed(details.Speed);
					results.Add(new KeyValuePair<string, string>("Wind @ " + FormattingOptions.Default.FormatLevel(atmosphericModel.InspectionLevel, false), title));
				}
			}
			return results;
		}

		/// <summary>
		/// Works out where the barbs are to be drawn based on the current viewport.
		/// </summary>
		private IEnumerable<EarthPosition> GetPositions(int requiredSize)
		{
			List<EarthPosition> results = new List<EarthPosition>();
			SphereRegion region = Map.Projection.ClippingRegion;

			// Find westmost and eastmost datapoints on screen.
			double west = (Math.Ceiling((region.FurthestWest + 180) / 0.5) * 0.5) - 180;
			if (west > region.FurthestEast)
			{
				return results;
			}
			double east = (Math.Floor((region.FurthestEast + 180) / 0.5) * 0.5) - 180;
			// This keeps east from falling below west, so the loop runs at least one column once a
			// grid line exists.
			east = Math.Max(east, west);

			// Find northmost and southmost datapoints on screen.
			double south = (Math.Ceiling((region.FurthestSouth + 90) / 0.5) * 0.5) - 90;
			if (south > region.FurthestNorth)
			{
				return results;
			}
			double north = (Math.Floor((region.FurthestNorth + 90) / 0.5) * 0.5) - 90;
			north = Math.Max(north, south);

			// Work out where the datapoints are going to be displayed by default, without considering intermediate points.
			double longitudeSpacing = 0.5;
			// A spacing of 0.5 degrees is tried first, then 1 degree. If even 1 degree is closer
			// than requiredSize pixels, no barbs are drawn at all. Only the south-west corner is
			// measured.
			if (CalculatePixelDistance(west, south, west + longitudeSpacing, south) < requiredSize)
			{
				longitudeSpacing = 1;
				if (CalculatePixelDistance(west, south, west + longitudeSpacing, south) < requiredSize)
				{
					return results;
				}
			}

			double latitudeSpacing = 0.5;
			if (CalculatePixelDistance(west, south, west, south + latitudeSpacing) < requiredSize)
			{
				latitudeSpacing = 1;
				if (CalculatePixelDistance(west, south, west, south + latitudeSpacing) < requiredSize)
				{
					return results;
				}
			}

			// Move starting positions if 1 degree spacing is the only option but 0.5 degree positions are possible on the map.
			double left = west;
			// With 1-degree spacing, a start on a half degree such as -3.5 is moved to the whole
			// degree -3.0, provided at least one degree of span remains. (int) truncates toward
			// zero, so this test also holds for negative values.
			if (longitudeSpacing == 1 && Math.Abs(left - (int)left) > 0.1 && east - left >= 1)
			{
				left += 0.5;
			}
			double bottom = south;
			if (latitudeSpacing == 1 && Math.Abs(bottom - (int)bottom) > 0.1 && north - bottom >= 1)
			{
				bottom += 0.5;
			}

			double x;
			double y;
			// Steps of 0.5 and 1 are exact in binary floating point, so the loop bounds do not
			// drift.
			for (x = left; x <= east; x += longitudeSpacing)
			{
				for (y = bottom; y <= north; y += latitudeSpacing)
				{
					results.Add(new EarthPosition(x, y));
				}
			}

			return results;
		}

		/// <summary>
		/// Calculates the pixel distance between two points.
		/// </summary>
		private float CalculatePixelDistance(double lon1, double lat1, double lon2, double lat2)
		{
			return PolygonUtilities.CalculateDistance(Map.Projection.WorldToLocalPlatform(new EarthPosition(lon1, lat1)), Map.Projection.WorldToLocalPlatform(new EarthPosition(lon2, lat2)));
		}
	}
}
