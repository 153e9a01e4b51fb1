/*
 * Editor panel for aircraft symbol settings, with a live preview at the top and then rows that
 * pair a label with a stepper, colour selectors or a checkbox. Each control starts from the passed
 * options, and a change on any control rewrites all five option fields from the controls' current
 * values. OnMeasure measures every child so that OnLayout can stack the rows by their measured
 * sizes. Each row is as tall as its larger item, with the label on the left and the control on the
 * right.
 */
using System;
using System.Drawing;
using System.Linq;
using Garvelix.PelroZo.Drawing;
using Garvelix.PelroZo.Navigation;
using Garvelix.PelroZo.Planning;
using Garvelix.PelroZo.UI;
using Android.Views;
using Android.Content;
using System.Drawing.Drawing2D;
using Android.Graphics;
using Android.Widget;
using AircraftDisplayOptions = Garvelix.PelroZo.Drawing.AircraftDisplayOptions;
using AircraftSymbolType = Garvelix.Aviation.AircraftSymbolType;

namespace Garvelix.PelroZo.UI
{
	class AircraftDisplayOptionsView : ViewGroup
	{ 
		AircraftDisplayOptions options;
        AircraftDisplayPreview preview;

        PelroZoStepper symbolStepper;
        PelroZoStepper sizeStepper;
        ColorSelector outlineColorSelector;
        ColorSelector fillColorSelector;
        CheckBox solidFillCheckBox;
        TextView labelSymbol;
        TextView labelSize;
        TextView labelColors;
        TextView labelSolidFill;

        public AircraftDisplayOptionsView(Context context, AircraftDisplayOptions options)
            : base(context)
        {
            this.options = options;

            // The preview is given the same options object that these controls write to.
            preview = new AircraftDisplayPreview(this.Context, options);
            this.AddView(preview);

            // The symbol stepper runs from 0 to 3 in whole steps, one value per symbol type index,
            // and starts at the current type cast to int.
            symbolStepper = new PelroZoStepper() { MinimumValue = 0, MaximumValue = 3, StepValue = 1, Value = (int)options.SymbolType };
            symbolStepper.ValueChanged += OnItemChanged;
            this.AddView(symbolStepper);

            // Sizes run from 0.3 to 2 inches in 0.1 steps, starting at the current size.
            sizeStepper = new PelroZoStepper() { MinimumValue = 0.3, MaximumValue = 2, StepValue = 0.1, Value = options.SymbolSizeInches };
            sizeStepper.ValueChanged += OnItemChanged;
            this.AddView(sizeStepper);

            outlineColorSelector = new ColorSelector(this.Context) { SelectedColor = options.OutlineColor };
            outlineColorSelector.SelectedColorChanged += OnItemChanged;
            this.AddView(outlineColorSelector);

            fillColorSelector = new ColorSelector(this.Context) { SelectedColor = options.FillColor };
            fillColorSelector.SelectedColorChanged += OnItemChanged;
            this.AddView(fillColorSelector);

            solidFillCheckBox = new CheckBox(this.Context) { Checked = options.SolidFill };
            solidFillCheckBox.CheckedChange += OnItemChanged;
            this.AddView(solidFillCheckBox);

            labelSymbol = new TextView(this.Context)
            {
                Text = "Symbol"
            };
            // All four labels use the same black text at the scaled size of 20 sp.
            labelSymbol.SetTextColor(Android.Graphics.Color.Black);
            labelSymbol.SetTextSize(Android.Util.ComplexUnitType.Sp, FontSizing.ScaleFontSize(20));
            this.AddView(labelSymbol);

            labelSize = new TextView(this.Context)
            {
                Text = "Size"
            };
            labelSize.SetTextColor(Android.Graphics.Color.Black);
            labelSize.SetTextSize(Android.Util.ComplexUnitType.Sp, FontSizing.ScaleFontSize(20));
            this.AddView(labelSize);

            labelColors = new TextView(this.Context)
            {
                Text = "Colours"
            };
            labelColors.SetTextColor(Android.Graphics.Color.Black);
            labelColors.SetTextSize(Android.Util.ComplexUnitType.Sp, FontSizing.ScaleFontSize(20));
            this.AddView(labelColors);

            labelSolidFill = new TextView(this.Context)
            {
                Text = "Solid Fill"
            };
            labelSolidFill.SetTextColor(Android.Graphics.Color.Black);
            labelSolidFill.SetTextSize(Android.Util.ComplexUnitType.Sp, FontSizing.ScaleFontSize(20));
            this.AddView(labelSolidFill);
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            // The base call records a measured size for this group from the incoming specs; each
            // child is then measured with those same specs so that its MeasuredWidth and
            // MeasuredHeight are ready for OnLayout.
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            {
                for (int i = 0; i < ChildCount; i++)
                {
                    View child = GetChildAt(i);
                    MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
                }
            }
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            // Works in local coordinates, with width r - l and height b - t, and then insets every
            // side by BIGGAP, which is four standard paddings.
            Rectangle rect = new Rectangle(0, 0, r - l, b - t);
            int BIGGAP = UIElementSize.StandardPadding * 4;
            int SMALLGAP = UIElementSize.StandardPadding * 2;
            rect.Inflate(-BIGGAP, -BIGGAP);
            // The preview is a square whose side is half the inset width, centred horizontally:
            // with width 600 and padding 5, BIGGAP is 20, the inset width is 560, the side is 280
            // and its left edge is 20 + 280 - 140 = 160.
            int height = rect.Width / 2;
            preview.Layout(new Rectangle(rect.X + rect.Width / 2 - height / 2, rect.Y, height, height));
            rect.Y += height + BIGGAP;

            // Each row is as tall as its taller item, and both items are centred vertically in it;
            // the label sits at the left edge and the control is right-aligned.
            height = Math.Max(labelSymbol.MeasuredHeight, symbolStepper.MeasuredHeight);
            labelSymbol.Layout(new Rectangle(rect.X, rect.Y + height / 2 - labelSymbol.MeasuredHeight / 2, labelSymbol.MeasuredWidth, labelSymbol.MeasuredHeight));
            symbolStepper.Layout(new Rectangle(rect.Right - symbolStepper.MeasuredWidth, rect.Y + height / 2 - symbolStepper.MeasuredHeight / 2, symbolStepper.MeasuredWidth, symbolStepper.MeasuredHeight));
            rect.Y += height + SMALLGAP;

            height = Math.Max(labelSize.MeasuredHeight, sizeStepper.MeasuredHeight);
            labelSize.Layout(new Rectangle(rect.X, rect.Y + height / 2 - labelSize.MeasuredHeight / 2, labelSize.MeasuredWidth, labelSize.MeasuredHeight));
            sizeStepper.Layout(new Rectangle(rect.Right - sizeStepper.MeasuredWidth, rect.Y + height / 2 - sizeStepper.MeasuredHeight / 2, sizeStepper.MeasuredWidth, sizeStepper.MeasuredHeight));
            rect.Y += height + SMALLGAP;

            height = Math.Max(labelColors.MeasuredHeight, fillColorSelector.MeasuredHeight);
            labelColors.Layout(new Rectangle(rect.X, rect.Y + height / 2 - labelColors.MeasuredHeight / 2, labelColors.MeasuredWidth, labelColors.MeasuredHeight));
            fillColorSelector.Layout(new Rectangle(rect.Right - fillColorSelector.MeasuredWidth, rect.Y + height / 2 - fillColorSelector.MeasuredHeight / 2, fillColorSelector.MeasuredWidth, fillColorSelector.MeasuredHeight));
            // The outline selector sits to the left of the fill selector with a SMALLGAP between
            // them, while the row height takes only the fill selector's height into account.
            outlineColorSelector.Layout(new Rectangle(rect.Right - fillColorSelector.MeasuredWidth - outlineColorSelector.MeasuredWidth - SMALLGAP, rect.Y + height / 2 - outlineColorSelector.MeasuredHeight / 2, outlineColorSelector.MeasuredWidth, outlineColorSelector.MeasuredHeight));
            rect.Y += height + SMALLGAP;

            height = Math.Max(labelSolidFill.MeasuredHeight, solidFillCheckBox.MeasuredHeight);
            labelSolidFill.Layout(new Rectangle(rect.X, rect.Y + height / 2 - labelSolidFill.MeasuredHeight / 2, labelSolidFill.MeasuredWidth, labelSolidFill.MeasuredHeight));
            solidFillCheckBox.Layout(new Rectangle(rect.Right - solidFillCheckBox.MeasuredWidth, rect.Y + height / 2 - solidFillCheckBox.MeasuredHeight / 2, solidFillCheckBox.MeasuredWidth, solidFillCheckBox.MeasuredHeight));
        }

        void OnItemChanged(object sender, EventArgs e)
        {
            // Rounding before the cast to int means a stepper value such as 2.9999 gives 3 rather
            // than the 2 that a plain truncating cast would give.
            options.SymbolType = (AircraftSymbolType)(int)Math.Round(symbolStepper.Value);
            // Every change writes all fields, not only the one whose control changed, so after any
            // change the options mirror the full set of controls.
            options.SymbolSizeInches = (float) sizeStepper.Value;
            options.OutlineColor = outlineColorSelector.SelectedColor;
            options.FillColor = fillColorSelector.SelectedColor;
            options.SolidFill = solidFillCheckBox.Checked;
        }
	}
}
