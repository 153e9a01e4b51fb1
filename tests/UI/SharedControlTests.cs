/*
 * Tests the WinForms SimpleList with check box and radio rows. Press calls the protected
 * Control.OnMouseDown through reflection, so a press reaches the list without a message loop.
 * RowTops repeats the list's stacking, adding each item's measured height at the client width less
 * the padding on both sides, to find where each row starts. The form is shown and the list
 * refreshed before any press.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Garvelix.PelroZo.UI;
using Xunit;

namespace GarvelixPelroZo.Tests.UI
{
    public class SharedControlTests
    {
        // Presses the left button at a point of the list, as a click on the window would.
        static void Press(SimpleList list, int x, int y)
        {
            // OnMouseDown is protected on Control, so it is invoked through reflection with a
            // single left click at x, y.
            typeof(Control).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, y, 0) });
        }

        // The rows are stacked top to bottom at the height each one measures.
        static int[] RowTops(SimpleList list, IList<SimpleListItem> items)
        {
            var tops = new int[items.Count];
            using (var graphics = list.CreateGraphics())
            {
                int y = 0;
                for (int i = 0; i < items.Count; i++)
                {
                    tops[i] = y;
                    // Rows measuring 20, 24 and 60 pixels give tops of 0, 20 and 44.
                    y += items[i].Measure(graphics, list.ClientSize.Width - list.HorizontalPadding * 2).Height;
                }
            }
            return tops;
        }

        [Fact]
        public void AnOptionsListTogglesTheCheckBoxAndPicksTheRadioOptionThatArePressed()
        {
            using (var form = new Form { ClientSize = new Size(400, 600) })
            {
                var list = new SimpleList { Dock = DockStyle.Fill };
                form.Controls.Add(list);
                var show = new SimpleCheckBox("Show Groundspeed", false);
                var options = new List<SimpleRadioOption> { new SimpleRadioOption("Knots"), new SimpleRadioOption("MPH") };
                var units = new SimpleRadioButtonGroup(options);
                var items = new List<SimpleListItem> { new TextListItem("General"), show, units };
                list.SetItems(items);
                form.Show();
                list.Refresh();

                int[] tops = RowTops(list, items);
                // Four pixels in from the padding lands inside each row's left edge.
                int x = list.HorizontalPadding + 4;
                // Eight pixels below the check box row's top is inside that row, and a second
                // press toggles it back.
                Press(list, x, tops[1] + 8);
                Assert.True(show.IsChecked);
                Press(list, x, tops[1] + 8);
                Assert.False(show.IsChecked);

                // The second option of the group sits under the first one.
                list.Refresh();
                // Aims half way down the second option: the group's top, plus the first option's
                // height, plus half the second's.
                Press(list, x, tops[2] + options[0].desiredSize.Height + options[1].desiredSize.Height / 2);
                Assert.Same(options[1], units.SelectedOption);
                Assert.True(options[1].IsChecked);
                Assert.False(options[0].IsChecked);
            }
        }

        [Fact]
        public void ADisabledRowAndPressesBelowTheLastRowChangeNothing()
        {
            using (var form = new Form { ClientSize = new Size(400, 600) })
            {
                var list = new SimpleList { Dock = DockStyle.Fill };
                form.Controls.Add(list);
                var check = new SimpleCheckBox("Show Track", false) { IsEnabled = false };
                list.SetItems(new List<SimpleListItem> { check });
                form.Show();
                list.Refresh();

                // A disabled check box ignores the press.
                Press(list, list.HorizontalPadding + 4, 8);
                Assert.False(check.IsChecked);

                check.IsEnabled = true;
                list.Refresh();
                // This press lands far below the only row, so it hits no row and changes nothing.
                Press(list, list.HorizontalPadding + 4, 590);
                Assert.False(check.IsChecked);
                Press(list, list.HorizontalPadding + 4, 8);
                Assert.True(check.IsChecked);
            }
        }
    }
}
