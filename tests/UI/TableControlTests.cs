using System;
using System.Reflection;
using Android.App;
using Android.Widget;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    // The table screens' shared rows, through the timer editor that the settings screens open.
    public class TableControlTests
    {
        static LinearLayout Rows(SimpleTableViewController screen)
        {
            return (LinearLayout)typeof(SimpleTableViewController).GetField("itemsLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        [Fact]
        public void TheTimerEditorShowsItsRowsAndEachRowWritesTheTimer()
        {
            var timer = new ScheduledTimer("New Timer", 5, ScheduledTimerDisplayType.Warning);
            var activity = new Activity();
            Activity previous = UserInterfaceHelpers.CurrentActivity;
            UserInterfaceHelpers.Initialize(activity); // the stepper takes the current activity
            try
            {
                Edit(new EditTimerScreen(activity, timer), timer);
            }
            finally
            {
                UserInterfaceHelpers.Initialize(previous);
            }
        }

        static void Edit(EditTimerScreen screen, ScheduledTimer timer)
        {
            screen.Populate();
            // One category with no header: a spacer, the name, the duration, the style and the footer.
            Assert.Equal(5, Rows(screen).ChildCount);

            var name = SettingsTests.Item<TableViewBoundTextFieldItem>(screen, "Name");
            Assert.Equal("New Timer", name.Control.Text);
            name.Control.RequestFocus();
            name.Control.Text = "Fuel check";
            Assert.Equal("New Timer", timer.Text); // written when the edit ends
            name.Control.ClearFocus();
            Assert.Equal("Fuel check", timer.Text);

            var duration = SettingsTests.Item<TableViewBoundStepperItem>(screen, "Duration");
            Assert.Equal(5, duration.Control.Value);
            Assert.Equal("5 min", duration.Detail);
            duration.Control.Value = 12;
            Assert.Equal(12, timer.Duration);
            Assert.Equal("12 min", duration.Detail);

            var style = SettingsTests.Item<TableViewTimerDurationItem>(screen, "Style");
            Assert.Equal("Persistent", style.Detail);
            HelpTests.Tap(style);
            Assert.Equal(ScheduledTimerDisplayType.Alert, timer.DisplayType);
            Assert.Equal("Transient", style.Detail);

            // Populating again shows the timer as it now is.
            screen.Populate();
            Assert.Equal("Fuel check", SettingsTests.Item<TableViewBoundTextFieldItem>(screen, "Name").Control.Text);
        }
    }
}
