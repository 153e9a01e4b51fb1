/*
 * Draws geographic map content: ground cover, built-up areas, roads, railways, rivers, borders,
 * coastlines, power lines, tunnel entrances, wildlife areas, scenery name labels, road labels and
 * maximum elevation figures. Most Render methods follow one pattern: they ask the ChartRenderer
 * for a pen, brush, colour or style for the current projection, return early when it yields none,
 * and then project and draw the geometry through MapDrawingUtilities. Text laid along a line is
 * measured one character at a time through a per-font size cache and placed with GetPointOnLine.
 * Thread-static arrays serve as scratch buffers, so calls on one thread reuse the same buffers.
 * The power line and wildlife area renderers also add hit-test results to the event args.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;

using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.Mapping;

namespace Garvelix.PelroZo.Mapping
{
    internal static class GeographyRendering
    {
        /// <summary>
        /// Hands out one FontCharacterSizeCache per Font instance, creating each lazily on first
        /// use, so repeated measurements of the same string in the same font reach the drawing
        /// context only once; one manager can be shared across several DrawTextAlongLine calls.
        /// </summary>
        public class FontCharSizeCacheManager
        {
            /// <summary>
            /// Matches fonts by reference, so two separately created fonts with identical settings
            /// get separate caches, and a font scaled inside DrawTextAlongLine is measured into its
            /// own cache.
            /// </summary>
            private class FixedFontEqualityComparer : IEqualityComparer<Font>
            {
                public bool Equals(Font x, Font y)
                {
                    return ReferenceEquals(x, y);
                }

                public int GetHashCode(Font obj)
                {
                    // Reference-equal fonts are the same object and so yield the same hash, which
                    // is all the reference comparison requires.
                    return obj.GetHashCode();
                }
            }


            private DrawingContext context;
            /// <summary>
            /// Keyed by Font reference through the comparer above; entries are never removed, so
            /// every distinct font passed in stays referenced for the manager's lifetime.
            /// </summary>
            private Dictionary<Font, FontCharacterSizeCache> caches = new Dictionary<Font, FontCharacterSizeCache>(new FixedFontEqualityComparer());

            public FontCharSizeCacheManager(DrawingContext context)
            {
                this.context = context;
            }

            public Size GetStringSize(Font font, string s)
            {
                if (!caches.TryGetValue(font, out FontCharacterSizeCache cache))
                {
                    cache = new FontCharacterSizeCache(context, font);
                    caches[font] = cache;
                }

                return cache.GetStringSize(s);
            }
        }

        /// <summary>
        /// Holds the measured size of each string for one font and context, computing a size on the
        /// first request and returning the stored value afterwards.
        /// </summary>
        private class FontCharacterSizeCache
        {
            private DrawingContext context;
            private Font font;
            private Dictionary<string, Size> stringSizes;

            public FontCharacterSizeCache(DrawingContext context, Font font)
            {
                this.context = context;
                this.font = font;

                this.stringSizes = new Dictionary<string, Size>();
            }

            public Size GetStringSize(string s)
            {
                if (!this.stringSizes.TryGetValue(s, out Size size))
                {
                    // Converts the drawing context to a Graphics for the single-line measurement;
                    // the result is stored under the exact string, so "A" and "a" are measured
                    // separately.
                    size = IndependentText.MeasureTextSingleLine((Graphics)context, s, font);
                    this.stringSizes[s] = size;
                }

                return size;
            }
        }
        
        /// <summary>
        /// One buffer per thread, reused by MeasureCharacters; it only grows, so after a long
        /// string it can be longer than the current text and only its first text.Length entries are
        /// meaningful.
        /// </summary>
        [ThreadStatic]
        static float[] sharedCharacterWidths;
        
        public static void RenderGroundCover(RenderEntityEventArgs e, GroundCover groundCover, float opacity, ChartRenderer chartRenderer)
        {
            // The draft flag is true only when the job carries the RenderAhead flag.
            RenderGroundCover(e.Context, e.RenderingEnvironment, e.Projection, (AreaGeometry)groundCover.Geometry, groundCover.Type, e.Printing, opacity, (e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead, chartRenderer);
        }

        public static void RenderGroundCover(DrawingContext context, MapRenderingEnvironment projectedDataCache, PortableProjection projection, AreaGeometry geometry, GroundCoverType type, bool printing, float opacity, bool draft, ChartRenderer chartRenderer)
        {
            // The renderer chooses the brush and pen from the ground cover type and the geometry's
            // largest dimension; either may come back null.
            SkyDemonBrush brush = chartRenderer.GetGroundCoverBrush(projection, type, geometry.LargestDimensionNm, out SkyDemonPen pen);
            if (brush is null && pen is null)
            {
                return;
            }

            // Opacity is multiplied into whichever of brush and pen exists, so a null one is
            // skipped rather than dereferenced.
            brush?.MultiplyOpacity(opacity);
            pen?.MultiplyOpacity(opacity);

            MapDrawingUtilities.DrawTwoDimensionalGeometry(context, projectedDataCache, projection, geometry, brush, pen);
        }

        /// <summary>
        /// Fills the shared thread-static buffer with the width of each character of text, measured
        /// one character at a time through the cache, and sums them. The returned array is the
        /// shared buffer itself, so a later call on the same thread overwrites widths from an
        /// earlier one.
        /// </summary>
        static void MeasureCharacters(DrawingContext context, string text, Font font, FontCharSizeCacheManager cache, out float[] characterWidths, out float totalCharacterWidth)
        {
            if (GeographyRendering.sharedCharacterWidths is null || GeographyRendering.sharedCharacterWidths.Length < text.Length)
            {
                // Replaces the buffer only when it is missing or too short; a new array is sized
                // exactly to the text.
                GeographyRendering.sharedCharacterWidths = new float[text.Length];
            }

            characterWidths = GeographyRendering.sharedCharacterWidths;

            totalCharacterWidth = 0;
            for (int i = 0; i < text.Length; ++i)
            {
#pragma warning disable QSG0002 // Do not access char values by index
                characterWidths[i] = cache.GetStringSize(font, text[i].ToString()).Width;
#pragma warning restore QSG0002 // Do not access char values by index

                totalCharacterWidth += characterWidths[i];
            }
        }

        /// <summary>
        /// Draws text along polyline, rotating each character to follow the line.
        /// If the text is shorter than 1/4 the polyline and <paramref name="padCharacters"/> is set,
        /// the text will be rescaled with larger characters.
        /// </summary>
        public static void DrawTextAlongLine(DrawingContext context, string text, Font baseFont, ReadOnlySpan<PointF> line, Color color, bool padCharacters)
        {
            var cacheManager = new FontCharSizeCacheManager(context);
            DrawTextAlongLine(context, text, baseFont, cacheManager, line, color, padCharacters);
        }

        public static void DrawTextAlongLine(DrawingContext context, string text, Font baseFont, FontCharSizeCacheManager cache, ReadOnlySpan<PointF> line, Color color, bool padCharacters)
        {
            // Declared outside the try so the catch block can include the last measured width in
            // its log message.
            float totalCharacterWidth = 0;

            try
            {
                // Text of zero or one character is not drawn; this also keeps the later division
                // by text.Length - 1 from dividing by zero.
                if (text.Length < 2)
                {
                    return;
                }

                var totalLineLength = PolygonUtilities.MeasureLine(line);
                if (totalLineLength == 0)
                {
                    return;
                }

                var font = baseFont;

                float[] characterWidths;
                // Characters are measured individually, so the total is a sum of single-character
                // widths rather than the width of the whole string.
                MeasureCharacters(context, text, font, cache, out characterWidths, out totalCharacterWidth);

                if (totalCharacterWidth == 0)
                {
                    return;
                }

                if (totalCharacterWidth < totalLineLength * 0.25f && padCharacters)
                {
                    var newSizeFactor = totalLineLength * 0.25f / totalCharacterWidth;
                    if (newSizeFactor == 0)
                    {
                        return;
                    }

                    // The new font is a separate object, disposed at the end of the method; the
                    // characters are then measured again at the new size.
                    font = ScaledRendering.AlterFontSize(baseFont, (float)(baseFont.Size * newSizeFactor));
                    MeasureCharacters(context, text, font, cache, out characterWidths, out totalCharacterWidth);

                    // Enlarged text is drawn fainter in proportion to the enlargement, never below
                    // a quarter of the original alpha. In the example above, 1 / 1.25 = 0.8 keeps
                    // 80 percent of the alpha; growth by 5 would give 0.2, raised to 0.25.
                    var opacityFactor = Math.Max(baseFont.Size / (float)font.Size, 0.25f);
                    color = ColorUtility.FromArgb((int)(color.A * opacityFactor), color);
                }

                else if (totalCharacterWidth > totalLineLength)
                {
                    // Text longer than the line is shrunk to fit. Example: total 300 on a line of
                    // 200 gives 0.667; text needing shrinkage below 0.1 is not drawn at all.
                    float shrinkage = totalLineLength / totalCharacterWidth;

                    if (shrinkage < 0.1)
                    {
                        return;
                    }

                    font = ScaledRendering.AlterFontSize(baseFont, baseFont.Size * shrinkage);
                    MeasureCharacters(context, text, font, cache, out characterWidths, out totalCharacterWidth);
                }

                // Only padded labels spread their characters; the gap is shared between the
                // text.Length - 1 spaces between characters and capped at the average character
                // width. Continuing the example: space 150 over 3 gaps is 50, capped at 50 / 4 =
                // 12.5.
                float space = totalLineLength - totalCharacterWidth;
                float padding = 0;

                if (space > 0 && padCharacters)
                {
                    padding = space / (text.Length - 1);
                    padding = Math.Min(padding, totalCharacterWidth / text.Length);
                }

                // When the angle from the first to the last point is negative, points are looked
                // up from the line's last point, so the characters are laid out in the opposite
                // direction along it.
                bool reverse = false;
                if (PolygonUtilities.GetAngleBetween(line[0], line[line.Length - 1]) < 0)
                {
                    reverse = true;
                }

                // Starts the first character so the whole run, widths plus padding, is centred on
                // the line's midpoint. Example: 100 - 25 - 12.5 * 3 / 2 = 56.25.
                float distanceAlongPath = (totalLineLength / 2) - (totalCharacterWidth / 2) - (padding * (text.Length - 1) / 2);

                for (int i = 0; i < text.Length; ++i)
                {
                    // Advances by half the character width before placing it, so each character is
                    // positioned at its own centre, then by the other half plus the padding
                    // afterwards.
                    distanceAlongPath += characterWidths[i] / 2;

                    GetPointOnLine(line, distanceAlongPath, reverse, out PointF p, out float angle);

                    // The rotation passed is the segment angle at that point less 90 degrees.
                    IndependentText.DrawRotatedLabel(context, font, text.Substring(i, 1), p, angle - 90, TextVAlign.Middle, color);

                    distanceAlongPath += characterWidths[i] / 2;
                    distanceAlongPath += padding;
                }

                // Only a font created by scaling is disposed; the base font belongs to the caller.
                if (!ReferenceEquals(font, baseFont))
                {
                    font.Dispose();
                }
            }
            catch (System.Runtime.InteropServices.ExternalException)
            {
                // Fonts (and things in drawing generally) can throw InteropExceptions because of GDI+, these aren't useful problems to report
            }
            catch (Exception ex)
            {
                // Any other failure is logged with the text and the current total width instead of
                // propagating to the caller.
                CrashReporter.LogException(ex, "Text Line " + text + ", " + totalCharacterWidth);
            }
        }

        /// <summary>
        /// Adds one tick across the line at each spaced point, starting half a spacing in, and
        /// draws them all in one path with the pen and no fill. tickRadius1 sets how far a tick
        /// reaches on the +90 degree side of the line and tickRadius2 on the +270 degree side.
        /// </summary>
        public static void DrawTicksAlongLine(DrawingContext context, ReadOnlySpan<PointF> line, SkyDemonPen pen, float tickSpacing, float tickRadius1, float tickRadius2, RectangleF clip)
        {
            var path = context.GetSharedPath();
            PolygonUtilities.GetPointsOnLine(
                line,
                tickSpacing,
                tickSpacing / 2,
                lp =>
                {
                    // An empty clip rectangle means no clipping; otherwise only points inside the
                    // clip get a tick.
                    if (clip.IsEmpty || clip.Contains(lp.Location))
                    {
                        path.AddLineSegment(
                        PolygonUtilities.GetCirclePoint(lp.Location, tickRadius1, lp.AngleAtPoint + 90),
                        PolygonUtilities.GetCirclePoint(lp.Location, tickRadius2, lp.AngleAtPoint + 270));
                    }
                });

            context.DrawPath(path, null, pen);
        }

        /// <summary>
        /// Places V-shaped marks along the line at each spacing, starting half a spacing in, using
        /// the shared path and drawing it once. radius sets the stroke length, and a quarter of it
        /// sets how far the mark sits to the side of the line.
        /// </summary>
        public static void DrawPylonsAlongLine(DrawingContext context, ReadOnlySpan<PointF> line, SkyDemonPen pen, float tickSpacing, float radius, RectangleF clip)
        {
            var path = context.GetSharedPath();
            PolygonUtilities.GetPointsOnLine(
                line,
                tickSpacing,
                tickSpacing / 2,
                lp =>
                {
                    if (clip.IsEmpty || clip.Contains(lp.Location))
                    {
                        float ticksAngle = (float)BearingUtilities.Normalize(lp.AngleAtPoint);

                        // Reverse half the ticks so they point in alternate ways.
                        if ((int)(lp.DistanceAlongLine / tickSpacing) % 2 == 1)
                        {
                            ticksAngle += 180;
                        }

                        // The mark's apex is offset a quarter radius to one side of the line; the
                        // two strokes at +110 and +70 degrees then spread 40 degrees apart from
                        // it.
                        var tickStart = PolygonUtilities.GetCirclePoint(lp.Location, radius * 0.25f, ticksAngle - 90);

                        path.AddLineSegment(tickStart, PolygonUtilities.GetCirclePoint(tickStart, radius, ticksAngle + 110));
                        path.AddLineSegment(tickStart, PolygonUtilities.GetCirclePoint(tickStart, radius, ticksAngle + 70));
                    }
                });

            context.DrawPath(path, null, pen);
        }

        /// <summary>
        /// Returns the point at a given distance along a polyline of at least two points, with the
        /// bearing of the segment it falls on. When rotate is set, the walk starts from the last
        /// point and runs backwards.
        /// </summary>
        private static void GetPointOnLine(ReadOnlySpan<PointF> line, float distanceAlongLine, bool rotate, out PointF location, out float angle)
        {
            if (line.Length < 2)
            {
                throw new ArgumentException("line");
            }

            // A negative distance clamps to the starting end of the walk, using the first
            // segment's direction.
            if (distanceAlongLine < 0)
            {
                if (rotate)
                {
                    location = line[line.Length - 1];
                    angle = PolygonUtilities.GetAngleBetween(line[line.Length - 1], line[line.Length - 2]);
                }
                else
                {
                    location = line[0];

                    angle = PolygonUtilities.GetAngleBetween(line[0], line[1]);
                }

                return;
            }

            float distance = 0;

            // With rotate set, i = 1 gives p1 = Length - 2 and p2 = Length - 1, so the first
            // segment walked runs from the last point to the one before it.
            for (int i = 1; i < line.Length; ++i)
            {
                var p1 = i;
                var p2 = p1 - 1;

                if (rotate)
                {
                    p1 = line.Length - 1 - i;
                    p2 = p1 + 1;
                }

                float lineDistance = PolygonUtilities.CalculateDistance(line[p2], line[p1]);

                // The target lies on this segment; the point is found by moving the remaining
                // distance from the segment's start along its bearing.
                if (distanceAlongLine < (distance + lineDistance))
                {
                    angle = PolygonUtilities.GetAngleBetween(line[p2], line[p1]);
                    location = PolygonUtilities.GetCirclePoint(line[p2], distanceAlongLine - distance, angle);
                    return;
                }
                else
                {
                    distance += lineDistance;
                }
            }

            // A distance beyond the total length clamps to the far end of the walk, with the last
            // segment's direction.
            if (rotate)
            {
                location = line[0];

                angle = PolygonUtilities.GetAngleBetween(line[1], line[0]);
            }
            else
            {
                location = line[line.Length - 1];

                angle = PolygonUtilities.GetAngleBetween(line[line.Length - 2], line[line.Length - 1]);
            }
        }

        public static void RenderNameLine(RenderEntityEventArgs e, NameLine nl, ChartRenderer chartRenderer)
        {
            // An empty colour means this label type is not shown at the current scale, so nothing
            // is drawn.
            var color = chartRenderer.GetSceneyLabelColor(nl.Type, e.Projection.Scale);
            if (color.IsEmpty)
            {
                return;
            }

            // The font is created per call and disposed when the label is done, so
            // DrawTextAlongLine builds a new cache manager around a fresh font reference each
            // time.
            using (var font = CreateSceneryLabelFont(e.LabelContext, nl.Type, (float)e.Projection.Scale))
            {
                var line = MapDrawingUtilities.ProjectPositions(e.RenderingEnvironment, e.Projection, nl.Geometry);

                float angle = PolygonUtilities.GetAngleBetween(line[0], line[line.Length - 1]);
                angle = (float)BearingUtilities.Normalize(angle);
                if (angle > 180)
                {
                    angle = angle + 180;
                }

                string name = nl.Name;

                // Some things that aren't real names that shouldn't be padded out.
                bool pad = true;
                // Labels of these types are drawn at their measured size without being stretched
                // along the line.
                if (nl.Type == SceneryLabelType.GlidingSectorCentreLine ||
                    nl.Type == SceneryLabelType.TPI ||
                    nl.Type == SceneryLabelType.BoundaryLine)
                {
                    pad = false;
                }

                DrawTextAlongLine(e.Context, name, font, line, color, pad);
            }
        }

        /// <summary>
        /// Builds an italic serif font whose size depends on the label type and grows at larger map
        /// scales. The scale factor is 2 at 1:100000 or less, 1 at 1:500000 or more, and linear in
        /// between: at 1:300000 it is 1 + 200000 / 400000 = 1.5.
        /// </summary>
        private static Font CreateSceneryLabelFont(LabelContext labelContext, SceneryLabelType labelType, float mapScale)
        {
            float mapScaleComponent = 1f;
            if (mapScale <= 100000)
            {
                mapScaleComponent = 2;
            }
            else if (mapScale < 500000)
            {
                mapScaleComponent = 1 + ((500000 - (float)mapScale) / (500000 - 100000));
            }

            const float minFontSize = 8;
            const float maxFontSize = 17;
            float fontSize = GetSceneryLabelFontSize(minFontSize, maxFontSize, labelType) * mapScaleComponent;

            try
            {
                // If creating the serif font throws, a reading font scaled by the same map factor
                // is returned instead.
                return new Font(FontSizing.SerifFontFamily, fontSize, FontStyle.Italic);
            }
            catch
            {
                return FontSizing.CreateReadingFont(mapScaleComponent);
            }
        }

        public static void RenderNamePoint(RenderEntityEventArgs e, NamePoint np, ChartRenderer chartRenderer)
        {
            var color = chartRenderer.GetSceneyLabelColor(np.Type, e.Projection.Scale);
            if (color.IsEmpty)
            {
                return;
            }

            using (var font = CreateSceneryLabelFont(e.LabelContext, np.Type, (float)e.Projection.Scale))
            {
                var point = Point.Round(e.Projection.WorldToLocalPlatform(np.Position));
                var textSize = e.Context.MeasureText(np.Name, font);
                // Four extra units of width keep the clip from cutting off the text's edges.
                textSize.Width += 4;

                if (np.Type == SceneryLabelType.GlidingSectorLaunchSpot)
                {
                    // Launch spot names are raised by 70 percent of the text height, so they sit
                    // above the point rather than centred on it.
                    point.Y -= (int)((float)textSize.Height * 0.7f);
                }

                var clip = new Rectangle(point.X - textSize.Width / 2, point.Y - textSize.Height / 2, textSize.Width, textSize.Height);

                e.Context.DrawText(np.Name, font, clip, TextHAlign.Center, TextVAlign.Middle, false, color, ColorUtility.Transparent);
            }
        }

        /// <summary>
        /// Maps a label type to a size between minFontSize and maxFontSize; the caller then
        /// multiplies it by the map scale factor.
        /// </summary>
        private static float GetSceneryLabelFontSize(float minFontSize, float maxFontSize, SceneryLabelType labelType)
        {
            if (labelType == SceneryLabelType.GlidingSectorGliderLaunch)
            {
                return maxFontSize * 2;
            }
            else if (labelType >= SceneryLabelType.AreaLabel0 && labelType <= SceneryLabelType.AreaLabel5)
            {
                // Uses the label type's own numeric value divided by five, so a value of 5 yields
                // maxFontSize.
                float stepFactor = (float)labelType / 5;

                return minFontSize + (maxFontSize - minFontSize) * stepFactor;
            }
            else if (labelType >= SceneryLabelType.MilitaryTrainingArea && labelType <= SceneryLabelType.LgslGR2)
            {
                // Steps by the type's offset from MilitaryTrainingArea: an offset of 0 gives 8, an
                // offset of 5 gives 17.
                float stepFactor = (float)(labelType - SceneryLabelType.MilitaryTrainingArea) / 5f;

                return minFontSize + (maxFontSize - minFontSize) * stepFactor;
            }
            else if (labelType >= SceneryLabelType.BoundaryLine && labelType <= SceneryLabelType.TPI)
            {
                // Halves the offset and halves it again: an offset of 1 gives a factor of 0.25, so
                // 8 + 9 * 0.25 = 10.25.
                float stepFactor = (float)(labelType - SceneryLabelType.BoundaryLine) / 2f * 0.5f;

                return minFontSize + (maxFontSize - minFontSize) * stepFactor;
            }
            else if (labelType == SceneryLabelType.GlidingSectorLaunchSpot)
            {
                return minFontSize * 0.85f;
            }

            return minFontSize;
        }

        public static void RenderRoadLabel(RenderEntityEventArgs e, RoadLabel rl, EntityLabellingOptions options, float opacity, ChartRenderer chartRenderer)
        {
            // An empty style means the road label is not shown at this scale.
            var style = chartRenderer.GetEntityLabelStyle(rl, e.Projection.Scale, false);
            if (style.IsEmpty)
            {
                return;
            }

            var point = e.Projection.WorldToLocalPlatform(rl.Position).Round();

            var textSize = e.Context.MeasureText(rl.Label, e.Fonts.SmallFont);

            // Width is at least the height, so a very short label still gets a box no narrower
            // than it is tall.
            textSize.Width = Math.Max(textSize.Width, textSize.Height);

            // The label angle is taken relative to the map, so a rotated map turns the label with
            // it.
            float angle = rl.AngleInDegrees - e.Projection.Rotation;

            var labelHeight = (int)(textSize.Height * 0.9);
            var labelWidth = textSize.Width + (int)ScaledRendering.MM(1);

            var labelBounds = new Rectangle(point.X - labelWidth / 2, point.Y - labelHeight / 2, labelWidth, labelHeight);

            if (style.BackColor.A != 0)
            {
                // Corners are cut by half a millimetre, or by a fifth of the box's shorter side if
                // that is smaller, so small boxes keep a sensible shape.
                float cornerSplitSize = (float)Math.Min(ScaledRendering.MMPrecise(0.5f), Math.Min(labelBounds.Width, labelBounds.Height) * 0.2f);

                if (GeographyRendering.roadLabelPolygon is null)
                {
                    GeographyRendering.roadLabelPolygon = new PointF[8];
                }

                PointF[] roadLabelPolygon = GeographyRendering.roadLabelPolygon;

                // Cut the corners on the rectangular label box.
                roadLabelPolygon[0] = new PointF(labelBounds.X + cornerSplitSize, labelBounds.Y);
                roadLabelPolygon[1] = new PointF(labelBounds.Right - cornerSplitSize, labelBounds.Y);
                roadLabelPolygon[2] = new PointF(labelBounds.Right, labelBounds.Y + cornerSplitSize);
                roadLabelPolygon[3] = new PointF(labelBounds.Right, labelBounds.Bottom - cornerSplitSize);
                roadLabelPolygon[4] = new PointF(labelBounds.Right - cornerSplitSize, labelBounds.Bottom);
                roadLabelPolygon[5] = new PointF(labelBounds.X + cornerSplitSize, labelBounds.Bottom);
                roadLabelPolygon[6] = new PointF(labelBounds.X, labelBounds.Bottom - cornerSplitSize);
                roadLabelPolygon[7] = new PointF(labelBounds.X, labelBounds.Y + cornerSplitSize);

                if (angle != 0)
                {
                    // Rotates each vertex about the label centre by converting it to distance and
                    // bearing from the centre and adding the label angle.
                    for (int i = 0; i < roadLabelPolygon.Length; ++i)
                    {
                        float distance = PolygonUtilities.CalculateDistance(point, roadLabelPolygon[i]);
                        float bearing = PolygonUtilities.GetAngleBetween(point, roadLabelPolygon[i]);

                        roadLabelPolygon[i] = PolygonUtilities.GetCirclePoint(point, distance, bearing + angle);
                    }
                }

                // MPS track labels get no outline; other labels use the outline colour, or the
                // text colour when the outline colour is fully transparent.
                e.Context.DrawPolygon(
                    roadLabelPolygon,
                    e.Context.ConfigureSharedBrush(style.BackColor),
                    rl.Type == RoadType.MPSTrack ? null : e.Context.ConfigureSharedPen(style.OutlineColor.A == 0 ? style.ForeColor : style.OutlineColor, (float)ScaledRendering.ThinPenSize));
            }
            else
            {
                // Without a background box, the text is moved half its height from the point along
                // the label angle.
                point = PolygonUtilities.GetCirclePoint(point, textSize.Height * 0.5f, angle).Round();
            }

            // Recentred on the possibly moved point at the text's full height; the angled case
            // uses the point directly.
            labelBounds = new Rectangle(point.X - textSize.Width / 2, point.Y - textSize.Height / 2, textSize.Width, textSize.Height);

            if (angle != 0)
            {
                IndependentText.DrawRotatedLabel(e.Context, e.Fonts.SmallFont, rl.Label, point, angle, TextVAlign.Middle, style.ForeColor, true);
            }
            else
            {
                e.Context.DrawText(rl.Label, e.Fonts.SmallFont, labelBounds, TextHAlign.Center, TextVAlign.Middle, false, style.ForeColor, style.OutlineColor);
            }
        }

        /// <summary>
        /// Eight-point scratch buffer for the cut-corner label box, one per thread and reused on
        /// every call.
        /// </summary>
        [ThreadStatic]
        private static PointF[] roadLabelPolygon;

        /// <summary>
        /// Only passed to the chart renderer's road pen method to obtain the colour for non-main
        /// tunnel entrances; its two-point geometry is not drawn.
        /// </summary>
        static Road dummyRoadForTunnelEntranceColoring = new Road(RoadType.Type4, false, new PolylineGeometry(EarthPosition.SkyDemon, EarthPosition.SkyDemon));
        /// <summary>
        /// Only passed to the chart renderer's railway pen method to obtain the colour for main
        /// tunnel entrances.
        /// </summary>
        static Railway dummyRailway = new Railway(RailwayFlags.Default, new PolylineGeometry(EarthPosition.SkyDemon, EarthPosition.SkyDemon));

        public static void RenderTunnelEntrance(RenderEntityEventArgs e, TunnelEntrance te, ChartRenderer chartRenderer)
        {
            var position = e.Projection.WorldToLocalPlatform(te.Position);

            float penSize;
            float tickLength;

            Color color;
            if (te.Type == TunnelEntranceType.Main)
            {
                // Pen width is at least 1.5 pixels; the tick length is three pen widths, but no
                // more than an eighth of a nautical mile in pixels, so the mark stays small when
                // zoomed out.
                penSize = Math.Max(ScaledRendering.MMPrecise(0.4f), 1.5f);
                tickLength = Math.Min(penSize * 3, (float)e.Projection.RoughPixelsPerNauticalMile * 0.125f);

                var pen = chartRenderer.GetRailwayPen(dummyRailway, e.Projection, out bool printing);

                if (pen is null)
                {
                    return;
                }

                color = pen.Color;
            }
            else
            {
                penSize = Math.Max(ScaledRendering.MMPrecise(0.4f), 1.5f);
                // Non-main entrances get longer ticks, four pen widths capped at 0.15 nautical
                // mile, and the road colour is made fully opaque.
                tickLength = Math.Min(penSize * 4, (float)e.Projection.RoughPixelsPerNauticalMile * 0.15f);

                var pen = chartRenderer.CreateRoadPen(dummyRoadForTunnelEntranceColoring, e.Projection, out _);
                if (pen is null)
                {
                    return;
                }

                color = pen.Color;
                color = ColorUtility.FromArgb(255, color);
            }

            var skyDemonPen = e.Context.ConfigureSharedPen(color, penSize);

            // Offsets the entity's angle by 270 degrees and by the map rotation.
            int angle = te.AngleInDegrees - 270 - (int)e.Projection.Rotation;
            RenderTunnelEntrance(e.Context, position, angle, tickLength, skyDemonPen);
        }

        /// <summary>
        /// Draws an open four-point line shaped like a bracket: the two outer ends sit at full
        /// radius, 110 degrees either side of the angle, and the inner corners at 0.6 of the
        /// radius, at 90 degrees either side.
        /// </summary>
        public static void RenderTunnelEntrance(DrawingContext context, PointF position, float angle, float radius, SkyDemonPen pen)
        {
            if (GeographyRendering.fourPolygon is null)
            {
                GeographyRendering.fourPolygon = new PointF[4];
            }

            var points = GeographyRendering.fourPolygon;
            points[0] = PolygonUtilities.GetCirclePoint(position, radius, angle - 110);
            points[1] = PolygonUtilities.GetCirclePoint(position, radius * 0.6f, angle - 90);
            points[2] = PolygonUtilities.GetCirclePoint(position, radius * 0.6f, angle + 90);
            points[3] = PolygonUtilities.GetCirclePoint(position, radius, angle + 110);

            context.DrawLines(pen, points);
        }

        /// <summary>
        /// Four-point scratch buffer for the tunnel entrance mark, one per thread.
        /// </summary>
        [ThreadStatic]
        private static PointF[] fourPolygon;

        public static void RenderBuiltUp(RenderEntityEventArgs e, BuiltUpGeography entity, float opacity, ChartRenderer chartRenderer)
        {
            // Built-up areas are drawn as urban ground cover.
            RenderGroundCover(e.Context, e.RenderingEnvironment, e.Projection, (AreaGeometry)entity.Geometry, GroundCoverType.Urban, e.Printing, opacity, e.Job.IsRenderAhead, chartRenderer);
        }

        public static void RenderPowerLineScenery(RenderEntityEventArgs e, PowerLineScenery powerLine, ChartRenderer chartRenderer)
        {
            var pen = e.Context.ConfigureSharedPen(chartRenderer.ObstructionRenderingStyle.PowerlinePen, ObstructionRendering.GetPowerlineThickness());

            // The projected points returned here are reused for the pylon marks, so the geometry
            // is projected only once.
            var projectedLine = MapDrawingUtilities.DrawTwoDimensionalGeometry(
                e.Context,
                e.RenderingEnvironment,
                e.Projection,
                powerLine.Geometry,
                null,
                pen);

            var clip = e.Projection.GetClientBoundsInPlatformCoordinates();

            // Pylon marks are larger and more widely spaced at 1:100000 or less.
            float tickLength = ScaledRendering.MMPrecise(e.Projection.Scale <= 100000 ? 2f : 1.2f);
            float tickSpacing = ScaledRendering.MM(e.Projection.Scale <= 100000 ? 8 : 6);

            DrawPylonsAlongLine(e.Context, projectedLine, pen, tickSpacing, tickLength, clip);

            // The hit-test result uses the original polyline geometry, not the projected points.
            e.AddResult(EntityRenderResult.CreateHitTestPolylineGeometry(e.Entity, (PolylineGeometry)powerLine.Geometry));
        }

        /// <summary>
        /// Draws a horizontal power line across the middle of bounds. With spacing of half the
        /// width and a start offset of half that, pylon marks fall at a quarter and at three
        /// quarters of the width, clipped to bounds.
        /// </summary>
        public static void DrawExamplePowerLine(DrawingContext context, RectangleF bounds, ChartRenderer chartRenderer)
        {
            var pen = context.ConfigureSharedPen(chartRenderer.ObstructionRenderingStyle.PowerlinePen, ObstructionRendering.GetPowerlineThickness());

            var exampleLine = new[]
            {
                new PointF(bounds.X, bounds.Y + bounds.Height / 2),
                new PointF(bounds.Right, bounds.Y + bounds.Height / 2)
            };

            context.DrawLines(pen, exampleLine);
            DrawPylonsAlongLine(context, exampleLine, pen, bounds.Width * 0.5f, bounds.Width * 0.2f, bounds);
        }

        public static void RenderRailway(RenderEntityEventArgs e, Railway railway, float opacity, ChartRenderer chartRenderer)
        {
            var pen = chartRenderer.GetRailwayPen(railway, e.Projection, out bool printing);
            if (pen is null)
            {
                return;
            }

            pen.MultiplyOpacity(opacity);

            var points = MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, railway.Geometry, null, pen);

            // Ticks are drawn only at 1:500000 or less, only when the railway lacks the
            // StationHasRoom flag and never in a render-ahead job.
            if (e.Projection.Scale <= 500000 && (railway.Flags & RailwayFlags.StationHasRoom) != RailwayFlags.StationHasRoom && !e.Job.IsRenderAhead)
            {
                var clip = e.Projection.GetClientBoundsInPlatformCoordinates();

                float tickLength = ScaledRendering.MMPrecise(e.Projection.Scale <= 350000 ? 0.5f : 0.4f);
                float tickSpacing = ScaledRendering.MM(e.Projection.Scale <= 350000 ? 8 : 6);

                // Ticks use the railway's colour at a fixed thin width.
                var tickPen = e.Context.ConfigureSharedPen(pen.Color, ScaledRendering.MMPrecise(0.2f));

                DrawTicksAlongLine(e.Context, points, tickPen, tickSpacing, tickLength, tickLength, clip);
            }

            if (printing)
            {
                const float maximumBorderTickness = 3;

                // When printing, a tunnel drawn in a dark colour (brightness under 60) with a pen
                // at least 3 thick gets a white line a quarter as thick drawn over it.
                if ((railway.Flags & RailwayFlags.Tunnel) == RailwayFlags.Tunnel &&
                    ColorUtility.GetColorBrightness(pen.Color) < 60 &&
                    pen.Thickness >= maximumBorderTickness)
                {
                    pen = e.Context.ConfigureSharedPen(Color.White, pen.Thickness / 4);
                    e.Context.DrawLines(pen, points);
                }
            }
        }

        public static void RenderRoad(RenderEntityEventArgs e, Road road, float opacity, ChartRenderer chartRenderer)
        {
            // The road pen and the median pen are applied independently; the median is drawn over
            // the road only when the road has a median and the renderer supplied a median pen.
            var pen = chartRenderer.CreateRoadPen(road, e.Projection, out SkyDemonPen medianPen);

            if (pen != null)
            {
                pen.MultiplyOpacity(opacity);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, road.Geometry, null, pen);
            }

            if (road.Median && medianPen != null)
            {
                medianPen.MultiplyOpacity(opacity);
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, road.Geometry, null, medianPen);
            }
        }

        public static void RenderGeographicalBorder(RenderEntityEventArgs e, GeographicalBorder entity, ChartRenderer chartRenderer)
        {
            var pen = chartRenderer.CreateGeographicalBorderPen(entity, e.Projection);
            if (pen is null)
            {
                return;
            }

            MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, entity.Geometry, null, pen);
        }

        public static void RenderRiver(RenderEntityEventArgs e, River river, float opacity, ChartRenderer chartRenderer)
        {
            var pen = chartRenderer.CreateRiverPen(river, e.Projection);
            if (pen is null)
            {
                return;
            }

            pen.MultiplyOpacity(opacity);

            MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, river.Geometry, null, pen);
        }

        public static void RenderMaximumElevationFigures(RenderEntityEventArgs e, Aviation.Managers.GridMefService mefService, Rectangle mapUsableArea)
        {
            // No elevation figures are drawn in render-ahead jobs.
            if ((e.Job.Flags & MapRenderJobFlags.RenderAhead) == MapRenderJobFlags.RenderAhead)
            {
                return;
            }
            
            var bounds = e.Projection.ClippingRegion;

            int maximumLatitude = (int)Math.Ceiling(bounds.FurthestNorth);
            int minimumLatitude = (int)Math.Floor(bounds.FurthestSouth);

            // For each longitude in the visible spread, and each whole degree of latitude from the
            // floor of the southern edge up to but not including the ceiling of the northern edge,
            // two figures are drawn: one at the whole degree and one half a degree higher.
            foreach (int mass in bounds.GetLongitudeSpread(true, true))
            {
                for (int latitude = minimumLatitude; latitude < maximumLatitude; ++latitude)
                {
                    // Longitudes are brought into the -180 to 180 range and rounded to whole
                    // degrees before lookup.
                    int longitude = (int)Math.Round(BearingUtilities.Normalize180(mass));
                    
                    RenderMaximumElevationFigure(e, mefService, latitude, longitude, mapUsableArea);
                    RenderMaximumElevationFigure(e, mefService, latitude + 0.5f, longitude, mapUsableArea);
                }
            }
        }

        private static void RenderMaximumElevationFigure(RenderEntityEventArgs e, Aviation.Managers.GridMefService mefService, float latitude, float longitude, Rectangle mapUsableArea)
        {
            // The service gives the figure negated when an obstruction sets it, and positive when it
            // comes from terrain and spot elevations alone.
            float mefValue = mefService.GetMaximumObstruction(longitude, latitude);
            // The magnitude is the elevation and the sign records where it came from.
            var mef = new { MaximumElevation = Math.Abs(mefValue), Known = mefValue < 0 };
            // Missing values (NaN) and figures under 100 are not drawn.
            if (Single.IsNaN(mef.MaximumElevation) || mef.MaximumElevation < 100)
            {
                return;
            }

            // Rounds up to the next hundred and splits it: 2340 becomes 2400, drawn as a large 2
            // followed by a small 4.
            int maximumElevation = (int)Math.Round(Math.Ceiling(mef.MaximumElevation / 100) * 100);
            int thousands = maximumElevation / 1000;
            int hundreds = maximumElevation % 1000 / 100;

            // Figures from terrain alone are shown in a fainter blue, those an obstruction sets in green.
            var color = !mef.Known
                ? ColorUtility.FromArgb(96, 0, 0, 92)
                : ColorUtility.FromArgb(128, 0, 92, 0);

            // The label size is 15 percent of the projected width of one degree of longitude, kept
            // between 7 mm and 18 mm.
            var labelRadius = Math.Max(PolygonUtilities.CalculateDistance(
                e.Projection.WorldToLocalPlatform(new EarthPosition(longitude + 1, latitude)),
                e.Projection.WorldToLocalPlatform(new EarthPosition(longitude, latitude))) * 0.15f, ScaledRendering.MM(7));

            labelRadius = Math.Min(labelRadius, ScaledRendering.MM(18));

            // The small font is fitted to half the large font's height.
            using (var bigFont = IndependentText.CreateFontToFitHeight(e.Context, FontSizing.ReadingFontFamily, labelRadius, "#"))
            using (var smallFont = IndependentText.CreateFontToFitHeight(e.Context, FontSizing.ReadingFontFamily, labelRadius * 0.5f, "#"))
            {
                var thousandsText = thousands.ToString(CultureInfo.CurrentCulture);
                var hundredsText = hundreds.ToString(CultureInfo.CurrentCulture);

                var thousandsSize = e.Context.MeasureText(thousandsText, bigFont);
                var hundredsSize = e.Context.MeasureText(hundredsText, smallFont);
                var labelSize = new Size(thousandsSize.Width + hundredsSize.Width, Math.Max(thousandsSize.Height, hundredsSize.Height));

                // The resulting distance is what GetLabelOrigin uses to keep the label clear of
                // the cell corner and screen edge.
                double hypotenuse = Math.Sqrt(Math.Pow(labelSize.Width, 2) + Math.Pow(labelSize.Width, 2)) * 0.7;

                var origin = GetLabelOrigin(e.Projection, latitude, longitude, (float)hypotenuse, mapUsableArea);
                if (origin.IsEmpty)
                {
                    return;
                }

                var bigClip = new Rectangle((int)origin.X - labelSize.Width / 2, (int)origin.Y - labelSize.Height / 2, labelSize.Width, thousandsSize.Height);
                var smallClip = new Rectangle((int)origin.X + thousandsSize.Width - labelSize.Width / 2, (int)origin.Y - labelSize.Height / 2, hundredsSize.Width, thousandsSize.Height);
                // The smaller hundreds figure is lifted by 10 percent of its box height.
                smallClip.Y -= (int)(smallClip.Height * 0.1);
                
                e.Context.DrawText(thousandsText, bigFont, bigClip, TextHAlign.Left, TextVAlign.Middle, false, color);
                e.Context.DrawText(hundredsText, smallFont, smallClip, TextHAlign.Left, TextVAlign.Middle, false, color);
            }
        }

        /// <summary>
        /// Fills polygon with the corners of a cell one degree wide and half a degree tall whose
        /// south-west corner is at latitude, longitude, in the order north-west, north-east,
        /// south-east, south-west.
        /// </summary>
        private static void PopulateGridSquarePolygon(PortableProjection projection, float latitude, float longitude, float labelRadius, Span<PointF> polygon)
        {
            polygon[0] = projection.WorldToLocalPlatform(new EarthPosition(longitude, latitude + 0.5));
            polygon[1] = projection.WorldToLocalPlatform(new EarthPosition(longitude + 1, latitude + 0.5));
            polygon[2] = projection.WorldToLocalPlatform(new EarthPosition(longitude + 1, latitude));
            polygon[3] = projection.WorldToLocalPlatform(new EarthPosition(longitude, latitude));
        }

        /// <summary>
        /// Gets the origin point to draw MEF figures.  The origin will be adjusted by 'labelRadius' and clipped.  Returns empty if a safe location couldn't be found.
        /// </summary>
        private static PointF GetLabelOrigin(PortableProjection projection, float latitude, float longitude, float labelRadius, Rectangle screenArea)
        {
            // An empty screen area falls back to the projection's client bounds.
            if (screenArea.IsEmpty)
            {
                screenArea = Rectangle.Round(projection.GetClientBoundsInPlatformCoordinates());
            }

            var safeComponent = screenArea;
            // Shrinks the area by half the label radius on each side, so an accepted origin keeps
            // the label that far from the edges.
            safeComponent.Inflate(-(int)(labelRadius / 2), -(int)(labelRadius / 2));

            // Try the position near the grid square's corner first.
            var labelPoint = PolygonUtilities.GetCirclePoint(
                projection.WorldToLocalPlatform(new EarthPosition(longitude + 1, latitude)),
                labelRadius,
                315 - projection.Rotation);

            if (safeComponent.Contains(labelPoint.Round()))
            {
                return labelPoint;
            }

            // Failing that, take the centroid of the visible part of the grid square.
            Span<PointF> square = stackalloc PointF[4];
            PopulateGridSquarePolygon(projection, latitude, longitude, labelRadius, square);

            // The cell is clipped to the screen area before the centroid is taken, so a cell
            // partly off screen gets a point in its visible part.
            labelPoint = PolygonUtilities.ComputeCentroid(PolygonUtilities.ClipPolygonToRectangle(square, screenArea));

            if (safeComponent.Contains(labelPoint.Round()))
            {
                return labelPoint;
            }

            // When neither candidate lies inside the shrunk area, PointF.Empty tells the caller to
            // skip the figure.
            return PointF.Empty;
        }

        public static void RenderCoastline(RenderEntityEventArgs e, Coastline entity, ChartRenderer chartRenderer)
        {
            var terrainBrush = chartRenderer.GetTerrainRendering(e.Projection.Scale);

            // Coastlines are drawn one pixel wide in the terrain's land border colour, with round
            // joins.
            var penLand = e.Context.ConfigureSharedPen(terrainBrush.LandBorderColor, 1);
            penLand.RoundJoins = true;
            MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, entity.Geometry, null, penLand);
        }

        public static void RenderWildlifeArea(RenderEntityEventArgs e, WildlifeArea entity, ChartRenderer chartRenderer)
        {
            // Pen width and anti-alias width come from the same airspace sizing used elsewhere,
            // based on pixels per nautical mile and map scale.
            ChartRenderer.GetAirspacePenSizes((float)e.Projection.RoughPixelsPerNauticalMile, (float)e.Projection.Scale, out float penSize, out float antiAliasSize);

            // The pen and brush are requested for the nature-zone airspace entity below, so
            // wildlife areas take the styling of that airspace type.
            var pen = chartRenderer.CreateAirspaceOutlinePen(DummyNatureZone, penSize, AirspaceRenderFlags.None);

            var brush = chartRenderer.CreateAirspaceFillBrush(DummyNatureZone, AirspaceRenderFlags.None, out AirspaceFillRule fillRule);
            if (brush != null)
            {
                var path = MapDrawingUtilities.ConfigurePath(e.RenderingEnvironment, e.Projection, entity.Geometry);
                // The fill is drawn first so the outline lies on top of it.
                e.Context.FillPathEdges(path, brush, antiAliasSize);
            }

            if (pen != null)
            {
                MapDrawingUtilities.DrawTwoDimensionalGeometry(e.Context, e.RenderingEnvironment, e.Projection, entity.Geometry, null, pen);
            }

            // The hit-test result treats the entity's geometry as an area geometry.
            e.AddResult(EntityRenderResult.CreateHitTestAreaGeometry(e.Entity, (AreaGeometry)entity.Geometry));
        }

        /// <summary>
        /// A nature-zone airspace entity used only to select styling in RenderWildlifeArea; its
        /// circle and vertical limits are not drawn.
        /// </summary>
        public static AirspaceEntity DummyNatureZone = new AirspaceEntity(
            AirspaceType.NatureZone,
            AirspaceClassification.Unknown, AirspaceActive.EveryDay, AirspaceApplicability.Unspecified, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty,
            new CircleGeometry(EarthPosition.SkyDemon, 1),
            new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Unlimited));
    }
}
