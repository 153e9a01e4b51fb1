/*
 * Checks that the file-flight-plan entry of the route menu opens the preparation form against the
 * local server, and that the form reports the missing pilot name before anything else.
 */
using Android.Widget;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.Properties;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.Server
{
    public partial class LocalServerTests
    {
        [Fact]
        public void FilingAFlightPlanFromTheRouteMenuOpensThePreparationFormWhichFirstAsksForThePilotsName()
        {
            Briefing.BriefingRoute.Run(ui =>
            {
                // The menu is built on the main screen after ui.Plan, and its item is found by its
                // localised caption.
                ui.Plan();
                var menu = new RouteMenu(ui.Environment, ui.Main.MainScreen);
                menu.Populate();
                UI.HelpTests.Tap(UI.SettingsTests.Item<TableViewItem>(menu, LanguageStrings.ButtonFileFlightplan));
                try
                {
                    // The form asks the server for the filing credits, then checks its fields in order.
                    Assert.True(ui.RunUntil(() => UserInterfaceHelpers.CurrentNavigationController.DisplayingView is FlightPlanPrepScreen prep
                        && prep.HeaderView is TextView label && label.Text == "Pilot name is missing."));
                }
                finally
                {
                    // Closing the modal in finally keeps the form from staying open for later
                    // tests.
                    UserInterfaceHelpers.CloseModal();
                }
            });
        }
    }
}
