/*
 * Table row with a checkbox accessory; its state is exposed as Checked and reported through the
 * CheckedChanged event. The checkbox is rebuilt on each appearance and takes the state of the
 * previous one. Before the first appearance, the state lives in the @checked field.
 */
using System;
using Android.Views;
using Android.Widget;
using Android.Runtime;

using Build = Android.OS.Build;
using Android.Graphics;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewSwitchItem : TableViewItem
    {
        public event EventHandler CheckedChanged;

        private CompoundButton checkbox;
        private bool @checked;

        public TableViewSwitchItem(string text)
            : base(text)
        { }

        protected virtual void OnCheckedChanged(EventArgs e)
        {
            if (this.CheckedChanged != null)
                CheckedChanged(this, e);
        }

        private void OnSwitchValueChanged(object sender, EventArgs e)
        {
            OnSwitchValueChanged();
        }

        protected virtual void OnSwitchValueChanged()
        {
            OnCheckedChanged(EventArgs.Empty);
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

            if (checkbox != null)
                @checked = checkbox.Checked;

            checkbox = new CheckBox(Cell.Context);            
            checkbox.SetTextColor(Color.Black);
            checkbox.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);

            // Do this before we say anything about setting values...
            checkbox.CheckedChange += OnSwitchValueChanged;
            // The handler is already attached, so setting true here on the fresh, unchecked box
            // raises CheckedChanged.
            checkbox.Checked = @checked;
            // The enabled state follows the item's IsEnabled at the moment the row appears.
            checkbox.Enabled = IsEnabled;

            Cell.AccessoryView = checkbox;
        }

        public bool Checked
        {
            get
            {
                // Before the first appearance, reads and writes go to the field; afterwards they
                // go to the live checkbox.
                if (checkbox == null)
                    return @checked;
                else
                    return checkbox.Checked;
            }
            set
            {
                if (checkbox != null)
                    checkbox.Checked = value;
                else
                    @checked = value;
            }
        }

        public CompoundButton Switch
        {
            get { return checkbox; }
        }
    }
}
