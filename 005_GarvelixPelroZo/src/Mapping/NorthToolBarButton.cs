using System;
using System.Drawing;

using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.UI;

namespace Garvelix.PelroZo.Mapping
{
	/// <summary>
	/// Provides a toolbar button that displays its icon or, in flight mode, a north marker that follows
	/// the map rotation.
	/// </summary>
	class NorthToolBarButton : ToolBarButton
	{
		private MapView mapView;
		private bool flightMode;

		/// <summary>
		/// Creates the button.
		/// </summary>
		/// <param name="mapView">Map view containing projection</param>
		public NorthToolBarButton(MapView mapView)
		{
			this.mapView = mapView;

			// Any change of map rotation redraws the button so the marker keeps pointing north.
			this.mapView.Projection.RotationChanged += delegate(object sender, EventArgs e) 
			{ 
				Invalidate(); 
			};
		}

		/// <summary>
		/// Changes whether this toolbar button is in flight mode. When in flight mode, the 'N' is
		/// drawn on top of a north pointer.
		/// </summary>
		public bool FlightMode
		{
			get { return flightMode; }
			set
			{
				// Setting the same value does nothing and avoids a needless redraw.
				if (value != flightMode)
				{
					flightMode = value;
					Invalidate();
				}
			}
		}

		protected override void DrawImage(DrawingContext context, Rectangle bounds, float opacity)
		{
			// When in flight mode, draws an 'N' on a pointer rotated to the map's north
			if (FlightMode)
			{
				var centre = new PointF(bounds.X + bounds.Width / (float)2, bounds.Y + bounds.Height / (float)2);
				// The pointer radius is 1.3 times half the button width, so it reaches slightly
				// beyond the button bounds.
				float halfWidth = (bounds.Width / (float)2) * 1.3f;

				// Transform points to have current rotation of map
				float up = -mapView.Projection.Rotation;
				var fillColor = ColorUtility.FromArgb((int)(255 * opacity), ColorUtility.White);
				// The points form an arrowhead: a tip, two rear corners 150 and 210 degrees away,
				// and a notch at 180 degrees drawn at 0.6 of the radius.
				var points = new PointF[]
				{
					PolygonUtilities.GetCirclePoint(centre, halfWidth, up),
					PolygonUtilities.GetCirclePoint(centre, halfWidth, up + 150),
					PolygonUtilities.GetCirclePoint(centre, halfWidth * 0.6f, up + 180),
					PolygonUtilities.GetCirclePoint(centre, halfWidth, up + 210),
				};
				context.DrawPolygon(points, new SkyDemonSolidBrush(fillColor), null);

				// The letter sits slightly toward the tail, a quarter of the radius from the
				// centre.
				var textCentre = PolygonUtilities.GetCirclePoint(centre, halfWidth * 0.25f, up + 180);
				var rect = new RectangleF(textCentre.X - halfWidth, textCentre.Y - halfWidth, halfWidth * 2, halfWidth * 2);

				using (var font = IndependentText.CreateFontToFitHeight(context, FontSizing.ReadingFontFamily, Android.Graphics.TypefaceStyle.Normal, bounds.Width * 0.45f, "N"))
				{
					// No text is drawn when no font can be made to fit the requested height.
					if (font != null)
					{
						IndependentText.DrawText(context, "N", font, rect, TextHAlign.Center, TextVAlign.Middle,
							ColorUtility.FromArgb(200, SkyDemonColorTable.ToolbarColor));
					}
				}
			}
			else
			{
				base.DrawImage(context, bounds, opacity);
			}
		}
	}
}
