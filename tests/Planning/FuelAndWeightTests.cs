/*
 * Drives the real Flight Details and Weight and Balance screens on a dedicated UI thread. The
 * constructor starts Activity1 there, resets the document and sets a stock aircraft. Dispose
 * resets again and finishes the activity before stopping the thread. Every touch of a screen or
 * the journey goes through ui.Invoke. Private table sources and hosted views are reached by
 * reflection so rows can be found by type or text, and Enter's typing plus Done is what carries an
 * edit into the journey's WeightBalanceFuel.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Garvelix.Aviation;
using Garvelix.Mapping;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Briefing;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Planning
{
    // Planned fuel and weight and balance as the route menu's Flight Details screen
    // (FlightConfigScreen) and the Weight and Balance screen it opens take them, in the
    // environment Activity1 builds.
    public class FuelAndWeightTests : IDisposable
    {
        /// <summary>
        /// All Android work for this instance runs on this thread, and Dispose disposes it last.
        /// </summary>
        readonly UiThread ui = new UiThread();
        readonly Activity1 main;
        readonly ApplicationEnvironment environment;

        public FuelAndWeightTests()
        {
            main = ui.Invoke(() =>
            {
                new Activity().StartActivity(typeof(Activity1));
                // Starting the activity must make Activity1 the current one, or construction fails
                // here.
                return Assert.IsType<Activity1>(ActivityHost.Current);
            });
            environment = main.Environment;
            ui.Invoke(() =>
            {
                environment.DocumentManagement.StartAgain();
                environment.Trip.Aircraft = Aircraft.CreatePA28("Warrior");
            });
        }

        public void Dispose()
        {
            // The finally block makes sure the thread is disposed even if resetting or finishing
            // the activity throws.
            try
            {
                ui.Invoke(() =>
                {
                    environment.DocumentManagement.StartAgain();
                    main.Finish();
                });
            }
            finally
            {
                ui.Dispose();
            }
        }

        /// <summary>
        /// The selected journey is read from the trip on every use rather than kept in a field.
        /// </summary>
        Journey Journey { get { return environment.Trip.SelectedJourney; } }

        void PlanRoute()
        {
            foreach (var position in new[] { new EarthPosition(-1.0, 51.0), new EarthPosition(-0.5, 51.3), new EarthPosition(0.2, 51.1) })
                RouteCreationServices.ExtendRoute(Journey, environment.DataManager, new Aerodrome("", position, null, ""), environment.Options.PlanningWarningThresholdOptions, false);
        }

        static TableViewItem[] Rows(SimpleTableViewController screen)
        {
            // Source is non-public and read by reflection. The items of all categories are
            // flattened in order.
            var source = (TableViewItemSource)typeof(SimpleTableViewController).GetProperty("Source", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(screen);
            return source.Categories.SelectMany(c => c.Items).ToArray();
        }

        // Typing into a row's field and pressing Done.
        static void Enter(TableViewTextFieldItem row, string text)
        {
            row.Control.Text = text;
            row.NotifyEnterKeyPressed(false);
        }

        FuelPlannedTableItem2 FuelRow()
        {
            var details = new FlightConfigScreen(environment, main.MainScreen);
            details.OnAppearing();
            // Single makes the test fail unless the screen has exactly one planned fuel row.
            return Rows(details).OfType<FuelPlannedTableItem2>().Single();
        }

        [Fact]
        public void FlightDetailsDrawTheAircraftRowAndTheMinimumFuelEnduranceAndCostRow()
        {
            ui.Invoke(() =>
            {
                PlanRoute();
                var details = new FlightConfigScreen(environment, main.MainScreen);
                details.OnAppearing();
                var hosted = Rows(details).OfType<TableViewControlHostItem>()
                    .Select(r => (Android.Views.View)typeof(TableViewControlHostItem).GetField("hostedView", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(r)).ToArray();
                // There must be exactly two hosted rows, in this order: the aircraft row, then the
                // fuel row.
                Assert.Equal(new[] { "InfoView", "SplitKeyValues" }, hosted.Select(v => v.GetType().Name));
                foreach (Android.Views.View row in hosted)
                {
                    // Each row is measured 300 px wide with unconstrained height, laid out and
                    // drawn into a bitmap of that height.
                    row.Measure(Android.Views.View.MeasureSpec.MakeMeasureSpec(300, Android.Views.MeasureSpecMode.Exactly), Android.Views.View.MeasureSpec.MakeMeasureSpec(0, Android.Views.MeasureSpecMode.Unspecified));
                    row.Layout(0, 0, 300, row.MeasuredHeight);
                    var bitmap = Android.Graphics.Bitmap.CreateBitmap(300, row.MeasuredHeight, Android.Graphics.Bitmap.Config.Argb8888);
                    row.Draw(new Android.Graphics.Canvas(bitmap));
                    // Dark text over the rows' light grey.
                    bool text = false;
                    for (int x = 0; x < 300 && !text; x++)
                        for (int y = 0; y < row.MeasuredHeight && !text; y++)
                            text = bitmap.Image.GetPixel(x, y).GetBrightness() < 0.3f;
                    Assert.True(text, row.GetType().Name + " shows nothing");
                }
            });
        }

        [Fact]
        public void FuelEnteredOnFlightDetailsIsPlannedAndTheLoadShowsOnWeightAndBalance()
        {
            WeightBalanceScreen weightAndBalance = null;
            double emptyFuelWeight = 0;
            ui.Invoke(() =>
            {
                PlanRoute();
                FuelPlannedTableItem2 fuel = FuelRow();
                Enter(fuel, "100");
                // The entered "100" is converted with the aircraft's fuel units and compared to
                // six decimal places.
                Assert.Equal(Journey.Trip.Aircraft.ConvertFuelBack("100"), Journey.WeightBalanceFuel.GetLoadingPointValue(fuel.Fuel), 6);
                // The field shows the stored value again, in the aircraft's own fuel format.
                Assert.Equal(Journey.Trip.Aircraft.FormatFuel(Journey.WeightBalanceFuel.GetLoadingPointValue(fuel.Fuel)), fuel.EditingText);

                weightAndBalance = new WeightBalanceScreen(environment.DataManager, environment.Trip, environment.Licensing);
                weightAndBalance.OnAppearing();
                // This is the total weight with the fuel loaded, taken before the pilot's weight
                // is entered.
                emptyFuelWeight = Journey.WeightBalanceFuel.Results.InitialSituation.Total.Weight;
                Enter(Rows(weightAndBalance).OfType<WeightPlannedTableItem>().First(r => r.Text == "Pilot"), "90");
            });

            // The screen shows the new weight once its posted refresh has run.
            ui.Invoke(() =>
            {
                double weight = Journey.WeightBalanceFuel.Results.InitialSituation.Total.Weight;
                // The weight rises by exactly the pilot's 90 in the default mass units, to three
                // places.
                Assert.Equal(FormattingOptions.Default.ConvertMassBack("90"), weight - emptyFuelWeight, 3);
                TableViewItem weightRow = Rows(weightAndBalance).First(r => r.Text == SettingsScreen.TrimColon(LanguageStrings.LabelWeight));
                // The weight row's detail shows the new total in default mass format.
                Assert.Equal(FormattingOptions.Default.FormatMass(weight), weightRow.Detail);
                weightAndBalance.OnDisappeared();
            });
        }

        [Fact]
        public void FuelBeyondTheTankIsCutToItAndTextThatIsNoAmountChangesNothing()
        {
            ui.Invoke(() =>
            {
                // Without a route only the endurance is shown, not the minimum fuel.
                var details = new FlightConfigScreen(environment, main.MainScreen);
                details.OnAppearing();
                TableViewItem[] rows = Rows(details);
                Assert.Contains(rows, r => r.Text == SettingsScreen.TrimColon(LanguageStrings.LabelEndurance));
                FuelPlannedTableItem2 fuel = rows.OfType<FuelPlannedTableItem2>().Single();

                Enter(fuel, "100000");
                // 100000 is beyond the tank, so the capacity is stored.
                Assert.Equal(fuel.Fuel.Capacity, Journey.WeightBalanceFuel.GetLoadingPointValue(fuel.Fuel));

                Enter(fuel, "plenty");
                // Text that is not an amount leaves the capacity stored and shows it again.
                Assert.Equal(fuel.Fuel.Capacity, Journey.WeightBalanceFuel.GetLoadingPointValue(fuel.Fuel));
                Assert.Equal(Journey.Trip.Aircraft.FormatFuel(fuel.Fuel.Capacity), fuel.EditingText);

                // Nothing entered puts the tank back to its usual load.
                Enter(fuel, "");
                Assert.Equal(fuel.Fuel.DefaultValue, Journey.WeightBalanceFuel.GetLoadingPointValue(fuel.Fuel));

                // A weight that is no amount is refused and the stored one shown again.
                var weightAndBalance = new WeightBalanceScreen(environment.DataManager, environment.Trip, environment.Licensing);
                weightAndBalance.OnAppearing();
                WeightPlannedTableItem pilot = Rows(weightAndBalance).OfType<WeightPlannedTableItem>().First(r => r.Text == "Pilot");
                Enter(pilot, "heavy");
                // The pilot row shows a formatted zero, and the pilot's loading point stays at 0.
                Assert.Equal(FormattingOptions.Default.FormatMass(0), pilot.EditingText);
                Assert.Equal(0, Journey.WeightBalanceFuel.GetLoadingPointValue(environment.Trip.Aircraft.GetWeightPoints().First(p => p.Name == "Pilot")));
                weightAndBalance.OnDisappeared();
            });
        }
    }
}
