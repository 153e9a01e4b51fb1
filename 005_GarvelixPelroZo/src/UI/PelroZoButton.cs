/*
 * Abstract base button that tracks its own pressed state from touch events, repaints whenever that
 * state changes, and clicks only when a press ends with Up. It renders in a software layer, sets
 * scaled 18 sp text, and re-lays itself out when its text changes.
 */
using System;
using Garvelix.PelroZo.Drawing;
using Android.Views;
using Android.Widget;
using Android.Content;
using System.Drawing;
using Android.Graphics;
using Java.Lang;
using Color = System.Drawing.Color;

namespace Garvelix.PelroZo.UI
{
    abstract class PelroZoButton : Button
    {
        protected PelroZoButton(Context context)
            : base(context)
        {
            this.SetLayerType(LayerType.Software, null);
            this.SetTextSize(Android.Util.ComplexUnitType.Sp, FontSizing.ScaleFontSize(18));
        }

        bool isPressed;
        protected virtual bool IsPressed
        {
            get { return this.isPressed; }
            set
            {
                if (value != isPressed)
                {
                    isPressed = value;
                    this.Invalidate();
                }
            }
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // A disabled button consumes every touch without changing state or clicking.
            if (!this.Enabled)
            {
                return true;
            }
            if (e.Action == MotionEventActions.Down)
            {
                this.IsPressed = true;
                // Down marks the button pressed, which repaints it, and moves focus to it;
                // returning true keeps the following events of the gesture coming here.
                this.RequestFocusFromTouch();
                return true;
            }
            // Cancel is handled like Up to clear the pressed state, but only Up performs a click
            // if the button was pressed.
            if (e.Action == MotionEventActions.Up || e.Action == MotionEventActions.Cancel)
            {
                if (this.IsPressed)
                {
                    this.IsPressed = false;
                    if (e.Action == MotionEventActions.Up)
                    {
                        this.PerformClick();
                    }
                }
                return true;
            }
            return base.OnTouchEvent(e);
        }

        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                if (value != base.Enabled)
                {
                    base.Enabled = value;
                    // Disabling clears the pressed state so the button is not left drawn as
                    // pressed.
                    if (!value)
                    {
                        this.IsPressed = false;
                    }
                }
            }
        }

        protected override void OnTextChanged(ICharSequence text, int start, int lengthBefore, int lengthAfter)
        {
            base.OnTextChanged(text, start, lengthBefore, lengthAfter);
            // New text can change the button's size, so a layout pass is requested.
            this.RequestLayout();
        }

        protected override void DrawableStateChanged()
        {
            base.DrawableStateChanged();
            // Forces a repaint whenever the drawable state changes, for example on a focus change.
            this.Invalidate();
        }
    }
}
