/*
 * Exercises route editing through the calls the app's screens make, always on the UI thread
 * through ui.Invoke. The base class PlannedRoute supplies the running environment, the waypoints
 * Alpha to Delta, and the helpers Tap, Points and RouteMenuRow used throughout. The tests cover a
 * leg's magnetic track and property table, the undo history across edits, and drags on the route
 * overlay. They also cover reversal from the route menu and a typed route through a radio aid. The
 * drag tests draw the window first, so the overlay knows where each point sits on the screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Drawing;
using Android.App;
using Android.OS;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Mapping;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // Creating, editing, dragging, undoing and reversing a route in the environment that Activity1
    // builds, through the classes its screens call.
    public class RouteEditingTests : PlannedRoute
    {
        [Fact]
        public void ALegsMagneticTrackComesFromTheMagneticModelTheAppShips()
        {
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo);
                LegModelBase model = Journey.GetLegModel(Journey.Legs[0]);
                // Southern England's declination is 0 to 2 degrees east in the years the model covers.
                Assert.InRange(model.MagneticTrack - model.TrueTrack, -2.5, 0.0);
            });
        }

        [Fact]
        public void ALegsPropertiesShowItsLevelChangeUnderTheNameTheFlightModelGivesIt()
        {
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo, Charlie);
                RhumbLineLeg leg = Journey.Legs[1];
                // The table is built and populated as the leg's properties screen builds it.
                // SettingsTests.Item then finds the row by its label.
                var properties = new LegPropertiesTableView(main, leg, environment.DataManager.WaypointManager);
                properties.Populate();
                var item = GarvelixPelroZo.Tests.UI.SettingsTests.Item<TableViewEnumItem2>(properties, LanguageStrings.LabelLevelChange);
                // A leg's level is reached by its start unless it was set otherwise.
                Assert.Equal(LanguageStrings.ButtonBeforeLegStarts, item.Detail);
            });
        }

        [Fact]
        public void EachEditOfTheRouteIsUndoneAndRedoneAndANewEditDropsTheRedo()
        {
            ui.Invoke(() =>
            {
                UndoManager undo = environment.UndoManager;
                Tap(Alpha, Alpha, Bravo, Charlie);
                // The second tap on the start adds no leg.
                Assert.Equal(new[] { Alpha.Position, Bravo.Position, Charlie.Position }, Points());
                // Modified reports edits not yet saved.
                Assert.True(undo.Modified);

                // Only the two taps that added a leg made undo steps. One undo removes the leg to
                // Charlie, and the next removes the first leg.
                undo.Undo();
                Assert.Equal(new[] { Alpha.Position, Bravo.Position }, Points());
                undo.Undo();
                Assert.Empty(Journey.Legs);
                // Undo past the first change does nothing.
                Assert.False(undo.CanUndo());
                undo.Undo();
                Assert.Empty(Journey.Legs);

                // Two redos restore both legs and leave nothing more to redo.
                undo.Redo();
                undo.Redo();
                Assert.Equal(new[] { Alpha.Position, Bravo.Position, Charlie.Position }, Points());
                Assert.False(undo.CanRedo());

                // Undoing and then tapping Delta branches the history. The redo to Charlie is
                // dropped, so CanRedo stays false.
                undo.Undo();
                Tap(Delta);
                Assert.Equal(new[] { Alpha.Position, Bravo.Position, Delta.Position }, Points());
                Assert.False(undo.CanRedo());
                // Undo now removes Delta's leg, showing that the new edit took Charlie's place on
                // the stack.
                undo.Undo();
                Assert.Equal(new[] { Alpha.Position, Bravo.Position }, Points());
            });
        }

        // The window drawn, as the launcher draws it: the route overlay notes where it drew each point.
        static void DrawWindow()
        {
            // A 1280 by 800 bitmap is drawn into and thrown away. Only the overlay's record of
            // where it drew each point matters.
            using (var bitmap = new Bitmap(1280, 800))
            using (Graphics graphics = Graphics.FromImage(bitmap))
                ActivityHost.Draw(graphics);
        }

        // A finger pressed, moved and lifted over the map: the overlay takes a press shorter than
        // a quarter of a second for a tap.
        static void Drag(RouteInteractionOverlay overlay, PointF from, PointF to)
        {
            // The 300 ms pause keeps the press past the tap limit, so the overlay treats it as a
            // drag. A single move event then jumps straight to the target.
            overlay.TouchPanStarted(from);
            Thread.Sleep(300);
            PointF delta = new PointF(to.X - from.X, to.Y - from.Y);
            overlay.TouchPanMoved(to, to, delta, 1);
            overlay.TouchPanStopped(to, delta, PointF.Empty, 1);
        }

        [Fact]
        public void DraggingATurningPointMovesItAndDraggingALegAddsAPointWhereItIsDropped()
        {
            ui.Invoke(() =>
            {
                Tap(Alpha, Bravo, Charlie);
                // The window is drawn before and after zooming, so the overlay's recorded
                // positions match the view the drags use.
                DrawWindow();
                MapView map = main.Map;
                var region = new SphereRegion(Alpha.Position);
                region.AddRangePoint(Charlie.Position);
                map.ZoomTo(region, 5);
                DrawWindow();
                RouteInteractionOverlay overlay = main.MapController.RouteInteractionOverlay;

                // Bravo's screen position comes from the same projection the overlay draws with.
                // The drop point is 120 pixels below it.
                PointF bravo = map.Projection.WorldToLocalPlatform(Bravo.Position);
                PointF dropped = new PointF(bravo.X, bravo.Y + 120);
                Drag(overlay, bravo, dropped);
                // The moved point is the first leg's finish. The count stays at three, so dragging
                // a point moves it without adding one. It lands within 0.5 of where the drop
                // position maps back onto the earth.
                EarthPosition moved = Journey.Legs[0].Finish.Position;
                Assert.Equal(3, Points().Length);
                Assert.InRange(GreatCircle.CalculateDistance(moved, map.Projection.LocalToWorldPlatform(dropped)), 0, 0.5);

                // Redrawn so the overlay knows the moved point's new screen position before the
                // second drag.
                DrawWindow();
                PointF from = map.Projection.WorldToLocalPlatform(moved), to = map.Projection.WorldToLocalPlatform(Charlie.Position);
                // The midpoint of the second leg on screen lies on the leg but on neither end
                // point. So the drag picks up the leg itself, and dropping it 150 pixels higher
                // inserts a point.
                PointF middle = new PointF((from.X + to.X) / 2, (from.Y + to.Y) / 2);
                Drag(overlay, middle, new PointF(middle.X, middle.Y - 150));
                // Four points now: the start and the moved point stay first, the new point
                // follows, and Charlie is still the finish.
                Assert.Equal(4, Points().Length);
                Assert.Equal(new[] { Alpha.Position, moved }, Points().Take(2));
                Assert.Equal(Charlie.Position, Journey.FinishPosition);

                // Each drag is one undo step.
                environment.UndoManager.Undo();
                // Two undos bring back the original three points exactly, so the move and the
                // insertion were one step each.
                environment.UndoManager.Undo();
                Assert.Equal(new[] { Alpha.Position, Bravo.Position, Charlie.Position }, Points());
            });
        }

        [Fact]
        public void TheRouteMenuReversesTheRouteAndForgetsTheFileItCameFrom()
        {
            ui.Invoke(() =>
            {
                // With no route yet, the menu has no Reverse row.
                Assert.Null(RouteMenuRow(LanguageStrings.ButtonReverse));
                string file = Path.Combine(folder, "trip.flightplan");
                Tap(Alpha, Bravo, Charlie);
                // Saving ties the document to this file name, which the reversed route must then
                // drop.
                environment.DocumentManagement.SaveAsShell(file);
                Assert.Equal(file, environment.DocumentManagement.Filename);

                // OnClicked runs the row's handler as a tap on the row would.
                RouteMenuRow(LanguageStrings.ButtonReverse).OnClicked(EventArgs.Empty);

                Assert.Equal(new[] { Charlie.Position, Bravo.Position, Alpha.Position }, Points());
                // After reversing, the filename is empty and the Save row is gone, so the menu
                // offers no plain save over the file the route came from.
                Assert.Equal(string.Empty, environment.DocumentManagement.Filename);
                Assert.Null(RouteMenuRow(LanguageStrings.ButtonSave));

                // One leg turns round too, and undo brings the route back as it was.
                environment.DocumentManagement.StartAgain();
                Tap(Alpha, Bravo);
                RouteMenuRow(LanguageStrings.ButtonReverse).OnClicked(EventArgs.Empty);
                Assert.Equal(new[] { Bravo.Position, Alpha.Position }, Points());
                // A single undo restores the leg's direction, so reversing is one undo step.
                environment.UndoManager.Undo();
                Assert.Equal(new[] { Alpha.Position, Bravo.Position }, Points());
            });
        }

        [Fact]
        public void ARouteTypedThroughAVorDmeGoesByIt()
        {
            ui.Invoke(() =>
            {
                // A VOR/DME is registered as a loose radio aid, so the typed identifier DXT can be
                // found among the loaded aids.
                var daxton = new RadioAid("Daxton", "DXT", new EarthPosition(-0.8, 51.2), RadioAidType.VorDme, 420, 0, 114.35m, 60);
                environment.DataManager.WaypointManager.RadioAidManager.AddLooseItemsForegroundThread(new[] { daxton });

                // As the new route screen's Done makes it from the typed route.
                RouteCreationServices.CreateLandAwayFlight(environment.DocumentManagement, environment.Trip, environment.DataManager, environment.Options.NotamBriefingOptions,
                    Alpha, Bravo, EarthPosition.Unknown, environment.Trip.Aircraft, new FlightPlanParseParameters(), "DXT", false);

                // The typed identifier becomes a turning point between the start and the finish.
                Assert.Equal(new[] { Alpha.Position, daxton.Position, Bravo.Position }, Points());
            });
        }
    }
}
