/*
 * Table row with a PelroZoStepper accessory for choosing a number between a minimum and maximum in
 * fixed steps, and it shows the formatted value in the detail or main label. A new stepper is
 * created on every appearance. Before the first one exists, the value and step live in the item's
 * fields; before a stepper is replaced, its value and step are copied back so they carry over.
 * Stepper changes go to PushValueFromEditorWrapper, which does nothing here and which subclasses
 * can override to store the value, and then the label is refreshed.
 */
using System;
using Android.Widget;
using Android.Views;
using Android.Content;
using Android.OS;
using Android.Graphics;
using Android.Runtime;
using Android.Text;
using Android.Util;

using Object = Java.Lang.Object;
using AView = Android.Views.View;
using Garvelix.PelroZo.Drawing;
using CheckBox = Android.Widget.CheckBox;

namespace Garvelix.PelroZo.UI
{
    internal class TableViewStepperItem : TableViewItem
    {
        private double minValue;
        private double maxValue;
        private double increment;
        private double value;

        private PelroZoStepper control;

        private string formatString;

        /// <summary>
        /// When true, the formatted value replaces the row's main text instead of its detail.
        /// </summary>
        public bool UseMainLabel;

        public TableViewStepperItem(string text, double minValue, double maxValue, double value, double increment) : base(text)
        {
            this.minValue = minValue;
            this.maxValue = maxValue;
            this.value = value;
            this.increment = increment;
            Style = TableCellLayout.Value2;
        }

        private void OnControlValueChanged(object sender, EventArgs e)
        {
            PushValueFromEditorWrapper(Control.Value);
            UpdateDetailLabel();
        }

        public double Increment
        {
            // Before the first appearance there is no stepper, so the step is kept in the field
            // and applied when the stepper is created.
            get { return (Control != null) ? Control.StepValue : increment; }
            set
            {
                if (Control != null)
                    Control.StepValue = value;
                else
                    increment = value;
            }
        }

        public string FormatString
        {
            get { return formatString; }
            set
            {
                if (value != formatString)
                {
                    formatString = value;
                    UpdateDetailLabel();
                }
            }
        }

        protected virtual void PushValueFromEditorWrapper(double value)
        { 
        }

        protected virtual double GetEditorValue()
        {
            return control.Value;
        }

        protected virtual string FormatEditorValue(double editorValue)
        {
            // FormatString is a composite format with the value as argument 0; for example,
            // "{0:0.0} kg" turns 2.5 into "2.5 kg".
            if (FormatString != null)
                return String.Format(FormatString, editorValue);
            else
                return editorValue.ToString();
        }

        protected void UpdateDetailLabel()
        {
            // Does nothing until a stepper exists, so a FormatString set early only shows once
            // OnWillAppear runs.
            if (control != null)
            {
                if (UseMainLabel)
                    Text = FormatEditorValue(GetEditorValue());
                else
                    Detail = FormatEditorValue(GetEditorValue());
            }
        }

        protected internal override void OnWillAppear()
        {
            base.OnWillAppear();
            // Saves the old stepper's value and step first, because the new stepper is built from
            // these fields; minValue and maxValue keep their constructor values.
            if (control != null)
            {
                value = control.Value;
                increment = control.StepValue;
            }
            control = new PelroZoStepper();
            control.MinimumValue = minValue;
            control.MaximumValue = maxValue;
            control.StepValue = increment;
            control.Value = value;
            control.ValueChanged += OnControlValueChanged;

            Cell.AccessoryView = control;
            UpdateDetailLabel();
        }

        public PelroZoStepper Control
        {
            get { return control; }
        }
    }
}
