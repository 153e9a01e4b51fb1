/*
 * Tests EditTimerScreen, the table screen that edits a ScheduledTimer, built on
 * SimpleTableViewController. The editor's rows read the current activity from
 * UserInterfaceHelpers, so each test makes a fresh Activity current and restores the previous one
 * in finally; WithEditor wraps this for the lambda tests. Rows reads the private itemsLayout to
 * count the views Populate built. Edit walks each row and checks that the name is written when its
 * edit ends, while the duration and style are written as soon as they change.
 */
using System;
using System.Reflection;
using Android.App;
using Android.Views;
using Android.Widget;
using Garvelix.PelroZo;
using Garvelix.PelroZo.Properties;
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
            // itemsLayout is private; its children are every view that Populate added, spacers and
            // footer included.
            return (LinearLayout)typeof(SimpleTableViewController).GetField("itemsLayout", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(screen);
        }

        [Fact]
        public void TheTimerEditorShowsItsRowsAndEachRowWritesTheTimer()
        {
            // A 5-minute warning timer, the starting state that Edit expects.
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
                // The previous activity is restored even on failure, because the current activity
                // is static.
                UserInterfaceHelpers.Initialize(previous);
            }
        }

        // The timer editor on a fresh timer, with the activity current as the settings screens have it.
        static void WithEditor(Action<EditTimerScreen, ScheduledTimer> test)
        {
            var timer = new ScheduledTimer("New Timer", 5, ScheduledTimerDisplayType.Warning);
            var activity = new Activity();
            Activity previous = UserInterfaceHelpers.CurrentActivity;
            UserInterfaceHelpers.Initialize(activity);
            try
            {
                test(new EditTimerScreen(activity, timer), timer);
            }
            finally
            {
                UserInterfaceHelpers.Initialize(previous);
            }
        }

        [Fact]
        public void InAPopoverATableIsAsTallAsItsRowsAndShowsThemFromTheTop()
        {
            WithEditor((screen, timer) =>
            {
                screen.Populate();
                // A popover offers at most the room beside its anchor.
                screen.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(700, MeasureSpecMode.AtMost));
                screen.Layout(0, 0, 400, screen.MeasuredHeight);
                // The rows need less than the room offered, so the table measures shorter than
                // 700.
                Assert.True(screen.MeasuredHeight < 700);
                View name = SettingsTests.Item<TableViewBoundTextFieldItem>(screen, SettingsScreen.TrimColon(LanguageStrings.LabelName)).Cell;
                var at = new int[2];
                name.GetLocationOnScreen(at);
                // The name row's bottom lies between its own height and the table's height, so the
                // rows are laid out from the top and stay in view.
                Assert.InRange(at[1] + name.Height, name.Height, screen.MeasuredHeight);
            });
        }

        [Fact]
        public void ATimerNameTypedAndLeftWithBackIsKept()
        {
            WithEditor((screen, timer) =>
            {
                // A navigation stack over a display group on the same context, so Back reaches the
                // editor the way it would on screen.
                var stack = new NavigationController(new DisplayViewGroup(screen.Context));
                stack.Push(screen, false);
                screen.Populate();
                var name = SettingsTests.Item<TableViewBoundTextFieldItem>(screen, SettingsScreen.TrimColon(LanguageStrings.LabelName));
                name.Control.RequestFocus();
                name.Control.Text = "Fuel check";
                // Back on the editor pops it off the stack, with the name field still focused.
                Assert.True(stack.NotifyChildBackUp());
                Assert.Equal("Fuel check", timer.Text);
            });
        }

        [Fact]
        public void ADragThatStartsOnTheWarningAboveATableScrollsTheTableWithoutPressingTheWarning()
        {
            WithEditor((screen, timer) =>
            {
                // The settings screen shows its internet warning above the rows in the same way.
                var warning = new Garvelix.PelroZo.Planning.PlanningWarningView("No internet connection", Garvelix.PelroZo.Drawing.PelroZoColorTable.RedWarningColors, Garvelix.PelroZo.Planning.WarningActionType.Fix);
                // Counts the clicks the warning receives.
                int presses = 0;
                warning.Click += (sender, e) => presses++;
                // The warning becomes the header drawn above the rows.
                screen.HeaderView = warning;
                screen.Populate();
                screen.Measure(View.MeasureSpec.MakeMeasureSpec(400, MeasureSpecMode.Exactly), View.MeasureSpec.MakeMeasureSpec(700, MeasureSpecMode.Exactly));
                screen.Layout(0, 0, 400, 700);
                var at = new int[2];
                warning.GetLocationOnScreen(at);
                // Aims 20 pixels in from the warning's left edge and half way down it.
                float x = at[0] + 20, y = at[1] + warning.Height / 2;

                screen.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y, x, y, 0));
                screen.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y, x, y, 50));
                // A plain down and up on the warning counts as a press.
                Assert.Equal(1, presses);

                screen.DispatchTouchEvent(new MotionEvent(MotionEventActions.Down, x, y, x, y, 100));
                // A 60-pixel drag upward between down and up makes the gesture a scroll, so the
                // warning gets no second click.
                screen.DispatchTouchEvent(new MotionEvent(MotionEventActions.Move, x, y - 60, x, y - 60, 150));
                screen.DispatchTouchEvent(new MotionEvent(MotionEventActions.Up, x, y - 60, x, y - 60, 200));
                Assert.Equal(1, presses);
            });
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
            // The stepper writes the timer as soon as its value changes, and the detail follows as
            // "12 min".
            duration.Control.Value = 12;
            Assert.Equal(12, timer.Duration);
            Assert.Equal("12 min", duration.Detail);

            var style = SettingsTests.Item<TableViewTimerDurationItem>(screen, "Style");
            Assert.Equal("Persistent", style.Detail);
            // A tap switches the timer from Warning to Alert, which shows as Transient instead of
            // Persistent.
            HelpTests.Tap(style);
            Assert.Equal(ScheduledTimerDisplayType.Alert, timer.DisplayType);
            Assert.Equal("Transient", style.Detail);

            // Populating again shows the timer as it now is.
            screen.Populate();
            // A new Populate builds fresh rows from the timer, so the name row reads the new name.
            Assert.Equal("Fuel check", SettingsTests.Item<TableViewBoundTextFieldItem>(screen, "Name").Control.Text);
        }
    }
}
