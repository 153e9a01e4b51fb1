/*
 * Shows a DateTime property of another object as a table row's detail text and lets the user
 * change it with a DateTimePicker. The property is looked up by name through reflection on every
 * read and write, so the label is built from the object's value at that moment. Clicking opens the
 * picker inside a DisplayViewGroup, either pushed on the stack or in a popover beside the cell.
 * Each picker change is written straight back to the property.
 */
using System;
using System.Reflection;
using Garvelix.Aviation;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Planning;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewBoundDateTimeItem : TableViewDetailItem
    {
        /// <summary>
        /// The bound object, together with the name of a public instance DateTime property on it.
        /// </summary>
        private object classInstance;
        private string propertyName;

        private DateTimePicker pickerScreen;

        /// <summary>
        /// When false, a DateTime.MinValue (an unset date) leaves the detail label empty.
        /// </summary>
        public bool showAtZero = true;

        public TableViewBoundDateTimeItem(string text, object classInstance, string propertyName)
            : base(text, string.Empty)
        {
            this.classInstance = classInstance;
            this.propertyName = propertyName;

            this.Clicked += OnClicked;
        }

        public TableViewBoundDateTimeItem(string text, object classInstance, string propertyName, bool showAtZero)
            : this(text, classInstance, propertyName)
        {
            this.showAtZero = showAtZero;
        }

        /// <summary>
        /// When true the picker is pushed onto the navigation stack; otherwise it opens in a
        /// popover beside the cell.
        /// </summary>
        public bool UsePush { get; set; }

        public virtual void SetDate(DateTime value)
        {
            // Writes the value to the bound property, then refreshes the detail label.
            CurrentValue = value;
            NotifyBoundValueChanged();
        }

        protected void UpdateDetailLabel()
        {
            // DateTime.MinValue shows as empty text only when showAtZero is false; every other
            // value is formatted.
            Detail = (CurrentValue == DateTime.MinValue && !showAtZero) ? string.Empty : FormatValue(CurrentValue);
        }

        protected virtual string FormatValue(DateTime value)
        {
            return FormattingOptions.Default.FormatDateTime(value);
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();

            NotifyBoundValueChanged();
        }

        protected void NotifyBoundValueChanged()
        {
            UpdateDetailLabel();
        }

        public DateTime CurrentValue
        {
            // The property is looked up on every access, so a wrong name or a property that isn't
            // a DateTime throws here at run time.
            get { return (DateTime)classInstance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public).GetValue(classInstance,null); }
            set { classInstance.GetType().GetProperty(propertyName, BindingFlags.Instance | BindingFlags.Public).SetValue(classInstance, value, null); }
        }

        public object ClassInstance
        {
            get { return classInstance; }
        }

        private void OnClicked(object sender, EventArgs e)
        {
            pickerScreen = new DateTimePicker(CurrentValue);

            SimpleTableViewController.SetStandardBackgroundColor(pickerScreen);

            DisplayViewGroup displayView = new DisplayViewGroup(pickerScreen.Context);
            displayView.Content = pickerScreen;
            displayView.Title = Text;
            // An 80 mm cap, wider than DisplayViewGroup's 62 mm default, applied when the picker
            // shows in a popover.
            displayView.MaximumFloatingWidth = (int)ScaledRendering.MM(80f);

            pickerScreen.ValueChanged += OnPickerScreenValueChanged;

            // Without a cell to anchor a popover, the picker is pushed instead.
            if (UsePush || Cell == null)
                UserInterfaceHelpers.PushOnStack(displayView);
            else
                UserInterfaceHelpers.LaunchInPopup(displayView, Cell, false);
        }

        private void OnPickerScreenValueChanged(object sender, EventArgs e)
        {
            // Each change writes through to the bound property immediately, but the detail label
            // is only refreshed by the next OnWillAppear or SetDate.
            CurrentValue = pickerScreen.Date;
        }
    }
}
