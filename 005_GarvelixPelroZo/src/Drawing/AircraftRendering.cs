/*
 * Draws aircraft symbols onto a DrawingContext in two views. DrawPlanAircraft draws top-down
 * shapes turned to a heading, DrawProfileAircraft draws side shapes turned to an angle, and
 * DrawTrajectoryPoints draws a bordered line with cross ticks. Both symbol entry points derive a
 * radius and two pens from AircraftDisplayOptions, pick a per-type method, and finish with a small
 * centre dot drawn over the body. Each outline comes from a getter that places vertices with
 * PolygonUtilities.GetCirclePoint as radius fractions and angle offsets, stores them in a
 * per-thread buffer, and returns a span that DrawOrFillPolygon paints. Array-based getters on one
 * thread share a single buffer, so each span must be drawn before the next getter runs.
 */
using Garvelix.Aviation;
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Garvelix.PelroZo.Drawing
{
    /// <summary>
    /// Every member is static, so one copy of the geometry serves all callers. The only mutable
    /// state is the two per-thread buffers and the shared ExampleColors array. Through those
    /// buffers, calls on the same thread depend on their order.
    /// </summary>
    internal static class AircraftRendering
    {
        #region Fields
        /// <summary>
        /// Scratch vertex array reused by every array-based shape getter. [ThreadStatic] gives each
        /// thread its own array, so drawing on two threads at once never writes into the same
        /// buffer. It also means the field starts null on every thread and must be created by
        /// EnsureSharedAircraftPolygon before the first write. Its length only grows, to the
        /// largest vertex count any getter has requested on that thread.
        /// </summary>
        [ThreadStatic] static PointF[] sharedAircraftPolygon;
        /// <summary>
        /// Growable per-thread list used only by GetAeroplanePlanPolygon. Like the array above, it
        /// is null on each new thread until ResetSharedPolygon creates it. The same method empties
        /// it at the start of every aeroplane plan outline, so a span taken from it should be used
        /// before the next such outline is built on that thread.
        /// </summary>
        [ThreadStatic] static DynamicList<PointF> sharedPolygon;
        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Runs once, before the class is first used, and only fills ExampleColors. The
        /// thread-static buffers are not set here. A static constructor runs on one thread, so any
        /// value it gave them would be visible on that thread alone, which is why they are created
        /// lazily inside the getters instead.
        /// </summary>
        static AircraftRendering()
        {
            // Nineteen colors built from red, green and blue triples through
            // ColorUtility.FromArgb. Array order is the index at which each color is found.
            // Inserting, removing or reordering entries shifts the color returned for every later
            // index.
            ExampleColors = new Color[]
            {
                ColorUtility.FromArgb(0, 0, 0),
                ColorUtility.FromArgb(255, 255, 255),
                ColorUtility.FromArgb(128, 128, 128),
                ColorUtility.FromArgb(211, 211, 211),
                ColorUtility.FromArgb(0, 0, 139),
                ColorUtility.FromArgb(0, 0, 255),
                ColorUtility.FromArgb(0, 191, 255),
                ColorUtility.FromArgb(0, 255, 255),
                ColorUtility.FromArgb(255, 0, 255),
                ColorUtility.FromArgb(255, 20, 147),
                ColorUtility.FromArgb(128, 0, 128),
                ColorUtility.FromArgb(128, 0, 0),
                ColorUtility.FromArgb(255, 0, 0),
                ColorUtility.FromArgb(210, 105, 30),
                ColorUtility.FromArgb(255, 165, 0),
                ColorUtility.FromArgb(255, 255, 0),
                ColorUtility.FromArgb(0, 255, 0),
                ColorUtility.FromArgb(0, 128, 0),
                ColorUtility.FromArgb(128, 128, 0)
            };
        }

        #endregion // Constructors

        #region Public Methods

        /// <summary>
        /// Draws one top-down symbol centred on point, in a fixed order. First the pens are derived
        /// from options. Then the per-type method strokes the body, with the wide fill-colored pen
        /// beneath the outline pen. The centre dot comes last, so it sits on top of whatever the
        /// body drew. heading reaches every type method, but Balloon is handed 0 and Obstacle
        /// overwrites it. A NaN heading skips the type chain entirely and draws a plain ring, so a
        /// marker still appears when no heading is known.
        /// </summary>
        public static void DrawPlanAircraft(
           DrawingContext graphics,
           Aviation.AircraftSymbolType symbol,
           Drawing.AircraftDisplayOptions options,
           PointF point,
           float heading)
        {
            // Half of what ScaledRendering.MM returns for SymbolSizeMM, so that value is the
            // nominal diameter of the circle the vertices are placed on. Shape getters treat this
            // as factor 1.0. Several outlines reach beyond it, for example factor 1.22 on the
            // helicopter plan shape, so a drawn symbol can be somewhat larger than the nominal
            // size.
            float radius = ScaledRendering.MM(options.SymbolSizeMM) / 2;
            // Outline width is radius/12, capped at ScaledRendering.MM(0.25f) and then raised to
            // at least 1. Example: radius 24 gives 2, and if MM(0.25f) returned 1.5 the cap brings
            // it to 1.5. Radius 6 gives 0.5, which the outer Max lifts to 1. The floor of 1 wins
            // whenever the cap itself is below 1, so small symbols never get an outline thinner
            // than 1.
            float outlineThickness = Math.Max(Math.Min(radius / 12, ScaledRendering.MM(0.25f)), 1);
            // RoundEnds on both pens smooths the ends of open strokes drawn with them, such as the
            // drone arms and the balloon connecting lines.
            var outlinePen = new PelroZoPen(options.OutlineColor, outlineThickness)
            { RoundEnds = true };
            // The fill-colored pen is 2.5 times the outline width and is always stroked before the
            // outline. After the outline is drawn over it, a band of fill color shows on each
            // side. Example: an outline of 2 gives a fill pen of 5, leaving 1.5 of fill color
            // visible on either side of the outline stroke.
            var fillPen = new PelroZoPen(options.FillColor, outlineThickness * 2.5f)
            { RoundEnds = true };
            // NaN is the only heading value tested here; any other value, infinities included,
            // goes to the type chain. The ring is stroked twice over the same rectangle, fill pen
            // first and outline pen second, giving the same haloed edge as the polygon symbols. No
            // brush is passed, so the inside of the ring stays empty.
            if (float.IsNaN(heading))
            {
                graphics.DrawEllipse(new RectangleF(point.X - radius, point.Y - radius, radius * 2, radius * 2), null, fillPen);
                graphics.DrawEllipse(new RectangleF(point.X - radius, point.Y - radius, radius * 2, radius * 2), null, outlinePen);
            }
            else if (symbol == AircraftSymbolType.Helicopter)
            {
                // Symbol types are tested one after another. The first match draws and the rest
                // are skipped, and any value not named in the chain reaches the aeroplane shape in
                // the final else.
                DrawPlanHelicopter(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Glider)
            {
                DrawPlanGlider(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Microlight)
            {
                DrawPlanMicrolight(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Airliner)
            {
                DrawPlanAirliner(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.FastJet)
            {
                DrawPlanFastJet(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Balloon)
            {
                // Balloon receives 0 instead of heading, so it is drawn the same way up whatever
                // the aircraft's track. Only its position follows the aircraft.
                DrawBalloon(
                    graphics,
                    point,
                    0,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.AutoGyro)
            {
                DrawPlanAutoGyro(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Quadcopter)
            {
                DrawPlanDrone(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Obstacle)
            {
                // Obstacle is passed the real heading, but DrawPlanObstacle replaces it with 0
                // before building any vertex, so this marker never turns.
                DrawPlanObstacle(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else
            {
                // Fallback for every symbol value not matched above, so an unlisted type still
                // draws an aircraft outline rather than nothing.
                DrawPlanAeroplane(
                    graphics,
                    point,
                    heading,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }

            // Despite its name, this value is used as the dot's full width and height, not its
            // radius: the rectangle is centerRadius wide and is offset by half of it. Example:
            // radius 15 gives 2, a 2 by 2 dot centred on point. The dot is filled with the outline
            // color and edged with the fill color, the reverse of the body, so it stands out
            // against the body it is drawn over.
            float centerRadius = radius / 7.5f;
            var centerBrush = new PelroZoSolidBrush(options.OutlineColor);
            // This pen is given a color only, so its width is PelroZoPen's default. The profile
            // view passes 1 explicitly instead.
            var centerPen = new PelroZoPen(options.FillColor);
            graphics.DrawEllipse(new RectangleF(point.X - centerRadius / 2, point.Y - centerRadius / 2, centerRadius, centerRadius), centerBrush, centerPen);
        }

        /// <summary>
        /// Draws a fixed three-point outline through the shared painter. Here, as in every shape
        /// method, blackPen is the outline pen and yellowPen is the fill-colored pen, whatever
        /// colors the options actually hold.
        /// </summary>
        private static void DrawPlanObstacle(
            DrawingContext graphics, PointF point, float heading, float radius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solidFill, RectangleF shadowDetails, Color shadowColor)
        {
            // Replaces the caller's heading, so the triangle keeps one orientation. With 0, the
            // vertices sit at offsets 200, 0 and 160. The first and last lie 20 either side of
            // 180, so the two base corners are placed evenly about the apex's line.
            heading = 0;
            // Built as a new three-element array converted to a Span. This shape therefore never
            // writes to the shared buffers and cannot overwrite a span another getter returned.
            Span<PointF> polygon = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(point, radius, heading + 200),
                PolygonUtilities.GetCirclePoint(point, radius, heading),
                PolygonUtilities.GetCirclePoint(point, radius, heading + 160)
            };
            // The triangle goes through the same painter as the aircraft outlines, so the options'
            // SolidFill switch controls it as well.
            DrawOrFillPolygon(graphics, polygon,
                blackPen,
                yellowPen,
                solidFill,
                shadowDetails,
                shadowColor);
        }

        /// <summary>
        /// Draws two outlines, the main body and a small lower piece, then two short connecting
        /// lines between them. Each getter result is passed straight to DrawOrFillPolygon and drawn
        /// before the next getter runs. Both getters write into the same per-thread buffer, so
        /// building both spans first would leave the first span holding the second shape's
        /// vertices.
        /// </summary>
        private static void DrawBalloon(
           DrawingContext graphics, PointF point,
           float heading, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            // The body span is consumed inside this call, before GetBalloonPolygon2 reuses indexes
            // 0 to 9 of the buffer.
            DrawOrFillPolygon(graphics,
                GetBalloonPolygon1(point, heading, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);

            DrawOrFillPolygon(graphics,
                GetBalloonPolygon2(point, heading, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);

            // Each connecting line is stroked in fill color first and outline color second,
            // matching the halo used on the polygons. The endpoints lie just inside matching
            // outline vertices: factor 0.62 at offset 166.3 sits beside the body vertex at 0.62
            // and 166.5, and 0.83 at 171.9 sits beside the lower piece's vertex at 0.83 and 172.1.
            graphics.DrawLine(yellowPen,
                PolygonUtilities.GetCirclePoint(point, (radius * 0.62f), heading + 166.3),
                PolygonUtilities.GetCirclePoint(point, (radius * 0.83f), heading + 171.9));

            graphics.DrawLine(blackPen,
                PolygonUtilities.GetCirclePoint(point, (radius * 0.62f), heading + 166.3),
                PolygonUtilities.GetCirclePoint(point, (radius * 0.83f), heading + 171.9));

            // Mirror of the first line, with negated offsets, listed from the lower piece to the
            // body. Swapping the endpoints of a straight line does not change it.
            graphics.DrawLine(yellowPen,
                PolygonUtilities.GetCirclePoint(point, (radius * 0.83f), heading + -171.9),
                PolygonUtilities.GetCirclePoint(point, (radius * 0.62f), heading + -166.3));

            graphics.DrawLine(blackPen,
                PolygonUtilities.GetCirclePoint(point, (radius * 0.83f), heading + -171.9),
                PolygonUtilities.GetCirclePoint(point, (radius * 0.62f), heading + -166.3));
        }

        /// <summary>
        /// Public, unlike the other plan shapes, so it can be called directly. It applies its own
        /// 0.85 scale before drawing anything, so it expects the same unscaled radius the other
        /// shape methods receive.
        /// </summary>
        public static void DrawPlanDrone(
           DrawingContext graphics, PointF middle,
           float angle, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            // Shrinks every later measurement in this method. The arm strokes reach 1.3 of the
            // reduced radius, that is 1.3 × 0.85 ≈ 1.1 of the radius the caller passed, and the
            // body and chords shrink by the same factor.
            radius *= 0.85f;

            DrawOrFillPolygon(graphics,
                GetDronePlanPolygon(middle, angle, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);

            // The outer loop runs the whole stroke set once per pen, fill pen first. Every
            // outline-colored stroke therefore lands on top of every fill-colored stroke. Drawing
            // both pens for one stroke before moving to the next would let a later stroke's wide
            // fill color cover an earlier stroke's outline where they cross.
            foreach (var pen in new PelroZoPen[] { yellowPen, blackPen })
            {
                // Four radial strokes at offsets 45, 135, 225 and 315 from angle, each running
                // from 0.8 to 1.3 of the reduced radius. They start at or just outside the body's
                // outermost vertices, 0.8 at offset 44.7 and 0.76 at 133.5, so each stroke seems
                // to grow out of a lobe.
                foreach (int diagAngle in new int[] { 45, 135, 225, 315 })
                {
                    graphics.DrawLine(pen,
                        PolygonUtilities.GetCirclePoint(middle, (radius * 1.3f), angle + diagAngle),
                        PolygonUtilities.GetCirclePoint(middle, (radius * 0.8f), angle + diagAngle));
                }
                // Four short chords at about 1.11 to 1.13 of the reduced radius. Each one spans an
                // arm: 18.8 to 70.3 lies around 45, 108.6 to 161.3 lies around 135, and the next
                // two use the negated offsets. Each chord crosses its arm inside the stroke's 0.8
                // to 1.3 range.
                graphics.DrawLine(pen,
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.11f), angle + 18.8),
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.13f), angle + 70.3));

                graphics.DrawLine(pen,
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.12f), angle + 108.6),
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.12f), angle + 161.3));

                graphics.DrawLine(pen,
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.12f), angle + -161.3),
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.12f), angle + -108.6));

                graphics.DrawLine(pen,
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.13f), angle + -70.3),
                    PolygonUtilities.GetCirclePoint(middle, (radius * 1.11f), angle + -18.8));
            }
        }

        /// <summary>
        /// Draws the body outline, then a ring at 0.7 of the radius. The ring comes after the
        /// polygon, so in solid mode the fill cannot cover it.
        /// </summary>
        private static void DrawPlanHelicopter(
            DrawingContext graphics, PointF point,
            float heading, float radius,
            PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetHelicopterPlanPolygon(
                    point,
                    heading,
                    radius),
                    blackPen, yellowPen, solid,
                    shadowDetails, shadowColor);

            // Only the local copy changes. The ring rectangle is 2 × 0.7 × radius across. Example:
            // radius 20 gives a ring of diameter 28 centred on point. No brush is passed, so the
            // ring is hollow and the body shows through it.
            radius *= 0.7f;
            RectangleF planeRect = new RectangleF(point.X - radius, point.Y - radius, radius * 2, radius * 2);
            graphics.DrawEllipse(planeRect, null, yellowPen);
            graphics.DrawEllipse(planeRect, null, blackPen);
        }

        /// <summary>
        /// Same two steps as the helicopter: an outline from its own getter, then a hollow ring at
        /// 0.7 of the radius, stroked with the fill pen and then the outline pen. The two methods
        /// differ only in the getter, so a change to the ring belongs in both.
        /// </summary>
        private static void DrawPlanAutoGyro(
           DrawingContext graphics, PointF point,
           float heading, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetAutoGyroPlanPolygon(
                    point,
                    heading,
                    radius),
                    blackPen, yellowPen, solid,
                    shadowDetails, shadowColor);

            radius *= 0.7f;
            RectangleF planeRect = new RectangleF(point.X - radius, point.Y - radius, radius * 2, radius * 2);
            graphics.DrawEllipse(planeRect, null, yellowPen);
            graphics.DrawEllipse(planeRect, null, blackPen);
        }

        /// <summary>
        /// Draws the outline only. Its vertices come from the list-based getter rather than the
        /// shared array, and DrawOrFillPolygon consumes the span before anything else can refill
        /// the list.
        /// </summary>
        private static void DrawPlanAeroplane(
            DrawingContext graphics, PointF point,
            float heading, float radius,
            PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetAeroplanePlanPolygon(point, heading, radius),
                blackPen, yellowPen, solid,
                shadowDetails, shadowColor);
        }

        /// <summary>
        /// A single outline. Its widest vertices, factor 1.08 at offsets ±158.8, reach slightly
        /// past the nominal radius.
        /// </summary>
        private static void DrawPlanAirliner(
            DrawingContext graphics, PointF point,
            float heading, float radius,
            PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetAirlinerPlanPolygon(point, heading, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);
        }

        /// <summary>
        /// Draws the outline, then two open detail lines with half-width pens. The polygon is
        /// painted first from the shared buffer. points1 and points2 are separate arrays, so
        /// building them afterwards does not depend on what the buffer holds.
        /// </summary>
        private static void DrawPlanFastJet(
           DrawingContext graphics, PointF middle,
           float angle, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetFastJetPlanPolygon(
                    middle,
                    angle,
                    radius),
                    blackPen, yellowPen, solid,
                    shadowDetails, shadowColor);

            // Six points forming an open chain on one side of the heading axis, running from
            // offset -118 round to -1.6. points2 below is its mirror: the offsets are negated and
            // the order is reversed, with the same radius factors.
            Span<PointF> points1 = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.71f), angle + -118),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + -157.2),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.11f), angle + -74.1),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.38f), angle + -14.1),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.37f), angle + -7.2),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.34f), angle + -1.6)
            };

            Span<PointF> points2 = new PointF[]
            {
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.34f), angle + 1.6),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.37f), angle + 7.2),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.38f), angle + 14.1),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.11f), angle + 74.1),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + 157.2),
                PolygonUtilities.GetCirclePoint(middle, (radius * 0.71f), angle + 118)
            };

            // Fresh pens at half width, built only from color and thickness, so settings such as
            // RoundEnds on the incoming pens are not passed on unless PelroZoPen sets them itself.
            // Example: an outline of 2 and a fill of 5 become 1 and 2.5. Only the local parameters
            // are reassigned, so the caller's pens are unchanged.
            yellowPen = new PelroZoPen(yellowPen.Color, yellowPen.Thickness / 2);
            blackPen = new PelroZoPen(blackPen.Color, blackPen.Thickness / 2);
            // Both chains are stroked in fill color before either is stroked in outline color, the
            // same ordering the drone uses. The chains come close at ±1.6, both at factor 0.34,
            // and neither chain's fill can cover the other's outline there.
            graphics.DrawLines(yellowPen, points1);
            graphics.DrawLines(yellowPen, points2);
            graphics.DrawLines(blackPen, points1);
            graphics.DrawLines(blackPen, points2);
        }

        /// <summary>
        /// A single outline from GetGliderPlanPolygon; the glider adds no detail strokes.
        /// </summary>
        private static void DrawPlanGlider(
           DrawingContext graphics, PointF point,
           float heading, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(
                graphics,
                GetGliderPlanPolygon(point, heading, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);
        }

        /// <summary>
        /// A single outline from GetMicrolightPlanPolygon, with no detail strokes.
        /// </summary>
        private static void DrawPlanMicrolight(
           DrawingContext graphics, PointF point,
           float heading, float radius,
           PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
           RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(
                graphics,
                GetMicrolightPlanPolygon(point, heading, radius),
                blackPen, yellowPen, solid, shadowDetails, shadowColor);
        }

        /// <summary>
        /// Side-view counterpart of DrawPlanAircraft. It uses the same radius and pen widths, but
        /// its pens have no RoundEnds and it handles fewer types. There is no NaN branch, so angle
        /// reaches the shape methods as given. Airliner, FastJet, Quadcopter and Obstacle have no
        /// profile method and fall to the aeroplane profile in the final else.
        /// </summary>
        public static void DrawProfileAircraft(
           DrawingContext graphics,
           Aviation.AircraftSymbolType symbol,
           AircraftDisplayOptions options,
           PointF point,
           float angle)
        {
            // Multiplying by 0.5 equals dividing by 2, so a type drawn in both views gets the same
            // nominal radius.
            float radius = ScaledRendering.MM(options.SymbolSizeMM) * 0.5f;
            // The same clamp as the plan view: radius/12, bounded above by
            // ScaledRendering.MM(0.25f) and below by 1. The fill pen again gets 2.5 times this
            // width.
            float outlineThickness = Math.Max(Math.Min(radius / 12, ScaledRendering.MM(0.25f)), 1);
            var outlinePen = new PelroZoPen(options.OutlineColor, outlineThickness);
            var fillPen = new PelroZoPen(options.FillColor, outlineThickness * 2.5f);

            // Each profile method below receives the unshifted angle and applies the -90 shift
            // itself.
            if (symbol == AircraftSymbolType.Helicopter)
            {
                DrawProfileHelicopter(
                    graphics,
                    point,
                    angle,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Glider)
            {
                DrawProfileGlider(
                    graphics,
                    point,
                    angle,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Microlight)
            {
                DrawProfileMicrolight(
                    graphics,
                    point,
                    angle,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.Balloon)
            {
                // The same call as in the plan view, with a heading of 0. The balloon therefore
                // looks the same in both views and ignores angle.
                DrawBalloon(
                    graphics,
                    point,
                    0,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else if (symbol == AircraftSymbolType.AutoGyro)
            {
                DrawProfileAutoGyro(
                    graphics,
                    point,
                    angle,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }
            else
            {
                // Fallback for every type without its own profile method, including ones that do
                // have plan shapes.
                DrawProfileAeroplane(
                    graphics,
                    point,
                    angle,
                    radius,
                    outlinePen,
                    fillPen,
                    options.SolidFill,
                    options.ShadowDetails,
                    options.ShadowColor);
            }

            // A smaller dot than in the plan view: radius/10 instead of radius/7.5, again used as
            // the full width. Example: radius 20 gives a 2 by 2 dot here, where the plan view
            // gives about 2.67. The edge pen width is fixed at 1.
            float centerRadius = radius / 10;
            var centerBrush = new PelroZoSolidBrush(options.OutlineColor);
            var centerPen = new PelroZoPen(options.FillColor, 1);
            graphics.DrawEllipse(new RectangleF(point.X - centerRadius / 2, point.Y - centerRadius / 2, centerRadius, centerRadius), centerBrush, centerPen);
        }

        /// <summary>
        /// Profile getters receive angle - 90, so a vertex at offset +90 inside a getter lands at
        /// angle itself. Example: angle 30 passes -60, and the getter's vertex at offset 92 ends up
        /// at 32. Every profile method applies the same shift, so all side shapes agree on which
        /// offset is the reference.
        /// </summary>
        private static void DrawProfileGlider(
            DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetGliderProfilePolygon(point, angle - 90, planeRadius),
                blackPen,
                yellowPen,
                solid,
                shadowDetails,
                shadowColor);
        }

        /// <summary>
        /// Outline plus one extra stroke. The stroke is drawn with the outline pen only, so unlike
        /// the plan detail strokes it has no fill-colored halo.
        /// </summary>
        private static void DrawProfileHelicopter(
            DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetHelicopterProfilePolygon(point, angle - 90, planeRadius),
                blackPen,
                yellowPen,
                solid,
                shadowDetails,
                shadowColor);

            // The endpoints are written as angle - 90 ± n, so they share the polygon's shifted
            // frame: offsets -72 and +74 relative to angle - 90, at factors 0.79 and 0.9 of
            // planeRadius.
            graphics.DrawLine(blackPen,
                PolygonUtilities.GetCirclePoint(point, planeRadius * 0.79f, angle - 90 - 72),
                PolygonUtilities.GetCirclePoint(point, planeRadius * 0.9, angle - 90 + 74));
        }

        /// <summary>
        /// Outline, then an open three-point chain in the outline color only. The middle point is
        /// at factor 0.35 on the shifted frame's reference offset, and the two ends are at 0.83 and
        /// 0.87, placed 65 either side of it.
        /// </summary>
        private static void DrawProfileAutoGyro(
            DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetAutoGyroProfilePolygon(point, angle - 90, planeRadius),
                blackPen,
                yellowPen,
                solid,
                shadowDetails,
                shadowColor);

            // A new array for the chain, independent of the shared buffer the polygon was read
            // from.
            Span<PointF> points = new PointF[] {
                PolygonUtilities.GetCirclePoint(point, planeRadius * 0.83f, angle - 90 - 65),
                PolygonUtilities.GetCirclePoint(point, planeRadius * 0.35, angle - 90),
                PolygonUtilities.GetCirclePoint(point, planeRadius * 0.87, angle - 90 + 65)
             };
            graphics.DrawLines(blackPen, points);
        }

        /// <summary>
        /// The body is drawn at 0.75 of planeRadius, but the extra stroke uses planeRadius
        /// unscaled, so its 0.57 and 0.71 factors are relative to the full radius. Changing one
        /// scale without the other moves the stroke relative to the body.
        /// </summary>
        private static void DrawProfileMicrolight(
            DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetMicrolightProfilePolygon(point, angle - 90, planeRadius * 0.75f),
                blackPen,
                yellowPen,
                solid,
                shadowDetails,
                shadowColor);

            // A new pen at double the outline width for this one stroke. Example: an outline of 2
            // becomes 4. Only the local variable changes, and the polygon above has already been
            // drawn at the original width.
            blackPen = new PelroZoPen(blackPen.Color, blackPen.Thickness * 2);

            graphics.DrawLine(blackPen,
                PolygonUtilities.GetCirclePoint(point, (planeRadius * 0.57f), angle - 90 - 68),
                PolygonUtilities.GetCirclePoint(point, (planeRadius * 0.71f), angle - 90 - 124));
        }

        private static void DrawProfileAeroplane(
            DrawingContext graphics, PointF point, float angle, float planeRadius, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid,
            RectangleF shadowDetails, Color shadowColor)
        {
            DrawOrFillPolygon(graphics,
                GetAeroplaneProfilePolygon(point, angle - 90, planeRadius),
                blackPen,
                yellowPen,
                solid,
                shadowDetails,
                shadowColor);
        }

        /// <summary>
        /// Shared painter for every polygon symbol. Outline mode strokes the shape twice, first
        /// with the wide fill-colored pen and then with the outline pen, producing the haloed edge.
        /// Solid mode fills the interior with a brush of the fill pen's color and skips the wide
        /// stroke, so the shape has a plain outline and no halo. In both modes the outline stroke
        /// comes last, so nothing covers it.
        /// </summary>
        private static void DrawOrFillPolygon(
            DrawingContext graphics, ReadOnlySpan<PointF> polygon, PelroZoPen blackPen, PelroZoPen yellowPen, bool solid, RectangleF shadowDetails, Color shadowColor)
        {
            if (!solid)
            {
                // Stroke only, with no brush, so the interior stays empty and whatever lies
                // beneath the symbol shows through.
                graphics.DrawPolygon(polygon, null, yellowPen);
            }
            else
            {
                // A new solid brush is made on every call from the fill pen's color, so the solid
                // fill always matches the color outline mode would have stroked.
                PelroZoBrush fillBrush = new PelroZoSolidBrush(yellowPen.Color);
                // The pen is null, so this call only fills. The halo ring that outline mode draws
                // does not appear in solid mode.
                graphics.DrawPolygon(polygon, fillBrush, null);
            }
            // Drawn in both modes after the fill step, so the outline always ends up on top.
            graphics.DrawPolygon(polygon, null, blackPen);
        }

        /// <summary>
        /// Draws a line from position to the last element of points, with a short cross tick at
        /// every point. Everything is drawn as a white line over a wider black one. points must be
        /// non-null and hold at least one element, because the last index is read without a check.
        /// Nothing is drawn when the last point is closer to position than ScaledRendering.MM(10).
        /// </summary>
        public static void DrawTrajectoryPoints(
            DrawingContext context,
            AircraftDisplayOptions options,
            PointF position, PointF[] points,
            float thickness)
        {
            // The last element alone fixes both the line's far end and the heading every tick
            // uses. Earlier points only add ticks and never bend the line.
            var basePoint = points[points.Length - 1];
            var baseDistance = PolygonUtilities.CalculateDistance(position, basePoint);
            // The comparison is strict, so a distance exactly equal to ScaledRendering.MM(10) is
            // still drawn. Returning here happens before the shared path is fetched, so nothing is
            // added to it.
            if (baseDistance < ScaledRendering.MM(10)) return;

            // One heading serves the whole trajectory. Ticks are set at heading ± 90, square to
            // the main line rather than to the direction between neighbouring points.
            float heading = PolygonUtilities.GetAngleBetween(position, basePoint);

            // Trajectory line.
            var path = context.GetSharedPath();
            // The main line and all ticks go into one path, so each of the two pens below draws
            // the whole figure in a single call.
            path.AddLineSegment(position, basePoint);

            // Trajectory point markers.
            float outerRadius = thickness * 3;
            // Each tick is 2 × outerRadius long and centred on its point. Example: thickness 2
            // gives outerRadius 6 and a tick 12 long crossing the line. The loop includes the last
            // element, so the line's far end gets a tick too.
            foreach (var trajectoryPoint in points)
            {
                path.AddLineSegment(
                    PolygonUtilities.GetCirclePoint(trajectoryPoint, outerRadius, heading - 90),
                    PolygonUtilities.GetCirclePoint(trajectoryPoint, outerRadius, heading + 90));
            }

            // Trajectory:
            context.DrawPath(path, null, new PelroZoPen(ColorUtility.Black, thickness * 2)
            { RoundEnds = true });
            // The white pass at thickness is drawn over the black pass at twice the thickness,
            // leaving a black border of thickness/2 on each side. Drawing them in the other order
            // would hide the white line entirely. Example: thickness 2 draws black at 4 and white
            // at 2, so 1 unit of black shows on each side.
            context.DrawPath(path, null, new PelroZoPen(ColorUtility.White, thickness)
            { RoundEnds = true });
        }

        /// <summary>
        /// Writes 30 vertices into the shared buffer and requests a capacity of 50. The list runs
        /// from offset +1 round one side to the ±179.3 pair, then back down with each offset
        /// negated. Every +a vertex therefore has a -a twin at the same radius factor, and the
        /// outline is mirror-symmetric about the heading axis. The returned span holds only the
        /// first count entries and stays valid until the next array-based getter runs on this
        /// thread.
        /// </summary>
        static ReadOnlySpan<PointF> GetMicrolightPlanPolygon(PointF middle, float angle, float radius)
        {
            // This must come before any write. On a new thread the buffer is null, and after
            // smaller requests it may be too short. A request never shrinks an array that another
            // getter has already enlarged.
            EnsureSharedAircraftPolygon(50);
            // count serves as both write index and vertex total. Each assignment post-increments
            // it, so after the last line it equals the number of vertices written and bounds the
            // returned span.
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + 1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30f, angle + 8.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 18.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + 79.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + 98.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + 104);
            // Factor 1 marks the outline's farthest reach from middle, here at offset 108.5; its
            // twin follows at -108.5.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1, angle + 108.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle + 111.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 114.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 131.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.2f, angle + 168.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + 172.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + 173.7);
            // The +179.3 and -179.3 vertices are the turning point of the list. From here the
            // offsets repeat in reverse order with their signs flipped.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle + 179.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle + -179.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + -173.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + -172.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.20f, angle + -168.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + -131.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + -114.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.91f, angle + -111.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1, angle + -108.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.97f, angle + -104);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + -98.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.4f, angle + -79.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + -18.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30f, angle + -8.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + -3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + -1);

            // The span covers indexes 0 to count - 1. Entries beyond count may still hold vertices
            // from a longer shape drawn earlier on this thread and are left out.
            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 22 mirror-symmetric vertices at factors between 0.45 and 0.63. The body stays
        /// within about two thirds of the radius, which leaves room beyond it for the piece from
        /// GetBalloonPolygon2.
        /// </summary>
        static ReadOnlySpan<PointF> GetBalloonPolygon1(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 13.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 26.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 36.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + 46.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + 59);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle + 66.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 74.8);
            // No vertex lies between offsets 93.5 and 163.8, so that stretch is one straight edge,
            // widening from factor 0.45 to 0.54.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 93.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 163.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + 166.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + -166.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + -163.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + -93.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + -74.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.58f, angle + -66.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + -59);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.62f, angle + -46.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + -36.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + -26.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + -13.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + -1);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        static ReadOnlySpan<PointF> GetBalloonPolygon2(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            // Writes 10 vertices clustered between offsets 169.8 and 173.7 and their negatives, at
            // factors 0.83 to 1. They overwrite the first 10 entries GetBalloonPolygon1 used,
            // which is why DrawBalloon paints that shape first.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + 172.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 169.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + 171.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 172.5);
            // The two factor-1 vertices at ±173.7 are the farthest points of the whole balloon
            // symbol from middle.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1, angle + 173.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1, angle + -173.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -172.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + -171.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.85f, angle + -169.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + -172.1);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 18 vertices with no mirror pairs, since a side shape is not symmetric about its
        /// reference offset. Vertex order alone defines the outline, so moving one line changes
        /// which vertices are joined. DrawProfileMicrolight passes 0.75 of its radius, so factor
        /// 0.99 here ends at about 0.74 of the symbol radius.
        /// </summary>
        static ReadOnlySpan<PointF> GetMicrolightProfilePolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle + 81);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.78f, angle + 101);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + 103);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 109);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 179);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.46f, angle + -141);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + -120);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + -100);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + -92);
            // The offsets jump back and forth around here (-18, -55, -47, then +38), so the
            // outline doubles back on itself. This order must be kept for the shape to stay the
            // same.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.52f, angle + -18);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + -55);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -47);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 38);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.50f, angle + -12);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + -58);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + -103);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 116);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.41f, angle + 101);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 38 mirror-symmetric vertices. The widest, at factor 1.00, sit at offsets ±89.2,
        /// flanked by neighbours at 0.96 to 0.99 that round off each tip.
        /// </summary>
        static ReadOnlySpan<PointF> GetGliderPlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30f, angle + 1.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + 4.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 11.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + 18.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.12f, angle + 28);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + 86.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 87.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + 89.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 90.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 92.2);
            // The factor drops from 0.96 at offset 92.2 to 0.11 at 148.7, so the edge between
            // these two vertices is one long straight line.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + 148.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + 171.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 177.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 162.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.64f, angle + 162.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + 163.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + 165.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + 179.4);
            // The ±179.5 pair at factor 0.80 is where the list turns to the mirrored half.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.80f, angle + 179.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.80f, angle + -179.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + -179.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.68f, angle + -165.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.67f, angle + -163.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.64f, angle + -162.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + -162.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + -177.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + -171.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.11f, angle + -148.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + -92.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -90.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + -89.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -87.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + -86.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.12f, angle + -28);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16f, angle + -18.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + -11.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.27f, angle + -4.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30f, angle + -1.3);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 16 vertices with no mirror pairs. The factors here are double literals, which
        /// GetCirclePoint takes as readily as the float products other getters pass. The farthest
        /// vertex is factor 1.05 at offset -75, slightly past the nominal radius.
        /// </summary>
        static ReadOnlySpan<PointF> GetGliderProfilePolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.32, angle + 71);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.51, angle + 79);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71, angle + 86);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.86, angle + 92);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.78, angle + 96);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.66, angle + 100);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54, angle + 104);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.28, angle + 107);
            // Factor 0.05 places this vertex almost on middle, pulling the outline in to the
            // centre point between the two halves of the shape.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.05, angle + -174);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.9, angle + -94);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.98, angle + -91);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.05, angle + -75);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.9, angle + -72);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77, angle + -90);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.16, angle + -75);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.13, angle + 59);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 26 mirror-symmetric vertices. The outermost pair, factor 1.22 at ±179, lies 22%
        /// beyond the nominal radius, so this symbol reaches outside its nominal circle on that
        /// side.
        /// </summary>
        static ReadOnlySpan<PointF> GetHelicopterPlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.51f), angle + 6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.49f), angle + 13);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.46f), angle + 20);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.36f), angle + 28);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.26f), angle + 140);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + 154);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.4f), angle + 169);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + 174);
            // Factors 0.93 to 1.02 at offsets 166 to 178 form a small side piece. The same piece
            // appears below with the offsets negated.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.93f), angle + 177);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.96f), angle + 166);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.02f), angle + 167);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.00f), angle + 178);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.22f), angle + 179);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.22f), angle + -179);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.00f), angle + -178);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.02f), angle + -167);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.96f), angle + -166);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.93f), angle + -177);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + -174);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.40f), angle + -169);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + -154);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.26f), angle + -140);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.36f), angle + -28);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.46f), angle + -20);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.49f), angle + -13);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.51f), angle + -6);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 22 vertices with no mirror pairs. The largest factor, 1.03 at offset -76, is the
        /// point nearest the nominal circle.
        /// </summary>
        static ReadOnlySpan<PointF> GetHelicopterProfilePolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.23f, angle + 11);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.17f, angle + 36);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + 70);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 77);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 86);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.49f, angle + 93);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.49f, angle + 97);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.49f, angle + 102);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.45f, angle + 109);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.34f, angle + 120);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + -159);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + -133);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.24f, angle + -115);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.25f, angle + -102);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.26f, angle + -89);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.89f, angle + -86);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.03f, angle + -76);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.98f, angle + -74);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.81f, angle + -81);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + -72);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.20f, angle + -53);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.13f, angle + 8);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 42 mirror-symmetric vertices. The offsets do not rise steadily (35.6, 68.7, then
        /// back to 44.3), so the outline folds back on itself in places. The list order, not the
        /// offset values, defines the shape.
        /// </summary>
        static ReadOnlySpan<PointF> GetAirlinerPlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + 1.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle + 3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + 5.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.69f, angle + 8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + 11.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + 35.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + 68.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + 44.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle + 48.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + 55.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + 73.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + 91.5);
            // Factor 1.00 at 120.4 and 1.08 at 158.8 below are the two outermost reaches on this
            // side; each has a negated twin further down.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + 115.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + 120.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + 148.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + 170.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 173.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + 157.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.08f, angle + 158.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + 177.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 179.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -179.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + -177.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.08f, angle + -158.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + -157.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + -173.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.6f, angle + -170.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.21f, angle + -148.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 1.00f, angle + -120.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.96f, angle + -115.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + -91.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.35f, angle + -73.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + -55.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.36f, angle + -48.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.32f, angle + -44.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.22f, angle + -68.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.19f, angle + -35.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.54f, angle + -11.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.69f, angle + -8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.77f, angle + -5.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.84f, angle + -3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.86f, angle + -1.2);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 36 mirror-symmetric vertices, all within factor 0.54. The ring that
        /// DrawPlanAutoGyro adds at 0.7 therefore surrounds the whole body without touching it.
        /// </summary>
        static ReadOnlySpan<PointF> GetAutoGyroPlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.54f), angle + 0.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + 6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.38f), angle + 11.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.25f), angle + 22.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.17f), angle + 36.6);
            // Factors as low as 0.07 to 0.09 here bring the outline close to middle, where the
            // centre dot drawn by DrawPlanAircraft will sit.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.09f), angle + 65.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.24f), angle + 78.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.23f), angle + 84.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.09f), angle + 87.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.07f), angle + 130.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + 170.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.34f), angle + 141.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.36f), angle + 139.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.47f), angle + 150.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.45f), angle + 151.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.39f), angle + 169.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.31f), angle + 177.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + 179.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + -179.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.31f), angle + -177.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.39f), angle + -169.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.45f), angle + -151.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.47f), angle + -150.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.36f), angle + -139.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.34f), angle + -141.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -170.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.07f), angle + -130.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.09f), angle + -87.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.23f), angle + -84.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.24f), angle + -78.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.09f), angle + -65.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.17f), angle + -36.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.25f), angle + -22.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.38f), angle + -11.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.48f), angle + -6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.54f), angle + -0.8);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 54 vertices, the most of any array-based getter, so it requests 60 rather than
        /// 50. After this call the per-thread buffer is at least 60 long for every later getter on
        /// the thread. Not mirrored. Some consecutive vertices nearly coincide, for example 0.47 at
        /// 113.7 and 0.45 at 113.2, keeping tiny corners in the outline.
        /// </summary>
        static ReadOnlySpan<PointF> GetAutoGyroProfilePolygon(PointF middle, float angle, float radius)
        {
            // A request below 54 would leave the buffer too short on a fresh thread, and the 51st
            // write would throw. Because the buffer never shrinks, that failure would only appear
            // on threads where no earlier call had asked for more. If vertices are added, this
            // number must grow with them.
            EnsureSharedAircraftPolygon(60);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + 11.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.22f), angle + 7.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.15f), angle + 4.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.07f), angle + 1.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.14f), angle + 60.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.23f), angle + 76.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.30f), angle + 84.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.39f), angle + 92.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.46f), angle + 98.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.54f), angle + 104.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.53f), angle + 106.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.46f), angle + 111.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.47f), angle + 113.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.45f), angle + 113.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.36f), angle + 121.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.28f), angle + 133);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.22f), angle + 150.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.18f), angle + 173);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.20f), angle + -179.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -177.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -173.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.24f), angle + -150.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.28f), angle + -146.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.30f), angle + -141.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.33f), angle + -135.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.37f), angle + -122.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.40f), angle + -116.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.45f), angle + -113);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.52f), angle + -108.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.60f), angle + -101.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.54f), angle + -89.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.45f), angle + -86.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.42f), angle + -87.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.41f), angle + -111);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.39f), angle + -115.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.35f), angle + -123.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.33f), angle + -130.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.30f), angle + -137.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.29f), angle + -140.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -144.1);
            // From here the offsets swing between about -44 and -131, so this stretch zig-zags;
            // the list order must be kept for the shape to stay the same.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.21f), angle + -97.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.29f), angle + -131.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.22f), angle + -94.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.25f), angle + -89.0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.22f), angle + -82.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.29f), angle + -44.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.20f), angle + -81.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -71.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.13f), angle + -49.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.14f), angle + -27.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.17f), angle + -14.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.21f), angle + -6.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.28f), angle + -4.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.29f), angle + 3.4);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 52 mirror-symmetric vertices, so it also requests 60 rather than 50.
        /// </summary>
        static ReadOnlySpan<PointF> GetFastJetPlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(60);
            int count = 0;

            // The first and last vertices, factor 0.99 at ±0.2, are the outline's farthest points
            // along the heading. They nearly coincide, so the closing edge is very short.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + 0.2f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + 1.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + 3.8f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + 5.3f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + 21.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 23.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + 8.7f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + 14.1f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + 63.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + 51.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + 49.0f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle + 55.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + 67.3f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + 78.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle + 110.8f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.65f, angle + 105);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.70f, angle + 111.5f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + 120f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + 124.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + 121.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + 159.2f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle + 161.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle + 164.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + 170.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.59f, angle + 178.2f);
            // The ±179.5 pair at factor 0.71 is where the list turns to the mirrored half.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + 179.5f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71f, angle + -179.5f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.59f, angle + -178.2f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.61f, angle + -170.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.48f, angle + -164.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.47f, angle + -161.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.42f, angle + -159.2f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.72f, angle + -121.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76f, angle + -124.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.75f, angle + -120f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.70f, angle + -111.5f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.65f, angle + -105f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.66f, angle + -110.8f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.37f, angle + -78.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39f, angle + -67.3f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.43f, angle + -55.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.44f, angle + -49.0f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + -51.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.33f, angle + -63.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.40f, angle + -14.1f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + -8.7f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.57f, angle + -23.4f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.63f, angle + -21.6f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.73f, angle + -5.3f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.83f, angle + -3.8f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.93f, angle + -1.9f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.99f, angle + -0.2f);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 24 mirror-symmetric vertices forming four lobes, with outer vertices at ±44.7
        /// (factor 0.8) and ±133.5 (factor 0.76). DrawPlanDrone's arm strokes start at those lobes.
        /// </summary>
        static ReadOnlySpan<PointF> GetDronePlanPolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            // Offset 0 has no negated twin; it is one of the two unpaired vertices in this list.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.32, angle + 0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + 25.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.74, angle + 37.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.8, angle + 44.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.73, angle + 52.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39, angle + 61.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30, angle + 89);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + 116.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71, angle + 126.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76, angle + 133.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71, angle + 142.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + 153.1);
            // 0.29000 is the same value as 0.29. Offset 180 has no negated twin listed, and
            // together with offset 0 it is one of the two unpaired vertices.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.29000, angle + 180f);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + -153.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71, angle + -142.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.76, angle + -133.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.71, angle + -126.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + -116.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.30, angle + -89);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.39, angle + -61.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.73, angle + -52.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.8, angle + -44.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.74, angle + -37.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, radius * 0.38, angle + -25.1);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        /// <summary>
        /// Writes 40 mirror-symmetric vertices to the growable per-thread list instead of the fixed
        /// array, so no capacity request is needed. The returned span comes from that list and
        /// should be used before the next call to this getter on the same thread, because that call
        /// clears the list.
        /// </summary>
        static ReadOnlySpan<PointF> GetAeroplanePlanPolygon(PointF middle, float angle, float radius)
        {
            // Creates the list on first use on this thread and empties it on every call. Without
            // the Clear, each call would append 40 more vertices after the previous symbol's, and
            // both would be drawn as one polygon.
            ResetSharedPolygon();

            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.58, angle + -0.5));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.55, angle + 1.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.50, angle + 3.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.48, angle + 9.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.35, angle + 18.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.19, angle + 39.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.94, angle + 83.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.97, angle + 84.7));
            // The wing tip: factor 1.00 at 93.3, then 0.96 at 93.1. The two are so close that the
            // tip gets a thin, squared end.
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 1.00, angle + 93.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.96, angle + 93.1));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.20, angle + 135.5));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.19, angle + 142.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.23, angle + 154));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.37, angle + 170.2));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.62, angle + 177.1));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.75, angle + 152.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.79, angle + 152.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.84, angle + 153.9));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.77, angle + 178.8));
            // The ±179.7 pair at factor 0.89 is where the list turns to the mirrored half.
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.89, angle + 179.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.89, angle + -179.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.77, angle + -178.8));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.84, angle + -153.9));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.79, angle + -152.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.75, angle + -152.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.62, angle + -177.1));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.37, angle + -170.2));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.23, angle + -154));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.19, angle + -142.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.20, angle + -135.5));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.96, angle + -93.1));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 1.00, angle + -93.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.97, angle + -84.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.94, angle + -83.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.19, angle + -39.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.35, angle + -18.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.48, angle + -9.7));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.50, angle + -3.3));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.55, angle + -1.4));
            sharedPolygon.Add(PolygonUtilities.GetCirclePoint(middle, radius * 0.58, angle + 0.5));

            return sharedPolygon.AsSpan();
        }

        /// <summary>
        /// Writes 31 vertices with no mirror pairs and requests 50. Its farthest vertex, factor
        /// 1.22 at offset -74.1, lies 22% beyond the nominal radius.
        /// </summary>
        static ReadOnlySpan<PointF> GetAeroplaneProfilePolygon(PointF middle, float angle, float radius)
        {
            EnsureSharedAircraftPolygon(50);
            int count = 0;

            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.18f), angle + 13.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.20f), angle + 36.5);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.24f), angle + 56.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.28f), angle + 75.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.44f), angle + 82.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.57f), angle + 87.0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.64f), angle + 90.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.57f), angle + 93.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.50f), angle + 99.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.42f), angle + 107.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.30f), angle + 117.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.16f), angle + -177.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.32f), angle + -116.8);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.52f), angle + -102.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.72f), angle + -97.0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.89f), angle + -95.0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.02f), angle + -94.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.06f), angle + -93.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.09f), angle + -91.7);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.12f), angle + -87.7);
            // This 1.22 vertex is the outermost point; the vertices on either side of it step back
            // toward 1.10 and 1.12.
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.22f), angle + -74.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.10f), angle + -73.0);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.08f), angle + -73.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 1.04f), angle + -74.4);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.93f), angle + -81.1);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.86f), angle + -83.2);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.72f), angle + -83.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.6f), angle + -81.6);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.43f), angle + -72.3);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.26f), angle + -46.9);
            sharedAircraftPolygon[count++] = PolygonUtilities.GetCirclePoint(middle, (radius * 0.18f), angle + -16.1);

            return new ReadOnlySpan<PointF>(sharedAircraftPolygon, 0, count);
        }

        #endregion // Public Methods

        #region Private Methods

        /// <summary>
        /// Grows the buffer but never shrinks it. A new array is allocated only when the buffer is
        /// missing or shorter than vertexCount, and the old contents are dropped. That does no
        /// harm, because every getter writes from index 0 before the span is read. Example:
        /// requests of 50, then 60, then 50 allocate 50, then 60, then keep 60.
        /// </summary>
        static void EnsureSharedAircraftPolygon(int vertexCount)
        {
            if (sharedAircraftPolygon == null || sharedAircraftPolygon.Length < vertexCount)
                sharedAircraftPolygon = new PointF[vertexCount];
        }

        /// <summary>
        /// Creates the per-thread list on first use, then empties it so the caller starts from zero
        /// vertices. The same list object is kept across calls on one thread.
        /// </summary>
        static void ResetSharedPolygon()
        {
            if (sharedPolygon == null)
                sharedPolygon = new DynamicList<PointF>();

            sharedPolygon.Clear();
        }

        #endregion // Private Methods

        #region Properties

        /// <summary>
        /// One array shared by all threads, filled once by the static constructor. readonly fixes
        /// only the reference: the entries can still be assigned by any code that sees this public
        /// field, and every reader then sees the change.
        /// </summary>
        public static readonly Color[] ExampleColors;

        #endregion // Properties
    }
}
