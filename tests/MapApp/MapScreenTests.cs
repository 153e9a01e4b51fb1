/*
 * Tests of the main activity's map, driven through its views, gestures and options, with results
 * checked by reading pixels or the popups that appear. StartMain lays the map out at 400 by 300,
 * centred on Field at scale 500000, with synchronous rendering. Draw renders it onto an Android
 * canvas and copies the result into a System.Drawing bitmap for GetPixel. DrawNew waits past a
 * known render result so that changes made on other threads show up in the image. Most tests
 * finish the activity in a finally block and restore any shared options or statics they change
 * there, because later tests reuse them.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Views;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.MapApp
{
    // The main activity's map as PlanningScreen builds it (AviationMapController over MapView), with
    // airspace the test adds to the environment's charts (DataManager.AirspaceManager, which maps it
    // into DataManager.MapData), drawn onto an Android canvas.
    public class MapScreenTests
    {
        /// <summary>
        /// Reference position for every test in this class, and reused by other test classes
        /// through StartMain; airspace, airfields and the map centre are all placed relative to it.
        /// </summary>
        internal static readonly EarthPosition Field = new EarthPosition(-1.32, 51.84);

        /// <summary>
        /// Builds an active class D CTR/CTA circle of radius 5 whose vertical band runs from
        /// baseFeet to 2000 ft above it, for example 9500 to 11500 ft when baseFeet is 9500.
        /// </summary>
        internal static AirspaceEntity Zone(string name, EarthPosition centre, int baseFeet)
        {
            return new AirspaceEntity(AirspaceType.CtrCta, AirspaceClassification.D, AirspaceActive.Active,
                AirspaceApplicability.Unspecified, name, "EGTK", string.Empty, string.Empty, string.Empty, string.Empty,
                new CircleGeometry(centre, 5), new VerticalGeometry(VerticalPosition.Altitude(baseFeet), VerticalPosition.Altitude(baseFeet + 2000)));
        }

        /// <summary>
        /// Assert.IsType fails the test if the activity now current is not Activity1. The
        /// synchronous strategy makes a Draw call render the image at once rather than on a worker
        /// thread. The exact 400 by 300 layout matches the bitmap that Draw creates, so points the
        /// projection returns fall on its pixels.
        /// </summary>
        internal static Activity1 StartMain()
        {
            new Activity().StartActivity(typeof(Activity1));
            var main = Assert.IsType<Activity1>(ActivityHost.Current);
            MapView map = main.Map;
            map.RenderingStrategy = MapRenderingStrategy.Synchronous;
            map.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(300, MeasureSpecMode.Exactly));
            map.Layout(0, 0, 400, 300);
            map.Projection.CentrePoint = Field;
            map.Projection.Scale = 500000;
            return main;
        }

        /// <summary>
        /// The first draw requests the image and the second one puts it on the canvas. The PNG
        /// round trip turns the Android bitmap into a System.Drawing one, which the caller owns and
        /// should dispose.
        /// </summary>
        internal static Bitmap Draw(MapView map)
        {
            using (var bitmap = Android.Graphics.Bitmap.CreateBitmap(400, 300, Android.Graphics.Bitmap.Config.Argb8888))
            {
                using (var canvas = new Android.Graphics.Canvas(bitmap))
                {
                    map.Draw(canvas); // asks for the map image, which the synchronous strategy renders at once
                    // Shows the image that the first call rendered.
                    map.Draw(canvas);
                }
                var stream = new MemoryStream();
                bitmap.Compress(Android.Graphics.Bitmap.CompressFormat.Png, 100, stream);
                // Rewinds the stream so the Bitmap constructor reads the PNG from its first byte.
                stream.Position = 0;
                return new Bitmap(stream);
            }
        }

        /// <summary>
        /// A change may ask for the map again from another thread (the environment's queue runs on
        /// pool threads here): the map is drawn until an image newer than the one shown has come,
        /// then once more to show it.
        /// </summary>
        static Bitmap DrawNew(MapView map, MapRenderResult shown)
        {
            // The loop compares by reference against the result that was shown, with a 10 second
            // limit. Passing null makes it wait only for the first image to exist.
            var watch = Stopwatch.StartNew();
            while (map.PrimaryMap == shown && watch.ElapsedMilliseconds < 10000)
            {
                // Only drawing prompts the map to pick up a new image, so the intermediate bitmaps
                // are discarded; the sleep gives the pool thread time to finish.
                Draw(map).Dispose();
                System.Threading.Thread.Sleep(10);
            }
            // Fails the test if no newer image arrived within the time limit.
            Assert.NotSame(shown, map.PrimaryMap);
            return Draw(map);
        }

        /// <summary>
        /// A point 5 along the bearing, the Zone radius, lies on the circle's outline, where a
        /// drawn zone always changes the pixel. It is rounded to whole pixels for GetPixel.
        /// </summary>
        static Point EdgeOf(MapView map, EarthPosition centre, double bearing)
        {
            return Point.Round(map.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(centre, bearing, 5)));
        }

        [Fact]
        public void AirspaceInTheChartsIsDrawnOnTheMainMapUnlessItLiesAboveThePlanningBand()
        {
            Activity1 main = StartMain();
            var options = main.Environment.Options.MappingOptions.CurrentMappingOptions;
            // The planning limit is a shared option, so its value is saved here and put back in
            // finally.
            int planningAbove = options.HidePlanningFeaturesAbove;
            try
            {
                MapView map = main.Map;
                // Two zones side by side, 2 nm apart where they face each other.
                var low = Zone("Low CTR", GreatCircle.CalculatePosition(Field, 270, 6), 0);
                var high = Zone("High CTA", GreatCircle.CalculatePosition(Field, 90, 6), 9500);
                // The low zone's eastern edge lies 1 west of Field and the high zone's western
                // edge 1 east of it, so both edges sit near the middle of the map.
                Point lowEdge = EdgeOf(map, low.Geometry.GetPosition(), 90), highEdge = EdgeOf(map, high.Geometry.GetPosition(), 270);
                Bitmap before = Draw(map);
                // Kept so that DrawNew waits for an image made after the airspace was added.
                MapRenderResult shown = map.PrimaryMap;

                main.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { low, high });
                Bitmap after = DrawNew(map, shown);
                // The low zone's outline now changes the pixel.
                Assert.NotEqual(before.GetPixel(lowEdge.X, lowEdge.Y), after.GetPixel(lowEdge.X, lowEdge.Y));
                // Planning shows airspace up to 4000 ft (or 1000 ft over the route): FL95 is left off.
                Assert.Equal(before.GetPixel(highEdge.X, highEdge.Y), after.GetPixel(highEdge.X, highEdge.Y));

                // The new baseline is taken before the option changes, so the wait covers the
                // redraw that the change causes.
                shown = map.PrimaryMap;
                // With the limit at 10000, the high zone's 9500 ft base now falls below it.
                options.HidePlanningFeaturesAbove = 10000;
                Bitmap raised = DrawNew(map, shown);
                Assert.NotEqual(before.GetPixel(highEdge.X, highEdge.Y), raised.GetPixel(highEdge.X, highEdge.Y));
            }
            finally
            {
                // Restores the saved limit even if an assertion failed.
                options.HidePlanningFeaturesAbove = planningAbove;
                main.Finish();
            }
        }

        [Fact]
        public void TheWeekendViewFadesAirspaceActiveOnlyOnWeekdays()
        {
            Activity1 main = StartMain();
            MappingOptions mapping = main.Environment.Options.MappingOptions;
            // ChartRenderer.Current is static, so the current renderer is saved here and reset in
            // finally.
            ChartRenderer style = ChartRenderer.Current;
            try
            {
                MapView map = main.Map;
                // Active on weekdays only, centred on Field with radius 5.
                var zone = new AirspaceEntity(AirspaceType.CtrCta, AirspaceClassification.D, AirspaceActive.WeekDay,
                    AirspaceApplicability.Unspecified, "Weekday CTR", "EGTK", "CTR", string.Empty, string.Empty, string.Empty,
                    new CircleGeometry(Field, 5), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Altitude(2000)));
                Point edge = EdgeOf(map, Field, 90);
                // Renders once so that a result exists to wait past after the zone is added.
                Draw(map).Dispose();
                MapRenderResult shown = map.PrimaryMap;
                main.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone });
                Bitmap weekday = DrawNew(map, shown);
                shown = map.PrimaryMap;
                // The later PrimaryMap change comes only from this option, because shown was taken
                // just before it.
                mapping.WeekendView = true;
                Bitmap weekend = DrawNew(map, shown);
                Assert.NotEqual(weekday.GetPixel(edge.X, edge.Y), weekend.GetPixel(edge.X, edge.Y));

                // The aerial imagery's airspace overlay, with a weekday danger area in a chart style that outlines it.
                var aerialData = new Garvelix.Mapping.Managers.MapDataManager();
                aerialData.AddEntitiesWithEvent(new Entity[] { new AirspaceEntity(AirspaceType.DangerArea, AirspaceClassification.Unknown, AirspaceActive.WeekDay,
                    AirspaceApplicability.Unspecified, "Weekday range", "EGD129", string.Empty, string.Empty, string.Empty, string.Empty,
                    new CircleGeometry(Field, 5), new VerticalGeometry(VerticalPosition.Surface, VerticalPosition.Altitude(2000))) });
                var overlay = new AirspaceAerialOverlay(main.Environment.DataManager, new EarthClippingManager(aerialData), mapping);
                // Set before Aerial runs, so both aerial drawings use the high contrast style.
                ChartRenderer.Current = new HighContrastChartRenderer();
                // Draws the overlay into a fresh bitmap through the map's own projection, so the
                // edge point computed for the map applies here too, then reads that pixel.
                Color Aerial()
                {
                    using (var image = new Bitmap(400, 300))
                    {
                        using (Graphics graphics = Graphics.FromImage(image))
                        using (var context = new Garvelix.PelroZo.Drawing.DrawingContext(graphics))
                            overlay.Draw(new OverlayRenderEventArgs(context, map.Projection, new MapRenderingEnvironment(), null, false, null), context, null, false);
                        return image.GetPixel(edge.X, edge.Y);
                    }
                }
                // WeekendView is still true here from the map check above, so this is the faded
                // drawing.
                Color faded = Aerial();
                mapping.WeekendView = false;
                Assert.NotEqual(faded, Aerial());
            }
            finally
            {
                ChartRenderer.Current = style;
                // Also cleared in finally so no test inherits the weekend view.
                mapping.WeekendView = false;
                main.Finish();
            }
        }

        [Fact]
        public void AnOrientationCircuitAloneOnItsRunwayEndShowsTheAircraftItIsFor()
        {
            // Runway 09/27 through the field, and a two-point circuit arrow for runway 27 at 1:25000, which
            // points west from the runway's western end.
            var runway = new Runway(1600, 30, RunwaySurfaceType.Asphalt)
            {
                BaseIdentifier = "09", FarIdentifier = "27",
                BaseThresholdPosition = GreatCircle.CalculatePosition(Field, 270, 0.5),
                FarThresholdPosition = GreatCircle.CalculatePosition(Field, 90, 0.5),
            };
            // No activity is used: a projection with 400 by 300 client bounds is built directly
            // for the renderer.
            var projection = new MercatorProjection(Garvelix.PelroZo.Drawing.ScaledRendering.DotsPerInch) { ClientBounds = new RectangleF(0, 0, 400, 300) };
            // Centred 0.8 west of Field, 0.3 beyond the western threshold at 0.5, so the runway
            // end and the circuit near it are in view at 1:25000.
            projection.CentrePoint = GreatCircle.CalculatePosition(Field, 270, 0.8);
            projection.Scale = 25000;
            // Builds a new circuit each call, from 0.2 north of Field to 0.4 at 300 degrees, with
            // the given levels, and returns a bitmap that the caller disposes.
            Bitmap DrawCircuit(params AirfieldTrafficGuidanceLevel[] levels)
            {
                var circuit = new AirfieldTrafficGuidance(new PolylineGeometry(GreatCircle.CalculatePosition(Field, 0, 0.2), GreatCircle.CalculatePosition(Field, 300, 0.4)),
                    "27", string.Empty, AirfieldTrafficGuidanceType.CircuitDiagram, levels);
                var image = new Bitmap(400, 300);
                using (Graphics graphics = Graphics.FromImage(image))
                using (var context = new Garvelix.PelroZo.Drawing.DrawingContext(graphics))
                using (var font = new Font(FontFamily.GenericSansSerif, 12, GraphicsUnit.Pixel))
                    TrafficGuidanceRendering.DrawTrafficGuidance(context, projection, new[] { runway }, circuit, new[] { circuit }, new AirfieldDetailRenderingOptions(), font, ChartRenderer.Current);
                return image;
            }

            // The bare circuit has no levels; the labelled one has a single level for normal
            // powered aircraft with an invalid vertical position.
            using (Bitmap bare = DrawCircuit())
            using (Bitmap labelled = DrawCircuit(new AirfieldTrafficGuidanceLevel(AirfieldTrafficGuidanceTrafficType.NormalPoweredAircraft, VerticalPosition.Invalid, null)))
            {
                // The same arrow, with an aeroplane drawn beyond its head.
                Assert.Contains(Enumerable.Range(0, 400 * 300), i => bare.GetPixel(i % 400, i / 400) != labelled.GetPixel(i % 400, i / 400));
            }
        }

        [Fact]
        public void TheMapsZoomButtonsStepThroughTheFixedScales()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                // Child 1 of the zoom toolbar zooms out and child 2 zooms in.
                var zoomOut = map.ZoomToolbar.GetChildAt(1);
                var zoomIn = map.ZoomToolbar.GetChildAt(2);

                zoomIn.PerformClick();
                WaitForAnimation(map);
                // Precision 0 compares the scales after rounding to whole numbers: zooming in from
                // 500000 lands on 350000, and zooming out returns to 500000.
                Assert.Equal(350000, map.Projection.Scale, 0);

                zoomOut.PerformClick();
                WaitForAnimation(map);
                Assert.Equal(500000, map.Projection.Scale, 0);
            }
            finally
            {
                main.Finish();
            }
        }

        [Fact]
        public void TheLayersButtonOpensTheMappingScreenAndAnotherChartStyleRedrawsTheMap()
        {
            Activity1 main = StartMain();
            MappingOptions mapping = main.Environment.Options.MappingOptions;
            // Saved so that finally can put the user's chart style back.
            ChartStyle style = mapping.ChartStyle4;
            try
            {
                MapView map = main.Map;
                map.LayersToolbar.GetChildAt(1).PerformClick();
                // The host of the floating popup is read from a private static field; the null
                // target is used because the field is static.
                var host = (View)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                Assert.NotNull(Find<MappingScreen>(host));
                // The popup is dismissed before the map is drawn for comparison.
                UserInterfaceHelpers.DismissPopoversImmediate();

                // The chart style screen it pushes writes the style to the mapping options.
                Bitmap before = Draw(map);
                MapRenderResult shown = map.PrimaryMap;
                // Picks whichever of the two styles differs from the saved one, so the option
                // always really changes.
                mapping.ChartStyle4 = style == ChartStyle.PelroZoHighContrast ? ChartStyle.PelroZo2 : ChartStyle.PelroZoHighContrast;
                // The terrain charts hear of the change and ask for the map again through the
                // environment's queue.
                Bitmap after = DrawNew(map, shown);
                // Compares the map's centre pixel.
                Assert.NotEqual(before.GetPixel(200, 150), after.GetPixel(200, 150));
            }
            finally
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
                mapping.ChartStyle4 = style;
                main.Finish();
            }
        }

        [Fact]
        public void ChoosingSatelliteInTheMappingScreenOpensTheAerialImageryOfTheMapsArea()
        {
            Activity1 main = StartMain();
            try
            {
                main.Map.LayersToolbar.GetChildAt(1).PerformClick();
                var host = (View)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                MappingScreen mapping = Find<MappingScreen>(host);
                // The type selector and its satellite item are private fields of the screen, read
                // by reflection; setting SelectedItem acts as the user's choice.
                var selector = (MultiItemSelector)typeof(MappingScreen).GetField("mapTypeSelector", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mapping);
                selector.SelectedItem = (MultiItem)typeof(MappingScreen).GetField("mapTypeSatellite", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mapping);

                // Choosing satellite replaces the displayed view with the airfield explorer and
                // leaves the features at Vfr.
                Assert.IsType<AirfieldExplorer>(main.NavigationController.DisplayingView);
                Assert.Equal(ChartFeatures.Vfr, main.Environment.Options.MappingOptions.Features);
            }
            finally
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
                main.Finish();
            }
        }

        [Fact]
        public void ALongPressOnTheMapShowsWhatIsThere()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                var zone = Zone("Oxford CTR", Field, 0);
                main.Environment.DataManager.AirspaceManager.AddLooseItemsForegroundThread(new[] { zone });
                // A null baseline waits only until the first image with the zone exists.
                DrawNew(map, null);

                // Inside the zone, 2 nm from its centre: the inspection overlay takes the long press.
                PointF point = map.Projection.WorldToLocalPlatform(GreatCircle.CalculatePosition(Field, 45, 2));
                var recipient = map.DetermineGestureRecipient(MapGestureType.LongPress, point, point, null);
                Assert.IsType<MapInspectionOverlay>(recipient);
                recipient.TouchLongPress(point);

                var host = (View)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                WhatsHereMenu menu = Find<WhatsHereMenu>(host);
                Assert.NotNull(menu);
                // Flattens every section of the list into its listed objects.
                var items = menu.WhatsHere.Sections.SelectMany(section => section.Items).Select(item => item.Item).ToList();
                Assert.Contains(zone, items);
                // No waypoint is there, so the position itself is offered as one.
                Assert.Contains(items, item => item is WhatsHereGenericPositionWaypoint);
            }
            finally
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
                main.Finish();
            }
        }

        [Fact]
        public void APanReleasedSlowlyRendersWhereTheMapStoppedSoAPointItBroughtIntoViewIsHit()
        {
            Activity1 main = StartMain();
            try
            {
                MapView map = main.Map;
                // Placed 30 east of Field, beyond the right edge of the view.
                var field = new Aerodrome("Oxmere", GreatCircle.CalculatePosition(Field, 90, 30), null, "XXAA");
                main.Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { field });
                // An airfield with no runway is drawn from scale 500000 in.
                map.Projection.Scale = 250000;
                DrawNew(map, null);
                PointF before = map.Projection.WorldToLocalPlatform(field.Position);
                // An X beyond 400 is past the right edge of the 400 wide view, so the airfield is
                // not shown before the pan.
                Assert.True(before.X > 400);

                // A finger drags the airfield to the map's middle and is lifted without speed.
                var from = new PointF(350, 150);
                // The finger moves by the airfield's offset from the centre. For example, with
                // before at (520, 140), to is (30, 160), which brings the airfield to (200, 150).
                var to = new PointF(from.X - (before.X - 200), from.Y - (before.Y - 150));
                ITouchRecipient recipient = map.DetermineGestureRecipient(MapGestureType.Pan, from, from, null);
                Assert.Same(map, recipient);
                recipient.TouchPanStarted(from);
                recipient.TouchPanMoved(to, to, new PointF(to.X - from.X, to.Y - from.Y), 1);
                // Zero velocity means the pan ends where it stopped, with no fling to carry the
                // map further.
                recipient.TouchPanStopped(to, PointF.Empty, PointF.Empty, 1);
                // Renders at the stopped position, so the hit test reads the new image.
                Draw(map).Dispose();

                // The airfield is now under the map's centre.
                Assert.Contains(map.HitTest(new PointF(200, 150), false).EntityResults, result => result.Entity == field);
            }
            finally
            {
                main.Finish();
            }
        }

        [Fact]
        public void AnAirfieldTappedInWhatIsThereOpensItsPageInThePopupAndBackReturnsToTheList()
        {
            Activity1 main = StartMain();
            // Resets the trip so that the route starts empty; it is reset again in finally.
            main.Environment.DocumentManagement.StartAgain();
            try
            {
                MapView map = main.Map;
                var field = new Aerodrome("Oxmere", Field, null, "XXAA");
                main.Environment.DataManager.WaypointManager.AerodromeManager.AddLooseItemsForegroundThread(new[] { field });
                Journey journey = main.Environment.Trip.SelectedJourney;
                journey.AddTurningpoint(GreatCircle.CalculatePosition(Field, 0, 30));
                // After these two turning points, appending one more stop makes the second leg,
                // which the asserts below check.
                journey.AddTurningpoint(GreatCircle.CalculatePosition(Field, 90, 30));
                DrawNew(map, null);

                PointF point = map.Projection.WorldToLocalPlatform(Field);
                map.DetermineGestureRecipient(MapGestureType.LongPress, point, point, null).TouchLongPress(point);
                var host = (View)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                NavigationController popup = Find<NavigationController>(host);
                // Kept to check that back returns to this same list view.
                View list = popup.DisplayingView;

                // The airfield is the first waypoint listed; the menu lies within the list's layout, not in the controller itself.
                Briefing.BriefingRoute.Tap(Find<WhatsHereMenu>(host), "ios:itemClick(0, 0)");
                var page = Assert.IsType<Garvelix.PelroZo.Briefing.EntityInformationScreen>(popup.DisplayingView);
                Assert.Equal(field.ToString(EntityInformationFormattingType.NameOnly), page.Title);

                main.OnBackPressed();
                // Back pops the information page inside the popup and leaves the popup open on the
                // list.
                Assert.Same(list, popup.DisplayingView);

                // Append to route, in the page's Routing section, adds the airfield at the route's end.
                Briefing.BriefingRoute.Tap(Find<WhatsHereMenu>(host), "ios:itemClick(0, 0)");
                // Opens the page again and runs its append command.
                Briefing.BriefingRoute.Tap(Assert.IsType<Garvelix.PelroZo.Briefing.EntityInformationScreen>(popup.DisplayingView), "ios:appendToRoute()");
                Assert.Equal(2, journey.Legs.Count);
                // The appended leg finishes at the airfield's position.
                Assert.Equal(Field, journey.Legs[1].Finish.Position);
            }
            finally
            {
                UserInterfaceHelpers.DismissPopoversImmediate();
                main.Environment.DocumentManagement.StartAgain();
                main.Finish();
            }
        }

        [Fact]
        public void TheWhatsHereListIsShownAndItsButtonMakesAUserWaypointAtThePoint()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                MapView map = ui.Main.Map;
                // The map is laid out here because this test runs in its own harness and does not
                // use StartMain; the scale is left as the harness set it.
                map.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(300, MeasureSpecMode.Exactly));
                map.Layout(0, 0, 400, 300);
                map.Projection.CentrePoint = Field;
                var waypoints = ui.Environment.DataManager.WaypointManager.UserWaypointManager;
                // Waits until the user waypoints have loaded, since a folder cannot be added
                // before that.
                Assert.True(ui.RunUntil(() => waypoints.SuccessfullyLoaded));
                // A folder made for this test, deleted in finally.
                var folder = waypoints.AddNewFolder(StorageServices.Instance.WaypointsPath, "Spots");
                try
                {
                    PointF point = map.Projection.WorldToLocalPlatform(Field);
                    map.DetermineGestureRecipient(MapGestureType.LongPress, point, point, null).TouchLongPress(point);
                    var host = (View)typeof(UserInterfaceHelpers).GetField("currentFloatingViewHost", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                    WhatsHereMenu menu = Find<WhatsHereMenu>(host);
                    bool shown = false;
                    // The flag turns true once the list's web view finishes loading its page.
                    menu.WebView.NavigationCompleted += (s, e) => shown = true;
                    // The list's page is loaded as the popup appears.
                    Assert.True(ui.RunUntil(() => shown));

                    // The bare position's button opens the user waypoint editor there.
                    Briefing.BriefingRoute.Tap(menu, "ios:buttonClick(0, 0, 0)");
                    // The modal UI is held in a private static field and read by reflection.
                    object modal = typeof(UserInterfaceHelpers).GetField("mui", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
                    var editor = Assert.IsType<Garvelix.PelroZo.Navigation.Instruments.WaypointEditor>(((SkyDemonModalUI)modal).View);
                    editor.Name = "Barn";
                    // After the editor's right toolbar button is pressed, the new folder holds
                    // exactly one waypoint.
                    editor.RightButton.GetToolBarButton(editor.Context).PerformClick();
                    UserWaypoint made = Assert.Single(folder.Waypoints.Entities);
                    Assert.Equal("Barn", made.Name);
                    // The new waypoint lies within 0.1 of the pressed point.
                    Assert.True(GreatCircle.CalculateDistance(Field, made.Position) < 0.1);
                }
                finally
                {
                    UserInterfaceHelpers.DismissPopoversImmediate();
                    waypoints.DeleteFile(StorageServices.Instance.WaypointsPath, folder);
                }
            });
        }

        /// <summary>
        /// Depth-first search in tree order that returns the first view of type T, starting with
        /// the view itself. A view that is not a group, or a null view, ends that branch, and null
        /// is returned when nothing matches.
        /// </summary>
        static T Find<T>(View view) where T : View
        {
            if (view is T)
                return (T)view;
            var group = view as ViewGroup;
            for (int i = 0; group != null && i < group.ChildCount; i++)
            {
                T found = Find<T>(group.GetChildAt(i));
                if (found != null)
                    return found;
            }
            return null;
        }

        /// <summary>
        /// Polls every 20 ms for at most 10 seconds, then fails the test if the map is still
        /// animating.
        /// </summary>
        static void WaitForAnimation(MapView map)
        {
            // The animation ticks on the host's looper; it ends on its own within its duration.
            var watch = Stopwatch.StartNew();
            while (map.IsAnimating && watch.ElapsedMilliseconds < 10000)
                System.Threading.Thread.Sleep(20);
            Assert.False(map.IsAnimating);
        }
    }
}
