/*
 * Draws the terrain profile under the route as a filled land shape in the virtual radar. Draw
 * collects the elevation entries covering the visible distance range and turns them into a line in
 * local pixels. It closes that line down to the bottom of the view, fills it with a vertical
 * gradient and, if the outline colour is visible, strokes the top edge. The background variant
 * uses each entry's MaximumElevation and the background colours; the foreground variant uses
 * Elevation and the foreground colours. Entries come from the per-leg elevation tables, converted
 * to distances along the whole route.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Garvelix.PelroZo.Drawing;

namespace Garvelix.PelroZo.Mapping
{
    class VirtualRadarLandLayer : VirtualRadarLayer
    {
        private readonly bool background;

        public VirtualRadarLandLayer(bool background)
        {
            this.background = background;
            // Orders background land before the airspace layer's 20 and foreground land after it.
            this.DrawingOrder = background == true ? 10 : 25;
        }

        protected internal override void Draw(VirtualRadarRenderingContext context, FontCache fonts, RectangleF clippingRectangle, bool printing)
        {
            Aviation.EnrouteElevationEntry[] entries = GetTerrainEntriesInViewport(this.VirtualRadar, clippingRectangle);
            // Returns early when no terrain is in view. This also stops the closing step below
            // from reading polygon[-1].
            if (entries.Length == 0)
            {
                return;
            }

            // The two extra slots hold the bottom corners that close the terrain line into a shape
            // that can be filled.
            PointF[] polygon = new PointF[entries.Length + 2];

            // Create a polyline of the surrounding terrain
            PointF[] polyline = new PointF[entries.Length];
            int index = 0;
            for (int i = 0; i < entries.Length; ++i)
            {
                PointF newPoint = this.VirtualRadar.WorldToLocalCore(entries[i].Distance,
                    this.background == true ? entries[i].MaximumElevation : entries[i].Elevation);
                polygon[index] = newPoint;
                polyline[index++] = newPoint;
            }

            float bottomY = this.VirtualRadar.VerticalPixels;
            // The index++ on the left runs before the right side is read, so index - 2 is the last
            // terrain point. With 3 entries, index goes from 3 to 4 and polygon[3] takes
            // polygon[2].X; polygon[4] then drops straight below the first point.
            polygon[index++] = new PointF(polygon[index - 2].X, bottomY);
            polygon[index++] = new PointF(polygon[0].X, bottomY);

            Color color1 = this.background == true ?
                ChartRenderer.Current.VirtualRadarStyle.BackgroundLandColor1 :
                ChartRenderer.Current.VirtualRadarStyle.ForegroundLandColor1;

            Color color2 = this.background == true ?
                ChartRenderer.Current.VirtualRadarStyle.BackgroundLandColor2 :
                ChartRenderer.Current.VirtualRadarStyle.ForegroundLandColor2;

            DrawVerticalGradientInPolygon(context.Context, polygon, color1, color2);

            var outlineColor = this.background == true ?
                ChartRenderer.Current.VirtualRadarStyle.BackgroundLandOutlineColor :
                ChartRenderer.Current.VirtualRadarStyle.ForegroundLandOutlineColor;
            // A fully transparent outline colour turns the stroke off.
            if (outlineColor.A != 0)
            {
                context.Context.DrawLines(new PelroZoPen(outlineColor),
                    polyline);
            }
        }

        /// <summary>
        /// Fills from color1 at the top of the polygon's bounding box to color2 at its bottom,
        /// between Save and Restore.
        /// </summary>
        private static void DrawVerticalGradientInPolygon(DrawingContext context, PointF[] landPolygon, Color color1, Color color2)
        {
            context.Save();
            var polyBounds = PolygonUtilities.GetPolygonBounds(landPolygon);

            using (System.Drawing.Drawing2D.GraphicsPath polygonPath = new System.Drawing.Drawing2D.GraphicsPath())
            {
                polygonPath.AddPolygon(landPolygon);

                // Exceptions from the fill are caught and ignored, so a failed fill leaves the
                // shape undrawn instead of stopping the layer, and Restore below still runs.
                try
                {
                    // If the polygon is less than 1 pixel high, the gradient fill can't handle it, so we
                    // render a flat colour instead
                    if (polyBounds.Height >= 1.0f)
                    {
                        using (var linearGradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(
                            new PointF(polyBounds.X, polyBounds.Y),
                            new PointF(polyBounds.X, polyBounds.Bottom), color1, color2))
                        {
                            context.Graphics.FillPath(linearGradientBrush, polygonPath);
                        }
                    }
                    else
                    {
                        // Render a flat colour, equal to color1
                        context.DrawPath(polygonPath, new PelroZoSolidBrush(color1), null);
                    }
                }
                catch
                {
                }
            }
            context.Restore();
        }

        /// <summary>
        /// Returns the entries needed to draw the view, with distances along the whole route. These
        /// are the entry just before the left edge (when its elevation is non-zero), every entry
        /// inside, and the first entry past the right limit, so the line reaches both edges.
        /// </summary>
        public static Aviation.EnrouteElevationEntry[] GetTerrainEntriesInViewport(VirtualRadarBase virtualRadar,
            RectangleF clippingRectangle)
        {
            double minWorldDistance = virtualRadar.LocalToWorldCore(new PointF(clippingRectangle.X, 0)).X;
            // The right limit is capped at the route's total distance, so the scan stops at the
            // route end even when the view extends past it.
            double maxWorldDistance = Math.Min(
                virtualRadar.LocalToWorldCore(new PointF(clippingRectangle.Right, 0)).X,
                virtualRadar.Results.Parameters.TotalDistance);

            // Use a linear search to find the terrain
            List<Aviation.EnrouteElevationEntry> visibleTerrainEntries = new List<Aviation.EnrouteElevationEntry>();
            // A placeholder with zero elevation, so nothing is added in front when the very first
            // entry is already in view.
            Aviation.EnrouteElevationEntry previousEntry = new Aviation.EnrouteElevationEntry();
            bool added = false;
            foreach (var entry in EnumerateAllTerrainElevations(virtualRadar.Results))
            {
                if (added == false)
                {
                    if (entry.Distance >= minWorldDistance)
                    {
                        added = true;
                        // A preceding entry with zero elevation is left out, whether it is the
                        // placeholder or a real entry at elevation 0.
                        if (previousEntry.Elevation != 0)
                        {
                            visibleTerrainEntries.Add(previousEntry);
                        }
                        visibleTerrainEntries.Add(entry);
                    }
                    previousEntry = entry;
                }
                else
                {
                    visibleTerrainEntries.Add(entry);
                    if (entry.Distance > maxWorldDistance)
                    {
                        // Break out as we don't need any more terrain after this
                        break;
                    }
                }
            }

            if (visibleTerrainEntries.Count > 0)
            {
                // The last entry may lie beyond the end of the route.
                // Clamp it to the end of the route.
                previousEntry = visibleTerrainEntries[visibleTerrainEntries.Count - 1];
                if (previousEntry.Distance > virtualRadar.Results.Parameters.TotalDistance)
                {
                    // Pulled back to just under the total distance. For example, a last entry at
                    // 120.4 on a 120 route becomes 119.999.
                    previousEntry.Distance = (float)virtualRadar.Results.Parameters.TotalDistance - 0.001f;
                    visibleTerrainEntries[visibleTerrainEntries.Count - 1] = previousEntry;
                }
            }
            return visibleTerrainEntries.ToArray();
        }

        /// <summary>
        /// Turns distances within each leg into distances along the route by adding the lengths of
        /// all earlier legs. With legs of 10 and 15, an entry at 4 on the second leg comes out at
        /// 14. Entries are yielded lazily, in leg order.
        /// </summary>
        private static IEnumerable<Aviation.EnrouteElevationEntry> EnumerateAllTerrainElevations(Aviation.PenetrationCalculationResults results)
        {
            float baseDistance = 0.0f;
            for (int i = 0; i < results.Parameters.Legs.Length; ++i)
            {
                for (int j = 0; j < results.EnrouteElevations[i].Length; ++j)
                {
                    var entry = new Aviation.EnrouteElevationEntry()
                    {
                        Distance = baseDistance + results.EnrouteElevations[i][j].Distance,
                        Elevation = results.EnrouteElevations[i][j].Elevation,
                        MaximumElevation = results.EnrouteElevations[i][j].MaximumElevation
                    };
                    yield return entry;
                }
                baseDistance += (float)results.Parameters.Legs[i].Distance;
            }
        }
    }
}
