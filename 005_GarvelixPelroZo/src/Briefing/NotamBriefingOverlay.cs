/*
 * Draws a preview of the area-brief zone on the map when the NOTAM briefing options select an area
 * brief. The overlay subscribes to the options' change event so that any change redraws it, and it
 * unsubscribes in Dispose. Drawing projects a circle around the centre position into a closed
 * path. It strokes a wide inset band clipped to the inside of that path, then draws a thin outline
 * on top.
 */
using System.Drawing;
using Android.Graphics;
using Garvelix.Mapping;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Mapping;
using System;

namespace Garvelix.PelroZo.Briefing
{
    class NotamBriefingOverlay : MapOverlay
    {
        NotamBriefingOptions notamBriefingOptions;

        public NotamBriefingOverlay(NotamBriefingOptions notamBriefingOptions)
        {
            this.notamBriefingOptions = notamBriefingOptions;
            this.Layer = 18;
            notamBriefingOptions.OptionsChanged += OnOptionsChanged;
        }

        private void OnOptionsChanged(object sender, EventArgs e)
        {
            Invalidate();
        }

        protected internal override void Draw(DrawingContext context, MercatorProjection projection, MapFonts mapFonts, bool printing)
        {
            if (notamBriefingOptions.BriefingType == BriefingType.AreaBrief)
            {
                CircleGeometry areaBriefZone = new CircleGeometry(notamBriefingOptions.CentrePosition, notamBriefingOptions.Radius);
                // Projects with the projection passed in, which may differ from the map's current one.
                System.Drawing.PointF[] screenPoints = MapDrawingUtilities.ProjectPositions(projection, areaBriefZone.GetPoints());
                // The path is disposed at the end of the block, after both strokes that use it.
                using (Path path = new Path())
                {
                    path.MoveTo(screenPoints[0]);
                    for (int i = 1; i < screenPoints.Length; i++)
                    {
                        path.LineTo(screenPoints[i]);
                    }

                    path.Close();
                    // Save and Restore bracket the clip, so the outline drawn afterwards is not
                    // clipped and the canvas is left as it was for later overlays.
                    context.Save();
                    context.Canvas.ClipPath(path);
                    // The pen is one mile wide in screen units and is centred on the path. Because
                    // of the clip, only the inner half shows, which gives a band about half a mile
                    // deep inside the circle.
                    PelroZoPen pen = new PelroZoPen(PelroZoColorTable.AreaBriefPreviewInsetColor, projection.WholeMile);
                    MapDrawingUtilities.StrokePath(context, path, pen);
                    context.Restore();

                    pen = new PelroZoPen(PelroZoColorTable.AreaBriefPreviewOutlineColor, 1f);
                    MapDrawingUtilities.StrokePath(context, path, pen);
                }
            }
        }

        public override void Dispose()
        {
            notamBriefingOptions.OptionsChanged -= OnOptionsChanged;
            base.Dispose();
        }
    }
}
